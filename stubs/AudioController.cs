// Stand-in for the audio controller plug-in: audio items by ID in named categories with their
// volumes. Nothing is heard: a sound or music that starts is printed.
using System;
using UnityEngine;

public class AudioSubItem
{
	public float PitchShift;
}

public class AudioItem
{
	public string Name;
	public float Volume = 1f;
	public AudioSubItem[] subItems = { new AudioSubItem() };
}

public class AudioCategory
{
	public string Name;
	public float Volume = 1f;
	public AudioItem[] AudioItems = new AudioItem[0];
}

public class AudioController : MonoBehaviour
{
	public AudioCategory[] AudioCategories = new AudioCategory[0];

	private static string music;

	private static AudioController Controller
	{
		get { return (AudioController)FindObjectOfType(typeof(AudioController)); }
	}

	private static AudioCategory GetCategory(string name)
	{
		AudioController c = Controller;
		return c == null ? null : Array.Find(c.AudioCategories, cat => cat.Name == name);
	}

	public static AudioItem GetAudioItem(string id)
	{
		AudioController c = Controller;
		if (c != null)
		{
			foreach (AudioCategory cat in c.AudioCategories)
			{
				AudioItem item = Array.Find(cat.AudioItems, i => i.Name == id);
				if (item != null)
				{
					return item;
				}
			}
		}
		return null;
	}

	public static bool IsValidAudioID(string id) { return GetAudioItem(id) != null; }

	public static void Play(string id) { Play(id, 1f, 0f); }

	/// <summary>
	/// Play only prints a line and returns nothing here, unlike the plug-in, which plays the item
	/// and returns an AudioObject.
	/// </summary>
	public static void Play(string id, float volume, float delay)
	{
		Console.WriteLine(IsValidAudioID(id) ? "sound: " + id : "audio: no item " + id);
	}

	/// <summary>
	/// Stop has an empty body in this stub, while the plug-in stops the playing audio of that ID.
	/// </summary>
	public static void Stop(string id) { }

	public static void PlayMusic(string id) { PlayMusic(id, 1f, 0f, 0f); }

	/// <summary>The new music replaces whatever music was playing.</summary>
	public static void PlayMusic(string id, float volume, float delay, float startTime)
	{
		if (!IsValidAudioID(id))
		{
			Console.WriteLine("audio: no item " + id);
			return;
		}
		music = id;
		Console.WriteLine("music: " + id);
	}

	public static void StopMusic(float fadeOut)
	{
		if (music != null)
		{
			Console.WriteLine("music stops: " + music);
			music = null;
		}
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		AudioCategory cat = GetCategory(name);
		if (cat != null)
		{
			cat.Volume = volume;
		}
	}

	public static float GetCategoryVolume(string name)
	{
		AudioCategory cat = GetCategory(name);
		return cat == null ? 0f : cat.Volume;
	}
}
