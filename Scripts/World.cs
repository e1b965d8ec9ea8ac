/*
 * Describes one playable world: its fog and skybox, its music, and its levels with spawn delay,
 * row target and soundtrack choice. Awake applies the render settings and looks up the looping
 * variant of the music track. It keeps that track's single sub-item so each level can pitch-shift
 * it. Levels are addressed by zero-based index and are checked against the list before music is
 * played.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class World : MonoBehaviour
{
	public bool overrideRenderSettings = false;
	public bool fogEnabled;
	public Color fogColour;
	public FogMode fogMode;
	public float fogDensity;
	public float fogStartDistance;
	public float fogEndDistance;
	public Material skybox;
	
	public string musicTrack;
	private string musicLooped;
	private AudioItem audioItem;
	private AudioSubItem audioSubItem;
	
	// Define world's properties
	public float shapeSpeed;

	[System.Serializable]
	public class Level
	{
		public float shapeCreateDelay;
		public int rowsToComplete;

		public bool loopableTrack;
		public float pitchShift;

		public Level()
		{
		}
	};
	
	public List<Level> level;
	
	void Awake()
	{
		ApplyRenderSettings();

		// Set the looped track, and grab its audioItem
		// NOTE: only looping soundtracks can be pitch adjusted as they are single tracks
		musicLooped = musicTrack + "Loop";
		// The looped ID is the track name with "Loop" appended. If no such item exists,
		// audioSubItem stays null and looped playback runs with no pitch change.
		audioItem = AudioController.GetAudioItem(musicLooped);

		if (audioItem != null)
		{
			audioSubItem = audioItem.subItems[0]; // looped tracks only ever have a single subitem
		}
	}

	//---------------------------------------------------------------------
	// is level valid
	//---------------------------------------------------------------------
	public bool IsValidLevel(int levelNo)
	{
		if (levelNo >= 0 && levelNo < level.Count)
		{
			return true;
		}
		
		return false;
	}
	
	public bool LevelLimitReached(int levelNo)
	{
		// True for any index at or past the end, so it serves as the end-of-levels test. Negative
		// indices return false here, though IsValidLevel also rejects them.
		return (levelNo >= level.Count);
	}
	
	// for testing purposes only
	public void AddNewLevel()
	{
		Level newLevel = new Level();
		
		// Last throws on an empty list, so at least one level must already exist.
		Level lastLevel = level.Last();
		// Each added level halves the previous spawn delay and raises pitch by 0.5, capped at 3.0.
		// Example: 2.8 becomes 3.3, which is clamped to 3.0.
		newLevel.shapeCreateDelay = lastLevel.shapeCreateDelay * 0.5f;
		newLevel.rowsToComplete = 5;
		newLevel.loopableTrack = true;
		newLevel.pitchShift = lastLevel.pitchShift + 0.5f;
		if (newLevel.pitchShift > 3.0f) { newLevel.pitchShift = 3.0f; }
		level.Add(newLevel);
	}

	//---------------------------------------------------------------------
	// Applies the world's fog and skybox when overriding render settings
	//---------------------------------------------------------------------
	public void ApplyRenderSettings()
	{
		// When false, the scene's existing fog and skybox stay as they are.
		if (overrideRenderSettings)
		{
			RenderSettings.fog = fogEnabled;
			RenderSettings.fogColor = fogColour;
			RenderSettings.fogMode = fogMode;
			RenderSettings.fogDensity = fogDensity;
			RenderSettings.fogStartDistance = fogStartDistance;
			RenderSettings.fogEndDistance = fogEndDistance;
			RenderSettings.skybox = skybox;
		}
	}

	//---------------------------------------------------------------------
	// Handles playing the theme we ask for.. looped, or full track
	//---------------------------------------------------------------------
	public void PlayMusic(int levelNo, float delay = 0.0f)
	{
		// Out-of-range level numbers return without any audio call.
		if (!IsValidLevel(levelNo)) { return; }
		
		if (level[levelNo].loopableTrack)
		{ 
			PlayLoopedTheme (level[levelNo].pitchShift, delay);
		}
		else
		{
			PlayDefaultTheme (delay);
		}
	}
	
	public void PlayDefaultTheme(float delay = 0.0f)
	{
		if (AudioController.IsValidAudioID(musicTrack))
		{
			// Plays at the Music category's current volume, which Settings.ApplySettings sets.
			AudioController.PlayMusic(musicTrack, AudioController.GetCategoryVolume("Music"), delay, 0f);
		}
	}

	public void PlayLoopedTheme(float pitchShift, float delay = 0.0f)
	{
		// Pitch shift the looped subitem
		if (audioSubItem != null)
		{
			// The pitch is set on the stored sub-item before playing, so it stays for later plays
			// of this track until changed.
			audioSubItem.PitchShift = pitchShift;
		}

		if (AudioController.IsValidAudioID(musicLooped))
		{
			AudioController.PlayMusic(musicLooped, AudioController.GetCategoryVolume("Music"), delay, 0f);
		}
	}
	
	public void StopMusic(float fadeTime = 0.0f)
	{
		AudioController.StopMusic(fadeTime);
	}
}
