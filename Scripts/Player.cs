using UnityEngine;

/// <summary>
/// Routes keyboard and touch input to the current shape and turns the camera rig between grids by
/// rotating lookAtTarget around its Y axis.
/// </summary>
public class Player : MonoBehaviour
{
		private const float kBlockDragUnit = 0.7f; // in cm
		private const float kDropVelocityThreshold = 5f; // in cm/s

		private const float kShortDragTime = 0.15f; // short drag like in tapping case

		private Gameplay gameplay;
		private ShapeManager shapeManager;
		private GridManager gridManager;

		public Camera playerCamera; // needs public for editor to assign script in game world
		public Transform lookAtTarget;
		private float azimuth;
		private Vector3 startPosition;
		private Quaternion startRotation;

		private Vector3 fingerStartPos;
		private Vector3 fingerEndPos;
		private Grid fingerStartGrid;

		private float dragX;
		private float dragY;
		private bool xMove;

		private float lastTime;
	
		private bool isBoosting;
	
		// properties
		public PlayerState State { get; private set; }
	
		//---------------------------------------------------------------------
		// Use this for initialization
		//---------------------------------------------------------------------
		private void Start()
		{
				gameplay = MonoSingleton<Gameplay>.Instance;
				shapeManager = MonoSingleton<ShapeManager>.Instance;
				gridManager = MonoSingleton<GridManager>.Instance;
				// Captures the rig's scene pose so Reset can return to it exactly.
				startPosition = lookAtTarget.transform.position;
				startRotation = lookAtTarget.transform.rotation;
		}
	
		//---------------------------------------------------------------------
		// Reset this instance.
		//---------------------------------------------------------------------
		public void Reset()
		{
				State = PlayerState.Stationary;
				azimuth = 0f;
				dragX = 0f;
				lookAtTarget.transform.position = startPosition;
				lookAtTarget.transform.rotation = startRotation;
				// Re-aims this transform after the target is moved, so the view matches before any
				// new rotation starts.
				transform.LookAt(lookAtTarget);
				// Cancels a rotation still in flight; without it the tween would keep turning the
				// reset target and later set State back to Stationary.
				iTween.Stop(lookAtTarget.gameObject);
		}

		//---------------------------------------------------------------------
		// Enable camera. Camera should be enable only when loading World scene.
		//---------------------------------------------------------------------
		public void EnableCamera(bool enable)
		{
				playerCamera.camera.enabled = enable;
		}
	
		//---------------------------------------------------------------------
		// Sets the camera background to fog color.
		//---------------------------------------------------------------------
		public void SetCameraBackground()
		{
				playerCamera.backgroundColor = RenderSettings.fogColor;
		}
		
		//---------------------------------------------------------------------
		// Handles keyboard control of the current shape and the view
		//---------------------------------------------------------------------
		public void HandlePlayerControl()
		{
				Shape currShape = shapeManager.CurrentShape;

				if (currShape != null)
				{
						// isBoosting pairs each StartBoost with one StopBoost, so a repeated
						// key-down cannot start a second boost.
						if (Input.GetKeyDown(KeyCode.DownArrow) && !isBoosting)
						{
								currShape.StartBoost();
								isBoosting = true;
						}
						
						if (Input.GetKeyUp(KeyCode.DownArrow) && isBoosting)
						{
								currShape.StopBoost();
								isBoosting = false;
						}

						if (Input.GetKeyDown(KeyCode.UpArrow))
						{
								currShape.DoDrop();
						}

						if (Input.GetKeyDown(KeyCode.Z))
						{
								currShape.RotateShape(true);
						}

						if (Input.GetKeyDown(KeyCode.X))
						{
								currShape.RotateShape(false);
						}
				
						if (Input.GetKeyDown(KeyCode.LeftArrow))
						{
								currShape.MoveShape(-1, 0);
						}

						if (Input.GetKeyDown(KeyCode.RightArrow))
						{
								currShape.MoveShape(1, 0);
						}
				
				}

				if (Input.GetKeyDown(KeyCode.Period))
				{
						RotateView(GridDirection.Right, 1f, true);
				}
				
				if (Input.GetKeyDown(KeyCode.Comma))
				{
						RotateView(GridDirection.Left, 1f, true);
				}
		}

		//---------------------------------------------------------------------
		// Rotates the view to the next grid in the given direction
		//---------------------------------------------------------------------
		public void RotateView(GridDirection direction, float rotateTime = 1f, bool playerControl = false)
		{
				// Key-driven turns are ignored while a turn is animating; calls with playerControl
				// false always switch the grid and restart the tween.
				if (playerControl && State != PlayerState.Stationary)
				{
						return;
				}
						
				gridManager.SwitchToNextGrid(direction);

				// Each turn is a quarter circle: Left adds 90 degrees, Right subtracts 90.
				float facing = (direction == GridDirection.Left) ? 90f : -90f;
				azimuth += facing;
				
				// Keeps azimuth in the range -180 to 180, e.g. 180 + 90 = 270 becomes -90, so the
				// tween targets an equivalent angle.
				if (azimuth > 180f)
				{
						azimuth -= 360f;
				}
				
				else if (azimuth < -180f)
				{
						azimuth += 360f;
				}
				
				RotateToAngle(azimuth, rotateTime,iTween.EaseType.easeInOutQuad);
		}
	
		//---------------------------------------------------------------------
		// Rotates to angle.
		//---------------------------------------------------------------------
		public void RotateToAngle(float angle, float rotateTime, iTween.EaseType easeType)
		{
				iTween.RotateTo(lookAtTarget.gameObject, iTween.Hash("name", "rotateToAngle", 
				                                      "rotation", new Vector3(0f, angle, 0f), "time", rotateTime, "oncompletetarget", gameObject, "oncomplete", "OnFinishedRotate",
				                                      "easetype", easeType));
				// Set after the tween is started; OnFinishedRotate returns it to Stationary when
				// the tween completes.
				State = PlayerState.Moving;
		}

		//---------------------------------------------------------------------
		// called when finished rotating camera BY itween callback
		//---------------------------------------------------------------------
		private void OnFinishedRotate()
		{
				State = PlayerState.Stationary;
		}

		//---------------------------------------------------------------------
		// FP::Gesture::Tap Event
		//---------------------------------------------------------------------
		private void OnTap(TapGesture gesture)
		{
				// Taps on the pause button are left to the pause menu and do not rotate the shape.
				if (!gameplay.IsPlayingGame || gesture.Selection == MonoSingleton<PauseMenu>.Instance.btnPause)
				{
						return;
				}

				// Left half of the screen rotates one way, right half the other.
				if (gesture.Position.x < Screen.width/2f)
				{
						if (shapeManager.CurrentShape != null)
						{
								shapeManager.CurrentShape.RotateShape (true);
						}
				}
				else
				{
						if (shapeManager.CurrentShape != null)
						{
								shapeManager.CurrentShape.RotateShape (false);
						}
				}
		}
		
		//---------------------------------------------------------------------
		//  FP::Gesture::Swipe Event
		//---------------------------------------------------------------------
		private void OnSwipe(SwipeGesture gesture)
		{
				if (!gameplay.IsPlayingGame)
				{
						return;
				}
		}
		
		//---------------------------------------------------------------------
		// FP::Gesture::Drag Event
		//---------------------------------------------------------------------
		private void OnDrag(DragGesture gesture)
		{
				if (!gameplay.IsPlayingGame || shapeManager.CurrentShape == null)
				{
						return;
				}

				if (gesture.State == GestureRecognitionState.Started) // starting of the drag 
				{
						// ElapsedTime is measured from the gesture start, so the reference time
						// restarts at zero for each drag.
						lastTime = 0f;
						// The initial axis comes from the whole movement so far; later frames may
						// switch it per frame delta.
						if (Mathf.Abs(gesture.TotalMove.x) > Mathf.Abs(gesture.TotalMove.y)) // on-the-fly direction of the drag is along X axis
						{
								xMove = true;

						}
						else // on-the-fly direction of the drag is along Y axis
						{
								xMove = false;
						}
				}

				float dt = gesture.ElapsedTime - lastTime;
				lastTime = gesture.ElapsedTime;

				float dx = gesture.DeltaMove.x.Centimeters();
				float dy = gesture.DeltaMove.y.Centimeters();

				// Downward movement gives a positive speed in cm/s; a frame with no elapsed time
				// yields 0.
				float dragSpeedY = dt > 0 ? -dy / dt : 0f;
				float t;

				// A drag can be initiated along the X axis and change to Y afterwards (or vice-versa).
				// Since our drag logic relies on a fixed axis, we must detect direction changes 
				// and adapt the movement accordingly.

				if (!xMove && Mathf.Abs(dx) > Mathf.Abs(dy))
				{
						// drag moving to the left or right
						xMove = true;

				}
				
				else if (xMove && Mathf.Abs(dy) > Mathf.Abs(dx))
				{
						// drag moving forward or backward
						xMove = false;
				}
				
				// game physics : X-axis is scaled by distance where as the Y-axis is scaled by speed
				if (xMove)
				{
						int grids = 0; 
						// while we drag-left or drag-right, deduce the number of grids we moved outside the player
						if (!(dx <= 0f && dragX <= 0f)) 
						{
								if (!(dx >= 0f && dragX >= 0f))
								{
										dragX = 0f;
								}               
						}
						
						dragX += dx;
						// Truncation toward zero keeps the sub-unit remainder, e.g. dragX 1.6 cm
						// gives 2 steps and keeps 0.2 cm; -1.6 gives -2 and keeps -0.2.
						grids = (int)(dragX / kBlockDragUnit); // kBlockDragUnit is 0.7cm in game (dpi is 131.24f-- can be changed)
						dragX -= grids * kBlockDragUnit;
						
						for (; grids >= 1; --grids)
						{
								shapeManager.CurrentShape.MoveShape(1, 0);
						}

						for (; grids <= -1; ++grids)
						{
								shapeManager.CurrentShape.MoveShape(-1, 0);
						}
				}
				else
				{
						bool dragFlag = false;

						// drag Y -- if finish draging activity
						if (gesture.State == GestureRecognitionState.Ended) // finishing drag
						{
								// A slow final frame may still be a quick flick, so a drag shorter
								// than kShortDragTime is re-measured from its total movement.
								if (dragSpeedY < kDropVelocityThreshold)
								{
										t = gesture.ElapsedTime;
										if (t > 0f && t < kShortDragTime) // short drag
										{
												// Example: a 0.8 cm downward drag over 0.1 s gives 8
												// cm/s, which reaches the 5 cm/s drop threshold.
												dragSpeedY = -gesture.TotalMove.y.Centimeters() / t;
										}
								}
								
								if (dragSpeedY >= kDropVelocityThreshold)
								{
										shapeManager.CurrentShape.DoDrop();
										dragFlag = true;
								}
						}

						// Any downward movement that did not trigger a drop boosts the shape for
						// this frame.
						if (!dragFlag && dragSpeedY > 0f)
						{
								shapeManager.CurrentShape.Boost(); 
						}
				}
		}
}
