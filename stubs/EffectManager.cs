// Stand-in for the text-effect plug-in: a text that animates in after a delay, then either holds
// until ContinueAnimation or ends by itself after its duration (scene settings), and may
// deactivate its object when it ends. Nothing is drawn: a text prints when it appears.
using System;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	public delegate void OnAnimationFinish();

	private enum Phase { Idle, Waiting, Playing, Done }

	public string m_text = string.Empty;
	/// <summary>Scene setting: the animation holds until ContinueAnimation.</summary>
	public bool holdUntilContinue;
	/// <summary>Scene setting: how long an animation that ends by itself plays.</summary>
	public float duration = 1f;
	/// <summary>Scene setting: the object deactivates when the animation ends.</summary>
	public bool deactivateOnEnd;

	private Phase phase;
	private float timer;
	private float delay;
	private OnAnimationFinish onFinish;

	public void SetText(string text)
	{
		m_text = text;
	}

	public void PlayAnimation(float delay = 0f, OnAnimationFinish onFinish = null)
	{
		this.delay = delay;
		this.onFinish = onFinish;
		timer = 0f;
		phase = Phase.Waiting;
	}

	public void ContinueAnimation()
	{
		if (phase == Phase.Waiting || phase == Phase.Playing)
		{
			End();
		}
	}

	public void ResetAnimation()
	{
		phase = Phase.Idle;
		onFinish = null;
	}

	public void SetEndState()
	{
		if (phase == Phase.Waiting || phase == Phase.Playing)
		{
			phase = Phase.Done;
		}
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (phase == Phase.Waiting && timer >= delay)
		{
			phase = Phase.Playing;
			timer = 0f;
			if (m_text != string.Empty)
			{
				Console.WriteLine("text: " + m_text);
			}
		}
		if (phase == Phase.Playing && !holdUntilContinue && timer >= duration)
		{
			End();
		}
	}

	private void End()
	{
		phase = Phase.Done;
		OnAnimationFinish finish = onFinish;
		onFinish = null;
		if (deactivateOnEnd)
		{
			gameObject.SetActive(false);
		}
		if (finish != null)
		{
			finish();
		}
	}
}
