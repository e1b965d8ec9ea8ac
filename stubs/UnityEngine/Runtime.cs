// Stand-in for Unity's runtime services (UnityEngine): time, keys, logging, random numbers,
// PlayerPrefs kept in a file, the application, the screen and the Android Java bridge, which
// has no Java VM on this host.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode
	{
		None, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, Period, Comma, K, L, X, Z,
		Alpha1, Alpha2, Alpha3, Alpha4, Alpha5
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return Engine.keysUp.Contains(key); }
	}

	public static class Debug
	{
		// A release build, so the purchase checks that a debug build skips stay in force.
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message) { Console.WriteLine("log: " + message); }
		public static void LogError(object message) { Console.WriteLine("error: " + message); }
	}

	public static class Random
	{
		private static System.Random random = new System.Random();

		/// <summary>The upper bound is left out, as in Unity's integer overload.</summary>
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
	}

	/// <summary>Keys kept by type; Save writes them all to FilePath, which a later run reads back.</summary>
	public static class PlayerPrefs
	{
		private class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static string filePath = "player.prefs.json";
		private static Store store;

		/// <summary>The stand-in's setting: the file the keys are saved to and read from.</summary>
		public static string FilePath
		{
			get { return filePath; }
			set { filePath = value; store = null; }
		}

		private static Store Data
		{
			get
			{
				if (store == null)
				{
					store = File.Exists(filePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(filePath)) : new Store();
				}
				return store;
			}
		}

		private static T Get<T>(Dictionary<string, T> dict, string key, T defaultValue)
		{
			T value;
			return dict.TryGetValue(key, out value) ? value : defaultValue;
		}

		private static void Set<T>(Dictionary<string, T> dict, string key, T value)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
			dict[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(Data.ints, key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(Data.floats, key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(Data.strings, key, defaultValue); }
		public static void SetInt(string key, int value) { Set(Data.ints, key, value); }
		public static void SetFloat(string key, float value) { Set(Data.floats, key, value); }
		public static void SetString(string key, string value) { Set(Data.strings, key, value); }

		public static void Save() { File.WriteAllText(filePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
	}

	public static class Application
	{
		public static void LoadLevelAdditive(string name) { Engine.LoadRegisteredScene(name); }

		public static void Quit()
		{
			Engine.Broadcast("OnApplicationQuit");
			// Unity writes PlayerPrefs when the app quits.
			PlayerPrefs.Save();
			Engine.QuitRequested = true;
		}
	}

	public static class Resources
	{
		public static void UnloadUnusedAssets() { }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in device"; } }
	}

	public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	/// <summary>The screen's size and density, set by the host.</summary>
	public static class Screen
	{
		public static int width = 800;
		public static int height = 480;
		public static float dpi = 160f;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
	}

	/// <summary>This host has no Java VM, so making a Java object throws, as it does off Android.</summary>
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new Exception("No Java VM: cannot create " + className);
		}

		public T Call<T>(string methodName, params object[] args) { throw new Exception("No Java VM"); }
		public T Get<T>(string fieldName) { throw new Exception("No Java VM"); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T CallStatic<T>(string methodName, params object[] args) { throw new Exception("No Java VM"); }
		public T GetStatic<T>(string fieldName) { throw new Exception("No Java VM"); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}
