/*
 * Plays sessions through TestGame to check the pause menu and its confirmations, saving on
 * background and resuming on the next start, an ended trial, and stereo on the menu camera.
 * Scripted taps name the buttons they hit, and the waits between taps give each menu time to
 * appear. The resume test shares one PlayerPrefs file between two TestGame instances, the second
 * made with newInstall false so the store's purchases are not reset.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Jobs 9 to 12: pause, save and resume, the trial and stereo.</summary>
	public class SessionTests
	{
		[Fact]
		public void PauseResumesAsksBeforeRestartOrExitAndOpensOptions()
		{
			TestGame game = new TestGame().Play();
			Shape shape = game.Shape;
			// Pausing play also pauses the falling shape.
			game.Run("tap PauseButton");
			Assert.Equal(PlayState.Paused, game.Gameplay.State);
			Assert.Equal(ShapeState.Paused, shape.State);
			int[,] mask = shape.bitmask;
			game.Run("wait 0.6", "tap ResumeButton");
			Assert.Equal(PlayState.PlayGame, game.Gameplay.State);
			Assert.Equal(ShapeState.Dropping, shape.State);
			// The tap that resumes does not turn the shape.
			Assert.Same(mask, shape.bitmask);

			// Restart from the pause menu asks first, and No returns to play.
			game.Run("key Escape", "wait 0.6", "tap RestartButton", "wait 1");
			Assert.Equal(PlayState.WaitForConfirmation, game.Gameplay.State);
			Assert.Contains("text: Are you sure you want to restart?", game.Output);
			game.Run("tap No", "wait 0.5");
			Assert.Equal(PlayState.PlayGame, game.Gameplay.State);

			// Options from the pause menu, and back to it.
			game.Run("key Escape", "wait 0.6", "tap PauseOptionsButton", "wait 1");
			Assert.Equal(GameState.Pause, GameManager.Instance.State);
			Assert.Equal(MenuState.Options, MainMenu.Instance.State);
			game.Run("tap BackOptionsButton", "wait 1");
			Assert.Equal(GameState.PlayGame, GameManager.Instance.State);
			Assert.Equal(PlayState.Paused, game.Gameplay.State);
			Assert.True(PauseMenu.Instance.pauseMenu.activeSelf);

			// A non-zero score shows that confirming the restart resets it; play starts again at
			// the vessel drop.
			game.Gameplay.score = 50;
			game.Run("tap RestartButton", "wait 1", "tap Yes", "wait 1.5");
			Assert.Equal(0, game.Gameplay.score);
			Assert.Equal(PlayState.HandleVesselDrop, game.Gameplay.State);

			// After the restart the countdown is tapped away, then Exit confirmed with Yes returns
			// to the main menu.
			game.Run("wait 3", "tap -", "key Escape", "wait 0.6", "tap ExitButton", "wait 1", "tap Yes", "wait 1.5");
			Assert.Equal(GameState.MainMenu, GameManager.Instance.State);
		}

		[Fact]
		public void BackgroundSavesTheGameAndTheNextStartResumesIt()
		{
			string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs.json");
			// DropFilled clears rows, then UpArrow lands the next shape, so the score is above
			// zero and settled blocks remain to compare.
			TestGame game = new TestGame(prefs).Play().DropFilled();
			Shape landed = game.Shape;
			game.Run("key UpArrow");
			game.WaitFor(() => game.Shape != landed && game.Shape != null);
			int score = game.Gameplay.score;
			Assert.True(score > 0);
			Grid grid = landed.grid;
			// Records which slots are filled so the resumed grid can be checked slot by slot.
			bool[,] filled = new bool[Grid.MaxSlotsX, Grid.MaxSlotsY];
			for (int x = 0; x < Grid.MaxSlotsX; x++)
			{
				for (int y = 0; y < Grid.MaxSlotsY; y++)
				{
					filled[x, y] = grid.GetSlot(x, y) != null;
				}
			}
			// Going to the background saves the game into the shared prefs file.
			game.Run("background");

			// The second game reuses the prefs file and keeps store purchases; after 2.5 seconds
			// it must already be back in play.
			TestGame next = new TestGame(prefs, null, false).Run("wait 2.5");
			Assert.Equal(GameState.PlayGame, GameManager.Instance.State);
			Assert.Equal(score, next.Gameplay.score);
			Assert.Equal(game.Gameplay.rowsCompleted, next.Gameplay.rowsCompleted);
			Grid loaded = next.Grids.grids[grid.gridNo];
			for (int x = 0; x < Grid.MaxSlotsX; x++)
			{
				for (int y = 0; y < Grid.MaxSlotsY; y++)
				{
					Assert.Equal(filled[x, y], loaded.GetSlot(x, y) != null);
				}
			}
			// Once resumed, the in-progress flag is back at 0.
			Assert.Equal(0, Settings.Instance.inProgress);
		}

		[Fact]
		public void EndedTrialShowsAndATapQuits()
		{
			// The configure callback runs as the host is built and turns on the trial with a fixed
			// end date, which TrialPeriodEnded must report as ended.
			TestGame game = new TestGame(null, () => {
				GameManager manager = (GameManager)UnityEngine.Object.FindObjectOfType(typeof(GameManager));
				manager.enableTrialPeriod = true;
				manager.trialEndDate = "2020.01.01";
			}).Run("wait 1");
			Assert.True(GameManager.Instance.TrialPeriodEnded);
			Assert.Contains("text: 2020.01.01", game.Output);
			Assert.Contains("text: Your trial period has ended", game.Output);
			Assert.StartsWith("screen: trial ended", game.Host.Show());
			// A tap on PlayButton while the trial screen shows quits the host.
			game.Run("tap PlayButton");
			Assert.True(game.Host.Quit);
			// The quit writes PlayerPrefs, and the stored date with them.
			Assert.Contains(DateTime.Now.ToString("yyyy.MM.dd"), File.ReadAllText(PlayerPrefs.FilePath));
		}

		[Fact]
		public void StereoPutsTheStandardRendererOnTheCamerasAndTakesItAway()
		{
			new TestGame();
			Camera menuCamera = MainMenu.Instance.menuCamera;
			// Stereo takes effect after a frame; the renderer's mesh has four vertices for each of
			// half the screen's rows.
			GameManager.Instance.EnableStereo(true);
			Engine.Frame(Example.Host.Step);
			Standard3D renderer = menuCamera.GetComponent<Standard3D>();
			Assert.NotNull(renderer);
			Mesh mesh = (Mesh)typeof(Standard3D).GetField("mesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
			Assert.Equal(Screen.height / 2 * 4, mesh.vertices.Length);
			float wFact = (float)typeof(Interface3D).GetField("wFact", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
			Assert.NotEqual(0f, wFact);

			// Turning stereo off and running a frame takes the renderer away.
			GameManager.Instance.EnableStereo(false);
			Engine.Frame(Example.Host.Step);
			Assert.Null(menuCamera.GetComponent<Interface3D>());
		}
	}
}
