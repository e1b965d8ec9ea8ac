/*
 * Runs the 3D main menu, where a menu camera either flies along named iTween paths or jumps to
 * their ends to move between the main, world select, options, help, credits and high score
 * stations. State holds the station the camera is at, and nextState holds where it is heading.
 * While a fly runs, State is CameraFly, which turns off the controls. OnFinishedCameraFly or
 * DoCameraJump then copies nextState into State, and a tap during a fly snaps straight to the
 * destination through HandleCameraJumps. Tapping an unlocked world flies the camera along that
 * world's path, whose completion callback StartGame hands the chosen world to the game. World
 * locks come from saved progress and from whether "fullgame" has been bought, and they are
 * refreshed by billing event listeners that remove themselves once they fire.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;

public class MainMenu : MonoSingleton<MainMenu>
{
	private Settings settings;
	private GameManager gameManager;
	private Gameplay gameplay;
	private Hud hud;

	/// <summary>
	/// The station the camera is at; it is CameraFly while a fly tween is still running.
	/// </summary>
	public MenuState State { get; private set; }
	public bool AreControlsActive {
		get { return State != MenuState.CameraFly;}
	}

	/// <summary>
	/// Destination set whenever a fly or jump starts, so it is valid even mid-flight; Escape
	/// handling and HandleCameraJumps both switch on it rather than on State.
	/// </summary>
	private MenuState nextState;
	
	public Camera menuCamera;
	/// <summary>
	/// Camera position captured in Awake; EnableCamera puts the camera back here whenever the menu
	/// is shown or hidden.
	/// </summary>
	private Vector3 cameraStart;
			
	public GameObject btnPlayGame;
	public GameObject btnOptions;
	public GameObject btnHelp;
	public GameObject btnBackOptions;
	public GameObject btnBackWorld;
	public GameObject btn3d;
	public GameObject btnCredits;
	public GameObject btnHighScores;
	public GameObject btnCreditsSign;
	public GameObject btnBackCredits;

	public GameObject sliderMusic;
	public GameObject sliderSfx;
	
	/// <summary>
	/// Local x range of both volume sliders: -0.6 means volume 0 and 0.8 means volume 1, a span of
	/// 1.4.
	/// </summary>
	private const float SliderStartX = -0.6f;
	private const float SliderEndX = 0.8f;
	/// <summary>
	/// Slider rest positions with x forced to SliderStartX in Awake, so only their y and z are
	/// used; x is always recomputed from the volume.
	/// </summary>
	private Vector3 musicStart;
	private Vector3 sfxStart;
	/// <summary>
	/// Finger that began the current slider drag, set to -1 on release so that later drag phases
	/// from other fingers are ignored.
	/// </summary>
	private int dragFingerIndex;
	private GameObject dragObject;
	
	[System.Serializable]
	public class WorldSelect
	{
		[HideInInspector]
		public bool locked;
		/// <summary>
		/// StartGame indexes worldSelect by this number, so each entry's worldNo should match its
		/// position in the array; it also builds the fly path name, for example 2 gives "World_02".
		/// </summary>
		public int worldNo;
		public GameObject btnPlay;
		public GameObject btnWorld;
		public GameObject lightWorld;
	}
	public WorldSelect[] worldSelect;
	/// <summary>
	/// World picked by the last accepted tap; JumpToGame falls back to its worldNo when it is given
	/// no world.
	/// </summary>
	private WorldSelect selectedWorld;
	
	public Portal portal;
	public Logo[] logo;
	public Credits credits;
	public HighScores highScores;
	public GameObject helpScreen;

	private enum PathDirection { Forwards, Backwards }

	void Awake()
	{
		settings = Settings.Instance;
		gameManager = GameManager.Instance;
		gameplay = Gameplay.Instance;
		hud = Hud.Instance;

		// Captured before any fly or jump moves the camera, so it stays the true resting point.
		cameraStart = menuCamera.transform.position;
		musicStart = sliderMusic.transform.localPosition;
		sfxStart = sliderSfx.transform.localPosition;
		musicStart.x = SliderStartX;
		sfxStart.x = SliderStartX;

		// Begin initialising the google play billing
		if (!gameManager.InTrialMode && !AndroidBillingManager.isInited) {
			// The listener is added before init so that the products-retrieved event reaches
			// OnInitMainMenu and refreshes the locks; trial mode skips billing altogether.
			AndroidInAppPurchaseManager.instance.addEventListener("on_retrieve_products_finished", OnInitMainMenu );
			AndroidBillingManager.init();
		}
	}
	
	/// <summary>
	/// Shows the menu at its main station, restores the lock, volume and panel state, and then does
	/// one of three things: it jumps straight to world select, resumes a saved game in progress, or
	/// drops the logos.
	/// </summary>
	public void Initialise(bool bStartWorldSelect = false)
	{
		EnableMainMenu(true);

		// Check our cached IAB data
		SetUnlockedWorlds(AndroidBillingManager.isInited);

		// Disable 3D button if stereo unsupported
		if (gameManager.IsStereoSupported())
			btn3d.SetActive(true);
		else
			btn3d.SetActive(false);

		World world = GetComponent<World>();
		if (world) {
			world.ApplyRenderSettings();
		}
		
		State = MenuState.Main;

		// Cleared so that a world picked in an earlier visit cannot be used by JumpToGame.
		selectedWorld = null;
		AudioController.PlayMusic("MainTheme");
		// Places each slider for the saved volume and also pushes that volume into its audio
		// category.
		SetVolumeSlider(sliderMusic, musicStart, settings.musicVolume);
		SetVolumeSlider(sliderSfx, sfxStart, settings.sfxVolume);
		credits.Reset();
		highScores.Reset();
		helpScreen.SetActive(false);

		if (gameManager.InTrialMode)
			hud.BringInTrialActiveText();

		if (bStartWorldSelect)
		{
			// Set before the jump, because DoCameraJump copies nextState into State.
			nextState = MenuState.WorldSelect;
			DoCameraJump("PathToWorldSelect", PathDirection.Forwards);
		}
		else if (settings.inProgress != 0) {
			gameplay.GameLoad();
			StartCoroutine ( JumpToGame(gameplay.worldNo, false) );
		}
		else
		{
			foreach (Logo l in logo) {
				l.StartDrop();
			}
		}
		
		gameManager.FadeInScreen (0.5f, (int)Layer.MainMenu);
	}

	public void EnableMainMenu(bool enable)
	{
		gameObject.SetActive(enable);

		EnableCamera(enable);
	}
	
	/// <summary>
	/// Shows the menu and snaps the camera to the options station, hiding the credits button and
	/// sign while options are opened this way.
	/// </summary>
	public void BeginMenuOptions()
	{
		EnableMainMenu(true);

		nextState = MenuState.Options;
		btnCredits.SetActive(false);
		btnCreditsSign.SetActive(false);
		DoCameraJump("PathToOptions", PathDirection.Forwards);
		helpScreen.SetActive(false);
	}
	
	public void EndMenuOptions()
	{
		DoCameraJump("PathToOptions", PathDirection.Backwards);
		EnableMainMenu(false);

		nextState = MenuState.Main;
		btnCredits.SetActive(true);
		btnCreditsSign.SetActive(true);
		helpScreen.SetActive(true);
	}
	
	/// <summary>
	/// Clamps level to 0..1, positions the slider and applies the volume. For example, level 0.5
	/// gives x = -0.6 + 1.4 * 0.5 = 0.1. Any slider other than sliderMusic is treated as the sfx
	/// slider. Settings are only changed here; they are saved when the player leaves options.
	/// </summary>
	private void SetVolumeSlider(GameObject slider, Vector3 startPos, float level)
	{
		level = Mathf.Clamp(level, 0f, 1f);
		Vector3 pos = startPos;
		pos.x = SliderStartX + (SliderEndX-SliderStartX)*level;
		slider.transform.localPosition = pos;
		if (slider == sliderMusic) {
			settings.musicVolume = level;
			AudioController.SetCategoryVolume("Music", level);
		}
		else {
			settings.sfxVolume = level;
			AudioController.SetCategoryVolume("Sfx", level);
		}
	}
	
	public void EnableCamera(bool enable)
	{
		// Reset whether enabling or disabling, so the menu always reopens from the starting view.
		menuCamera.transform.position = cameraStart;
		menuCamera.camera.enabled = enable;
	}
	
	/// <summary>
	/// Tweens the camera along the path, or along its reverse to go back. State stays CameraFly
	/// until the tween calls OnFinishedCameraFly, so callers can set nextState after this call
	/// returns.
	/// </summary>
	private void DoCameraFly(string pathName, float time, PathDirection dir)
	{
		Vector3[] path = (dir == PathDirection.Forwards) ? iTweenPath.GetPath(pathName) : iTweenPath.GetPathReversed(pathName);
		iTween.MoveTo (menuCamera.gameObject, iTween.Hash(
			"path", path
			, "time", time
			, "oncompletetarget", gameObject
			, "oncomplete", "OnFinishedCameraFly"
			, "easetype", iTween.EaseType.easeInOutQuad
			));
		State = MenuState.CameraFly;
	}
	
	private void DoCameraJump(string pathName, PathDirection dir)
	{
		Vector3[] path = (dir == PathDirection.Forwards) ? iTweenPath.GetPath(pathName) : iTweenPath.GetPathReversed(pathName);
		// Stopping any running tween keeps a fly that is still pending from finishing later and
		// overwriting State or starting a game.
		iTween.Stop(menuCamera.gameObject);
		// Moves the camera to the path's last point; on a reversed path that is the original
		// start.
		menuCamera.transform.position = path[path.Length-1];
		State = nextState;
	}
	
	private void AnimateButtonTap(GameObject button, TapGesture gesture)
	{
		// Grows the button to 1.2 over 0.1s, then shrinks it back after a 0.1s delay, so the two
		// tweens run one after the other.
		iTween.ScaleTo(button, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.ScaleTo(button, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.1f, "delay", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));

		// The tap is projected to the button's distance from the camera, so the pooled flash
		// appears on the button itself.
		float depth = button.transform.position.z - menuCamera.transform.position.z;
		Vector3 pos = gameManager.GetWorldPosition(menuCamera, gesture.Position, depth);
		Transform prefab = PoolManager.Pools["MenuParticles"].prefabs["ButtonTap"];
		ParticleSystem ps = PoolManager.Pools["MenuParticles"].Spawn(prefab.GetComponent<ParticleSystem>(), pos, button.transform.rotation);
		ps.gameObject.layer = (int)Layer.MainMenu;
		
		AudioController.Play("MenuButton");
	}

	private void WorldButtonTap(WorldSelect ws)
	{
		// Places the portal 0.8 up and 0.3 forward from the play button, in the button's own local
		// space.
		Vector3 offset = new Vector3(0, 0.8f, 0.3f);
		portal.Initialise(ws.btnPlay.transform.TransformPoint(offset));
		
		iTween.ScaleTo(ws.btnPlay, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.ScaleTo(ws.btnPlay, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.1f, "delay", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));
		
		AudioController.Play("MenuButton");
	}

	private void MoveToWorld(WorldSelect ws)
	{
		// When the 2s fly completes, iTween calls StartGame with worldNo as its argument.
		iTween.MoveTo (menuCamera.gameObject, iTween.Hash(
			"path", iTweenPath.GetPath("World_0"+ws.worldNo)
			, "time", 2f
			, "oncompletetarget", gameObject
			, "oncomplete", "StartGame"
			, "oncompleteparams", ws.worldNo
			, "easetype", iTween.EaseType.easeInOutQuad
			));
		State = MenuState.CameraFly;
		// Set so that a tap during this fly reaches HandleCameraJumps, which starts the game at
		// once through JumpToGame.
		nextState = MenuState.StartGame;
	}
	
	void OnGUI()
	{
	}
	
	/// <summary>
	/// Keyboard controls: L resumes the saved game, and keys 1 to 5 start worlds 0 to 4 directly,
	/// still subject to the lock check in StartGame.
	/// </summary>
	public void HandleMainMenu()
	{
		if (gameManager.TrialPeriodEnded)
			return;
		
		if (Input.GetKeyDown(KeyCode.L))
		{
			gameplay.GameLoad();
			StartCoroutine ( JumpToGame(gameplay.worldNo, false) );
		}
		
		if (Input.GetKeyDown(KeyCode.Alpha1))
			StartGame(0);
		if (Input.GetKeyDown(KeyCode.Alpha2))
			StartGame(1);
		if (Input.GetKeyDown(KeyCode.Alpha3))
			StartGame(2);
		if (Input.GetKeyDown(KeyCode.Alpha4))
			StartGame(3);
		if (Input.GetKeyDown(KeyCode.Alpha5))
			StartGame(4);
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Switches on the destination, so Escape also works mid-flight: it flies back when the
			// controls are active and jumps back otherwise, and at the main station it quits.
			switch(nextState)
			{
			case MenuState.Main:
				Application.Quit();
				break;
			case MenuState.WorldSelect:
				nextState = MenuState.Main;
				if (AreControlsActive)
					DoCameraFly("PathToWorldSelect", 2f, PathDirection.Backwards);
				else
					DoCameraJump("PathToWorldSelect", PathDirection.Backwards);
				break;
			case MenuState.Options:
				settings.SaveSettings();
				nextState = MenuState.Main;
				if (AreControlsActive)
					DoCameraFly("PathToOptions", 1.33f, PathDirection.Backwards);
				else
					DoCameraJump("PathToWorldSelect", PathDirection.Backwards);
				break;
			case MenuState.Help:
				nextState = MenuState.Main;
				if (AreControlsActive)
					DoCameraFly("PathToHelp", 1.33f, PathDirection.Backwards);
				else
					DoCameraJump("PathToWorldSelect", PathDirection.Backwards);
				break;
			case MenuState.Credits:
				credits.Reset();
				// Credits go back to the options station rather than to main.
				nextState = MenuState.Options;
				if (AreControlsActive)
					DoCameraFly("PathToCredits", 1.33f, PathDirection.Backwards);
				else
					DoCameraJump("PathToCredits", PathDirection.Backwards);
				break;
			case MenuState.HighScores:
				highScores.Reset();
				nextState = MenuState.Main;
				if (AreControlsActive)
					DoCameraFly("PathToHelp", 1.33f, PathDirection.Backwards);
				else
					DoCameraJump("PathToWorldSelect", PathDirection.Backwards);
				break;
			}
		}
	}
	
	/// <summary>
	/// Called when the player taps during a fly; it finishes the move instantly at the destination.
	/// </summary>
	public void HandleCameraJumps()
	{
		switch (nextState)
		{
		case MenuState.Main:
			DoCameraJump("PathToOptions", PathDirection.Backwards);
			break;
		case MenuState.WorldSelect:
			DoCameraJump("PathToWorldSelect", PathDirection.Forwards);
			break;
		case MenuState.Options:
			DoCameraJump("PathToOptions", PathDirection.Forwards);
			break;
		case MenuState.Help:
			DoCameraJump("PathToHelp", PathDirection.Forwards);
			break;
		case MenuState.Credits:
			DoCameraJump("PathToCredits", PathDirection.Forwards);
			// A delay of 0 shows the panel at once, instead of the 1.8 used when it follows a fly.
			credits.BringIn (0f);
			break;
		case MenuState.HighScores:
			DoCameraJump("PathToHelp", PathDirection.Forwards);
			highScores.BringIn (0f);
			break;
		case MenuState.StartGame:
			// The default arguments make JumpToGame use selectedWorld and stop the world fly, so
			// its completion callback cannot start the game a second time.
			StartCoroutine ( JumpToGame() );
			break;
		}
	}

	public IEnumerator JumpToGame(int inWorld = -1, bool tween = true)
	{
		if ( selectedWorld == null ) {
			yield return null;
		}
		
		// Fades the menu layer out over 1s and waits for the fade to finish before the game
		// starts.
		MonoSingleton<GameManager>.Instance.FadeOutScreen(1f, (int)Layer.MainMenu );
		yield return new WaitForSeconds(1f);
		
		if (tween) {
			iTween.Stop(menuCamera.gameObject);
		}
		
		// A value of -1 means no world was given, so the selected world is used.
		if (inWorld == -1) {
			inWorld = selectedWorld.worldNo;
		}
		
		StartGame (inWorld);
	}
	
	private void StartGame(int worldNo)
	{
		// Locked worlds are ignored, whether the request came from a tap, a key or a tween
		// callback.
		if (worldSelect[worldNo].locked)
			return;
		
		gameplay.worldNo = worldNo;
		gameManager.State = GameState.StartGame;
		portal.Deactivate();
	}

	/// <summary>
	/// Any tap quits once the trial has ended. During a fly, a tap completes the move. Otherwise
	/// the tapped object picks the action.
	/// </summary>
	private void OnTap(TapGesture gesture)
	{
		if (gameManager.TrialPeriodEnded) {
			Application.Quit ();
			return;
		}
		
		if (!AreControlsActive) {
			HandleCameraJumps();
			return;
		} 
		
		if (gesture.Selection == btnPlayGame) {
			AnimateButtonTap(btnPlayGame, gesture);
			DoCameraFly("PathToWorldSelect", 2f, PathDirection.Forwards);
			nextState = MenuState.WorldSelect;
		} else if (gesture.Selection == btnOptions) {
			AnimateButtonTap(btnOptions, gesture);
			DoCameraFly("PathToOptions", 1.33f, PathDirection.Forwards);
			nextState = MenuState.Options;
			helpScreen.SetActive(false);
		} else if (gesture.Selection == btnHelp) {
			AnimateButtonTap(btnHelp, gesture);
			DoCameraFly("PathToHelp", 1.33f, PathDirection.Forwards);
			nextState = MenuState.Help;
			helpScreen.SetActive(true);
		}
		else if (gesture.Selection == btn3d) {
			AnimateButtonTap(btn3d, gesture);
			settings.enableStereo = !settings.enableStereo;
			gameManager.EnableStereo(settings.enableStereo);
		} else if (gesture.Selection == btnHighScores) {
			AnimateButtonTap(btnHighScores, gesture);
			// High scores share the help station and its camera path.
			DoCameraFly("PathToHelp", 1.33f, PathDirection.Forwards);
			nextState = MenuState.HighScores;
			helpScreen.SetActive(false);
			highScores.UpdateScores(settings.highScores, -1);
			highScores.BringIn (1.8f);
		} else if (gesture.Selection == btnCredits) {
			AnimateButtonTap(btnCredits, gesture);
			DoCameraFly("PathToCredits", 1.33f, PathDirection.Forwards);
			nextState = MenuState.Credits;
			helpScreen.SetActive(false);
			credits.BringIn (1.8f);
		} else if (gesture.Selection == btnBackCredits) {
			// One back button serves both credits and high scores; State is read for the resets,
			// nextState and the path before DoCameraFly changes it to CameraFly.
			if (State == MenuState.Credits)
				credits.Reset();
			if (State == MenuState.HighScores)
				highScores.Reset();
			AnimateButtonTap(btnBackCredits, gesture);
			nextState = (State == MenuState.Credits) ? MenuState.Options : MenuState.Main;
			DoCameraFly((State == MenuState.Credits) ? "PathToCredits" : "PathToHelp", 1.33f, PathDirection.Backwards);
		} else if (gesture.Selection == btnBackOptions) {
			// Settings are saved before leaving in both cases. When the game is paused, the
			// options were opened over the game, so gameplay dismisses them instead of the camera
			// flying back.
			settings.SaveSettings();
			
			if (gameManager.State == GameState.Pause )
			{
				gameplay.DismissOptionsMenu(0.5f, 0f);
			}
			else 
			{
				AnimateButtonTap(btnBackOptions, gesture);
				DoCameraFly("PathToOptions", 1.33f, PathDirection.Backwards);
				nextState = MenuState.Main;
			}
		} else if (gesture.Selection == btnBackWorld) {
			AnimateButtonTap(btnBackWorld, gesture);
			DoCameraFly("PathToWorldSelect", 2f, PathDirection.Backwards);
			nextState = MenuState.Main;
		} else {
			foreach(WorldSelect ws in worldSelect)
			{
				if (!ws.locked && (gesture.Selection == ws.btnPlay || gesture.Selection == ws.btnWorld))
				{
					bool bProceed = true;
					// World 0 always proceeds. Other worlds in the full, non-debug game need
					// "fullgame" bought. If billing never started, it is started again and buys
					// once its products arrive. If it was not bought, a purchase starts. In both
					// of those cases this tap does not proceed, so the player taps again after
					// unlocking.
					if (ws.worldNo > 0 && !gameManager.InTrialMode && !Debug.isDebugBuild) {
						// Not checked in debug builds, as the IAB component can't connect there
						if (AndroidBillingManager.IsProductPurchased("fullgame")) {
							// Unlocked already, proceed
							bProceed = true;
						} else if (!AndroidBillingManager.isInited) {
							// Not been successfully inited at all, re-init again
							AndroidInAppPurchaseManager.instance.addEventListener("on_retrieve_products_finished", OnInitMainMenuPurchase );
							AndroidBillingManager.init();
							bProceed = false;
						} else if (!AndroidBillingManager.IsProductPurchased("fullgame")) {
							// Didn't purchase, and not been confirmed previously
							AndroidInAppPurchaseManager.instance.addEventListener("on_product_purchased", OnPurchasedMainMenu);
							AndroidBillingManager.purchase("fullgame");
							bProceed = false;
						}
					}
					if (bProceed) {
						WorldButtonTap(ws);
						MoveToWorld (ws);
						// Remembered for JumpToGame, which needs the world if the fly is cut
						// short.
						selectedWorld = ws;
					}
				}
			}
		}
	}
	
	private void OnDrag(DragGesture gesture)
	{
		// Only the two volume sliders can be dragged, and only while the camera is still.
		if (!AreControlsActive)
			return;
		
		if (gesture.Selection != sliderMusic && gesture.Selection != sliderSfx)
			return;
		
		FingerGestures.Finger finger = gesture.Fingers[0];
		if (gesture.Phase == ContinuousGesturePhase.Started)
		{
			dragFingerIndex = finger.Index;
			dragObject = gesture.Selection;
			iTween.ScaleTo(dragObject, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 0.5f, "easetype", iTween.EaseType.easeOutElastic));
		}
		else if (finger.Index == dragFingerIndex)
		{
			if (gesture.Phase == ContinuousGesturePhase.Updated)
			{
				// The touch is projected to the slider's depth and converted to its parent's local
				// space before the x is clamped. For example, a local x of 0.1 gives (0.1 + 0.6) /
				// 1.4 = 0.5.
				float depth = dragObject.transform.position.z - menuCamera.transform.position.z;
				Vector3 pos = gameManager.GetWorldPosition(menuCamera, gesture.Position, depth);
				pos = dragObject.transform.parent.InverseTransformPoint(pos);
				Vector3 startPos = (dragObject == sliderMusic) ? musicStart : sfxStart;
				Vector3 p = startPos;
				p.x = Mathf.Clamp (pos.x, SliderStartX, SliderEndX);
				float level = (p.x-startPos.x)/(SliderEndX-SliderStartX);
				SetVolumeSlider(dragObject, startPos, level);
			}
			else
			{
				// On release, the sfx slider plays a sample sound at its new volume.
				if (dragObject == sliderSfx)
				{
					AudioController.Play("MenuButton");
				}
				
				iTween.ScaleTo(dragObject, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.5f, "easetype", iTween.EaseType.easeOutElastic));
				dragFingerIndex = -1;
			}
		}
	}
	
	/// <summary>
	/// Called by name as the iTween completion callback of DoCameraFly.
	/// </summary>
	void OnFinishedCameraFly()
	{
		State = nextState;
	}

	private void SetUnlockedWorlds( bool isInited )
	{
		// In debug, trial or bought mode, a world is locked only above settings.unlockedWorld.
		// Otherwise worlds above 1 are also locked; with unlockedWorld 3, for example, worlds 0
		// and 1 are open and 2 and 3 are locked. Each world's light shows when it is unlocked.
		foreach (WorldSelect ws in worldSelect) {
			if ( Debug.isDebugBuild || gameManager.InTrialMode || AndroidBillingManager.IsProductPurchased("fullgame") ) { // debug builds can't connect the IAB component
				ws.locked = ws.worldNo > settings.unlockedWorld;
			} else {
				ws.locked = ws.worldNo > settings.unlockedWorld || ws.worldNo > 1;
			}
			ws.lightWorld.SetActive(!ws.locked);
		}
	}
	
	private void OnInitMainMenu( CEvent e )
	{
		BillingResult result = e.data as BillingResult;
		// The listener removes itself so that each registration is handled once.
		AndroidInAppPurchaseManager.instance.removeEventListener ("on_retrieve_products_finished", OnInitMainMenu );
		
		SetUnlockedWorlds ( result.isSuccess );
	}
	
	private void OnInitMainMenuPurchase( CEvent e )
	{
		BillingResult result = e.data as BillingResult;
		AndroidInAppPurchaseManager.instance.removeEventListener ("on_retrieve_products_finished", OnInitMainMenuPurchase );
		
		// After a successful re-init, the purchase that was put off by the tap starts now; the
		// locks are refreshed either way.
		if ( result.isSuccess ) {
			AndroidBillingManager.purchase("fullgame");
		}
		SetUnlockedWorlds ( result.isSuccess );
	}

	private void OnPurchasedMainMenu( CEvent e )
	{
		BillingResult result = e.data as BillingResult;
		AndroidInAppPurchaseManager.instance.removeEventListener ("on_product_purchased", OnPurchasedMainMenu );
		
		// Refreshes the locks; whether "fullgame" now counts as bought decides what unlocks.
		SetUnlockedWorlds ( true );
	}

	/// <summary>
	/// Stores 1 or 0 and writes the save, so the flag lasts across sessions.
	/// </summary>
	public void Fullgame( bool inFullgame )
	{
		if (inFullgame == true) {
			settings.fullGame = 1;
		}
		else {
			settings.fullGame = 0;
		}
		settings.SaveGame();
	}
	
	public bool Fullgame()
	{
		// Any nonzero stored value counts as the full game.
		if (settings.fullGame == 0 ) {
			return false;
		}
		else {
			return true;
		}
	}


}
