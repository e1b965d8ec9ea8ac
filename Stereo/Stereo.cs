/*
 * Drives stereoscopic 3D rendering for a Unity camera on Android phones with a parallax barrier or
 * similar 3D panel. Awake finds the device type, either through vendor Java APIs or by opening a
 * control file from the device table. Each OnPreCull keeps a rendering component that matches the
 * chosen mode, sets the barrier state and passes interlace and mapping settings to that component.
 * The barrier state is written to a control file or set through a vendor call, and only when it
 * changes. Focus loss and pause turn the barrier off, and the next frame turns it back on.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Each value except tdmOff is paired with one component type in CheckScript.
/// </summary>
public enum ThreeDMode {
	tdmOff,
	tdmStandard,
	tdmPower,
	tdmSquashed,
	tdmSquashedLR
}

/// <summary>
/// The order must match the rows of deviceTable, because the value cast to int is used as the row
/// index.
/// </summary>
public enum StereoDevice {
	sdUnknown,
	sdLGATSC3D,
	sdLGReal3D,
	sdSony,
	sdHTCMr,
	sdHTCSense3D,
	sdTN,
	sdSubPixel
}

public enum Real3DType {
	StandByPattern,
	StandByPanel_120Hz,
	StandByPanel_240Hz
}

/// <summary>
/// The int value of a member is passed straight to setStereoscopic3DFormat.
/// </summary>
public enum Sense3DFormat {
	Sense3DFormat_HorizontalLeftRight,
	Sense3DFormat_HorizontalRightLeft,
	Sense3DFormat_VerticalLeftRight,
	Sense3DFormat_VerticalRightLeft,
	Sense3DFormat_Normal
}
	

[Serializable]

public class Stereo : MonoBehaviour {
	/// <summary>
	/// These three values are passed to the active component's SetMapping on every frame.
	/// </summary>
	public float focusZNear = 1.0f;
	public float focusZFar = 10.0f;
	public float separation = 0.02f;
	public bool verticalInterlace = false;
	public bool interlaceShift = false;
	/// <summary>
	/// CheckScript reads this every frame, so changing it at runtime swaps the component on the
	/// next OnPreCull.
	/// </summary>
	public ThreeDMode mode = ThreeDMode.tdmStandard;

	/// <summary>
	/// One row per StereoDevice, in enum order. Each row holds the byte sequences written for each
	/// barrier state, the interlace flags and the control file path. A null portrait sequence means
	/// the device has no portrait barrier state.
	/// </summary>
	private StereoDeviceDesc[] deviceTable = {
		new StereoDeviceDesc(null, 
							 null,
		                     null,
		                     false,
		                     false,
							 false,
							 false,
		                     null),											// sdUnknown
		new StereoDeviceDesc(new int[]{ 0x01 },									// sdLGATSC3D
		                     new int[]{ 0x02 },
		                     null,
		                     true,
		                     true,
							 false,
							 false,
		                     null),											// sdLGATSC3D
		new StereoDeviceDesc(new int[]{ 0x01 }, 							// sdLGReal3D
		                     new int[]{ 0x02 },
		                     null,
		                     true,
		                     true,
							 false,
							 false,
		                     null),											// sdLGReal3D
		new StereoDeviceDesc(new int[]{ 0x30 }, 							// sdSony
		                     new int[]{ 0x31 },
		                     null,
		                     true,
		                     false,
							 false,
							 false,
		                     "/sys/class/enable3d/enable-3d"),				// sdSony							
		new StereoDeviceDesc(new int[]{ 0x32, 0x20, 0x30 }, 				// sdHTCMr
		                     new int[]{ 0x32, 0x20, 0x34 }, 
		                     null,
		                     true, 
		                     false,
							 false, 
							 false,
		                     "/sys/class/twx3d/lense"),						// sdHTCMr
		new StereoDeviceDesc(new int[]{ 0x30 }, 							// sdHTCSense3D
	                         new int[]{ 0x31 },
	                         new int[]{ 0x32 },
	                         true,
	                         true,
							 false,
							 false,
	                         "/sys/devices/platform/panel_3d/3D_mode"),		// sdHTCSense3D
		new StereoDeviceDesc(new int[]{ 0x10 }, 							// sdTN
	                         new int[]{ 0x20 },
	                         new int[]{ 0x40 },
	                         true,
	                         true,
							 false,
							 false,
	                         "/dev/mi3d_tn_ctrl"),							// sdTN
		new StereoDeviceDesc(new int[]{ 0x62 }, 							// sdSubPixel
	                         new int[]{ 0x42 },
	                         null,
	                         true,
	                         true,
							 false,
							 false,
	                         "/proc/3d-barrier")							// sdSubPixel
		};
	private StereoDevice stereoDevice = StereoDevice.sdUnknown;
	/// <summary>
	/// Static, so every Stereo instance shares it. It starts at 0, which is kNone.
	/// </summary>
	[System.NonSerializedAttribute]
	static int barrierState;
	private Interface3D stereoScript = null;
	/// <summary>
	/// Frames left in the rotate and blank sequence that SetBarrierState starts for sdHTCSense3D.
	/// </summary>
	private int rotateCount = 0;
	/// <summary>
	/// Zero means no mask is saved, so a camera whose real mask is 0 is never restored from here.
	/// </summary>
	private int savedCullingMask = 0;
	[System.NonSerializedAttribute]
	static bool blankScreen = false;

	private AndroidJavaClass sense3DDisplaySetting;

	public virtual bool IsKnownDevice()
	{
		return ( stereoDevice != StereoDevice.sdUnknown );
	}

	virtual public StereoDevice GetDeviceType()
	{
		return stereoDevice;
	}
	
	public virtual void SetStereo(bool inEnabled)
	{
		// An LG Real3D device is given the squashed left/right layout, and every other device gets
		// the standard one.
		if (!inEnabled)
			mode = ThreeDMode.tdmOff;
		else
			mode = (stereoDevice == StereoDevice.sdLGReal3D)? ThreeDMode.tdmSquashedLR : ThreeDMode.tdmStandard;
	}

	public virtual void SetBarrierState(bool enabled)
	{
		const int kNone = 0;
		const int kNormal = 1;
		const int kPortrait = 2;
		// The parameter hides the component's own enabled property, so this.enabled is needed to
		// check whether the component is enabled.
		if (!this.enabled) 
			return;

		// With no rendering component the barrier stays off even when asked to turn on, which
		// happens when mode is tdmOff.
		int newBarrier = (enabled && (stereoScript != null))? kNormal : kNone;

		// Portrait is chosen only for devices whose row has a portrait sequence. For example, sdTN
		// held in Portrait gives kPortrait and writes its portrait bytes, while sdSony in Portrait
		// stays at kNormal.
		if (enabled && stereoDevice != StereoDevice.sdUnknown && deviceTable[(int)stereoDevice].portrait != null)
		{
			ScreenOrientation currentOrientation = Screen.orientation;
			if (currentOrientation == ScreenOrientation.Portrait || currentOrientation == ScreenOrientation.PortraitUpsideDown)
				newBarrier = kPortrait;
		}

		// Writing only on a change keeps the per-frame call from rewriting the control file every
		// frame.
		if (newBarrier != barrierState && stereoDevice != StereoDevice.sdUnknown)
		{
			// write barrier control file
			FileStream stream = null;

			try
			{
				StereoDeviceDesc desc = deviceTable[(int)stereoDevice];
				if (!String.IsNullOrEmpty(desc.file))
				{
					stream = File.Open(desc.file, FileMode.Open, FileAccess.Write);
					if (stream != null) 
					{
						// kNormal picks on, kNone picks off, and anything else picks portrait.
						// Each int is written as one byte.
						int[] states = (newBarrier == kNormal)? desc.on : ((newBarrier == kNone)? desc.off : desc.portrait);
						foreach(int ch in states)
							stream.WriteByte((byte)ch);
					}
				}
			}
			catch (Exception e)
			{
			}

			if (stream != null)
				stream.Close();

			// device specific barrier switch
			if (stereoDevice == StereoDevice.sdLGReal3D)
			{
				AndroidJavaObject surfaceHolder = GetSurfaceHolder();
				// Any state other than kNone uses the 120Hz panel mode.
				Real3DType realType = (newBarrier == kNone)? Real3DType.StandByPattern : Real3DType.StandByPanel_120Hz;

				AndroidJavaObject real3DInfoObj = new AndroidJavaObject("com.lge.real3d.Real3DInfo", new object[] { (newBarrier != kNone), (int)realType, 0 });
				AndroidJavaObject real3DObj = new AndroidJavaObject("com.lge.real3d.Real3D", new object[] { surfaceHolder });
				real3DObj.Call<bool>("setReal3DInfo", new object[] { real3DInfoObj });
			}
			else if (stereoDevice == StereoDevice.sdHTCSense3D)
			{
				// After the format switch, the screen is blanked for five frames while the
				// orientation is stepped through in OnPreCull.
				SetSense3DFormat((newBarrier == kNone)? Sense3DFormat.Sense3DFormat_HorizontalLeftRight : Sense3DFormat.Sense3DFormat_VerticalRightLeft);
				rotateCount = 5;
				blankScreen = true;
			}
		}

		barrierState = newBarrier;
	}

	/// <summary>
	/// Uses the class handle saved by InitSense3D, so it only works after HTC detection has
	/// succeeded.
	/// </summary>
	virtual public void SetSense3DFormat(Sense3DFormat inFormat)
	{
		AndroidJavaObject surfaceHolder = GetSurfaceHolder();
		try 
		{
			AndroidJavaObject surface = surfaceHolder.Call<AndroidJavaObject>("getSurface", new object[] {});
			if (surface != null)
				sense3DDisplaySetting.CallStatic<bool>("setStereoscopic3DFormat", new object[] { surface, (int)inFormat });
		}
		catch(Exception e)
		{
		}
	}

	/// <summary>
	/// The device counts as Real3D when both LG Java classes can be built. If a constructor throws,
	/// the exception is swallowed and the device stays unknown.
	/// </summary>
	public virtual void InitReal3D(AndroidJavaObject inSurfaceHolder)
	{
		try
		{
			AndroidJavaObject surfaceHolder = GetSurfaceHolder();
			AndroidJavaObject real3DInfoObj = new AndroidJavaObject("com.lge.real3d.Real3DInfo", new object[] { false, 0, 0 });
			AndroidJavaObject real3DObj = new AndroidJavaObject("com.lge.real3d.Real3D", new object[] { surfaceHolder });

			if (real3DObj != null && real3DInfoObj != null)
			{
				stereoDevice = StereoDevice.sdLGReal3D;
			}
		}
		catch (Exception e)
		{
		}
	}

	public virtual void InitSense3D(AndroidJavaObject inSurfaceHolder)
	{
		// The HTC Java class is only tried on devices whose model name starts with "HTC".
		if (!SystemInfo.deviceModel.StartsWith("HTC"))
			return;
		try
		{
			sense3DDisplaySetting = new AndroidJavaClass("com.htc.view.DisplaySetting");
			if (sense3DDisplaySetting != null)
			{
				AndroidJavaObject surface = inSurfaceHolder.Call<AndroidJavaObject>("getSurface", new object[] {});
				// Format 0 is Sense3DFormat_HorizontalLeftRight. Detection succeeds only if the
				// platform accepts this call.
				bool setSetting = (surface != null && sense3DDisplaySetting.CallStatic<bool>("setStereoscopic3DFormat", new object[] {surface, 0 }));

				if (setSetting)
				{
				    stereoDevice = StereoDevice.sdHTCSense3D;
				}
			}
		}
		catch (Exception e)
		{
		}
	}

	/// <summary>
	/// Gets the SurfaceView class through Class.forName, then checks the children of the Unity
	/// player's view. Returns the holder of the first child that is a SurfaceView, or null if there
	/// is none or any call throws.
	/// </summary>
	public virtual AndroidJavaObject GetSurfaceHolder()
	{
		AndroidJavaObject surfaceHolder = null;
		try
		{
			AndroidJavaObject surfaceView = new AndroidJavaClass("java.lang.Class").CallStatic<AndroidJavaObject>("forName", new object[] { "android.view.SurfaceView" });

			AndroidJavaObject player = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject mUnityPlayer = player.Get<AndroidJavaObject>("mUnityPlayer");
			AndroidJavaObject viewObject = mUnityPlayer.Call<AndroidJavaObject>("getView", new object[] {});
			int count = viewObject.Call<int>("getChildCount", new object[] {});

			for (int i = 0; i < count && surfaceHolder == null; i++)
			{
				AndroidJavaObject view = viewObject.Call<AndroidJavaObject>("getChildAt", new object[] { i });
				if ( surfaceView.Call<bool>("isInstance", new object[] { view } ))
					surfaceHolder = view.Call<AndroidJavaObject>("getHolder");
			}
		}
		catch(Exception e)
		{
		}
		return surfaceHolder;
	}

	public virtual void Awake()
	{
		AndroidJavaObject surfaceHolder = GetSurfaceHolder();
		if (surfaceHolder != null)
		{
			// Real3D detection runs first, and a later success from Sense3D overwrites the result.
			InitReal3D(surfaceHolder);
			InitSense3D(surfaceHolder);
		}

		// Starts at index 3 because the rows before it have no control file. Rows are tried in
		// table order, and the first file that opens for writing sets the device.
		for (int i = 3; i < deviceTable.Length && stereoDevice == StereoDevice.sdUnknown; i++)
		{
			FileStream stream = null;
			try
			{
				stream = File.Open(deviceTable[i].file, FileMode.Open, FileAccess.Write);

				if (stream != null)
					stereoDevice = (StereoDevice)i;
			}
			catch (Exception e)
			{
			}

			if (stream != null)
				stream.Close();
		}

		if (stereoDevice != StereoDevice.sdUnknown)
		{
			// Copies the per-device interlace defaults over the values set in the inspector.
			verticalInterlace = deviceTable[(int)stereoDevice].verticalInterlace;
			interlaceShift = deviceTable[(int)stereoDevice].interlaceShift;
		}
	}

	public virtual void CheckScript()
	{
		// Removes the current component when the mode is off or when its type does not match the
		// mode. This relies on Unity's implicit bool test, so a destroyed component also counts as
		// absent.
		if (mode == ThreeDMode.tdmOff && stereoScript || 
		   (mode == ThreeDMode.tdmStandard && (stereoScript && stereoScript.GetType() != typeof(Standard3D)) || 
		    (mode == ThreeDMode.tdmPower && (stereoScript && stereoScript.GetType() != typeof(Power3D)) ||
		    (mode == ThreeDMode.tdmSquashed && (stereoScript && stereoScript.GetType() != typeof(Squashed3D)) ||
		    (mode == ThreeDMode.tdmSquashedLR && (stereoScript && stereoScript.GetType() != typeof(SquashedLR)))))))
		{
			Destroy(stereoScript);
			stereoScript = null;
		}

		if (mode == ThreeDMode.tdmStandard && stereoScript == null)
			stereoScript = gameObject.AddComponent(typeof(Standard3D)) as Standard3D;
		else if (mode == ThreeDMode.tdmPower && stereoScript == null )
			stereoScript = gameObject.AddComponent(typeof(Power3D)) as Power3D;
		else if (mode == ThreeDMode.tdmSquashed && stereoScript == null )
			stereoScript = gameObject.AddComponent(typeof(Squashed3D)) as Squashed3D;
		else if (mode == ThreeDMode.tdmSquashedLR && stereoScript == null )
			stereoScript = gameObject.AddComponent(typeof(SquashedLR)) as SquashedLR;
	}
	
	// Called before camera starts culling
	public virtual void OnPreCull()
	{
		CheckScript();
		// Called every frame. Thanks to the change check it only acts after focus loss, pause or a
		// change of orientation.
		SetBarrierState(true);

		if (rotateCount > 0)
		{
			// Trace from 5: the frame it starts counts to 4 and does nothing. The next frames set
			// Portrait at 3, LandscapeLeft at 2 and AutoRotation at 1. At 0 the blanking is
			// cleared.
			rotateCount--;
			if (rotateCount == 0)
				blankScreen = false;
			else if (rotateCount == 1)
				Screen.orientation = ScreenOrientation.AutoRotation;
			else if (rotateCount == 2)
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			else if (rotateCount == 3)
				Screen.orientation = ScreenOrientation.Portrait;
		}

		if (blankScreen)
		{
			// Saves the mask only once, so later blank frames do not overwrite it with 0.
			if (savedCullingMask == 0)
			{
				savedCullingMask = camera.cullingMask;
				camera.cullingMask = 0;
			}
			GL.Clear(true, true, Color.black);
		}
		else if (savedCullingMask != 0)
		{
			camera.cullingMask = savedCullingMask;
			savedCullingMask = 0;
		}

		if (!enabled || !gameObject.activeInHierarchy || !stereoScript)
			return;

		bool vinterlace = verticalInterlace;
		bool ishift = interlaceShift;
		
		// Devices without a portrait barrier state get their interlace direction flipped in
		// portrait, because the panel lines then run the other way.
		if (stereoDevice == StereoDevice.sdUnknown || deviceTable[(int)stereoDevice].portrait == null)
		{
			ScreenOrientation currentOrientation = Screen.orientation;
			if (currentOrientation == ScreenOrientation.Portrait || currentOrientation == ScreenOrientation.PortraitUpsideDown)
				vinterlace = !vinterlace;
		} 
		else if (deviceTable[(int)stereoDevice].invertPortraitShift) {
			ScreenOrientation currentOrientation = Screen.orientation;
			if (currentOrientation == ScreenOrientation.Portrait || currentOrientation == ScreenOrientation.PortraitUpsideDown)
				ishift = !ishift;
		}

		// The table row for sdUnknown is read here as well, since row 0 exists.
		if (deviceTable[(int)stereoDevice].rotateShift) {
			ScreenOrientation currentOrientation = Screen.orientation;
			if (currentOrientation == ScreenOrientation.LandscapeRight || currentOrientation == ScreenOrientation.PortraitUpsideDown)
				ishift = !ishift;
		}

		stereoScript.SetInterlace(vinterlace, ishift);

		// Camera properties must be restored
		camera.ResetWorldToCameraMatrix();
		// Resetting first means SetMapping gets the camera's default projection, not one left over
		// from the last frame's stereo changes.
		camera.ResetProjectionMatrix();
		camera.ResetAspect();

		stereoScript.SetMapping(focusZNear, focusZFar, separation, camera.projectionMatrix);
		// DoPreCull runs only after interlace and mapping have been set for this frame.
		stereoScript.DoPreCull();
	}
	
	public virtual void OnApplicationFocus(bool focus)
	{
		// Losing focus turns the barrier off, and regaining focus turns it back on if a component
		// exists.
		SetBarrierState(focus);
	}
	
	public virtual void OnApplicationPause()
	{
		// The barrier stays off until the next OnPreCull calls SetBarrierState(true).
		SetBarrierState(false);
	}
}
