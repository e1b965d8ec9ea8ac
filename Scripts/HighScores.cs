/*
 * High-score panel. UpdateScores writes the text, and BringIn plays the title and then only the
 * non-empty score entries, staggered in pairs. Dismiss continues every effect, and finished
 * animations reset and hide the panel.
 */
using UnityEngine;

public class HighScores : MonoBehaviour
{
    private Hud hud;

    public EffectManager title;
    public EffectManager[] scores;
 
    void Start()
    {
        hud = Hud.Instance;
        Reset();
    }   

    public void Reset()
    {
        title.ResetAnimation();
        foreach (EffectManager obj in scores)
        {
            obj.ResetAnimation();
        }
        gameObject.SetActive(false);
    }

    public void UpdateScores(int[] inHighScores, int inNewScorePos)
    {
        int scoreEffectIndex = 0;

        // Filled scores are written using a separate iterator so they are drawn in sequence
		for (int i = 0; i < inHighScores.Length; i++)
        {
			// Handle nothing in that slot yet
			if (inHighScores[i] <= 0)
			{
				// An empty slot blanks the entry at its own index, except that slot 0 shows
				// "None".
				scores[i].SetText(i == 0 ? "None" : string.Empty);
			}
			else
			{
				// Filled scores go to the next free entry with their 1-based rank, for example "1.
				// 500".
				scores[scoreEffectIndex].SetText((i + 1) + ". " + inHighScores[i]);
				scoreEffectIndex++;
			}
        }
	}

    public void BringIn(float delay = 0.0f)
    {
        gameObject.SetActive(true);
        hud.EnableCamera(true);

        title.PlayAnimation(delay, new EffectManager.OnAnimationFinish(OnDismissed));

        int i = 0;        
        foreach (EffectManager obj in scores)
        {
            if (obj.m_text != string.Empty)
            {
                // Integer i/2 staggers entries in pairs: entries 0 and 1 start at +0.5s, entries 2
                // and 3 at +0.7s, and so on.
                obj.PlayAnimation(delay + 0.5f + 0.2f * (i/2), new EffectManager.OnAnimationFinish(OnDismissed));
            }
            i++;
        }
    }

    public void Dismiss()
    {
        title.ContinueAnimation();
        foreach (EffectManager obj in scores)
        {
            obj.ContinueAnimation();
        }
    }

    private void OnDismissed()
    {
        Reset();
    }
}
