// Stand-in for the iTween tweening plug-in: each tween is a component of its object, so it only
// advances while that object is active. Moves (to a position, along a path, or by an amount),
// scales, rotations, scale punches and the camera fade, with linear easing, delays, ping-pong
// loops and the oncomplete message.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInCubic, easeOutCubic, easeInOutCubic, easeInOutSine, easeInOutQuad, easeOutElastic, easeInBack, easeOutBack, easeInExpo }

	public enum LoopType { none, pingPong }

	private static GameObject cameraFade;
	internal static float cameraFadeAmount;

	private string kind;
	private Hashtable args;
	private float elapsed;
	private bool running;
	private Vector3 from;
	private Vector3 to;
	private Vector3[] path;
	private bool isLocal;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		// Pairs are read two at a time, so an odd last argument is silently dropped, whereas
		// iTween's own Hash logs an error and returns null when the count is odd.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	private float Number(string key, float defaultValue)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key]) : defaultValue;
	}

	private static void Launch(GameObject target, string kind, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "moveto", args); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, "moveby", args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scale", args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, "rotate", args); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, "punch", args); }

	public static GameObject CameraFadeAdd()
	{
		cameraFade = new GameObject("iTween Camera Fade");
		return cameraFade;
	}

	public static void CameraFadeTo(Hashtable args)
	{
		// With no fade object from CameraFadeAdd the call does nothing here, whereas iTween logs
		// an error saying CameraFadeAdd must be called first.
		if (cameraFade)
		{
			Launch(cameraFade, "fade", args);
		}
	}

	public static void Stop()
	{
		foreach (iTween tween in Tweens())
		{
			Destroy(tween);
		}
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in Tweens())
		{
			if (tween.gameObject == target)
			{
				Destroy(tween);
			}
		}
	}

	private static List<iTween> Tweens()
	{
		List<iTween> list = new List<iTween>();
		foreach (GameObject go in Engine.Objects())
		{
			foreach (Component c in go.components)
			{
				if (c is iTween tween && !tween.destroyed)
				{
					list.Add(tween);
				}
			}
		}
		return list;
	}

	private Vector3 Current
	{
		get
		{
			switch (kind)
			{
				case "scale": case "punch": return transform.localScale;
				case "rotate": return (isLocal ? transform.localRotation : transform.rotation).eulerAngles;
				case "fade": return new Vector3(cameraFadeAmount, 0f, 0f);
				default: return isLocal ? transform.localPosition : transform.position;
			}
		}
	}

	private void Begin()
	{
		running = true;
		// A tween that starts drops an older running tween of the same kind on this object.
		foreach (Component c in gameObject.components.ToArray())
		{
			if (c != this && c is iTween other && other.running && other.kind == kind)
			{
				Destroy(other);
			}
		}
		from = Current;
		switch (kind)
		{
			case "moveto":
				if (args.Contains("path"))
				{
					List<Vector3> nodes = new List<Vector3>((Vector3[])args["path"]);
					nodes.Insert(0, from);
					path = nodes.ToArray();
				}
				else
				{
					to = (Vector3)args["position"];
				}
				break;
			case "moveby": to = from + (Vector3)args["amount"]; break;
			case "scale": to = (Vector3)args["scale"]; break;
			case "rotate":
				to = (Vector3)args["rotation"];
				// Each angle turns the short way round.
				to = new Vector3(Nearest(from.x, to.x), Nearest(from.y, to.y), Nearest(from.z, to.z));
				break;
			case "punch": to = (Vector3)args["amount"]; break;
			case "fade": to = new Vector3(Number("amount", 0f), 0f, 0f); break;
		}
	}

	private static float Nearest(float from, float to)
	{
		float d = ((to - from) % 360f + 540f) % 360f - 180f;
		return from + d;
	}

	private void Apply(float t)
	{
		switch (kind)
		{
			case "moveto":
				Set(path != null ? PathPoint(t) : Vector3.Lerp(from, to, t));
				break;
			case "scale":
				transform.localScale = Vector3.Lerp(from, to, t);
				break;
			case "rotate":
				Quaternion q = Quaternion.Euler(Vector3.Lerp(from, to, t));
				if (isLocal)
				{
					transform.localRotation = q;
				}
				else
				{
					transform.rotation = q;
				}
				break;
			case "punch":
				// Swings out by the amount and settles back where it started.
				transform.localScale = from + to * (MathF.Sin(t * MathF.PI * 2f) * (1f - t));
				break;
			case "fade":
				cameraFadeAmount = from.x + (to.x - from.x) * t;
				break;
			default:
				Set(Vector3.Lerp(from, to, t));
				break;
		}
	}

	private void Set(Vector3 p)
	{
		if (isLocal)
		{
			transform.localPosition = p;
		}
		else
		{
			transform.position = p;
		}
	}

	private Vector3 PathPoint(float t)
	{
		float total = 0f;
		for (int i = 1; i < path.Length; i++)
		{
			total += Vector3.Distance(path[i - 1], path[i]);
		}
		float d = t * total;
		for (int i = 1; i < path.Length; i++)
		{
			float seg = Vector3.Distance(path[i - 1], path[i]);
			if (d <= seg && seg > 0f)
			{
				return Vector3.Lerp(path[i - 1], path[i], d / seg);
			}
			d -= seg;
		}
		return path[path.Length - 1];
	}

	private void Update()
	{
		elapsed += Time.deltaTime;
		float delay = Number("delay", 0f);
		if (!running)
		{
			if (elapsed < delay)
			{
				return;
			}
			Begin();
		}
		float time = Number("time", 1f);
		// t grows linearly with time because the "easetype" entry is never read, whereas iTween
		// curves it (easeOutExpo by default); a "speed" entry is ignored too, whereas iTween
		// derives the time from it.
		float t = time > 0f ? Math.Min(1f, (elapsed - delay) / time) : 1f;
		Apply(t);
		if (t < 1f)
		{
			return;
		}
		if (args.Contains("looptype") && (LoopType)args["looptype"] == LoopType.pingPong)
		{
			Vector3 swap = from;
			from = to;
			to = swap;
			elapsed = delay;
			return;
		}
		Destroy(this);
		if (args.Contains("oncomplete"))
		{
			GameObject target = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
			target.SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
		}
	}
}

/// <summary>Stand-in for iTween's editor paths: named lists of nodes that a scene holds.</summary>
public class iTweenPath : MonoBehaviour
{
	private static Dictionary<string, iTweenPath> paths = new Dictionary<string, iTweenPath>();

	public string pathName;
	public List<Vector3> nodes = new List<Vector3>();

	private void Awake()
	{
		paths[pathName] = this;
	}

	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath p;
		if (paths.TryGetValue(requestedName, out p) && p)
		{
			return p.nodes.ToArray();
		}
		Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
		return null;
	}

	public static Vector3[] GetPathReversed(string requestedName)
	{
		Vector3[] nodes = GetPath(requestedName);
		if (nodes != null)
		{
			Array.Reverse(nodes);
		}
		return nodes;
	}
}
