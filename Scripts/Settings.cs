/*
 * Holds player options and progress in memory and moves them to and from PlayerPrefs under fixed
 * keys. Initialise must run before LoadGame, SaveGame or SubmitHighScore, because it allocates the
 * five-entry high score table. The loaders pass the current field values as defaults, so any key
 * never saved keeps what Initialise set. Audio options and game progress are saved and loaded
 * separately, and ApplySettings pushes the loaded volumes to the audio categories.
 */
using UnityEngine;
using System;

public class Settings : Singleton<Settings> 
{
	public const int Default_Stereo = 0;
	public const float Default_MusicVolume = 0.9f;
	public const float Default_SfxVolume = 1.0f;
	public const string Default_CurrentDate = "2013.10.31";

	private const string Key_MusicVolume = "musicVolume";
	private const string Key_SfxVolume = "sfxVolume";
	private const string Key_World = "unlockedWorld";
	private const string Key_FullGame = "fullGame";
	private const string Key_HighScore1 = "highScore1";
	private const string Key_HighScore2 = "highScore2";
	private const string Key_HighScore3 = "highScore3";
	private const string Key_HighScore4 = "highScore4";
	private const string Key_HighScore5 = "highScore5";
	private const string Key_Stereo = "stereo";
	private const string Key_CurrentDate = "currentDate";
	private const string Key_InProgress = "inProgress";
	private const string Key_SavedGame = "SavedGame";

	public float musicVolume;
	public float sfxVolume;
	public bool enableStereo;
	public String currentDate;

	public int unlockedWorld;
	public int fullGame;
	public int[] highScores;
	public int inProgress;
    public SaveGame savedGame;

	/// <summary>
	/// The serialized game state stored under Key_SavedGame.
	/// </summary>
	public string savedGameStr;

	// Use this for initialization
	public void Initialise () 
	{
		highScores = new int[5];
		musicVolume = Default_MusicVolume;
		sfxVolume = Default_SfxVolume;
		enableStereo = false;
		unlockedWorld = 0;
		fullGame = 0;
	}

	public void SaveSettings()
	{
		PlayerPrefs.SetFloat(Key_MusicVolume, musicVolume);
		PlayerPrefs.SetFloat(Key_SfxVolume, sfxVolume);
		PlayerPrefs.SetInt(Key_Stereo, (enableStereo) ? 1 : 0);
		PlayerPrefs.Save();
	}
	
	public void LoadSettings()
	{
		musicVolume = PlayerPrefs.GetFloat(Key_MusicVolume, Default_MusicVolume);
		sfxVolume = PlayerPrefs.GetFloat(Key_SfxVolume, Default_SfxVolume);
		// Stereo is stored as an int, 1 meaning on; any other stored value reads as off.
		enableStereo = PlayerPrefs.GetInt(Key_Stereo, Default_Stereo) == 1;
	}

	public void ApplySettings()
	{
		AudioController.SetCategoryVolume("Music", musicVolume);
		AudioController.SetCategoryVolume("Sfx", sfxVolume);
	}

	public void SaveGame()
	{
		PlayerPrefs.SetInt(Key_World, unlockedWorld);
		PlayerPrefs.SetInt(Key_FullGame, fullGame);
		PlayerPrefs.SetInt(Key_HighScore1, highScores[0]);
		PlayerPrefs.SetInt(Key_HighScore2, highScores[1]);
		PlayerPrefs.SetInt(Key_HighScore3, highScores[2]);
		PlayerPrefs.SetInt(Key_HighScore4, highScores[3]);
		PlayerPrefs.SetInt(Key_HighScore5, highScores[4]);
		PlayerPrefs.SetInt(Key_InProgress, inProgress);
		// While inProgress is zero, the previously stored string is left in PlayerPrefs, and
		// LoadGame will not read it back.
		if (inProgress != 0) // if a game is in progress
		{
				PlayerPrefs.SetString(Key_SavedGame, savedGameStr);
		}
		PlayerPrefs.Save();
	}

	public void LoadGame()
	{
		Debug.Log ("loading");
		unlockedWorld = PlayerPrefs.GetInt(Key_World, unlockedWorld);
		fullGame = PlayerPrefs.GetInt(Key_FullGame, fullGame);
		highScores[0] = PlayerPrefs.GetInt(Key_HighScore1, highScores[0]);
		highScores[1] = PlayerPrefs.GetInt(Key_HighScore2, highScores[1]);
		highScores[2] = PlayerPrefs.GetInt(Key_HighScore3, highScores[2]);
		highScores[3] = PlayerPrefs.GetInt(Key_HighScore4, highScores[3]);
		highScores[4] = PlayerPrefs.GetInt(Key_HighScore5, highScores[4]);
		inProgress = PlayerPrefs.GetInt(Key_InProgress, inProgress);
		if (inProgress != 0) // if there is a game in progress
		{
				savedGameStr = PlayerPrefs.GetString(Key_SavedGame, savedGameStr);
		}

		// Debug
		Debug.Log ("loading unlocked: " + unlockedWorld);
	}

	public void SaveCurrentDate()
	{
		// DateTime.Parse throws if currentDate is null or unparseable, so LoadCurrentDate must run
		// first. The value goes through SetString alone, so it reaches disk with the next
		// PlayerPrefs.Save, such as the one in SaveSettings or SaveGame.
		if (DateTime.Now > DateTime.Parse(currentDate))
		{
			PlayerPrefs.SetString(Key_CurrentDate, DateTime.Now.ToString("yyyy.MM.dd"));
		}
	}
	
	public void LoadCurrentDate()
	{
		currentDate = PlayerPrefs.GetString(Key_CurrentDate, Default_CurrentDate);
	}

	public int SubmitHighScore(int inScore)
	{
		// Assuming the table is ordered highest first, the new score takes the first slot it
		// beats. The displaced score then carries on down, shifting lower entries and dropping the
		// last. Example: 500,400,300,200,100 with 350 becomes 500,400,350,300,200 and returns 2. A
		// score that ties or beats nothing returns -1.
		int position = -1;
		bool loaded = false;

		for (int i = 0; i < highScores.Length; i++)
		{
			if (inScore > highScores[i])
			{
				int tmpScore = highScores[i];
				highScores[i] = inScore;
				inScore = tmpScore;
				if (!loaded)
				{
					loaded = true;
					position = i;
				}
			}
		}

		return(position);
	}
}
