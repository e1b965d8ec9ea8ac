/*
 * Drives the game's heads-up display: the score, rows-left and level readouts, the countdown,
 * row-score popups, the start, level-up, world-unlocked, buy and end-game banners, and the trial
 * notices. Each banner is a set of EffectManager texts whose animations start on staggered delays
 * and are later continued or reset, while their root objects are switched on and off. Start must
 * run first: it saves the score panel's home position, works out its on-screen end position, and
 * records the three shape lights' intensities for dimming. Update watches the GameManager for an
 * ended trial and keeps the active row-score popup turned toward the main camera.
 */
using UnityEngine;


public class Hud : MonoSingleton<Hud>
{
	/// <summary>
	/// Indexes the two-entry readout arrays such as scoreText: element 0 is the caption and element
	/// 1 is the number that the Set methods rewrite.
	/// </summary>
	private enum TextLabel
	{
		Label = 0,
		Value
	}
	public Camera hudCamera;

	public EffectManager countdown;
	public GameObject scoreDisplay;
	public EffectManager[] scoreText;
	public EffectManager[] rowsText;
	public EffectManager[] levelText;
	public EffectManager[] rowScores;
	/// <summary>
	/// Popup last shown by BringInRowScore, or null when there is none; Update turns it only while
	/// it is set and active.
	/// </summary>
	private GameObject currentRowScore = null;

	private GameManager gameManager;
	
	public GameObject trialTextRoot;
	public GameObject trialActiveTextRoot;
	public EffectManager[] trialText;
	public EffectManager trialPeriodExpiryText;
	
	public EffectManager[] startText;
	public EffectManager levelUp;
	
	public EffectManager[] worldUnlocked;
	public EffectManager[] buy;
	public EffectManager[] endGame;
	
	public HighScores highScores;
	
	public GameObject startTextRoot;
	public GameObject worldUnlockedRoot;
	public GameObject buyRoot;
	public GameObject endGameRoot;
	
	/// <summary>
	/// Filled in Start from three scene objects found by name. The saved intensities let
	/// dimShapesLights(false) bring the lights back after they were dimmed to zero.
	/// </summary>
	private Light[] shapesLight;
	private float[] shapesLightDefaultIntensity;
	
	// Save current image position for move back animation
	private Vector3 scoreStartPos;
	
	// Calculated end position for scrolling display
	public Vector3 scoreEndPos;
	
	
	// 3D Stereo Settings
	public float specNear;
	/// <summary>
	/// Passed with specSeperation to GameManager.UpdateStereoSettings, in the order separation,
	/// near, far, when the trial-ended text comes in.
	/// </summary>
	public float specFar;
	public float specSeperation;

	// Use this for initialization
	void Start ()
	{
		// Get our GameManager instance
		gameManager = MonoSingleton<GameManager>.Instance;
		
		// Save start position
		scoreStartPos = scoreDisplay.transform.position;
		
		// Set the screen end pos
		Vector3 viewPortPos = hudCamera.ViewportToWorldPoint(new Vector3(1.0f, 0.5f, scoreEndPos.z*1.37f));

		// Only the x of the viewport point at the right edge and half height is used below, so the
		// panel ends at the screen's right edge, with y and z taken from the inspector.
		// GameObject.Find returns null when no object has the name, so each of these three objects
		// must exist or GetComponent throws.
		shapesLight = new Light[3];
		shapesLight[0] = GameObject.Find ("ShapesLight_S1").GetComponent<Light>();
		shapesLight[1] = GameObject.Find ("ShapesLight_S2").GetComponent<Light>();
		shapesLight[2] = GameObject.Find ("ShapesLight_S3").GetComponent<Light>();

		shapesLightDefaultIntensity = new float[3];
		for (int i=0; i<3; i++)
		{
			shapesLightDefaultIntensity[i] = shapesLight[i].intensity;
		}
		
		// Reset everything
		scoreEndPos.x = viewPortPos.x;
		currentRowScore = null;
		// The starting readouts are score 0, 5 rows and level 1, each snapped to its end state.
		SetScore(0);
		SetRowsLeft(5);
		SetLevel(1);
		
		// This runs after the start position is saved, because it moves the score panel back to
		// that position.
		ResetAnimations();
	}

	public void EnableCamera(bool enable)
	{
		hudCamera.camera.enabled = enable;
	}

	public void ResetAnimations()
	{
		// Puts every HUD element back to hidden: animations are reset, row-score popups and banner
		// roots are deactivated, and the score panel returns to its saved start position, so Start
		// must already have run.
		foreach (EffectManager text in scoreText)
			text.ResetAnimation();
		foreach (EffectManager text in rowsText)
			text.ResetAnimation();
		foreach (EffectManager text in levelText)
			text.ResetAnimation();
		foreach (EffectManager text in rowScores)
		{
			text.ResetAnimation();
			text.gameObject.SetActive(false);
		}

		foreach (EffectManager text in trialText)
			text.ResetAnimation();
		
		trialTextRoot.SetActive(false);
		trialActiveTextRoot.SetActive(false);
		
		foreach (EffectManager text in startText)
			text.ResetAnimation();

		foreach (EffectManager text in worldUnlocked)
			text.ResetAnimation();
				
		countdown.ResetAnimation();
		levelUp.ResetAnimation();
		
		scoreDisplay.transform.position = scoreStartPos;
		scoreDisplay.SetActive(false);
		countdown.gameObject.SetActive(false);
		levelUp.gameObject.SetActive(false);
		startTextRoot.SetActive(false);
		worldUnlockedRoot.SetActive(false);
		endGameRoot.SetActive(false);
		
		currentRowScore = null;
	}

	public bool CountdownCompleted()
	{
		// True whenever the countdown object is inactive, which includes before StartCountdown and
		// after CancelCountdown or ResetAnimations.
		return !countdown.gameObject.activeSelf;
	}
	
	private void PlaySwishSound(float delay = 0)
	{
		// The "Appear" item is looked up only so it replays at its configured volume. The delay
		// can be negative, as DisplayStartText passes its delay minus 0.2.
		AudioItem audioItem = AudioController.GetAudioItem("Appear");
		AudioController.Play("Appear", audioItem.Volume, delay);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Once the trial has ended, this branch returns every frame, so row-score popups stop
		// turning. Activating trialTextRoot makes the inner check false afterwards, so the stereo
		// settings and the text are applied once.
		if (MonoSingleton<GameManager>.Instance.TrialPeriodEnded)
		{
			if (!trialTextRoot.activeSelf)
			{
				gameManager.UpdateStereoSettings(specSeperation, specNear, specFar);
				BringInTrialEndedText();
			}
			return;
		}
		
		if (currentRowScore != null && currentRowScore.activeSelf)
		{
			// The target takes the popup's own height, so LookAt turns it only about the vertical
			// axis. The 180° turn then points its forward axis away from the camera.
			Vector3 lookAt = Camera.main.transform.position;
		    lookAt.y = currentRowScore.transform.position.y;
		    currentRowScore.transform.LookAt(lookAt);
			currentRowScore.transform.Rotate(new Vector3(0, 180,0), Space.Self);
		}
	}
	
	private void BringInTrialEndedText()
	{
		EnableCamera(true);
		trialTextRoot.SetActive(true);
		
		foreach (EffectManager text in trialText)
			text.PlayAnimation();
	}

	public void BringInTrialActiveText()
	{
		EnableCamera(true);
		trialPeriodExpiryText.SetText(gameManager.trialEndDate);
		trialPeriodExpiryText.PlayAnimation();
		trialActiveTextRoot.SetActive(true);
	}
	
	
	public void SetScore(int score, bool setEndState = true)
	{
		// Only the Value entry changes; with setEndState false, SetEndState is not called after
		// the text is set.
		scoreText[(int)TextLabel.Value].SetText(score.ToString());
		if (setEndState)
		scoreText[(int)TextLabel.Value].SetEndState();
	}
	
	public void SetRowsLeft(int rows, bool setEndState = true, bool infinite=false)
	{
		// Any negative count shows the infinity sign: -1 gives "∞", and 5 gives "5".
		if (rows < 0)
			rowsText[(int)TextLabel.Value].SetText("∞"); //Infinite character
		else
			rowsText[(int)TextLabel.Value].SetText(rows.ToString());
		
		
		if (setEndState)
		rowsText[(int)TextLabel.Value].SetEndState();
	}
	
	public void SetLevel(int level, bool setEndState = true)
	{
		levelText[(int)TextLabel.Value].SetText(level.ToString());
		if (setEndState)
		levelText[(int)TextLabel.Value].SetEndState();
	}
	
	public void BringInScoreDisplay(float delay = 0)
	{
		scoreDisplay.SetActive(true);
		// Play the animations
		foreach (EffectManager text in scoreText)
			text.PlayAnimation(delay);
		foreach (EffectManager text in rowsText)
			text.PlayAnimation(delay);
		foreach (EffectManager text in levelText)
			text.PlayAnimation(delay);	
		
		// Slides the panel from wherever it is to scoreEndPos over one second after the delay,
		// with an elastic ease that overshoots and then settles.
		iTween.MoveTo(scoreDisplay, iTween.Hash(
						      "position", scoreEndPos,
						      "delay", delay,
						      "time", 1.0f,
						      "easetype", iTween.EaseType.easeOutElastic));
	}
	
	public void DismissScoreDisplay(float delay = 0)
	{
		// When the half-second move back finishes, iTween calls OnScoreDimiss on this object by
		// name, so that method must keep its name.
		iTween.MoveTo(scoreDisplay, iTween.Hash(
						        "position", scoreStartPos,
							"delay", delay,
						        "time", 0.5f,
		          			        "oncompletetarget", this.gameObject,
						        "oncomplete", "OnScoreDimiss",
						        "easetype", iTween.EaseType.easeInBack));
	}
	
	public void BringInRowScore(int numCompleted, string scoreText, Vector3 scorePos, float delay = 0)
	{
		EffectManager rowScore = null;
		
		// Picks a popup slot by rows cleared: 1–2 use slot 0, 3–4 slot 1, and 5 or more slot 2, so
		// 3 rows gives rowScores[1]. Zero or negative counts also fall to slot 0.
		if (numCompleted > 4)
			rowScore = rowScores[2];
		else if (numCompleted > 2)
			rowScore = rowScores[1];
		else
			rowScore = rowScores[0];
		
		// scoreText here is the string parameter, which hides the scoreText field.
		rowScore.SetText(scoreText);
		rowScore.transform.position = scorePos;
		// Kept so Update can turn it and OnRowScoreFinished can hide it. A new popup in another
		// slot before the last one finishes hides the older one, which stops its animation and
		// callback, so the callback always hides the popup that is kept here.
		if (currentRowScore != null && currentRowScore != rowScore.gameObject)
			currentRowScore.SetActive(false);
		currentRowScore = rowScore.gameObject;
		rowScore.gameObject.SetActive(true);
		// Resetting before playing makes a popup that is already showing start again from the
		// beginning.
		rowScore.ResetAnimation();
		rowScore.PlayAnimation(delay, OnRowScoreFinished);
	}
	
	
	public void StartCountdown(float delay = 0)
	{
		countdown.gameObject.SetActive(true);
		countdown.PlayAnimation(delay);
	}
	
	public void CancelCountdown()
	{
		countdown.ResetAnimation();	
		countdown.gameObject.SetActive(false);
	}
	
	public void DisplayStartText(string worldName, int totalRows, float delay = 0)
	{
		startTextRoot.SetActive(true);
		// The world name appears in double quotes. The second line, such as "Complete 20 rows" for
		// 20, follows half a second later, and when it finishes the whole start text root is
		// hidden.
		startText[0].SetText("\"" + worldName + "\"");
		startText[1].SetText("Complete " + totalRows + " rows");
		
		startText[0].PlayAnimation(delay);
		startText[1].PlayAnimation(delay + 0.5f, OnStartTextFinished);
		
		PlaySwishSound(delay-0.2f);
	}
	
	public void DisplayLevelUp(float delay = 0)
	{
		levelUp.gameObject.SetActive(true);
		levelUp.PlayAnimation(delay);
		
		// Burst of particles
		Transform particleTransform = PathologicalGames.PoolManager.Pools["Particles"].prefabs["LevelUp"];
		// Spawns a burst from the "Particles" pool's "LevelUp" prefab at the banner's position;
		// the pool and prefab must be registered under those names.
		PathologicalGames.PoolManager.Pools["Particles"].Spawn(particleTransform.GetComponent<ParticleSystem>(),levelUp.transform.position, levelUp.transform.rotation);
	}
	
	public void BringInBuy(int score, string worldName, float delay = 0)
	{
		// Needs at least five buy entries: the first two come in at once and the rest 5.5 to 6.1
		// seconds after the delay. The burst is placed at worldUnlocked[2]'s position.
		buyRoot.SetActive(true);
		
		buy[1].SetText("You scored " + score.ToString());
		
		buy[0].PlayAnimation(delay);
		buy[1].PlayAnimation(delay + 0.2f);
		
		buy[2].PlayAnimation(delay + 5.5f);
		buy[3].PlayAnimation(delay + 5.8f);
		buy[4].PlayAnimation(delay + 6.1f);
		
		// Burst of particles
		Transform particleTransform = PathologicalGames.PoolManager.Pools["Particles"].prefabs["LevelUp"];
		PathologicalGames.PoolManager.Pools["Particles"].Spawn(particleTransform.GetComponent<ParticleSystem>(),worldUnlocked[2].transform.position, worldUnlocked[2].transform.rotation);
	}
	
	public void DismissBuy()
	{
		foreach (EffectManager text in buy)
		text.ContinueAnimation();
	}
	

	public void BringInWorldUnlocked(int score, string worldName, string tagLine, float delay = 0)
	{
		worldUnlockedRoot.SetActive(true);
		// The shape lights go to zero while this banner shows; dimShapesLights(false) restores
		// them.
		dimShapesLights();
		
		worldUnlocked[1].SetText("You scored " + score.ToString());
		
		worldUnlocked[0].PlayAnimation(delay);
		worldUnlocked[1].PlayAnimation(delay + 0.2f);
		
		worldUnlocked[2].PlayAnimation(delay + 5.5f);
		worldUnlocked[3].PlayAnimation(delay + 5.9f);
		
		// Burst of particles
		Transform particleTransform = PathologicalGames.PoolManager.Pools["Particles"].prefabs["LevelUp"];
		PathologicalGames.PoolManager.Pools["Particles"].Spawn(particleTransform.GetComponent<ParticleSystem>(),worldUnlocked[2].transform.position, worldUnlocked[2].transform.rotation);
	}
	
	public void DismissWorldUnlocked()
	{
		foreach (EffectManager text in worldUnlocked)
		text.ContinueAnimation();
	}

	public void dimShapesLights(bool dim = true)
	{
		// Needs Start to have filled both arrays. A true dim sets each light to 0; false sets it
		// back to its saved intensity.
		for (int i=0; i<3; i++)
		{
			shapesLight[i].intensity = (dim)?0:shapesLightDefaultIntensity[i];
		}
	}
	
	public void BringInEndGame(int score, int[] inHighScores, float delay = 0)
	{
		dimShapesLights();
		endGameRoot.SetActive(true);
		endGame[1].SetText("Your score " + score.ToString());
		// Needs at least five entries, and the score must strictly beat index 4: 550 against 500
		// shows the message, while 500 clears the text.
		if (score > inHighScores[4])
			endGame[2].SetText("You have a new high score!");
		else
			endGame[2].SetText(string.Empty);
		
		endGame[0].PlayAnimation(delay);
		endGame[1].PlayAnimation(delay + 0.5f);
		endGame[2].PlayAnimation(delay + 0.7f);
		
		endGame[3].PlayAnimation(delay + 1.0f);
		
		// Burst of particles
		Transform particleTransform = PathologicalGames.PoolManager.Pools["Particles"].prefabs["LevelUp"];
		PathologicalGames.PoolManager.Pools["Particles"].Spawn(particleTransform.GetComponent<ParticleSystem>(),endGame[1].transform.position, endGame[1].transform.rotation);
				
	}
	
	public void DismissEndGame()
	{
		// endGame[3] keeps running here. DismissHighScores continues it, so the end-game screen is
		// fully dismissed only after both calls.
		endGame[0].ContinueAnimation();
		endGame[1].ContinueAnimation();
		endGame[2].ContinueAnimation();
	}

	
	public void BringInHighScores(int score, int[] inHighScores, int inNewScorePos, float delay = 0)
	{
		// Hands the list and the new score's position to HighScores before its entrance starts.
		highScores.UpdateScores(inHighScores, inNewScorePos);
		highScores.BringIn(delay);
	}
	
	public void DismissHighScores(){
		endGame[3].ContinueAnimation();
		highScores.Dismiss();
		
		
	}
	
	private void OnStartTextFinished()
	{
		// Called when the second start-text line finishes playing.
		startTextRoot.SetActive(false);
	}

	private void OnScoreDimiss()
	{
	}

	private void OnRowScoreFinished()
	{
		// Clearing the reference stops Update from turning the popup and leaves BringInRowScore no
		// older popup to hide.
		currentRowScore.SetActive(false);
		currentRowScore = null;
	}
}
