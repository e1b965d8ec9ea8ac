// Stand-in for the finger-gesture plug-in: the gesture types that the host fills in from the
// player's taps and drags and sends as OnTap, OnDrag and OnSwipe.
using UnityEngine;

public class FingerGestures
{
	public class Finger
	{
		public int Index;
	}
}

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public enum GestureRecognitionState { Ready, Started, InProgress, Ended }

public class Gesture
{
	public GameObject Selection;
	public Vector2 Position;
	public GestureRecognitionState State;
	public float ElapsedTime;
}

public class TapGesture : Gesture { }

public class SwipeGesture : Gesture { }

public class DragGesture : Gesture
{
	public FingerGestures.Finger[] Fingers = { new FingerGestures.Finger() };
	public ContinuousGesturePhase Phase;
	public Vector2 TotalMove;
	public Vector2 DeltaMove;
}

public static class FingerGesturesExtensions
{
	/// <summary>Turns a distance in pixels into centimetres by the screen's dpi.</summary>
	public static float Centimeters(this float pixels)
	{
		return pixels / Screen.dpi * 2.54f;
	}
}
