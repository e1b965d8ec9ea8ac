using UnityEngine;
 
/// <summary>
/// Gives each MonoBehaviour type T a lazily found shared instance. The first access searches the
/// scene, and an error is logged if no T exists.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;
	
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    Debug.LogError("No instance of " + typeof(T) + " found.");
                }
            }
   
            return instance;
        }
    }
	
	private void OnApplicationQuit()
	{
		// Clears the cached reference on quit so a later access searches the scene again.
		instance = null;
	}
}
