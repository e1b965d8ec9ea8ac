/*
 * Runs the in-game pause panel on the HUD. The pause button slides the panel in and pauses play
 * and the shape drop. A tap on a panel button slides it out and then resumes, opens options, or
 * asks to confirm a restart or exit. btnPressed keeps the button behind the current dismiss or
 * dialog, for OnPauseMenuDismissed and HandleConfirmationDialog to read later. The spawned tap
 * flash is kept in buttonFlash and returned to the pool when the panel is hidden or reset.
 */
using UnityEngine;
using PathologicalGames;

public class PauseMenu : MonoSingleton<PauseMenu>
{
	private GameManager gameManager;
	private Gameplay gameplay;
	private ShapeManager shapeManager;
	private Hud hud;
	
	public GameObject pauseMenu;
	private Vector3 menuStartPos;
	public Vector3 menuEndPos;
	
	public GameObject btnPause;
	public GameObject btnResume;
	public GameObject btnOptions;
	public GameObject btnRestart;
	public GameObject btnExit;
	
	public ConfirmDialog confirmDialog;
	
	private GameObject btnPressed;
	
	private ParticleSystem buttonFlash;

	void Start()
	{
		gameManager = GameManager.Instance;
		gameplay = Gameplay.Instance;
		shapeManager = ShapeManager.Instance;
		hud = Hud.Instance;

		// The scene's position is the hidden position; it is captured before Reset moves the panel
		// back to it.
		menuStartPos = pauseMenu.transform.localPosition;
		Reset ();
	}
	
	public void Reset()
	{
		DespawnButtonFlash();
		pauseMenu.SetActive(false);
		pauseMenu.transform.localPosition = menuStartPos;
		confirmDialog.Reset ();
		btnPressed = null;
	}
	
	/// <summary>
	/// particleOffset is added to the projection depth, so HandlePauseMenu's -0.5 moves the flash
	/// along the camera's view axis. The flash is parented to the button so it slides along with
	/// the panel.
	/// </summary>
	private void AnimateButtonTap(TapGesture gesture, float particleOffset = 0f)
	{
		GameObject button = gesture.Selection;
		iTween.ScaleTo(button, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.ScaleTo(button, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.1f, "delay", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));

		float depth = button.transform.position.z - hud.hudCamera.transform.position.z;
		Vector3 pos = gameManager.GetWorldPosition(hud.hudCamera, gesture.Position, depth + particleOffset);
		Transform prefab = PoolManager.Pools["MenuParticles"].prefabs["ButtonTap"];
		buttonFlash = PoolManager.Pools["MenuParticles"].Spawn(prefab.GetComponent<ParticleSystem>(), pos, button.transform.rotation);
		buttonFlash.gameObject.layer = (int)Layer.Hud;
		buttonFlash.transform.parent = button.transform;
		
		AudioController.Play("MenuButton");
	}

	private void DespawnButtonFlash()
	{
		if (buttonFlash != null) {
			PoolManager.Pools["MenuParticles"].Despawn(buttonFlash.transform);
			buttonFlash = null; //make sure we don't despawn it twice
		}
	}
	
	private void ResumeGame()
	{
		gameplay.State = PlayState.PlayGame;
		hud.BringInScoreDisplay(0.5f);
		hud.dimShapesLights(false);
		shapeManager.ResumeDrop();
	}

	public void HandlePauseMenu(TapGesture gesture)
	{
		// Any tapped object is recorded and flashed; a tap on nothing clears btnPressed, so
		// nothing below matches.
		if (gesture.Selection) {
			btnPressed = gesture.Selection;
			AnimateButtonTap(gesture, -0.5f);
		} else {
			btnPressed = null;
		}
		
		if (btnPressed == btnResume) {
			DismissPauseMenu (0.5f, 0f);
			ResumeGame();
		} else if (btnPressed == btnOptions) {
			// The options open only once this slide finishes, in OnPauseMenuDismissed.
			DismissPauseMenu(0.25f, 0f);
		} else if (btnPressed == btnRestart) {
			DismissPauseMenu(0.25f, 0f);
			// Play stays paused while the dialog is up; HandleConfirmationDialog reads btnPressed
			// to choose the action.
			confirmDialog.BringIn ("Are you sure you want to restart?", 0.5f);
		} else if (btnPressed == btnExit) {
			DismissPauseMenu(0.25f, 0f);
			confirmDialog.BringIn ("Are you sure you want to exit?", 0.5f);
		}
	}
	
	public void OnPauseButton(TapGesture gesture)
	{
		AnimateButtonTap(gesture);
		BringInPauseMenu (gesture);
	}
	
	public void BringInPauseMenu(TapGesture gesture)
	{
		hud.DismissScoreDisplay(0.5f);
		hud.dimShapesLights(true);
		pauseMenu.SetActive(true);
		iTween.MoveTo (pauseMenu, iTween.Hash (
			"position", menuEndPos
			, "islocal", true
			, "time", 0.5f
			, "easetype", iTween.EaseType.easeOutBack
			));
		// Play stops before the slide finishes, so taps from then on are treated as pause-menu
		// taps.
		gameplay.State = PlayState.Paused;
		shapeManager.PauseDrop ();
	}
	
	public void DismissPauseMenu(float time = 0.5f, float delay = 0f)
	{
		// When the slide ends, OnPauseMenuDismissed runs; it is what hides the panel and clears
		// the flash.
		iTween.MoveTo (pauseMenu, iTween.Hash(
			"position", menuStartPos
			, "islocal", true
			, "time", time
			, "delay", delay
			, "oncompletetarget", gameObject
			, "oncomplete", "OnPauseMenuDismissed"
			, "easetype", iTween.EaseType.easeInBack
			));
	}
	
	public void HandleConfirmationDialog(TapGesture gesture)
	{
		DialogResponse resp = confirmDialog.GetResponse (gesture.Selection);
		switch (resp) {
		// Yes restarts or exits, depending on which button opened the dialog; No resumes play.
		case DialogResponse.Yes:
			if (btnPressed == btnRestart) {
				gameplay.Restart(true);
			}
			else if (btnPressed == btnExit) {
				gameplay.StartFadeAndExit();
			}
			confirmDialog.Dismiss ();
			shapeManager.ResumeDrop();
			break;
		case DialogResponse.No:
			confirmDialog.Dismiss ();
			ResumeGame();
			break;
		default:
			break;
		}
	}
	
	private void OnPauseMenuDismissed()
	{
		if (btnPressed == btnOptions) {
			// Cleared first, so the dismiss started here does not open the options again when it ends.
			btnPressed = null;
			DismissPauseMenu(0.25f, 0f);
			gameplay.BringInOptionsMenu ();
		}
		
		// Hidden only after the slide-out, so the panel is seen leaving.
		DespawnButtonFlash();
		pauseMenu.SetActive (false);
	}
}
