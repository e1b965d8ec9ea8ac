/*
 * Drives the menus with TestGame scripts of taps, key presses, drags and waits, then checks the
 * menu state, printed output lines and saved settings. SavedPrefs writes a fresh prefs file first
 * and passes its path to TestGame, so each test starts from a known volume, unlocked world and
 * high score. A second TestGame built on the same file shows what was saved.
 */
using System.IO;
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Jobs 1 to 4: the start, the menu screens, the options and the world select.</summary>
	public class MenuTests
	{
		/// <summary>
		/// The GUID file name keeps each test's keys apart. Setting FilePath drops any keys already
		/// loaded, and Save writes these keys before the game reads them.
		/// </summary>
		private static string SavedPrefs(float musicVolume, int unlockedWorld, int highScore)
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs.json");
			PlayerPrefs.FilePath = file;
			PlayerPrefs.SetFloat("musicVolume", musicVolume);
			PlayerPrefs.SetInt("unlockedWorld", unlockedWorld);
			PlayerPrefs.SetInt("highScore1", highScore);
			PlayerPrefs.Save();
			return file;
		}

		[Fact]
		public void StartLoadsSettingsAndBringsUpTheMainMenu()
		{
			TestGame game = new TestGame(SavedPrefs(0.5f, 0, 0)).Run("wait 1.5");
			Assert.Equal(MenuState.Main, MainMenu.Instance.State);
			Assert.Contains("music: MainTheme", game.Output);
			Assert.Contains("sound: ShapeStop", game.Output); // the logos land
			Assert.Equal(0.1f, GameObject.Find("MusicSlider").transform.localPosition.x, 4); // -0.6 + 1.4 * 0.5
			Assert.Equal(0.5f, AudioController.GetCategoryVolume("Music"));
		}

		[Fact]
		public void MenuScreensOpenAndGoBack()
		{
			TestGame game = new TestGame(SavedPrefs(0.9f, 0, 4321));
			MainMenu menu = MainMenu.Instance;
			// The waits cover each camera flight between screens: 2.1 seconds to and from the
			// world select, and 1.4 seconds for the options screens.
			game.Run("tap PlayButton", "wait 2.1");
			Assert.Equal(MenuState.WorldSelect, menu.State);
			game.Run("key Escape", "wait 2.1");
			Assert.Equal(MenuState.Main, menu.State);

			// A tap during the camera flight jumps to its end.
			game.Run("tap OptionsButton", "tap -");
			Assert.Equal(MenuState.Options, menu.State);
			// Escape during the flight into Credits goes back to the options screen.
			game.Run("tap CreditsButton", "wait 0.5", "key Escape");
			Assert.Equal(MenuState.Options, menu.State);
			// The camera position is checked as well, so Escape has to bring the camera back, not
			// only the state.
			Assert.Equal(new Vector3(20f, 1f, -10f), menu.menuCamera.transform.position);
			game.Run("tap CreditsButton", "wait 3");
			Assert.Equal(MenuState.Credits, menu.State);
			Assert.Contains("text: Made by its developers", game.Output);
			game.Run("tap BackButton", "wait 1.4");
			Assert.Equal(MenuState.Options, menu.State);
			game.Run("key Escape", "wait 1.4");
			Assert.Equal(MenuState.Main, menu.State);

			game.Run("tap HighScoresButton", "wait 3");
			Assert.Equal(MenuState.HighScores, menu.State);
			Assert.Contains("text: 1. 4321", game.Output);
			game.Run("tap BackButton", "wait 1.4", "tap HelpButton", "wait 1.4");
			Assert.Equal(MenuState.Help, menu.State);
			Assert.True(menu.helpScreen.activeSelf);
			game.Run("key Escape", "wait 1.4");
			Assert.Equal(MenuState.Main, menu.State);

			// Escape on the main menu quits, and the host records it.
			game.Run("key Escape");
			Assert.True(game.Host.Quit);
		}

		[Fact]
		public void SlidersSetTheVolumesAndBackOrEscapeSavesThem()
		{
			string prefs = SavedPrefs(0.9f, 0, 0);
			TestGame game = new TestGame(prefs).Run("tap OptionsButton", "wait 1.4");
			// Stereo is not supported on this host, so the 3D button is hidden.
			Assert.False(MainMenu.Instance.btn3d.activeSelf);
			// Each drag runs from one point to another over 0.3 seconds. x 0 and x 800 are the
			// screen's two edges, so the volumes stop at 0 and 1.
			game.Run("drag MusicSlider 400 300 0 300 0.3", "drag SfxSlider 400 200 800 200 0.3");
			Assert.Equal(0f, Settings.Instance.musicVolume);
			Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
			Assert.Equal(1f, Settings.Instance.sfxVolume);
			game.Run("tap BackOptionsButton", "wait 1.4");

			// A new game on the same file reads the saved 0, and the slider starts at -0.6, which
			// is -0.6 + 1.4 * 0.
			game = new TestGame(prefs);
			Assert.Equal(0f, Settings.Instance.musicVolume);
			Assert.Equal(-0.6f, GameObject.Find("MusicSlider").transform.localPosition.x, 4);

			// Escape saves just as the back button does, so the next game reads a music volume of
			// 1.
			game.Run("tap OptionsButton", "wait 1.4", "drag MusicSlider 400 300 800 300 0.3", "key Escape");
			new TestGame(prefs);
			Assert.Equal(1f, Settings.Instance.musicVolume);
		}

		[Fact]
		public void FirstWorldStartsThroughThePortalAndLockedWorldsDoNot()
		{
			TestGame game = new TestGame(SavedPrefs(0.9f, 1, 0)).Run("tap PlayButton", "wait 2.1");
			// A world past the first asks the store, which answers unpaid.
			game.Run("tap World2Play", "wait 3");
			Assert.Contains("store: fullgame not purchased", game.Output);
			Assert.Equal(GameState.MainMenu, GameManager.Instance.State);
			game.Run("tap World3Play", "wait 3");
			Assert.Equal(GameState.MainMenu, GameManager.Instance.State);

			// The portal sound plays within the first second, and PlayGame is reached only after a
			// further 1.1 seconds.
			game.Run("tap World1Play", "wait 1");
			Assert.Contains("sound: EnterPortal", game.Output);
			game.Run("wait 1.1");
			Assert.Equal(GameState.PlayGame, GameManager.Instance.State);
			// worldNo counts from 0, so World1Play starts world 0.
			Assert.Equal(0, game.Gameplay.worldNo);
			Assert.NotNull(WorldManager.Instance.CurrentWorld);
		}
	}
}
