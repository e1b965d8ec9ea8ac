/*
 * Drives whole games through TestGame's scripted keys, taps, drags and waits, then checks play
 * state, shape coordinates, grid slots and the printed text and sound lines. Each test builds a
 * fresh TestGame and reaches the singletons it exposes, or others such as Hud and Settings,
 * directly. FinishWorld repeats DropFilled until the play state leaves PlayGame, which the
 * world-end tests use to reach the end of a world. Tests that force an outcome settle blocks or
 * rewrite private fields instead of playing it out.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Jobs 5 to 8: play, rows, levels and worlds, and the end of a game.</summary>
	public class PlayTests
	{
		[Fact]
		public void VesselDropsCountdownRunsAndShapesFallMoveAndTurnTheView()
		{
			// Alpha1 picks the first world; after 2.5 seconds the vessel has dropped and the
			// countdown waits for a tap.
			TestGame game = new TestGame().Run("key Alpha1", "wait 2.5");
			Assert.Equal(0.07f, game.Grids.transform.position.y, 3);
			Assert.Equal(PlayState.Countdown, game.Gameplay.State);
			// A tap aimed at no named button ends the countdown and starts play.
			game.Run("tap -");
			Assert.Equal(PlayState.PlayGame, game.Gameplay.State);
			game.WaitFor(() => game.Shape != null);
			Shape shape = game.Shape;
			Assert.NotEqual(4, shape.type);
			Assert.NotEqual(5, shape.type);
			// The bag deals the other six types before any type comes again.
			HashSet<int> bag = new HashSet<int> { shape.type };
			// GetFromShapesQueue takes six more types; with the first shape's type, a set of seven
			// means no type repeated among the first seven.
			for (int i = 0; i < 6; i++)
			{
				bag.Add(ShapeManager.Instance.GetFromShapesQueue());
			}
			Assert.Equal(7, bag.Count);

			float y = shape.slotCoord.y;
			// One second of falling must lower the shape's slot row.
			game.Run("wait 1");
			Assert.True(shape.slotCoord.y < y);
			float x = shape.slotCoord.x;
			game.Run("key RightArrow");
			Assert.Equal(x + 1, shape.slotCoord.x);
			int[,] mask = shape.bitmask;
			game.Run("key Z");
			Assert.NotSame(mask, shape.bitmask); // turned (the O shape looks the same)
			// Holding down switches the shape to Boosting, and releasing returns it to Dropping.
			game.Run("hold DownArrow");
			Assert.Equal(ShapeState.Boosting, shape.State);
			game.Run("release DownArrow");
			Assert.Equal(ShapeState.Dropping, shape.State);

			// Round the corner onto grid 1: the view turns to it, then follows the shape.
			while (shape.grid.gridNo == 0)
			{
				// Each right press moves one column, until the shape crosses the shared edge onto
				// grid 1.
				game.Run("key RightArrow");
			}
			// The 1.5 second wait lets the view turn; the yaw band 235 to 305 is 270 degrees with
			// 35 degrees either side.
			game.Run("wait 1.5");
			Assert.Equal(1, game.Grids.CurrentGrid.gridNo);
			float angle = game.Grids.player.lookAtTarget.rotation.eulerAngles.y;
			Assert.InRange(angle, 235f, 305f);
			// UpArrow drops the shape at once, so it must be at rest straight after.
			game.Run("key UpArrow");
			Assert.Equal(ShapeState.AtRest, shape.State);

			// Period turns the view one grid on, to grid 2, whose yaw band centres on 180 degrees;
			// Comma turns it back.
			game.Run("wait 1", "key Period", "wait 1.1");
			Assert.Equal(2, game.Grids.CurrentGrid.gridNo);
			Assert.InRange(game.Grids.player.lookAtTarget.rotation.eulerAngles.y, 135f, 225f);
			game.Run("key Comma");
			Assert.Equal(1, game.Grids.CurrentGrid.gridNo);
		}

		[Fact]
		public void SidewaysDragMovesByItsLengthTapsTurnAndAFlickDrops()
		{
			TestGame game = new TestGame().Play();
			Shape shape = game.Shape;
			float x = shape.slotCoord.x;
			// 100 pixels at 160 dpi is 1.59 cm: two steps of 0.7 cm.
			game.Run("drag - 400 300 300 300 0.2");
			Assert.Equal(x - 2, shape.slotCoord.x);
			int[,] mask = shape.bitmask;
			game.Run("tap - 100 240");
			Assert.NotSame(mask, shape.bitmask);
			// A tap on the pause button does not turn the shape.
			mask = shape.bitmask;
			game.Run("tap PauseButton 100 240");
			Assert.Same(mask, shape.bitmask);
			game.Run("wait 0.6", "tap ResumeButton", "drag - 400 300 400 150 0.1");
			Assert.Equal(ShapeState.AtRest, shape.State);
			Assert.Equal(ShapeState.InstantDrop, shape.LastState);
		}

		[Fact]
		public void FullRowClearsWithItsCornerAndTheBlocksAboveDrop()
		{
			TestGame game = new TestGame().Play();
			// With the target raised to 99, clearing rows cannot complete the level and add a
			// level-up bonus to the score.
			game.Gameplay.RowsToComplete = 99;
			Shape shape = game.Shape;
			// Mask rows count downward from restCoord.y, so the top block lands at restCoord.y
			// minus its mask row; e.g. restCoord.y 5 and top mask row 1 give row 4.
			int top = (int)shape.restCoord.y - ShapeBitmask.Instance.GetTopBlockRow(shape.bitmask);
			game.FillUnderShape();
			// A block one row above the top landed row must fall by exactly the number of rows
			// cleared.
			Block above = TestGame.Settle(shape.grid, 0, top + 1);
			Grid left = game.Grids.GetGrid(shape.grid, GridDirection.Left);
			// Column 9 of the left-hand grid and column 0 of this grid are one shared slot, so
			// both hold the same Block.
			Block corner = left.GetSlot(9, top);
			Assert.Same(corner, shape.grid.GetSlot(0, top));
			game.Run("key UpArrow", "wait 1");

			int rows = game.Gameplay.rowsCompleted;
			Assert.InRange(rows, 1, 4);
			// Points for clearing 1 to 4 rows at once; e.g. two rows score 100 and rowsLeft
			// becomes 4 - 2 = 2.
			int[] plain = { 50, 100, 300, 800 };
			Assert.Equal(plain[rows - 1], game.Gameplay.score);
			Assert.Equal(4 - rows, game.Gameplay.rowsLeft);
			Assert.Contains("text: +" + plain[rows - 1], game.Output);
			Assert.Contains("sound: ClearRow", game.Output);
			Assert.False(corner.gameObject.activeSelf);
			// The block from above moves down in both grids that share the column; e.g. with top 6
			// and two rows cleared it goes from row 7 to row 5.
			Assert.Same(above, shape.grid.GetSlot(0, top + 1 - rows));
			Assert.Same(above, left.GetSlot(9, top + 1 - rows));
			Assert.Null(shape.grid.GetSlot(0, top + 1));
			Assert.Equal(shape.grid.GetPosition(0, top + 1 - rows), above.transform.position);

			// Popups of two sizes that overlap: the older one is hidden, then the newer one.
			Hud.Instance.BringInRowScore(5, "+3000", Vector3.zero);
			Hud.Instance.BringInRowScore(3, "+300", Vector3.zero);
			// Two seconds lets both popups go, so every entry in rowScores must end inactive.
			game.Run("wait 2");
			Assert.All(Hud.Instance.rowScores, popup => Assert.False(popup.gameObject.activeSelf));
		}

		/// <summary>
		/// Drops filled shapes while play is in PlayGame and returns the same game so calls can
		/// chain.
		/// </summary>
		private static TestGame FinishWorld(TestGame game)
		{
			while (game.Gameplay.State == PlayState.PlayGame)
			{
				game.DropFilled();
			}
			return game;
		}

		[Fact]
		public void LevelsGoUpAndTheEndOfAWorldAsksTheStoreWhichAnswersUnpaid()
		{
			TestGame game = new TestGame().Play();
			// Each DropFilled clears the rows under one shape, so the loop ends at the first
			// level-up.
			while (game.Gameplay.levelNo == 0)
			{
				game.DropFilled();
			}
			Assert.Contains("text: Level up!", game.Output);
			Assert.Equal(2.2f, game.Gameplay.ShapeSpeed, 3);
			Assert.True(game.Gameplay.score >= 1000 + 100);

			FinishWorld(game).Run("wait 7.5");
			Assert.Contains("text: Buy the full game", game.Output);
			// A tap answers the message; with no purchase recorded the store reports fullgame
			// unpaid and unlockedWorld stays at 1.
			game.Run("tap -", "wait 2");
			Assert.Contains("store: fullgame not purchased", game.Output);
			Assert.Equal(GameState.MainMenu, GameManager.Instance.State);
			Assert.Equal(1, Settings.Instance.unlockedWorld);
		}

		[Fact]
		public void WithTheFullGameBoughtTheNextWorldUnlocksAndTheLastWorldGainsLevels()
		{
			TestGame game = new TestGame();
			// Recording the purchase before play makes the store answer that the full game is
			// owned.
			AndroidBillingManager.AddPurchase("fullgame");
			FinishWorld(game.Play()).Run("wait 7.5");
			Assert.Contains("text: A new world is unlocked", game.Output);
			game.Run("tap -", "wait 2");
			Assert.Equal(1, game.Gameplay.worldNo);
			Assert.Equal(0, game.Gameplay.rowsCompleted);
			Assert.Equal("World2Music", WorldManager.Instance.CurrentWorld.musicTrack);

			// Jumping to world index 4 and restarting checks that passing two levels there leaves
			// three level entries.
			game.Gameplay.worldNo = 4;
			game.Gameplay.Restart();
			// Four seconds covers the vessel drop and countdown; the tap starts play.
			game.Run("wait 4", "tap -");
			while (game.Gameplay.levelNo < 2)
			{
				game.DropFilled();
			}
			Assert.Equal(3, WorldManager.Instance.CurrentWorld.level.Count);
			// Rows left count down the new level's five.
			Assert.Equal(5 - game.Gameplay.rowsCompleted, game.Gameplay.rowsLeft);
			Assert.Equal(PlayState.PlayGame, game.Gameplay.State);
		}

		[Fact]
		public void ShapeThatCannotSpawnEndsTheGameWithANewHighScore()
		{
			TestGame game = new TestGame().Play();
			Grid grid = game.Shape.grid;
			// Landing the first shape makes the next spawn read the replaced queue.
			game.Run("key UpArrow");
			// Only O shapes come next. O is created at origin 3, so its cells in column 4 conflict.
			typeof(ShapeManager).GetField("shapesQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ShapeManager.Instance, new System.Collections.Generic.List<int> { 3 });
			for (int y = 19; y <= 22; y++)
			{
				for (int x = 1; x <= 4; x++)
				{
					TestGame.Settle(grid, x, y);
				}
			}
			// A set score makes the end screen's figure and the stored high score checkable.
			game.Gameplay.score = 777;
			game.Run("wait 3");
			Assert.Equal(PlayState.WaitForTap, game.Gameplay.State);
			Assert.Contains("text: Your score 777", game.Output);
			Assert.Contains("text: You have a new high score!", game.Output);
			// The tap after game over stores the score first in the table and under the
			// PlayerPrefs key highScore1, then returns to world select.
			game.Run("tap -", "wait 1");
			Assert.Equal(777, Settings.Instance.highScores[0]);
			Assert.Equal(777, PlayerPrefs.GetInt("highScore1"));
			Assert.Equal(GameState.MainMenu, GameManager.Instance.State);
			Assert.Equal(MenuState.WorldSelect, MainMenu.Instance.State);
			Assert.Equal(new Vector3(-20f, 1f, -10f), MainMenu.Instance.menuCamera.transform.position);
		}

		[Fact]
		public void ShapeRestingAboveTheTopRowEndsTheGame()
		{
			TestGame game = new TestGame().Play();
			// Every column but the last is filled in each row up to TopRow, so no row is full to
			// clear and the next shape stops above the top row.
			for (int y = 0; y <= Grid.TopRow; y++)
			{
				for (int x = 0; x < Grid.MaxSlotsX - 1; x++)
				{
					TestGame.Settle(game.Shape.grid, x, y);
				}
			}
			game.Run("hold DownArrow");
			// WaitFor fails after 20 seconds if play never leaves PlayGame.
			game.WaitFor(() => game.Gameplay.State != PlayState.PlayGame);
			Assert.True(game.Shape.HasStoppedAboveTopRow());
			game.Run("wait 0.5");
			Assert.Contains("text: Game over", game.Output);
		}
	}
}
