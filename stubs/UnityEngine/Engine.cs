// Stand-in for the Unity engine loop: the host program's side of Unity. It builds scenes, wakes
// their scripts as Unity does (every object of a scene exists before any Awake runs), runs the
// frames (pending Start, Update, coroutines, then camera callbacks), and takes the host's keys.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private static List<GameObject> objects = new List<GameObject>();
		private static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		private static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		private static int loading;

		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		private static HashSet<KeyCode> nextDown = new HashSet<KeyCode>();
		private static HashSet<KeyCode> nextUp = new HashSet<KeyCode>();

		/// <summary>Set by Application.Quit: the host ends its run.</summary>
		public static bool QuitRequested { get; internal set; }

		internal static List<GameObject> Objects() { return new List<GameObject>(objects); }

		internal static void Register(GameObject go) { objects.Add(go); }

		/// <summary>Registers the builder of a scene that Application.LoadLevelAdditive loads by name.</summary>
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		internal static void LoadRegisteredScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' is not registered");
				return;
			}
			LoadScene(build);
		}

		/// <summary>Builds a scene, then wakes its active objects: no Awake runs before all exist.</summary>
		public static void LoadScene(Action build)
		{
			int first = objects.Count;
			loading++;
			try
			{
				build();
			}
			finally
			{
				loading--;
			}
			foreach (GameObject go in objects.GetRange(first, objects.Count - first))
			{
				if (go.activeInHierarchy)
				{
					Wake(go);
				}
			}
		}

		/// <summary>Destroys every object and forgets scenes, keys and the quit request.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				go.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
			pendingStart.Clear();
			scenes.Clear();
			keysDown.Clear();
			keysUp.Clear();
			nextDown.Clear();
			nextUp.Clear();
			QuitRequested = false;
			Time.deltaTime = 0f;
		}

		public static void PressKey(KeyCode key) { nextDown.Add(key); }

		public static void ReleaseKey(KeyCode key) { nextUp.Add(key); }

		/// <summary>Sends a message to every active object, as the host's input and app events do.</summary>
		public static void Broadcast(string message, object value = null)
		{
			foreach (GameObject go in Objects())
			{
				if (!go.destroyed)
				{
					go.SendMessage(message, value);
				}
			}
		}

		/// <summary>Runs one frame of the given length.</summary>
		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			keysDown = nextDown;
			keysUp = nextUp;
			nextDown = new HashSet<KeyCode>();
			nextUp = new HashSet<KeyCode>();

			bool ran = true;
			while (ran)
			{
				ran = false;
				foreach (MonoBehaviour mb in pendingStart.ToArray())
				{
					if (mb.destroyed)
					{
						pendingStart.Remove(mb);
					}
					else if (mb.enabled && mb.gameObject.activeInHierarchy)
					{
						pendingStart.Remove(mb);
						mb.started = true;
						Invoke(mb, "Start");
						ran = true;
					}
				}
			}

			// Unlike Unity, no FixedUpdate or LateUpdate is ever called: a frame runs only pending
			// Start calls, Update, coroutine steps and camera rendering.
			List<MonoBehaviour> behaviours = Behaviours();
			foreach (MonoBehaviour mb in behaviours)
			{
				if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
				{
					Invoke(mb, "Update");
				}
			}

			foreach (MonoBehaviour mb in Behaviours())
			{
				foreach (Coroutine c in mb.coroutines.ToArray())
				{
					if (c.Ready && !mb.destroyed && mb.gameObject.activeInHierarchy)
					{
						c.Step();
					}
				}
				mb.coroutines.RemoveAll(c => c.done);
			}

			foreach (GameObject go in Objects())
			{
				Camera cam = go.GetComponent<Camera>();
				if (cam != null && cam.enabled && go.activeInHierarchy)
				{
					cam.Render();
				}
			}
		}

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour mb)
					{
						list.Add(mb);
					}
				}
			}
			return list;
		}

		internal static void Added(Component c)
		{
			if (loading == 0 && c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
			{
				WakeOne(mb);
			}
		}

		internal static void Activated(GameObject go)
		{
			if (loading == 0 && go.activeInHierarchy)
			{
				Wake(go);
			}
		}

		/// <summary>
		/// Only coroutines are stopped here. Unity would also call OnDisable on the object's
		/// enabled scripts, and Activated never calls OnEnable either.
		/// </summary>
		internal static void Deactivated(GameObject go)
		{
			// Coroutines stop when their object leaves the active hierarchy.
			foreach (Component c in go.components)
			{
				if (c is MonoBehaviour mb)
				{
					mb.coroutines.Clear();
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					Deactivated(child.gameObject);
				}
			}
		}

		private static void Wake(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					WakeOne(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeInHierarchy)
				{
					Wake(child.gameObject);
				}
			}
		}

		private static void WakeOne(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed)
			{
				return;
			}
			mb.awoken = true;
			pendingStart.Add(mb);
			Invoke(mb, "Awake");
		}

		/// <summary>
		/// Destruction takes effect at once here, whereas Unity's Object.Destroy waits until the
		/// end of the current frame, so the object reads as null straight after the call.
		/// </summary>
		internal static void Destroy(Object obj)
		{
			if (!obj)
			{
				return;
			}
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					Destroy(child.gameObject);
				}
				foreach (Component c in go.components.ToArray())
				{
					Destroy(c);
				}
				if (go.transform.parentTransform != null)
				{
					go.transform.parentTransform.children.Remove(go.transform);
				}
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			if (!(obj is Component comp))
			{
				// An asset such as a material or a mesh is only marked destroyed.
				obj.destroyed = true;
				return;
			}
			if (comp is MonoBehaviour mb && mb.awoken)
			{
				Invoke(mb, "OnDestroy");
				mb.coroutines.Clear();
			}
			comp.destroyed = true;
			if (!(comp is Transform))
			{
				comp.gameObject.components.Remove(comp);
			}
		}

		/// <summary>Copies an object with its components and children, as Object.Instantiate does.</summary>
		internal static GameObject Clone(GameObject source, Transform parent)
		{
			// The copy keeps the source's name, while Unity adds "(Clone)" to the name of an
			// instantiated object.
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.active = source.active;
			Transform t = copy.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			t.parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(t);
			}
			foreach (Component c in source.components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component cc = (Component)c.CloneComponent();
				cc.gameObject = copy;
				if (cc is MonoBehaviour mb)
				{
					mb.awoken = false;
					mb.started = false;
					mb.coroutines = new List<Coroutine>();
				}
				copy.components.Add(cc);
			}
			foreach (Transform child in source.transform.children)
			{
				Clone(child.gameObject, t);
			}
			if (parent == null && copy.activeInHierarchy)
			{
				Wake(copy);
			}
			return copy;
		}

		/// <summary>Calls a script's method by name, private ones and those of base classes too.</summary>
		internal static void Invoke(Component target, string methodName, params object[] values)
		{
			Type type = target.GetType();
			MethodInfo method;
			if (!methods.TryGetValue((type, methodName), out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), m => m.Name == methodName);
				}
				methods[(type, methodName)] = method;
			}
			if (method == null)
			{
				return;
			}
			ParameterInfo[] ps = method.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				object v = (values != null && i < values.Length) ? values[i] : null;
				args[i] = (v == null && ps[i].ParameterType.IsValueType) ? Activator.CreateInstance(ps[i].ParameterType) : v;
			}
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				// An exception thrown by a script method propagates out to the caller and stops
				// the rest of the frame, unlike Unity, which logs it and goes on with the other
				// scripts.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}
}
