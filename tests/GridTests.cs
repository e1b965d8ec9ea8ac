/*
 * Checks the grid rules directly rather than through play, asserting on shared slots, completed
 * rows, saves, row drops and scores. TestGame.Settle puts a block in a grid slot and returns it,
 * and GridManager.Reset empties the grids. Neighbouring grids share their edge columns, so a block
 * settled in one grid is read back from the other as the same object.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Job 13: the rules beneath play, on the example's scene.</summary>
	public class GridTests
	{
		/// <summary>
		/// Reset runs after the scene is built, so the test's blocks go into empty grids.
		/// </summary>
		private static Grid[] Grids()
		{
			new TestGame();
			GridManager.Instance.Reset();
			return GridManager.Instance.grids;
		}

		[Fact]
		public void EdgeColumnsAreSharedAndRowsCompleteAcrossThem()
		{
			Grid[] grids = Grids();
			Block right = TestGame.Settle(grids[0], 9, 4);
			// Column 9 of grid 0 is column 0 of grid 1, and column 0 of grid 0 is column 9 of grid
			// 3, so one block fills both slots.
			Assert.Same(right, grids[1].GetSlot(0, 4));
			Block left = TestGame.Settle(grids[0], 0, 4);
			Assert.Same(left, grids[3].GetSlot(9, 4));
			// Emptying from grid 0 clears the shared slot in the neighbour as well, whether by
			// position here or by block with UpdateSlot below.
			grids[0].EmptySlot(0, 4);
			Assert.Null(grids[3].GetSlot(9, 4));
			grids[0].UpdateSlot(right, SlotState.Empty);
			Assert.Null(grids[1].GetSlot(0, 4));
			// Off the grid counts as occupied, so shapes stop at the borders.
			Assert.True(grids[0].IsSlotOccupied(-1, 4));
			Assert.False(grids[0].IsValidSlot(10, 0));

			for (int x = 0; x < Grid.MaxSlotsX; x++)
			{
				TestGame.Settle(grids[2], x, 6);
			}
			// Row 6 is full in grid 2, so the call with 0 and 10 counts one completed row and
			// lists row 6; grid 1's row 6 is not full and counts none.
			Assert.Equal(1, grids[2].CheckForCompletedRows(0, 10));
			Assert.Equal(6, grids[2].CompletedRows[0]);
			Assert.Equal(0, grids[1].CheckForCompletedRows(0, 10));
		}

		[Fact]
		public void SavedGridLoadsBackWithItsTypesAndSharedColumns()
		{
			// With a shape in play, whose own blocks are left out of the save.
			Grid[] grids = new TestGame().Play().Grids.grids;
			// Column 0 of grid 1 is column 9 of grid 0, so the Red block appears in both saves, as
			// entries 0 and 9 below.
			TestGame.Settle(grids[1], 0, 0).Data.blockType = BlockType.Red;
			TestGame.Settle(grids[1], 5, 3).Data.blockType = BlockType.Yellow;
			SavedGrid[] saved = new SavedGrid[4];
			for (int g = 0; g < 4; g++)
			{
				saved[g] = grids[g].SaveGrid();
			}
			Assert.Equal((int)BlockType.Red, saved[1].blocks[0]);
			Assert.Equal((int)BlockType.Red, saved[0].blocks[9]);
			// Slot (1, 0) is empty and is saved as the value Grid.MaxSlotsX.
			Assert.Equal(Grid.MaxSlotsX, saved[1].blocks[1]);

			GridManager.Instance.Reset();
			Assert.Null(grids[1].GetSlot(5, 3));
			for (int g = 0; g < 4; g++)
			{
				grids[g].LoadGrid(saved[g]);
			}
			Assert.Equal(BlockType.Yellow, grids[1].GetSlot(5, 3).Data.blockType);
			Assert.Equal(BlockType.Red, grids[0].GetSlot(9, 0).Data.blockType);
			// Loading restores the shared column, so both grids hold the one Red block rather than
			// two copies.
			Assert.Same(grids[0].GetSlot(9, 0), grids[1].GetSlot(0, 0));
			Assert.Equal(grids[1].GetPosition(5, 3), grids[1].GetSlot(5, 3).transform.position);
		}

		[Fact]
		public void RowsAboveEachClearedRowDropByTheRowsClearedBelowThem()
		{
			Grid[] grids = Grids();
			foreach (int row in new[] { 3, 7 })
			{
				for (int x = 0; x < Grid.MaxSlotsX; x++)
				{
					TestGame.Settle(grids[0], x, row);
				}
			}
			// Worked case: rows 3 and 7 clear. The block at (2, 5) has one cleared row below it
			// and drops to row 4; the block at (2, 9) has two cleared rows below it and drops to
			// row 7.
			Block middle = TestGame.Settle(grids[0], 2, 5);
			Block high = TestGame.Settle(grids[0], 2, 9);
			grids[0].CheckForCompletedRows(0, 10);
			foreach (int row in new[] { 3, 7 })
			{
				for (int x = 0; x < Grid.MaxSlotsX; x++)
				{
					grids[0].EmptySlot(x, row);
				}
			}
			GridManager.Instance.State = GridState.DropRows;
			// The blocks change slots within this one HandleGrids call; their transforms catch up
			// over time, checked after half a second below.
			GridManager.Instance.HandleGrids();
			Assert.Same(middle, grids[0].GetSlot(2, 4));
			Assert.Same(high, grids[0].GetSlot(2, 7));
			Engine.Frame(0.5f);
			GridManager.Instance.HandleGrids();
			Assert.Equal(GridState.NextShape, GridManager.Instance.State);
			Assert.Equal(grids[0].GetPosition(2, 7).y, high.transform.position.y, 4);
		}

		[Fact]
		public void ScoreGrowsWithRowsAndWorld()
		{
			new TestGame();
			Scoring scoring = Scoring.Instance;
			Gameplay.Instance.worldNo = 2;
			Assert.Equal(900, scoring.IncreaseByRowsCompleted(3));
			Assert.Equal(6400 * 3, scoring.IncreaseByRowsCompleted(8));
			Assert.Equal(0, scoring.IncreaseByRowsCompleted(9));
			Assert.Equal(0, scoring.IncreaseByRowsCompleted(0));
			Assert.Equal(3000, scoring.IncreaseByLevelUpBonus());
			Assert.Equal(12000, scoring.IncreaseByWorldUnlockedBonus());
		}

		[Fact]
		public void ToastShowsItsText()
		{
			// Console output goes to a StringWriter so that the toast's printed line, "toast: "
			// followed by its text, can be read back.
			System.IO.StringWriter output = new System.IO.StringWriter();
			System.Console.SetOut(output);
			AndroidToast.ShowToastNotification("Game saved");
			Assert.Contains("toast: Game saved", output.ToString());
		}
	}
}
