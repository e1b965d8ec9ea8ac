// Stand-in for Unity's object model (UnityEngine): objects, game objects, components, transforms
// and behaviours, with Unity's rules for null, activation, messages and coroutines. The engine
// loop itself is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None, HideAndDontSave }

	public enum Space { World, Self }

	public class Object
	{
		internal bool destroyed;
		private string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags;

		// A destroyed object counts as null, as in Unity.
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a;
			bool bNull = !b;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { Engine.Destroy(obj); }

		internal object CloneComponent() { return MemberwiseClone(); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.Objects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
					{
						return c;
					}
				}
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is GameObject go)
			{
				return Engine.Clone(go, null) as T;
			}
			Component c = original as Component;
			GameObject copy = Engine.Clone(c.gameObject, null);
			return copy.GetComponent(c.GetType()) as T;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			Transform t = new Transform();
			t.gameObject = this;
			components.Add(t);
			Engine.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transform.parent;
				return active && !destroyed && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			active = value;
			if (value)
			{
				Engine.Activated(this);
			}
			else if (wasActive)
			{
				Engine.Deactivated(this);
			}
		}

		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Engine.Added(c);
			return c;
		}

		/// <summary>
		/// A method that no script has is skipped silently, whereas Unity's SendMessage with its
		/// default option logs an error when nothing receives the message.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
				{
					Engine.Invoke(c, methodName, value);
				}
			}
		}

		/// <summary>
		/// Only a plain name matches here, whereas Unity's GameObject.Find also accepts a path
		/// through the hierarchy written with slashes.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.Objects())
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		/// <summary>
		/// An unknown tag gives null in this stub, unlike Unity, which throws for a tag that is not
		/// defined in its tag list.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.Objects())
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Camera camera { get { return gameObject.GetComponent<Camera>(); } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				// The world pose is kept, as Unity does.
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				bool wasActive = gameObject.activeInHierarchy;
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
				position = pos;
				rotation = rot;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
				if (wasActive && !gameObject.activeInHierarchy)
				{
					Engine.Deactivated(gameObject);
				}
				else if (!wasActive && gameObject.activeInHierarchy)
				{
					Engine.Activated(gameObject);
				}
			}
		}

		internal Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTransform == null ? v : parentTransform.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			v = Quaternion.Inverse(localRotation) * (v - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public void LookAt(Transform target) { LookAt(target.position); }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.magnitude > 1e-6f)
			{
				rotation = Quaternion.LookRotation(dir, Vector3.up);
			}
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(routine);
			coroutines.Add(c);
			c.Step();
			return c;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		private readonly IEnumerator routine;
		private int resumeFrame;
		private float resumeTime;
		internal bool done;

		internal Coroutine(IEnumerator routine) { this.routine = routine; }

		internal bool Ready { get { return !done && Time.frameCount >= resumeFrame && Time.time >= resumeTime - 1e-5f; } }

		// Runs the routine to its next yield: null waits a frame, WaitForSeconds waits game time.
		internal void Step()
		{
			if (!routine.MoveNext())
			{
				done = true;
				return;
			}
			resumeFrame = Time.frameCount + 1;
			resumeTime = 0f;
			// Any other yielded value, a nested Coroutine included, waits just one frame here,
			// whereas Unity waits for a yielded Coroutine to finish.
			if (routine.Current is WaitForSeconds wait)
			{
				resumeTime = Time.time + wait.seconds;
			}
		}
	}
}
