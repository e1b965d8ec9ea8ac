using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Loads world scenes additively and tracks the tagged World object currently in play.
/// </summary>
public class WorldManager : MonoSingleton<WorldManager> 
{
	// Worlds are unique prefabs in the Unity editor but can have the same scene
	// to allow easier testing of worlds.

	public const int MaxGameWorlds = 5;

	// list of worlds
	[System.Serializable]
	public class WorldSetting
	{
		public string filename; // world filename
		public string name; // world name
		public string tagLine; // world tag line
	};
	public List<WorldSetting> worlds;
	

	private World currentWorld;
	public World CurrentWorld 
	{
		get 
		{
			// Lazily looks the world up by its "World" tag, since it arrives through an additive
			// scene load after this object exists.
			if (currentWorld == null) 
			{
				// Returns null when no world is loaded; callers must check.
				GameObject world = GameObject.FindWithTag("World");
				if (world != null)
				{
					currentWorld = world.GetComponent<World>();
				}
			}
			return currentWorld;
		}
		private set
		{
			currentWorld = value; 
		}
	}

	void Start()
	{
		currentWorld = null;
	}

	#region World Loading / Unloading
	public void LoadWorld(int worldIndex)
	{
		if (!IsValidWorld(worldIndex))
		{
			Debug.LogError("World Index " + worldIndex + " is not valid.");
			return;
		}
		
		// Additive load keeps the current scene's objects; the World object is found on the next
		// CurrentWorld access.
		Application.LoadLevelAdditive(worlds[worldIndex].filename);
	}
	
	public void UnloadWorld()
	{
		if (CurrentWorld != null)
		{
			// Music fades over one second while the world is destroyed.
			CurrentWorld.StopMusic(1.0f);
			
			Destroy(CurrentWorld.gameObject);
			// Frees assets left unreferenced once the world object is gone.
			Resources.UnloadUnusedAssets();
			
			// Clears the cache so the next access searches for the tag again.
			CurrentWorld = null;
		}
	}
	#endregion
	
	#region World Methods
	
	private bool IsValidWorld(int worldNo)
	{
		// world must be within list bounds and have a filename specified
		if (worldNo >= 0 && worldNo < worlds.Count && worlds[worldNo].filename != string.Empty)
		{
			return true;
		}
		
		return false;
	}
	
	public bool WorldLimitReached(int worldNo)
	{
		return (worldNo >= worlds.Count);
	}
	
	public int GetLastWorld()
	{
		return (worlds.Count - 1);
	}
	
	#endregion
	
}
