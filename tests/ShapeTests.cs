using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The falling shapes: their masks, moves, crossing grids, resting and boosting.</summary>
	public class ShapeTests
	{
		[Fact]
		public void MasksAreFreshCopiesWithTheirRowsAndColumns()
		{
			ShapeBitmask masks = ShapeBitmask.Instance;
			int[,] t = masks.GetBitmask(6, 1); // T turned: .#.. / .##. / .#..
			Assert.Equal(new int[,] { { 0, 1, 0, 0 }, { 0, 1, 1, 0 }, { 0, 1, 0, 0 }, { 0, 0, 0, 0 } }, t);
			Assert.Equal(0, masks.GetTopBlockRow(t));
			Assert.Equal(2, masks.GetBottomBlockRow(t));
			Assert.Equal(1, masks.GetLeftBlockColumn(t));
			Assert.Equal(2, masks.GetRightBlockColumn(t));
			t[0, 1] = 0;
			Assert.Equal(1, masks.GetBitmask(6, 1)[0, 1]);
			for (int type = 0; type < 7; type++)
			{
				for (int r = 0; r < 4; r++)
				{
					int cells = 0;
					foreach (int c in masks.GetBitmask(type, r))
					{
						cells += c;
					}
					Assert.Equal(4, cells);
				}
			}
		}

		[Fact]
		public void MoveIsRefusedBySettledBlockAndPastEdgeGoesOntoNextGrid()
		{
			TestGame game = new TestGame().Play();
			Shape shape = game.Shape;
			Grid grid = shape.grid;
			int x = (int)shape.slotCoord.x;
			int y = (int)shape.slotCoord.y;
			int left = ShapeBitmask.Instance.GetLeftBlockColumn(shape.bitmask);
			int bottom = ShapeBitmask.Instance.GetBottomBlockRow(shape.bitmask);
			int row = 0;
			while (shape.bitmask[bottom, row] == 0)
			{
				row++;
			}
			// A block just left of the bottom-left cell.
			TestGame.Settle(grid, x + row - 1, y - bottom);
			shape.MoveShape(-1, 0);
			Assert.Equal(x, (int)shape.slotCoord.x);
			grid.EmptySlot(x + row - 1, y - bottom);

			// Pushed right past the edge column it goes on at the right-hand grid's shared column.
			for (int i = 0; i < Grid.MaxSlotsX && shape.grid == grid; i++)
			{
				shape.MoveShape(1, 0);
			}
			Assert.Equal(1, shape.grid.gridNo);
			Assert.Same(shape.grid, game.Grids.CurrentGrid);
			Assert.Equal(-left, (int)shape.slotCoord.x);
			Assert.Equal(shape.grid.GetPosition(-left, y), shape.transform.position);
			// And back again past its left edge.
			shape.MoveShape(-1, 0);
			Assert.Equal(0, shape.grid.gridNo);
		}

		[Fact]
		public void RestingShapeFillsItsSlotsIncludingTheSharedEdgeColumn()
		{
			TestGame game = new TestGame().Play();
			Shape shape = game.Shape;
			while (shape.grid.gridNo == 0)
			{
				shape.MoveShape(-1, 0);
			}
			// Now on grid 3, its right-most block in the shared column 9, which is grid 0's column 0.
			int right = ShapeBitmask.Instance.GetRightBlockColumn(shape.bitmask);
			Assert.Equal(Grid.MaxSlotsX - 1, (int)shape.slotCoord.x + right);
			game.Run("key UpArrow");
			Assert.Equal(ShapeState.AtRest, shape.State);
			Assert.Equal(ShapeState.InstantDrop, shape.LastState);
			Assert.Null(ShapeManager.Instance.GhostShape);
			Assert.Contains("sound: ShapeStop", game.Output);
			int filled = 0;
			for (int y = 0; y < 4; y++)
			{
				if (game.Grids.grids[3].GetSlot(9, y) != null)
				{
					filled++;
					Assert.Same(game.Grids.grids[3].GetSlot(9, y), game.Grids.grids[0].GetSlot(0, y));
				}
			}
			Assert.True(filled > 0);
			Assert.False(shape.HasStoppedAboveTopRow());
		}

		[Fact]
		public void BoostedLandingScoresMore()
		{
			TestGame game = new TestGame().Play();
			game.Gameplay.RowsToComplete = 99; // no level-up bonus
			game.Run("hold DownArrow");
			Assert.Equal(ShapeState.Boosting, game.Shape.State);
			// One slot above its resting place, the rows it lands on are filled.
			game.WaitFor(() => game.Shape.slotCoord.y == game.Shape.restCoord.y + 1);
			game.FillUnderShape();
			game.WaitFor(() => game.Gameplay.score > 0);
			Assert.Equal(ShapeState.Boosting, game.Shape.LastState);
			int rows = game.Gameplay.rowsCompleted;
			Assert.True(rows > 0);
			int[] plain = { 50, 100, 300, 800 };
			Assert.Equal((int)(plain[rows - 1] * 1.2f), game.Gameplay.score);
		}
	}
}
