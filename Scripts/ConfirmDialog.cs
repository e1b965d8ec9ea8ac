/*
 * Yes/no confirmation dialog built from three EffectManagers. BringIn puts gameplay into
 * WaitForConfirmation, resets the dialog and plays the prompt, with the buttons starting 0.2s
 * later. GetResponse turns a tapped object into Yes, No or None. Dismiss lets the animations
 * continue, and when the prompt's animation finishes the dialog deactivates itself.
 */
using UnityEngine;
 
public class ConfirmDialog : MonoBehaviour
{
    private Gameplay gameplay;
    public EffectManager confirm;
    public EffectManager yes;
    public EffectManager no;

    void Awake()
    {
        gameplay = Gameplay.Instance;
    }
    
    public void Reset()
    {
        confirm.ResetAnimation();
        yes.ResetAnimation();
        no.ResetAnimation();
        gameObject.SetActive(false);
    }
    
    public DialogResponse GetResponse(GameObject tappedObject)
    {
        DialogResponse choice = DialogResponse.None;

        if (tappedObject == yes.gameObject)
        {
            choice = DialogResponse.Yes;
        }
        else if (tappedObject == no.gameObject)
        {
            choice = DialogResponse.No;
        }

        if (choice != DialogResponse.None)
        {
            // Feedback punch and sound play only when a button was actually tapped.
            iTween.PunchScale(tappedObject, iTween.Hash("amount", new Vector3(1.2f, 1.2f, 1.0f), "time", 0.5f));
            AudioController.Play("MenuButton");
        }

        return choice;
    }

    public void BringIn(string dialogText, float delay = 0.0f)
    {
        gameplay.State = PlayState.WaitForConfirmation;

        confirm.SetText(dialogText);
        // Reset deactivates the object, so it has to run before the SetActive(true) below.
        Reset();

        gameObject.SetActive(true);

        confirm.PlayAnimation(delay, new EffectManager.OnAnimationFinish(OnConfirmDismissed));
        yes.PlayAnimation(delay + 0.2f);
        no.PlayAnimation(delay + 0.2f);
    }

    public void Dismiss()
    {
        confirm.ContinueAnimation();
        yes.ContinueAnimation();
        no.ContinueAnimation();
    }

    private void OnConfirmDismissed()
    {
        gameObject.SetActive(false);
    }
}
