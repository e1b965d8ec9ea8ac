/*
 * Runs the in-game state machine: each call to HandleGame dispatches on State through vessel drop,
 * countdown and play, then the world-unlocked, buy and end-game screens, then back to a world
 * reload or to the main menu. Scoring, level-ups and world unlocks flow from UpdateRowsCompleted
 * through CheckLevelUp, SetLevel and UnlockNextWorld. Restart followed by LoadNextWorld reloads a
 * world while carrying the score across Initialise. Screens that wait for the player run as
 * coroutines that poll ScreenTapped, which OnTap sets only in the WaitForTap state. The buy screen
 * also waits on Android billing callbacks through three shared flags. Progress is saved into
 * Settings as JSON when the application pauses, and restored through GameLoad and the loadGame
 * flag that Initialise consumes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public class Gameplay : MonoSingleton<Gameplay>
{
    private const float StartTime = 3.1f;
    /// <summary>
    /// Seconds the end-game screen waits for a tap before EndGameSequence exits to the menu on its
    /// own.
    /// </summary>
    private const float TapWaitTime = 120f;

    /****************** Private Variables ******************/
    private Settings settings;
    private GameManager gameManager;
    private WorldManager worldManager;
    private GridManager gridManager;
    private ShapeManager shapeManager;

    private MainMenu menu;
    private Hud hud;
    private Scoring scoring;
    private PauseMenu pauseMenu;

    /// <summary>
    /// Counts up in PlayGame, and is reset to zero by each waiting coroutine, which then counts it
    /// up again while it polls for a tap.
    /// </summary>
    public float timer;

    /****************** Public Variables ******************/
    public Player player;

    public GameObject cube;

    public int worldNo;

    public int levelNo;
    public int score;
    /// <summary>
    /// Score to fall back on: set when a world is unlocked or the buy screen is reached, and when a
    /// saved game is loaded; Restart(false) restores score from it.
    /// </summary>
    public int savedScore;

    /// <summary>
    /// Rows cleared toward the current level only; the overflow past RowsToComplete carries into
    /// the next level through SetLevel.
    /// </summary>
    public int rowsCompleted;
    /// <summary>
    /// Rows still to clear across every level of the current world: the sum from CalculateTotalRows
    /// minus totalRowsCompleted.
    /// </summary>
    public int rowsLeft;
    /// <summary>
    /// purchaseShown, purchaseFinished and wasPurchased form a handshake: HandleBuyDisplay sets the
    /// first when it starts a billing request, and the billing callbacks set the other two when
    /// that request ends.
    /// </summary>
    private bool purchaseShown;
    private bool purchaseFinished;
    private bool wasPurchased;
    /// <summary>
    /// Set by GameLoad and cleared by Initialise after it has restored the saved grids and
    /// counters.
    /// </summary>
    public bool loadGame;


    /****************** Properties ******************/

    // The current state of the game state machine.
    public PlayState State { get; set; }

    // Is the game being played.
    public bool IsPlayingGame
    {
        get
        {
            return State == PlayState.PlayGame;
        }
    }

    // The creation time for the shape.
    public float ShapeCreateDelay { get; set; }

    // The shape speed.
    public float ShapeSpeed { get; set; }

    // The number of rows to complete at this level.
    public int RowsToComplete { get; set; }

    // Screen has been tapped.
    public bool ScreenTapped { get; set; }

    /****************** MonoBehaviour Methods ******************/

    // MonoBehaviour.Awake()
    private void Awake()
    {
        // Caches the manager and UI singletons once; the other methods reach them through these
        // fields.
        settings = Singleton<Settings>.Instance;
        gameManager = MonoSingleton<GameManager>.Instance;
        worldManager = MonoSingleton<WorldManager>.Instance;
        gridManager = MonoSingleton<GridManager>.Instance;
        shapeManager = MonoSingleton<ShapeManager>.Instance;

        menu = MonoSingleton<MainMenu>.Instance;
        hud = MonoSingleton<Hud>.Instance;
        scoring = MonoSingleton<Scoring>.Instance;
        pauseMenu = MonoSingleton<PauseMenu>.Instance;

        purchaseShown = false;
        purchaseFinished = false;
        wasPurchased = false;

        // Initialise does not reset worldNo unless it loads a saved game, so a restart reloads
        // whichever world UnlockNextWorld last moved to.
        worldNo = 0;
        score = 0;
        savedScore = 0;
        totalRowsCompleted = 0;
        totalRows = 0;
        ScreenTapped = false;
    }

    /****************** Private Methods ******************/

    /****************** Public Methods ******************/


    // Initialise the game.
    public void Initialise()
    {
        // stop any music playing
        StopMusic(1f);

        // Disable main menu
        menu.EnableMainMenu(false);
        player.EnableCamera(true);
        hud.EnableCamera(true);

        // The reset runs before the saved grids are loaded below, so the loaded contents are not
        // wiped.
        ResetAll();

        // Fade in game screen.
        gameManager.FadeInScreen(0.5f);

        this.purchaseShown = false;
        this.purchaseFinished = false;
        wasPurchased = false;

        // play the game
        State = PlayState.HandleVesselDrop;

        // Per-game counters are zeroed here, but worldNo is kept. LoadNextWorld puts score back
        // after this call.
        timer = 0f;
        levelNo = 0;
        rowsCompleted = 0;
        score = 0;
        totalRowsCompleted = 0;
        totalRows = 0;

        // previous game exited prematurely?
        if (settings.inProgress != 0)
        {
            // If inProgress is set but loadGame is clear, the saved game is discarded without
            // being loaded.
            if (loadGame)
            {
                // Four grids, indices 0 to 3, matching the four that GameSave writes.
                gridManager.grids[0].LoadGrid(settings.savedGame.GetGrid(0));
                gridManager.grids[1].LoadGrid(settings.savedGame.GetGrid(1));
                gridManager.grids[2].LoadGrid(settings.savedGame.GetGrid(2));
                gridManager.grids[3].LoadGrid(settings.savedGame.GetGrid(3));
                this.score = settings.savedGame.GetScore();
                this.savedScore = this.score;
                this.worldNo = settings.savedGame.GetWorld();
                this.levelNo = settings.savedGame.GetLevel();
                this.rowsCompleted = settings.savedGame.GetRowsCompleted();
                this.totalRowsCompleted = settings.savedGame.GetTotalRowsCompleted();
                loadGame = false;
            }
            // The save is cleared and persisted straight after use, so the same saved game is not
            // restored a second time.
            settings.inProgress = 0;
            settings.savedGame = null;
            settings.SaveGame();
        }
        // Load first world
        worldManager.LoadWorld(worldNo);
    }


    /// <summary>
    /// Pauses play for the options menu. Deactivating this GameObject also stops any coroutine
    /// running on this component, as Unity does for inactive objects.
    /// </summary>
    public void BringInOptionsMenu()
    {
        gameManager.State = GameState.Pause;
        gameObject.SetActive(false);
        player.EnableCamera(false);
        menu.BeginMenuOptions();
    }

    /// <summary>
    /// Returns to play and reopens the pause menu rather than resuming directly, so leaving the
    /// options menu lands on the pause menu.
    /// </summary>
    public void DismissOptionsMenu(float time = 0.5f, float delay = 0f)
    {
        gameManager.State = GameState.PlayGame;

        menu.EndMenuOptions();
        gameObject.SetActive(true);
        hud.EnableCamera(true);
        player.EnableCamera(true);
        pauseMenu.BringInPauseMenu(new TapGesture());
    }

    // Resets all the game elements to its default state.
    private void ResetAll()
    {

        // Reset components.
        iTween.Stop();
        player.Reset();
        shapeManager.Reset();
        gridManager.Reset();
        hud.ResetAnimations();
        pauseMenu.Reset();
    }

    // Restart the level. Resets scores and Initialise.
    public void Restart(bool resetScore = false)
    {

        // reset score
        if (resetScore)
        {
            score = 0;
        }
        else
        {
            score = savedScore;
        }

        StopMusic(0.75f);

        // The reload itself happens in LoadNextWorld once this fade has finished.
        gameManager.FadeOutScreen(0.75f);

        // Load next world.
        State = PlayState.LoadNextWorld;
    }


    // Set the current level.
    public void SetLevel(int lvl, int extraRows = 0, bool hideMessage = false)
    {
        // When lvl is past the current world's levels, UnlockNextWorld picks the branch. On 1 it
        // shows the world-unlocked screen, on 0 it appends another level to this world and carries
        // on, and on -1 it shows the buy screen. Both screen branches return before any level data
        // is read.
        World world = worldManager.CurrentWorld;

        if (world.LevelLimitReached(lvl))
        {
            // unlock the next level
            int limit = UnlockNextWorld();
            if (limit == 1)
            {
                // The unlock bonus is banked into savedScore, so a later Restart(false) keeps it.
                score += scoring.IncreaseByWorldUnlockedBonus();
                this.savedScore = this.score;

                hud.DismissScoreDisplay();
                hud.dimShapesLights(true);
                // UnlockNextWorld has already advanced worldNo, so the name and tag line are those
                // of the newly unlocked world.
                hud.BringInWorldUnlocked(score, worldManager.worlds[worldNo].name,worldManager.worlds[worldNo].tagLine);

                // HandleGame turns this state into the HandleWorldUnlockedDisplay coroutine.
                State = PlayState.WorldUnlocked;
                StopInGameSounds();
                AudioController.Play("WorldUnlock");
                worldManager.CurrentWorld.StopMusic();
                AudioController.PlayMusic("MenuLoop");
                return;

            } else if (limit == 0)
            {
                // no need to move to next world
                // allow more levels in this world
                world.AddNewLevel();
            }
            else if (limit<0)
            {
                score += scoring.IncreaseByWorldUnlockedBonus();
                this.savedScore = this.score;

                hud.DismissScoreDisplay();
                hud.dimShapesLights(true);
                // As with an unlock, worldNo already points at the next world even though it has
                // not been bought.
                hud.BringInBuy(score, worldManager.worlds[worldNo].name);

                // HandleGame turns this state into the HandleBuyDisplay coroutine.
                State = PlayState.Buy;
                StopInGameSounds();
                AudioController.Play("WorldUnlock");
                worldManager.CurrentWorld.StopMusic();
                AudioController.PlayMusic("MenuLoop");
                return;
            }
        }


        if (!world.IsValidLevel(lvl))
        {
            Debug.LogError("Level number is out of bounds : " + levelNo);
            return;
        }
        

        ShapeCreateDelay = world.level[lvl].shapeCreateDelay;
        // Speed rises by 0.2 per level from the world's base speed: with a base of 1.0, level 3
        // gives 1.6.
        ShapeSpeed = world.shapeSpeed + (0.2f*lvl);
        RowsToComplete = world.level[lvl].rowsToComplete;
        levelNo = lvl;
        // extraRows is the overflow from the previous level, so those rows already count toward
        // this one.
        rowsCompleted = extraRows;


        world.PlayMusic(levelNo);

        // dont' show message on the initial level
        // also don't show when extra rows dropped down after a level up (the level doesn't go up)
        if (levelNo != 0 && !hideMessage)
        {
            StopInGameSounds();
            AudioController.Play("LevelUp");

            hud.DisplayLevelUp();

            // The level-up bonus is added only when the message is shown, so calls from
            // HandleVesselDrop, which pass hideMessage true, never award it.
            score += scoring.IncreaseByLevelUpBonus();

        }

        // The HUD numbers levels from 1.
        hud.SetLevel(levelNo+1);

    }

    // Check if we can move to next level
    private void CheckLevelUp()
    {
        // Check if level up,
        if (rowsCompleted >= RowsToComplete)
        {
            // The pre-increment stores the new level before SetLevel runs. Example: with
            // RowsToComplete 10 and rowsCompleted 13, the call is SetLevel(levelNo + 1, 3, false),
            // so the 3 extra rows start the next level.
            SetLevel(++levelNo, rowsCompleted - RowsToComplete, false);
        }
    }

    // update row completed
    public void UpdateRowsCompleted(int numCompleted)
    {
        // Scoring sets the amount for this many rows cleared at once; the HUD shows it as a
        // "+amount" popup at the grid manager's score position.
        int amt = scoring.IncreaseByRowsCompleted(numCompleted);
        score += amt;
        hud.BringInRowScore(numCompleted, "+" + amt, gridManager.ScoreIncPos);

        rowsCompleted += numCompleted;
        // rowsCompleted is per level and falls back to the overflow on level-up, while
        // totalRowsCompleted keeps counting across the whole world for the rows-left display.
        totalRowsCompleted += numCompleted;

        // The total is worked out after CheckLevelUp, which can call AddNewLevel on the current
        // world.
        CheckLevelUp();
        CalculateTotalRows();
        // Example: levels needing 10, 15 and 20 rows give totalRows 45; after 12 rows are cleared,
        // rowsLeft is 33.
        rowsLeft = totalRows - totalRowsCompleted;

        // The two branches differ only in the third SetRowsLeft argument, which is true for world
        // index 4 and above.
        if (worldNo >= 4)
        {
            hud.SetRowsLeft(rowsLeft, true,true);
        }
        else
        {
            hud.SetRowsLeft(rowsLeft, true,false);
        }
        hud.SetScore(score);
    }

    /// <summary>
    /// Cuts the row-clear effects so they do not play over the level-up, unlock or buy sounds that
    /// follow.
    /// </summary>
    private void StopInGameSounds()
    {
        AudioController.Stop("ClearHugeRows");
        AudioController.Stop("ClearMultipleRows");
        AudioController.Stop("ClearRow");
    }
    
    /// <summary>
    /// Returns 1 when the next world exists and may be played, 0 when there is no next world, and
    /// -1 when the next world exists but the full game is not owned. Ownership is checked only in
    /// non-debug builds outside trial mode, and billing that is not yet initialised counts as not
    /// owned. In both the 1 and -1 cases, worldNo is advanced and unlockedWorld may be raised.
    /// </summary>
    public int UnlockNextWorld()
    {
        int retVal = 0;
        int world = worldNo + 1;
        if (!worldManager.WorldLimitReached(world))
        {
            retVal = 1;
            // unlockedWorld only grows here, and it is persisted at once so the unlock survives
            // even if the player then leaves the game.
            if (world > settings.unlockedWorld)
            {
                settings.unlockedWorld = world;
                settings.SaveGame();
                Debug.Log("Level Unlocked: " + world + " => " + worldManager.worlds[world].name);
            }
            else
            {
                Debug.Log("Already Unlocked: " + world + " => " + worldManager.worlds[world].name);
            }

            worldNo = world;


            if (!Debug.isDebugBuild)
            {
                // we are not in debug build
                if (!gameManager.InTrialMode)
                {

                    if (!AndroidBillingManager.isInited
                            || (AndroidBillingManager.isInited && !AndroidBillingManager.IsProductPurchased("fullgame")))
                    {
                        retVal = -1;
                    }
                }

            }
        }
        else
        {
            Debug.Log("Stay on current world");
            world = worldManager.GetLastWorld();
        }
        return retVal;
    }

    // Handle the game state machine.
    public void HandleGame()
    {
        // K and L are keyboard shortcuts: K saves the current game, and L loads the saved game and
        // restarts.
        if (Input.GetKeyDown(KeyCode.K))
        {
            GameSave();
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            GameLoad();
            // Restart fades out and moves to LoadNextWorld, whose call to Initialise consumes the
            // loadGame flag that GameLoad just set.
            Restart();
        }

        switch (State)
        {
            case PlayState.HandleVesselDrop:
                HandleVesselDrop();
                break;

            case PlayState.Countdown:
                HandleCountdown();
                break;

            case PlayState.PlayGame:
                PlayGame();
                break;

            // Each screen state starts its coroutine once and moves straight to WaitForTap, so the
            // next HandleGame call does not start a second copy.
            case PlayState.WorldUnlocked:
                StartCoroutine(HandleWorldUnlockedDisplay());
                State = PlayState.WaitForTap;
                break;

            case PlayState.Buy:
                StartCoroutine(HandleBuyDisplay());
                State = PlayState.WaitForTap;
                break;

            case PlayState.LoadNextWorld:
                LoadNextWorld();
                break;

            case PlayState.EndGame:
                StartCoroutine(EndGameSequence());
                State = PlayState.WaitForTap;
                break;

            case PlayState.FadeAndExitGame:
                FadeAndExitGame();
                break;

            case PlayState.Paused:
            case PlayState.Wait:
                break;

            // The grids keep being updated while waiting; OnTap sets ScreenTapped only in this
            // state.
            case PlayState.WaitForTap:
                gridManager.HandleGrids();
                break;
        }
    }

    /// <summary>
    /// Only HandleCountdown sets ready, so a pause before the first countdown has finished makes no
    /// save.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("Dimentia OnApplicationPause Called");

        if (ready)
        {
            GameSave();
        }
    }

    private void GameSave()
    {
        // Saving is skipped outside play or pause, but the log line below is still written.
        if (gameManager.State == GameState.PlayGame ||
            gameManager.State == GameState.Pause)
        {
            settings.inProgress = 1;
            settings.savedGame = new SaveGame();
            settings.savedGame.SetGrid(gridManager.grids[0].SaveGrid(), 0);
            settings.savedGame.SetGrid(gridManager.grids[1].SaveGrid(), 1);
            settings.savedGame.SetGrid(gridManager.grids[2].SaveGrid(), 2);
            settings.savedGame.SetGrid(gridManager.grids[3].SaveGrid(), 3);
            settings.savedGame.SetScore(score);
            settings.savedGame.SetWorld(worldNo);
            settings.savedGame.SetLevel(levelNo);
            settings.savedGame.SetRowsCompleted(rowsCompleted);
            settings.savedGame.SetTotalRowsCompleted(totalRowsCompleted);

            // ReferenceLoopHandling.Ignore makes Json.NET skip any property that points back to an
            // object already being serialized, instead of throwing.
            settings.savedGameStr= JsonConvert.SerializeObject(this.settings.savedGame, Formatting.None,
                new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });

            settings.SaveGame();
        }
        Debug.Log("Finished Save");
    }
    public void GameLoad()
    {
        // Only prepares the load; Initialise applies it the next time a world is loaded.
        if (settings.inProgress != 0)
        {
            loadGame = true;
            settings.savedGame= JsonConvert.DeserializeObject<SaveGame>(settings.savedGameStr);
        }
    }

    private int totalRows;
    private int totalRowsCompleted;
    /// <summary>
    /// Sums rowsToComplete over all levels of the current world, starting from zero on each call.
    /// </summary>
    private void CalculateTotalRows()
    {
        totalRows = 0;
        for(int i=0;i< worldManager.CurrentWorld.level.Count;i++)
        {
            totalRows = totalRows + worldManager.CurrentWorld.level[i].rowsToComplete;
        }
    }

    /*
     * Drop the vessel at start of each level
     * */
    private void HandleVesselDrop()
    {

        CalculateTotalRows();
        rowsLeft = totalRows - totalRowsCompleted;


        // Called again on later HandleGame calls: the first call drops the vessel while the grid
        // manager is dormant, and later calls wait for the drop to reach EndDrop.
        if (gridManager.State == GridState.Dormant)
        {
            player.SetCameraBackground();
            gridManager.DropVessel();
        }

        if (gridManager.State == GridState.EndDrop)
        {
            State = PlayState.Countdown;
            // hideMessage is true, so reapplying the current level shows no level-up message and
            // adds no bonus; rowsCompleted is passed back in so restored progress is kept.
            SetLevel(levelNo, rowsCompleted,true);
            hud.SetScore(score,false);
            if (worldNo >= 4)
            {
                hud.SetRowsLeft(rowsLeft,false,true);
            }
            else
            {
                hud.SetRowsLeft(rowsLeft,false,false);
            }
            hud.SetLevel(levelNo+1,false);
            hud.BringInScoreDisplay(0.5f);
            hud.StartCountdown(0.5f);
            hud.dimShapesLights(false);
        }
        
    }

    private bool ready;

    // Handle's the countdown from 3 to 1, before the game begins to play.
    private void HandleCountdown()
    {
        // A tap during the countdown cancels it through OnTap; either way, play begins only once
        // the HUD reports that the countdown has completed.
        if (hud.CountdownCompleted())
        {
            ready = true;
            State = PlayState.PlayGame;
            gridManager.State = GridState.NextShape;
        }
    }

    // Play's the game.
    private void PlayGame()
    {
        timer += Time.deltaTime;
        // Handle grids.
        gridManager.HandleGrids();

        // Handle player control.
        player.HandlePlayerControl();

        // Check for gameover.
        if (shapeManager.CurrentShape != null &&
            shapeManager.CurrentShape.HasStoppedAboveTopRow())
        {
            // The game ends when the current shape has come to rest above the top row; HandleGame
            // then starts EndGameSequence.
            State = PlayState.EndGame;
        }

        // Pause game on Esc key.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Esc opens the same pause menu that the pause button opens.
            pauseMenu.BringInPauseMenu(new TapGesture());
        }
    }

    private IEnumerator HandleBuyDisplayIOS()
    {
        yield return new WaitForSeconds(7f);

        ScreenTapped = false;
        timer = 0f;
        yield return null;
    }

    /// <summary>
    /// Shows the buy screen for 7 seconds, then clears any earlier tap. If the full game is still
    /// not owned, the first tap starts billing (initialising it first if needed), hides the buy
    /// screen and sets purchaseShown. The coroutine then polls until a billing callback sets
    /// purchaseFinished, and either restarts or leaves for the menu. Otherwise, a tap simply
    /// restarts.
    /// </summary>
    private IEnumerator HandleBuyDisplay()
    {
        yield return new WaitForSeconds(7f);

        ScreenTapped = false;
        timer = 0f;
        yield return null;


        if (!gameManager.InTrialMode)
        {
            if (!AndroidBillingManager.isInited
                    || (AndroidBillingManager.isInited && !AndroidBillingManager.IsProductPurchased("fullgame")))
            {


                while (true)
                {
                    timer += Time.deltaTime;
                    // ScreenTapped is not cleared after the first tap, so every later frame falls
                    // through to the purchaseFinished check.
                    if (this.ScreenTapped)
                    {
                        if (!purchaseShown)
                        {
                            if (!AndroidBillingManager.isInited)
                            {
                                // The listener is added before init so the products-retrieved
                                // event is caught. OnInitGameplayPurchase then either finds the
                                // game already owned or starts the purchase.
                                Singletone<AndroidInAppPurchaseManager>.instance.addEventListener("on_retrieve_products_finished", OnInitGameplayPurchase);
                                AndroidBillingManager.init();
                            }
                            else if (!AndroidBillingManager.IsProductPurchased("fullgame"))
                            {
                                Singletone<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_purchased", OnProductPurchasedGameplay);
                                AndroidBillingManager.purchase("fullgame");
                            }

                            hud.DismissBuy();
                            purchaseShown = true;
                        }
                        else if (this.purchaseFinished)
                        {
                            // The flags are cleared so a later buy screen starts the handshake
                            // from the beginning.
                            this.purchaseFinished = false;
                            purchaseShown = false;
                            if (this.wasPurchased)
                            {
                                this.wasPurchased = false;
                                // After a purchase, Restart reloads worldNo, which already points
                                // at the newly bought world.
                                this.Restart();
                            }
                            else
                            {
                                this.wasPurchased = false;
                                StartFadeAndExit();
                            }
                            yield break;
                        }
                    }

                    yield return null;
                }




            }
        }





        // Reached in trial mode, or when the full game is already owned.
        while (true)
        {
            timer += Time.deltaTime;
            if (this.ScreenTapped)
            {
                hud.DismissBuy();
                this.Restart();
                yield break;
            }

            yield return null;
        }
    }

    // This will display the world unlock message for a certain amount of time.
    private IEnumerator HandleWorldUnlockedDisplay()
    {
        // Because of the 7-second wait and the ScreenTapped reset after it, taps made while the
        // message is on screen are ignored.
        yield return new WaitForSeconds(7f);

        ScreenTapped = false;
        timer = 0f;
        yield return null;

        while (true)
        {
            timer += Time.deltaTime;
            if (this.ScreenTapped)
            {

                hud.DismissWorldUnlocked();
                // Restart keeps the banked score and reloads worldNo, which is now the unlocked
                // world.
                this.Restart();
                yield break;
            }

            yield return null;
        }
    }

    // Handle's the end game sequence.
    private IEnumerator EndGameSequence()
    {
        hud.DismissScoreDisplay();
        hud.BringInEndGame(score, settings.highScores);

        AudioController.Play("EndGame");

        // play menu music
        worldManager.CurrentWorld.StopMusic();
        AudioController.PlayMusic("MenuLoop");

        settings.SaveGame();

        yield return null;

        // The end screen stays up for 2 seconds before taps count.
        yield return new WaitForSeconds(2f);

        ScreenTapped = false;
        timer = 0f;
        yield return null;

        // With TapWaitTime at 120, an untouched end screen exits about 120 seconds after the
        // 2-second delay.
        while (true)
        {
            timer += Time.deltaTime;

            // if we tapped the screen head back to menu
            // if we have been here for too long head back
            if (this.ScreenTapped || timer > TapWaitTime)
            {
                StopMusic(0.75f);
                hud.DismissHighScores();
                hud.DismissEndGame();
                StartFadeAndExit();
                yield break;
            }

            yield return null;
        }

    }

    private void StopMusic(float fadeTime = 0f)
    {
        AudioController.StopMusic(fadeTime); 
    }

    /// <summary>
    /// Called by the end-game and buy screens; the exit itself happens in FadeAndExitGame once this
    /// fade has finished.
    /// </summary>
    public void StartFadeAndExit()
    {
        // back off music
        StopMusic(0.75f);

        // Fade out game screen
        gameManager.FadeOutScreen(0.75f);

        // Dismiss the score display
        hud.DismissScoreDisplay();


        // Submit high score, and keep it: the end-game save came before the submission.
        int position = settings.SubmitHighScore(score);
        settings.SaveGame();

        State = PlayState.FadeAndExitGame;
    }

    /// <summary>
    /// Called by HandleGame until the fade completes, then tears down the world and hands control
    /// to the main menu with its intro sequence.
    /// </summary>
    private void FadeAndExitGame()
    {
        // Wait until game screen has finished fading out.
        if (!gameManager.IsFadeComplete)
        {
            return;
        }

        ResetAll();

        worldManager.UnloadWorld();

        // previous game exited prematurely?
        if (settings.inProgress != 0)
        {
            // Clears any in-progress save, so a later GameLoad does not restore a game that has
            // already ended.
            settings.inProgress = 0;
            settings.savedGame = null;
            settings.SaveGame();
        }

        // Go to main menu.
        gameManager.State = GameState.MainMenu;
        bool startIntroSequence = true;
        menu.Initialise(startIntroSequence);
    }

    // Load the next world.
    private void LoadNextWorld()
    {
        // Wait until screen has finished fading out.
        if (!gameManager.IsFadeComplete)
        {
            return;
        }

        // score is copied into savedScore and put back after Initialise, which zeroes it. When a
        // saved game is being loaded, Initialise overwrites savedScore with the loaded score, so
        // the loaded score is the one kept.
        worldManager.UnloadWorld();
        savedScore = score;
        Initialise();
        score = savedScore;

    }

    //
    // Event Handlers
    //

    // Process tap events.
    private void OnTap(TapGesture gesture)
    {
        // Routes each tap by play state. A tap cancels the countdown, and during play only the
        // pause button acts. Taps go to the pause menu or its confirmation dialog while those are
        // open, and are flagged for the waiting coroutines.
        switch (State)
        {
            case PlayState.Countdown:
                hud.CancelCountdown();
                break;

            case PlayState.PlayGame:
                if (gesture.Selection == pauseMenu.btnPause)
                {
                    pauseMenu.OnPauseButton(gesture);
                }
                break;

            case PlayState.Paused:
                pauseMenu.HandlePauseMenu(gesture);
                break;

            case PlayState.WaitForConfirmation:
                pauseMenu.HandleConfirmationDialog(gesture);
                break;

            case PlayState.WaitForTap:
                ScreenTapped = true;
                break;

        }
    }

    /// <summary>
    /// Billing callback for a purchase: it removes itself so it runs once per request, then records
    /// completion and the result for HandleBuyDisplay to act on.
    /// </summary>
    private void OnProductPurchasedGameplay(CEvent e)
    {
        var bres = e.data as BillingResult;
        Singletone<AndroidInAppPurchaseManager>.instance.removeEventListener("on_product_purchased", OnProductPurchasedGameplay);
        this.purchaseFinished = true;
        if (bres.isSuccess)
        {
            this.wasPurchased = true;
        }
        else {
            this.wasPurchased = false;
        }
    }

    /// <summary>
    /// Callback after billing initialisation. A full game that is already owned counts as a
    /// finished purchase. If it is not owned, the purchase starts with OnProductPurchasedGameplay
    /// listening. A failed initialisation ends the handshake as not purchased.
    /// </summary>
    private void OnInitGameplayPurchase(CEvent e)
    {
        var bres = e.data as BillingResult;
        Singletone<AndroidInAppPurchaseManager>.instance.removeEventListener("on_retrieve_products_finished", OnInitGameplayPurchase);
        if (bres.isSuccess)
        {
            if (AndroidBillingManager.IsProductPurchased("fullgame"))
            {
                this.purchaseFinished = true;
                this.wasPurchased = true;
            }
            else {
                Singletone<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_purchased", OnProductPurchasedGameplay);
                AndroidBillingManager.purchase("fullgame");
            }
        }
        else {
            this.purchaseFinished = true;
            this.wasPurchased = false;
        }
    }

}
