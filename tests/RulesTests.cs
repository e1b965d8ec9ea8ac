/*
 * Tests the parts that run without a game scene: the high-score table and its PlayerPrefs round
 * trip, SaveGame through Json.NET, the generic state machine, and the Stereo and Interface3D
 * rendering setup. Tests that need a camera get one from MakeStereoCamera, which resets Engine and
 * loads a scene with a single Camera carrying Stereo. The PlayerPrefs test points FilePath at a
 * new temp file before creating Settings, so loads read only what it wrote. Private fields are
 * read by reflection where no getter exposes them.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The rules that need no game scene: settings, saves, the state machine and stereo.</summary>
	public class RulesTests
	{
		[Fact]
		public void HighScoresStaySortedAndTiesDoNotDisplace()
		{
			Settings s = new Settings();
			s.Initialise();
			// SubmitHighScore returns the index the score took, or -1; a second 300 goes in at 2,
			// after 500 and the first 300, because an equal score does not displace.
			Assert.Equal(0, s.SubmitHighScore(300));
			Assert.Equal(0, s.SubmitHighScore(500));
			Assert.Equal(2, s.SubmitHighScore(300));
			s.SubmitHighScore(100);
			s.SubmitHighScore(50);
			// With all five places filled, a 50 equal to the lowest is refused.
			Assert.Equal(-1, s.SubmitHighScore(50));
			Assert.Equal(new[] { 500, 300, 300, 100, 50 }, s.highScores);
		}

		[Fact]
		public void ProgressScoresAndSavedGameComeBackFromPlayerPrefs()
		{
			// A Guid-named temp file keeps this test's PlayerPrefs apart from every other run.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs.json");
			PlayerPrefs.FilePath = file;
			Settings s = new Settings();
			s.Initialise();
			s.unlockedWorld = 2;
			s.highScores = new[] { 9, 8, 7, 6, 5 };
			s.inProgress = 1;
			s.savedGameStr = "{}";
			s.musicVolume = 0.25f;
			s.SaveGame();
			s.SaveSettings();

			// Setting FilePath again before a fresh Settings makes it read back what was just
			// written.
			PlayerPrefs.FilePath = file;
			Settings loaded = new Settings();
			loaded.Initialise();
			loaded.LoadGame();
			loaded.LoadSettings();
			Assert.Equal(2, loaded.unlockedWorld);
			Assert.Equal(new[] { 9, 8, 7, 6, 5 }, loaded.highScores);
			Assert.Equal("{}", loaded.savedGameStr);
			Assert.Equal(0.25f, loaded.musicVolume);

			// With no game in progress the saved game string is neither written nor read.
			loaded.inProgress = 0;
			loaded.savedGameStr = "changed";
			loaded.SaveGame();
			PlayerPrefs.FilePath = file;
			Settings again = new Settings();
			again.Initialise();
			again.LoadGame();
			Assert.Null(again.savedGameStr);
			Assert.Equal("{}", PlayerPrefs.GetString("SavedGame"));
		}

		[Fact]
		public void SaveGameGoesThroughJsonWithItsPrivateFields()
		{
			SaveGame save = new SaveGame();
			save.SetScore(1200);
			save.SetWorld(2);
			save.SetLevel(1);
			save.SetRowsCompleted(3);
			save.SetTotalRowsCompleted(7);
			// Grid 3 gets a height of 25 and a block array; the 10 is not checked back.
			save.SetGrid(3, 25, 10, new[] { 1, 10, 4 });
			// The getters after the round trip show the private fields were written out and read
			// back.
			SaveGame back = JsonConvert.DeserializeObject<SaveGame>(JsonConvert.SerializeObject(save));
			Assert.Equal(1200, back.GetScore());
			Assert.Equal(2, back.GetWorld());
			Assert.Equal(1, back.GetLevel());
			Assert.Equal(3, back.GetRowsCompleted());
			Assert.Equal(7, back.GetTotalRowsCompleted());
			Assert.Equal(new[] { 1, 10, 4 }, back.GetGrid(3).blocks);
			Assert.Equal(25, back.GetGrid(3).height);
		}

		/// <summary>
		/// A state that records each Enter, Execute and Exit, with its name, in the shared list.
		/// </summary>
		private class Log : FSMState<System.Collections.Generic.List<string>>
		{
			private readonly string name;
			public Log(string name) { this.name = name; }
			public override void Enter(System.Collections.Generic.List<string> log) { log.Add("enter " + name); }
			public override void Execute(System.Collections.Generic.List<string> log) { log.Add("run " + name); }
			public override void Exit(System.Collections.Generic.List<string> log) { log.Add("exit " + name); }
		}

		[Fact]
		public void StateMachineEntersRunsExitsAndReverts()
		{
			var log = new System.Collections.Generic.List<string>();
			Log a = new Log("a");
			var fsm = new StateMachine<System.Collections.Generic.List<string>>(log, a);
			fsm.Update();
			fsm.ChangeState(new Log("b"));
			fsm.RevertToPreviousState();
			fsm.Update();
			// The log shows ChangeState exits a before entering b, RevertToPreviousState exits b
			// and re-enters a, and Update runs only the current state.
			Assert.Equal(new[] { "enter a", "run a", "exit a", "enter b", "exit b", "enter a", "run a" }, log);
		}

		/// <summary>
		/// Resets the engine, loads a scene whose one object holds a Camera and a Stereo, and
		/// returns the Stereo captured in the load callback.
		/// </summary>
		private static Stereo MakeStereoCamera()
		{
			Stereo stereo = null;
			Engine.Reset();
			Engine.LoadScene(() => {
				GameObject go = new GameObject("Camera");
				go.AddComponent<Camera>();
				stereo = go.AddComponent<Stereo>();
			});
			return stereo;
		}

		[Fact]
		public void StereoPutsTheRendererForItsModeOnTheCamera()
		{
			Stereo stereo = MakeStereoCamera();
			// No display of a known make is found here.
			Assert.Equal(StereoDevice.sdUnknown, stereo.GetDeviceType());
			// Turning stereo on with no known device picks the standard mode; CheckScript then
			// adds the matching renderer.
			stereo.SetStereo(true);
			Assert.Equal(ThreeDMode.tdmStandard, stereo.mode);
			stereo.CheckScript();
			Assert.NotNull(stereo.GetComponent<Standard3D>());

			// Changing the mode and calling CheckScript swaps Standard3D for SquashedLR; with
			// stereo off no Interface3D remains.
			stereo.mode = ThreeDMode.tdmSquashedLR;
			stereo.CheckScript();
			Assert.Null(stereo.GetComponent<Standard3D>());
			Assert.NotNull(stereo.GetComponent<SquashedLR>());

			stereo.SetStereo(false);
			stereo.CheckScript();
			Assert.Null(stereo.GetComponent<Interface3D>());
		}

		[Fact]
		public void MappingFitsTheEyeShiftAtBothFocusPlanes()
		{
			Interface3D renderer = MakeStereoCamera().gameObject.AddComponent<Interface3D>();
			Matrix4x4 p = renderer.camera.projectionMatrix;
			// The expected shifts at depths -1 and -10 are built from p[3,2] and p[0,0]; zFact
			// times depth plus wFact must pass through both.
			renderer.SetMapping(1f, 10f, 0.02f, p);
			var zFact = typeof(Interface3D).GetField("zFact", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var wFact = typeof(Interface3D).GetField("wFact", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			float z = (float)zFact.GetValue(renderer);
			float w = (float)wFact.GetValue(renderer);
			float near = 0.5f * 0.02f * p[3, 2] * -1f / p[0, 0];
			float far = -0.02f * p[3, 2] * -10f / p[0, 0];
			Assert.Equal(near, z * -1f + w, 5);
			Assert.Equal(far, z * -10f + w, 5);

			// Equal planes give a constant shift.
			renderer.SetMapping(4f, 4f, 0.02f, p);
			Assert.Equal(0f, (float)zFact.GetValue(renderer));
			Assert.Equal(-0.02f * p[3, 2] * -4f / p[0, 0], (float)wFact.GetValue(renderer), 5);
		}

		[Fact]
		public void StripeMeshHasAQuadPerLineWithSwappedAxesWhenVertical()
		{
			Interface3D renderer = MakeStereoCamera().gameObject.AddComponent<Interface3D>();
			Mesh mesh = new Mesh();
			// Each line gets four vertices and two triangles, so two lines give 8 vertices and 12
			// indices; vertical swaps the axes so each line runs the full height.
			renderer.MakeStripeMesh(2, true, mesh, line => new Vector3(line, line + 0.5f, -1f), line => new Rect(0f, 0.5f * line, 1f, 0.5f));
			Assert.Equal(8, mesh.vertices.Length);
			Assert.Equal(new[] { 0, 1, 3, 1, 2, 3, 4, 5, 7, 5, 6, 7 }, mesh.triangles);
			// Line 1 runs from x 1 to 1.5 across the whole height.
			Assert.Equal(new Vector3(1f, -1f, -1f), mesh.vertices[4]);
			Assert.Equal(new Vector3(1.5f, 1f, -1f), mesh.vertices[6]);
			Assert.Equal(0.5f, mesh.uv[4].x);
			Assert.Equal(1f, mesh.uv[6].x);
		}
	}
}
