using UnityEngine;
 
/// <summary>
/// Creates the single T eagerly, through its parameterless constructor, when the type initialises.
/// </summary>
public abstract class Singleton<T> where T : class, new()
{
    protected static T instance = new T();
   
    public static T Instance
    {
        get
        {
            return instance;
        }
    }
}
