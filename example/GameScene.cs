/*
 * Builds the game's object hierarchy in code. It makes an inactive prefab root, audio categories,
 * spawn pools, the camera rig with its Player, the managers, the vessel with four grids, the
 * menus, the HUD, the pause menu and the camera paths. Build is the entry point. It builds the
 * main menu before the HUD, because the HUD reuses the menu's HighScores object. World scenes are
 * not built here at once: Build registers one factory per world with Engine.RegisterScene, and
 * each factory calls BuildWorld with its world's index when that scene loads. Several names made
 * here are the keys other code looks up, such as the "Blocks" and "Shapes" pool names that Shape
 * passes to PoolManager.Pools and the "ShapeStop" sound it plays.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Builds, in code, the scene that Unity would load: the game's objects with the values and
	/// references that the scripts read, and the world scenes that WorldManager loads by name.
	/// Blank objects stand in for the art.
	/// </summary>
	public static class GameScene
	{
		public static readonly string[] WorldNames = { "Ember", "Tide", "Grove", "Frost", "Void" };

		/// <summary>
		/// The parent is set before localPosition, so x, y and z are relative to the parent. With
		/// no parent they are a world position.
		/// </summary>
		private static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			go.transform.localPosition = new Vector3(x, y, z);
			return go;
		}

		private static T Make<T>(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f) where T : Component
		{
			return Make(name, parent, x, y, z).AddComponent<T>();
		}

		// A text that either holds until the player dismisses it or ends by itself.
		private static EffectManager Text(string name, Transform parent, string text, bool hold = false, float duration = 1f)
		{
			// Every text object is an EffectManager on its own GameObject. The duration only
			// matters when hold is false.
			EffectManager effect = Make<EffectManager>(name, parent);
			effect.m_text = text;
			effect.holdUntilContinue = hold;
			effect.duration = duration;
			return effect;
		}

		private static EffectManager[] Texts(string name, Transform parent, bool hold, params string[] texts)
		{
			// Objects are numbered from 1, so Texts("Score", p, false, "Score", "0") makes Score1
			// holding "Score" and Score2 holding "0".
			EffectManager[] effects = new EffectManager[texts.Length];
			for (int i = 0; i < texts.Length; i++)
			{
				effects[i] = Text(name + (i + 1), parent, texts[i], hold);
			}
			return effects;
		}

		private static Camera MakeCamera(string name, float x, float y, float z)
		{
			// Cameras are always made at the top level with a Stereo component. A caller that
			// wants one under a parent must re-parent it afterwards.
			Camera cam = Make<Camera>(name, null, x, y, z);
			cam.gameObject.AddComponent<Stereo>();
			return cam;
		}

		private static void Path(Transform parent, string name, params Vector3[] nodes)
		{
			// The path is registered under the same name as its GameObject. Its nodes are copied
			// into a new list.
			iTweenPath path = Make<iTweenPath>(name, parent);
			path.pathName = name;
			path.nodes = new List<Vector3>(nodes);
		}

		private static SpawnPool Pool(string name, Transform prefabs, params string[] prefabNames)
		{
			// The GameObject is named "Pool" plus the name, while poolName is the bare name. Each
			// listed prefab gets a ParticleSystem, goes under the inactive prefab root and is
			// keyed by its own name. Pools called with no names, such as Blocks and Shapes, are
			// filled by the caller.
			SpawnPool pool = Make<SpawnPool>("Pool" + name);
			pool.poolName = name;
			foreach (string prefabName in prefabNames)
			{
				GameObject prefab = Make(prefabName, prefabs);
				prefab.AddComponent<ParticleSystem>();
				pool.prefabs[prefabName] = prefab.transform;
			}
			return pool;
		}

		private static AudioCategory Category(string name, float volume, params string[] ids)
		{
			// Each id becomes one AudioItem with only its Name set. The category volume applies to
			// all of them.
			AudioItem[] items = new AudioItem[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				items[i] = new AudioItem { Name = ids[i] };
			}
			return new AudioCategory { Name = name, Volume = volume, AudioItems = items };
		}

		/// <summary>Builds the game scene and registers the world scenes.</summary>
		public static void Build()
		{
			// Prefabs sit under an inactive root, so they never wake.
			GameObject prefabRoot = Make("Prefabs");
			prefabRoot.SetActive(false);

			// Audio
			List<string> music = new List<string> { "MainTheme", "MenuLoop" };
			// There are two music items per world, so five worlds give 2 + 10 = 12. "World1Music"
			// is the same string that BuildWorld stores as world 0's musicTrack.
			for (int w = 0; w < WorldNames.Length; w++)
			{
				music.Add("World" + (w + 1) + "Music");
				music.Add("World" + (w + 1) + "MusicLoop");
			}
			AudioController audio = Make<AudioController>("AudioController");
			audio.AudioCategories = new AudioCategory[] {
				Category("Music", 1f, music.ToArray()),
				Category("Sfx", 1f, "ShapeStop", "ClearRow", "ClearMultipleRows", "ClearHugeRows", "LevelUp",
				         "WorldUnlock", "EndGame", "MenuButton", "EnterPortal", "Appear")
			};

			// Pools
			ShapeManager shapeManager = Make<ShapeManager>("ShapeManager");
			// The Blocks pool starts empty and is filled by the loop below.
			SpawnPool blocks = Pool("Blocks", prefabRoot.transform);
			List<GameObject> blockPrefabs = new List<GameObject>();
			// This walks the enum from Blue up to, but not including, None, so it relies on the
			// enum order. Each prefab is named after its type, for example "BlockBlue", and
			// blockPrefabs keeps the same order.
			for (BlockType t = BlockType.Blue; t < BlockType.None; t++)
			{
				GameObject prefab = Make("Block" + t, prefabRoot.transform);
				prefab.AddComponent<Block>().Data.blockType = t;
				blocks.prefabs[prefab.name] = prefab.transform;
				blockPrefabs.Add(prefab);
			}
			shapeManager.blockPrefabs = blockPrefabs.ToArray();
			// One Shape prefab is shared by ShapeManager and the Shapes pool, under the key
			// "Shape".
			shapeManager.shapePrefab = Make("Shape", prefabRoot.transform);
			shapeManager.shapePrefab.AddComponent<Shape>();
			SpawnPool shapes = Pool("Shapes", prefabRoot.transform);
			shapes.prefabs["Shape"] = shapeManager.shapePrefab.transform;
			Pool("Particles", prefabRoot.transform, "BoostSparkle_01", "BoostSparkle_02", "BoostSparkle_03", "BoostSparkle_04",
			     "BoostSparkle_05", "BlockDisappear_01", "BlockDisappear_02", "BlockDisappear_03", "BlockDisappear_04",
			     "BlockDisappear_05", "LevelUp");
			Pool("MenuParticles", prefabRoot.transform, "HitGround", "ButtonTap");

			// The player's camera rig: the camera turns round the vessel with its look-at target.
			// It comes before Gameplay and the pause menu, so it gets a tap before they act on it.
			Transform rig = Make("CameraRig", null, 0f, 2.5f, 0f).transform;
			Camera playerCamera = MakeCamera("PlayerCamera", 0f, 3.5f, -7f);
			// Assigning transform.parent keeps the world position. The camera stays at (0, 3.5,
			// -7) in the world, and its local position under the rig at (0, 2.5, 0) becomes (0, 1,
			// -7).
			playerCamera.transform.parent = rig;
			playerCamera.gameObject.tag = "MainCamera";
			playerCamera.enabled = false;
			// The Player sits on the camera itself, and its lookAtTarget is the rig that the
			// camera is parented to.
			Player player = playerCamera.gameObject.AddComponent<Player>();
			player.playerCamera = playerCamera;
			player.lookAtTarget = rig;

			// Managers
			GameManager gameManager = Make<GameManager>("GameManager");
			Gameplay gameplay = Make<Gameplay>("Gameplay");
			gameplay.player = player;
			Make<Scoring>("Scoring");
			WorldManager worldManager = Make<WorldManager>("WorldManager");
			worldManager.worlds = new List<WorldManager.WorldSetting>();
			for (int w = 0; w < WorldNames.Length; w++)
			{
				// For example, w = 1 gives filename "World2", name "Tide" and tagLine "World 2 of
				// 5". The filename matches the scene name registered just below.
				worldManager.worlds.Add(new WorldManager.WorldSetting {
					filename = "World" + (w + 1), name = WorldNames[w], tagLine = "World " + (w + 1) + " of " + WorldNames.Length });
				// A C# for loop has one shared w. A lambda that captured w would read its final
				// value of 5 when the scene loads, so each iteration copies it into its own
				// variable.
				int worldNo = w;
				Engine.RegisterScene("World" + (w + 1), () => BuildWorld(worldNo));
			}

			// The vessel and its four grids: each grid's last column is the next grid's first.
			GridManager gridManager = Make<GridManager>("Vessel", null, 0f, 3f, 0f);
			gridManager.player = player;
			gridManager.grids = new Grid[4];
			for (int g = 0; g < 4; g++)
			{
				// Grid g turns -90 g degrees about Y, and its offset (-1, 0, -1) turns with it.
				// Grid 0 sits at (-1, 0, -1), grid 1 at (1, 0, -1), grid 2 at (1, 0, 1) and grid 3
				// at (-1, 0, 1), all local to the vessel at (0, 3, 0).
				Quaternion rot = Quaternion.Euler(0f, -90f * g, 0f);
				Grid grid = Make<Grid>("Grid" + g, gridManager.transform);
				grid.transform.localPosition = rot * new Vector3(-1f, 0f, -1f);
				grid.transform.localRotation = rot;
				gridManager.grids[g] = grid;
			}
			// Twelve view angles, 30 degrees apart; going right round the grids counts them down.
			gridManager.rotationPoints = new float[12];
			for (int i = 0; i < 12; i++)
			{
				// This gives 0, 30, and so on up to 330. Twelve steps of 30 degrees make one full
				// turn, which is three points for each of the four grids.
				gridManager.rotationPoints[i] = i * 30f;
			}

			// BuildMenu must run first, because BuildHud takes the menu it returns.
			BuildHud(BuildMenu(gameManager));
			BuildPauseMenu();

			Transform paths = Make("Paths").transform;
			// The menu camera stands at (0, 1, -10), the start of the first three paths. The paths
			// end at the options screen at x 20, the world select at x -20 and the help screen 10
			// up. The credits path starts where the options path ends.
			Path(paths, "PathToWorldSelect", new Vector3(0f, 1f, -10f), new Vector3(-10f, 1f, -12f), new Vector3(-20f, 1f, -10f));
			Path(paths, "PathToOptions", new Vector3(0f, 1f, -10f), new Vector3(10f, 1f, -12f), new Vector3(20f, 1f, -10f));
			Path(paths, "PathToHelp", new Vector3(0f, 1f, -10f), new Vector3(0f, 6f, -12f), new Vector3(0f, 11f, -10f));
			Path(paths, "PathToCredits", new Vector3(20f, 1f, -10f), new Vector3(20f, 6f, -12f), new Vector3(20f, 11f, -10f));
			for (int w = 0; w < WorldNames.Length; w++)
			{
				// The world paths are named World_00 to World_04. Path w ends just above and in
				// front of world button w, which also sits at x = -22 + w.
				float x = -22f + w;
				Path(paths, "World_0" + w, new Vector3(-20f, 1f, -10f), new Vector3(x, 1f, -8f), new Vector3(x, 1.8f, -7.3f));
			}
		}

		private static MainMenu BuildMenu(GameManager gameManager)
		{
			MainMenu menu = Make<MainMenu>("MainMenu");
			gameManager.mainMenuObject = menu.gameObject;
			Transform m = menu.transform;
			menu.menuCamera = MakeCamera("MenuCamera", 0f, 1f, -10f);

			// Main screen
			menu.btnPlayGame = Make("PlayButton", m, 0f, 1.5f, -7f);
			menu.btnOptions = Make("OptionsButton", m, 0f, 1f, -7f);
			menu.btnHelp = Make("HelpButton", m, 0f, 0.5f, -7f);
			menu.btnHighScores = Make("HighScoresButton", m, 0f, 0f, -7f);
			menu.logo = new Logo[2];
			for (int i = 0; i < menu.logo.Length; i++)
			{
				// The two logos rest at x -0.5 and 0.5, at height 2.2. Each starts 8 up and drops
				// over dropTime.
				menu.logo[i] = Make<Logo>("Logo" + (i + 1), m, -0.5f + i, 2.2f, -6f);
				menu.logo[i].startOffset = new Vector3(-0.5f + i, 8f, -6f);
				menu.logo[i].dropTime = 1f;
			}

			// Options screen: the sliders sit under a parent in front of the camera there.
			Transform sliders = Make("Sliders", m, 20f, 1f, -7f).transform;
			// These positions are local to the Sliders parent, so the music slider ends up at
			// (19.4, 1.3, -7) and the sfx slider at (19.4, 0.7, -7).
			menu.sliderMusic = Make("MusicSlider", sliders, -0.6f, 0.3f, 0f);
			menu.sliderSfx = Make("SfxSlider", sliders, -0.6f, -0.3f, 0f);
			menu.btn3d = Make("3DButton", m, 20.5f, 0.3f, -7f);
			menu.btnCredits = Make("CreditsButton", m, 20f, 0f, -7f);
			menu.btnCreditsSign = Make("CreditsSign", m, 20f, -0.2f, -7f);
			menu.btnBackOptions = Make("BackOptionsButton", m, 19f, 0f, -7f);

			// Help, high scores and credits screens, with one back button.
			menu.helpScreen = Make("HelpScreen", m, 0f, 11f, -7f);
			menu.btnBackCredits = Make("BackButton", m, 0f, 10f, -7f);
			menu.highScores = Make<HighScores>("HighScores", m, 0f, 11f, -7f);
			menu.highScores.title = Text("HighScoresTitle", menu.highScores.transform, "High scores", true);
			// This makes five empty lines, HighScore1 to HighScore5, that hold until dismissed.
			menu.highScores.scores = Texts("HighScore", menu.highScores.transform, true, "", "", "", "", "");
			menu.credits = Make<Credits>("Credits", m, 20f, 11f, -7f);
			menu.credits.credits = Texts("Credit", menu.credits.transform, true, "A falling-block game round a vessel", "Made by its developers");

			// World select screen, with the portal that opens in front of the chosen world.
			menu.btnBackWorld = Make("BackWorldButton", m, -20f, 0f, -7f);
			// The array is sized by WorldManager.MaxGameWorlds, not by WorldNames. Each entry's
			// Play and Light objects are children of its world button.
			menu.worldSelect = new MainMenu.WorldSelect[WorldManager.MaxGameWorlds];
			for (int w = 0; w < menu.worldSelect.Length; w++)
			{
				GameObject world = Make("World" + (w + 1), m, -22f + w, 1f, -7f);
				menu.worldSelect[w] = new MainMenu.WorldSelect {
					worldNo = w,
					btnWorld = world,
					btnPlay = Make("World" + (w + 1) + "Play", world.transform, 0f, -0.5f, 0f),
					lightWorld = Make("World" + (w + 1) + "Light", world.transform, 0f, 0.5f, 0f)
				};
			}
			menu.portal = Make<Portal>("Portal", m, -20f, 1f, -6f);
			menu.portal.gameObject.AddComponent<ParticleSystem>();
			return menu;
		}

		private static void BuildHud(MainMenu menu)
		{
			Hud hud = Make<Hud>("Hud");
			Transform h = hud.transform;
			// The HUD camera sits at y -50, well below the menu and the vessel. The score, pause
			// and dialog objects are placed near that height, so this camera is the one that
			// frames them.
			hud.hudCamera = MakeCamera("HudCamera", 0f, -50f, -10f);
			hud.hudCamera.gameObject.AddComponent<ForceAspect>();
			hud.scoreEndPos = new Vector3(0f, -48f, 5f);

			for (int i = 1; i <= 3; i++)
			{
				// This makes three top-level lights at z -2, -4 and -6, each with intensity 0.8.
				Make<Light>("ShapesLight_S" + i, null, 0f, 5f, -2f * i).intensity = 0.8f;
			}

			hud.scoreDisplay = Make("ScoreDisplay", h, 3f, -48f, -5f);
			// Each pair is a label text and a value text, for example Score1 "Score" and Score2
			// "0".
			hud.scoreText = Texts("Score", hud.scoreDisplay.transform, false, "Score", "0");
			hud.rowsText = Texts("Rows", hud.scoreDisplay.transform, false, "Rows", "0");
			hud.levelText = Texts("Level", hud.scoreDisplay.transform, false, "Level", "1");
			hud.rowScores = Texts("RowScore", h, false, "", "", "");

			// The countdown lasts 3, and with deactivateOnEnd set, its object turns itself off
			// when it ends.
			hud.countdown = Text("Countdown", h, "3 2 1", false, 3f);
			hud.countdown.deactivateOnEnd = true;
			hud.levelUp = Text("LevelUp", h, "Level up!", false, 1.5f);

			hud.startTextRoot = Make("StartText", h);
			hud.startText = Texts("Start", hud.startTextRoot.transform, false, "", "");
			hud.trialTextRoot = Make("TrialText", h);
			hud.trialText = Texts("Trial", hud.trialTextRoot.transform, false, "Your trial period has ended", "Tap to quit");
			hud.trialActiveTextRoot = Make("TrialActiveText", h);
			Text("TrialLabel", hud.trialActiveTextRoot.transform, "Trial version: it ends on");
			hud.trialPeriodExpiryText = Text("TrialEnd", hud.trialActiveTextRoot.transform, "");

			hud.worldUnlockedRoot = Make("WorldUnlocked", h);
			hud.worldUnlocked = Texts("Unlocked", hud.worldUnlockedRoot.transform, true,
			                          "World complete!", "", "A new world is unlocked", "Tap to go on");
			hud.buyRoot = Make("Buy", h);
			hud.buy = Texts("Buy", hud.buyRoot.transform, true,
			                "World complete!", "", "Buy the full game", "to play every world", "Tap to buy");
			hud.endGameRoot = Make("EndGame", h);
			hud.endGame = Texts("EndGame", hud.endGameRoot.transform, true, "Game over", "", "", "Tap to go on");
			// The HUD and the main menu share one HighScores object.
			hud.highScores = menu.highScores;
		}

		private static void BuildPauseMenu()
		{
			PauseMenu pause = Make<PauseMenu>("PauseMenu");
			Transform p = pause.transform;
			pause.btnPause = Make("PauseButton", p, 3.5f, -47f, -5f);
			// The panel is made at y -45, and menuEndPos is 5 lower, at -50. The four buttons
			// inside it step down by 0.4, from 0.6 to -0.6.
			pause.pauseMenu = Make("PausePanel", p, 0f, -45f, -5f);
			pause.menuEndPos = new Vector3(0f, -50f, -5f);
			Transform panel = pause.pauseMenu.transform;
			pause.btnResume = Make("ResumeButton", panel, 0f, 0.6f, 0f);
			pause.btnOptions = Make("PauseOptionsButton", panel, 0f, 0.2f, 0f);
			pause.btnRestart = Make("RestartButton", panel, 0f, -0.2f, 0f);
			pause.btnExit = Make("ExitButton", panel, 0f, -0.6f, 0f);

			pause.confirmDialog = Make<ConfirmDialog>("ConfirmDialog", p, 0f, -50f, -5f);
			Transform dialog = pause.confirmDialog.transform;
			// The confirm text starts empty. All three dialog texts hold until dismissed.
			pause.confirmDialog.confirm = Text("Confirm", dialog, "", true);
			pause.confirmDialog.yes = Text("Yes", dialog, "Yes", true);
			pause.confirmDialog.no = Text("No", dialog, "No", true);
		}

		/// <summary>A world scene: the World with its levels, speed, look and music, and its lava.</summary>
		private static void BuildWorld(int worldNo)
		{
			World world = Make<World>("World");
			world.gameObject.tag = "World";
			world.overrideRenderSettings = true;
			world.fogEnabled = true;
			// Only the red channel changes with the world: world 0 gets (0, 0.2, 0.3) and world 4
			// gets (0.4, 0.2, 0.3).
			world.fogColour = new Color(0.1f * worldNo, 0.2f, 0.3f);
			world.fogMode = FogMode.Linear;
			world.fogStartDistance = 10f;
			world.fogEndDistance = 40f;
			world.musicTrack = "World" + (worldNo + 1) + "Music";
			// This gives 2 for world 0 and 0.5 more for each later world, up to 4 for world 4.
			world.shapeSpeed = 2f + 0.5f * worldNo;
			// Each world has two levels of two rows each. The second level has a shorter shape
			// delay, a loopable track and a pitch of 1.2.
			world.level = new List<World.Level> {
				new World.Level { shapeCreateDelay = 0.5f, rowsToComplete = 2, loopableTrack = false, pitchShift = 1f },
				new World.Level { shapeCreateDelay = 0.4f, rowsToComplete = 2, loopableTrack = true, pitchShift = 1.2f }
			};
			Make<Lava>("Lava", world.transform, 0f, -0.2f, 0f);
		}
	}
}
