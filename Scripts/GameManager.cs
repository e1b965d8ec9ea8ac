/*
 * Coordinates the game's top-level flow: on startup it gathers the settings, menu and gameplay
 * singletons, loads saved settings and game data, configures stereo on the menu, player and HUD
 * cameras, and checks a date-based trial period. Each frame, Update dispatches on State, running a
 * one-shot initialisation for the menu or game before handing control to their per-frame handlers.
 * A single iTween camera-fade overlay is shared by both fade methods, and IsFadeComplete tracks
 * whether a fade is still running.
 */
using UnityEngine;
using System;

public class GameManager : MonoSingleton<GameManager>
{
    private Settings settings;
    private MainMenu menu;
    private Gameplay gameplay;

    private GameObject cameraFadeObj;
    private Stereo stereoMenu;
    private Stereo stereoPlayer;
    private Stereo stereoHUD;

    public GameObject mainMenuObject;

    public bool enableTrialPeriod;
    public string trialEndDate;

    #region Properties

    public bool IsFadeComplete { get; private set; }
    public GameState State { get; set; }
    public bool TrialPeriodEnded { get; private set; }

    public bool InTrialMode
    {
        get { return enableTrialPeriod; }
    }

    #endregion

    #region Initialisation

    void Start()
    {
        // These singletons and the cameras below must already exist, as the Stereo lookups
        // dereference them directly.
        this.settings = Settings.Instance;
        this.menu = MainMenu.Instance;
        this.gameplay = Gameplay.Instance;

        this.stereoMenu = this.menu.menuCamera.GetComponent<Stereo>();
        this.stereoPlayer = this.gameplay.player.playerCamera.GetComponent<Stereo>();
        this.stereoHUD = Hud.Instance.hudCamera.GetComponent<Stereo>();

        this.cameraFadeObj = iTween.CameraFadeAdd();
        this.IsFadeComplete = true;

        // Initialise, load and apply run in this order so that applied values come from the loaded
        // settings.
        this.settings.Initialise();
        this.settings.LoadSettings();
        this.settings.ApplySettings();
        this.settings.LoadGame();

        if (Debug.isDebugBuild)
        {
            this.settings.unlockedWorld = 4;
        }

        // Stereo is forced off when unsupported, whatever the saved preference says.
        if (this.IsStereoSupported())
        {
            this.EnableStereo(this.settings.enableStereo);
        }
        else
        {
            this.EnableStereo(false);
        }

        this.State = GameState.StartMenu;

        // The handler only writes the message and stack trace to the console; it does not stop the
        // exception.
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyExceptionHandler);

        this.CheckTrialPeriod();
    }

    static void MyExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        System.Exception exception = (System.Exception)args.ExceptionObject;
        Console.WriteLine("Exception: " + exception.Message);
        Console.WriteLine(exception.StackTrace);
    }

    public void CheckTrialPeriod()
    {
        if (!this.enableTrialPeriod)
            return;

        this.settings.LoadCurrentDate();

        DateTime currentDate = DateTime.Parse(this.settings.currentDate);
        // Taking the later of the saved date and the clock means winding the device clock back
        // cannot extend the trial.
        DateTime newCurrentDate = (DateTime.Now < currentDate) ? currentDate : DateTime.Now;

        // Appending 23:59 lets the trial run through the last minute of its end day; an unparsable
        // trialEndDate makes Parse throw.
        DateTime trialEnd = DateTime.Parse(this.trialEndDate + " 23:59");
        this.TrialPeriodEnded = (newCurrentDate > trialEnd);

        this.settings.SaveCurrentDate();
    }

    public bool IsStereoSupported()
    {
        // Both the player camera must report a known device and the Android side must allow
        // stereo.
        return this.stereoPlayer.GetDeviceType() != StereoDevice.sdUnknown && AndroidNative.allowStereo();
    }

    public void EnableStereo(bool enable)
    {
        this.stereoMenu.SetStereo(enable);
        this.stereoPlayer.SetStereo(enable);
        this.stereoHUD.SetStereo(enable);
    }

    /// <summary>
    /// Only the player and menu cameras are updated; the HUD camera keeps its existing values.
    /// </summary>
    public void UpdateStereoSettings(float separation, float focusNear, float focusFar)
    {
        this.stereoPlayer.separation = separation;
        this.stereoPlayer.focusZNear = focusNear;
        this.stereoPlayer.focusZFar = focusFar;

        this.stereoMenu.separation = separation;
        this.stereoMenu.focusZNear = focusNear;
        this.stereoMenu.focusZFar = focusFar;
    }

    #endregion

    #region Methods

    public void FadeInScreen(float fadeTime, int camLayer = 0)
    {
        cameraFadeObj.layer = camLayer;

        // Stays false until iTween calls OnScreenFadeComplete, which it finds by the method name
        // passed below, so renaming that method breaks the callback.
        this.IsFadeComplete = false;
        this.cameraFadeObj.SetActive(true);
        // Fading the overlay to amount 0 makes it transparent; the true parameter tells the
        // callback to deactivate it.
        iTween.CameraFadeTo(iTween.Hash("amount", 0.0f,
                                        "time", fadeTime,
                                        "oncompletetarget", this.gameObject,
                                        "oncomplete", "OnScreenFadeComplete",
                                        "oncompleteparams", true));
    }

    public void FadeOutScreen(float fadeTime, int camLayer = 0)
    {
        cameraFadeObj.layer = camLayer;

        this.IsFadeComplete = false;
        this.cameraFadeObj.SetActive(true);
        // Fading to amount 1 leaves the overlay covering the screen, so it stays active
        // afterwards.
        iTween.CameraFadeTo(iTween.Hash("amount", 1.0f,
                                        "time", fadeTime,
                                        "oncompletetarget", this.gameObject,
                                        "oncomplete", "OnScreenFadeComplete",
                                        "oncompleteparams", false));
    }

    #endregion

    #region Creation

    public Vector3 GetWorldPosition(Camera camera, Vector2 screenPos, float distance)
            {
                    Ray ray = camera.ScreenPointToRay(screenPos);
                    // Returns the point lying distance world units along the ray through the given
                    // screen position.
                    return ray.GetPoint(distance);
            }

            #endregion

    #region Update

    void Update()
    {
        switch (this.State)
        {
            case GameState.StartMenu:
                this.MenuInitialise();
                break;
            case GameState.MainMenu:
                this.menu.HandleMainMenu();
                break;
            case GameState.StartGame:
                this.GameInitialise();
                break;
            case GameState.PlayGame:
                this.gameplay.HandleGame();
                break;
        }
    }

    void MenuInitialise()
    {
        // State moves on before Initialise runs, so the init step happens once, and a state set
        // inside Initialise is not overwritten.
        this.State = GameState.MainMenu;
        this.menu.Initialise(false);
    }

    void GameInitialise()
    {
        this.State = GameState.PlayGame;
        this.gameplay.Initialise();
    }

    #endregion

    #region Events

    void OnScreenFadeComplete(bool hasFadedIn)
    {
        this.IsFadeComplete = true;

        if (hasFadedIn)
        {
            this.cameraFadeObj.SetActive(false);
        }
    }

    #endregion
}
