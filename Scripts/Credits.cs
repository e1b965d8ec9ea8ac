/*
 * Credits panel. BringIn shows it with the HUD camera and plays every credit effect. Dismiss
 * continues them, and each effect's finish callback resets and hides the panel.
 */
using UnityEngine;

public class Credits : MonoBehaviour
{
    private Hud hud;
    public EffectManager[] credits;

    void Start()
    {
        hud = Hud.Instance;
        Reset();
    }   

    public void Reset()
    {
        foreach (EffectManager cred in credits)
        {
            cred.ResetAnimation();
        }
        gameObject.SetActive(false);
    }

    public void BringIn(float delay = 0.0f)
    {
        gameObject.SetActive(true);
        hud.EnableCamera(true);

		foreach (EffectManager cred in credits)
        {
            // Every credit registers OnDismissed, so Reset runs once for each finished credit.
            cred.PlayAnimation(delay, new EffectManager.OnAnimationFinish(OnDismissed));
        }
    }

    public void Dismiss()
    {
        foreach (EffectManager cred in credits)
        {
            cred.ContinueAnimation();
        }
    }

    private void OnDismissed()
    {
        Reset();
    }
}
