using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Does Unity's part for the game: loads its scene, runs the frames at a fixed step and turns
	/// typed commands into the player's keys, taps and drags.
	/// </summary>
	public class Host
	{
		public const float Step = 1f / 30f;

		/// <summary>
		/// Loads the game scene and runs its first frame, which brings up the main menu. A test may
		/// change the scene's values before it wakes.
		/// </summary>
		public Host(Action configure = null)
		{
			Engine.Reset();
			Engine.LoadScene(() => {
				GameScene.Build();
				if (configure != null)
				{
					configure();
				}
			});
			Engine.Frame(Step);
		}

		public bool Quit { get { return Engine.QuitRequested; } }

		public void Wait(float seconds)
		{
			for (float t = 0f; t < seconds - 1e-4f && !Quit; t += Step)
			{
				Engine.Frame(Step);
			}
		}

		/// <summary>Runs one command; an unknown one is reported and nothing happens.</summary>
		public void Execute(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
			{
				return;
			}
			try
			{
				switch (w[0])
				{
					case "wait": Wait(Number(w[1])); break;
					case "key": Engine.PressKey(Key(w[1])); Engine.Frame(Step); Engine.ReleaseKey(Key(w[1])); Engine.Frame(Step); break;
					case "hold": Engine.PressKey(Key(w[1])); Engine.Frame(Step); break;
					case "release": Engine.ReleaseKey(Key(w[1])); Engine.Frame(Step); break;
					case "tap": Tap(w[1], w.Length > 3 ? new Vector2(Number(w[2]), Number(w[3])) : Centre); break;
					case "drag":
						Drag(w[1], new Vector2(Number(w[2]), Number(w[3])), new Vector2(Number(w[4]), Number(w[5])), Number(w[6]));
						break;
					case "background":
						Engine.Broadcast("OnApplicationPause", true);
						Engine.Broadcast("OnApplicationFocus", false);
						break;
					case "foreground":
						Engine.Broadcast("OnApplicationPause", false);
						Engine.Broadcast("OnApplicationFocus", true);
						Engine.Frame(Step);
						break;
					case "show": Console.Write(Show()); break;
					case "quit": Application.Quit(); break;
					default: Console.WriteLine("unknown command: " + w[0]); break;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
			{
				Console.WriteLine("usage: wait S | key K | hold K | release K | tap NAME [X Y] | drag NAME X1 Y1 X2 Y2 S"
				                  + " | background | foreground | show | quit");
			}
		}

		private static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		private static KeyCode Key(string name) { return Enum.Parse<KeyCode>(name, true); }

		private static Vector2 Centre { get { return new Vector2(Screen.width / 2f, Screen.height / 2f); } }

		// "-" taps nothing in particular; a name taps that object, if it is on screen.
		private static bool Select(string name, out GameObject selection)
		{
			selection = name == "-" ? null : GameObject.Find(name);
			if (name != "-" && selection == null)
			{
				Console.WriteLine("nothing named " + name + " is on screen");
				return false;
			}
			return true;
		}

		public void Tap(string name, Vector2 position)
		{
			GameObject selection;
			if (Select(name, out selection))
			{
				Engine.Broadcast("OnTap", new TapGesture { Selection = selection, Position = position });
				Engine.Frame(Step);
			}
		}

		/// <summary>A drag sent as OnDrag on each frame it lasts: Started, moves, then Ended.</summary>
		public void Drag(string name, Vector2 from, Vector2 to, float seconds)
		{
			GameObject selection;
			if (!Select(name, out selection))
			{
				return;
			}
			int frames = Math.Max(2, (int)Math.Round(seconds / Step));
			Vector2 last = from;
			for (int i = 1; i <= frames + 1; i++)
			{
				Vector2 pos = i > frames ? to : from + (to - from) * ((float)i / frames);
				DragGesture gesture = new DragGesture {
					Selection = selection,
					Position = pos,
					DeltaMove = pos - last,
					TotalMove = pos - from,
					ElapsedTime = i * Step,
					Phase = i == 1 ? ContinuousGesturePhase.Started : (i > frames ? ContinuousGesturePhase.Ended : ContinuousGesturePhase.Updated),
					State = i == 1 ? GestureRecognitionState.Started : (i > frames ? GestureRecognitionState.Ended : GestureRecognitionState.InProgress)
				};
				last = pos;
				Engine.Broadcast("OnDrag", gesture);
				Engine.Frame(Step);
			}
		}

		/// <summary>The screen as text: what is up, the score and the four grids.</summary>
		public string Show()
		{
			GameManager gameManager = GameManager.Instance;
			Gameplay gameplay = Gameplay.Instance;
			StringBuilder sb = new StringBuilder();
			if (gameManager.TrialPeriodEnded)
			{
				sb.AppendLine("screen: trial ended");
				return sb.ToString();
			}
			switch (gameManager.State)
			{
				case GameState.StartMenu:
				case GameState.MainMenu:
					sb.AppendLine("screen: menu " + MainMenu.Instance.State);
					return sb.ToString();
				case GameState.Pause:
					sb.AppendLine("screen: options (game paused)");
					return sb.ToString();
			}
			World world = WorldManager.Instance.CurrentWorld;
			sb.AppendLine("screen: game " + gameplay.State + ", world " + (gameplay.worldNo + 1)
			              + (world != null ? " " + WorldManager.Instance.worlds[gameplay.worldNo].name : ""));
			sb.AppendLine("score " + gameplay.score + "  level " + (gameplay.levelNo + 1) + "  rows left " + gameplay.rowsLeft);
			// Grid g stands at -90 g degrees round the vessel; the view faces the one nearest its turn.
			float turn = gameplay.player.lookAtTarget.rotation.eulerAngles.y;
			sb.AppendLine("view faces grid " + ((int)Math.Round(-turn / 90f) % 4 + 4) % 4);
			sb.Append(ShowGrids());
			return sb.ToString();
		}

		// Settled blocks #, the falling shape @ and its ghost +, rows from the spawn row down.
		private static string ShowGrids()
		{
			GridManager gridManager = GridManager.Instance;
			ShapeManager shapeManager = ShapeManager.Instance;
			Shape shape = shapeManager.CurrentShape;
			bool falling = shape != null && shape.State != ShapeState.AtRest && shape.bitmask != null;
			StringBuilder sb = new StringBuilder();
			for (int g = 0; g < gridManager.grids.Length; g++)
			{
				sb.Append((gridManager.grids[g] == gridManager.CurrentGrid ? "*grid " : " grid ") + g + "    ");
			}
			sb.AppendLine();
			for (int y = Grid.StartY; y >= 0; y--)
			{
				foreach (Grid grid in gridManager.grids)
				{
					sb.Append(' ');
					for (int x = 0; x < Grid.MaxSlotsX; x++)
					{
						char c = grid.GetSlot(x, y) != null ? '#' : '.';
						if (falling && shape.grid == grid)
						{
							if (Covers(shape.bitmask, shape.slotCoord, x, y))
							{
								c = '@';
							}
							else if (c == '.' && shapeManager.GhostShape != null && Covers(shape.bitmask, shape.restCoord, x, y))
							{
								c = '+';
							}
						}
						sb.Append(c);
					}
					sb.Append(' ');
				}
				sb.AppendLine(y == Grid.TopRow ? " <- top row" : "");
			}
			return sb.ToString();
		}

		/// <summary>Whether a mask with its top-left cell at a slot covers slot (x, y).</summary>
		public static bool Covers(int[,] mask, Vector2 at, int x, int y)
		{
			int i = (int)at.y - y;
			int j = x - (int)at.x;
			return i >= 0 && i < 4 && j >= 0 && j < 4 && mask[i, j] != 0;
		}
	}
}
