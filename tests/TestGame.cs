using System;
using System.IO;
using Example;
using PathologicalGames;
using UnityEngine;
using Xunit;

// The engine stand-in, the singletons and Settings are static, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The example's host on a fresh store and a PlayerPrefs file of its own, with what it printed.
	/// </summary>
	public class TestGame
	{
		public readonly Host Host;
		private readonly StringWriter output = new StringWriter();

		public TestGame(string prefs = null, Action configure = null, bool newInstall = true)
		{
			PlayerPrefs.FilePath = prefs ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs.json");
			if (newInstall)
			{
				AndroidBillingManager.Reset();
			}
			Console.SetOut(output);
			Host = new Host(configure);
		}

		public string Output { get { return output.ToString(); } }
		public Gameplay Gameplay { get { return Gameplay.Instance; } }
		public GridManager Grids { get { return GridManager.Instance; } }
		public Shape Shape { get { return ShapeManager.Instance.CurrentShape; } }

		public TestGame Run(params string[] commands)
		{
			foreach (string c in commands)
			{
				Host.Execute(c);
			}
			return this;
		}

		/// <summary>Starts the first world by its key and plays until the first shape falls.</summary>
		public TestGame Play(string key = "Alpha1")
		{
			Run("key " + key, "wait 5", "tap -");
			WaitFor(() => Shape != null);
			return this;
		}

		public void WaitFor(Func<bool> condition, float seconds = 20f)
		{
			for (float t = 0f; !condition(); t += Host.Step)
			{
				Assert.True(t < seconds, "timed out");
				Engine.Frame(Host.Step);
			}
		}

		/// <summary>Waits for a falling shape, fills the rows it will land on and drops it.</summary>
		public TestGame DropFilled()
		{
			WaitFor(() => Shape != null && Shape.State == ShapeState.Dropping);
			FillUnderShape();
			return Run("key UpArrow", "wait 1");
		}

		/// <summary>Puts a settled block from the pool into a grid slot.</summary>
		public static Block Settle(Grid grid, int x, int y)
		{
			GameObject prefab = ShapeManager.Instance.GetBlockPrefab((int)BlockType.Grey);
			Block block = PoolManager.Pools["Blocks"].Spawn(prefab.transform).GetComponent<Block>();
			block.Initialise(null, 0, 0);
			block.transform.position = grid.GetPosition(x, y);
			grid.SetSlot(block, x, y);
			return block;
		}

		/// <summary>Fills the rows where the falling shape will land, all but its own cells.</summary>
		public void FillUnderShape()
		{
			Shape s = Shape;
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					if (s.bitmask[i, j] == 0)
					{
						continue;
					}
					int y = (int)s.restCoord.y - i;
					for (int x = 0; x < Grid.MaxSlotsX; x++)
					{
						if (s.grid.IsSlotEmpty(x, y) && !Host.Covers(s.bitmask, s.restCoord, x, y))
						{
							Settle(s.grid, x, y);
						}
					}
				}
			}
		}
	}
}
