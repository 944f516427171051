// Stand-in for NGUI's UITweener and TweenPosition: a tween runs its factor from 0 to 1 (forward) or
// back to 0 (reverse) over `duration` seconds of simulated time in Update, linearly, and runs its
// onFinished handlers when a play ends. Duration 0 jumps to the end at once. A tween plays only when a
// script calls Play/PlayForward.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[SerializeField] float mFactor;
	[SerializeField] bool mForward = true;
	bool mPlaying;

	public void Play(bool forward)
	{
		mForward = forward;
		mPlaying = true;
		enabled = true;
		if (duration <= 0f)
		{
			Finish();
		}
	}

	public void PlayForward()
	{
		Play(true);
	}

	/// <summary>Back to the start of the current direction (0 forward, 1 reverse), applied at once.</summary>
	public void ResetToBeginning()
	{
		mFactor = mForward ? 0f : 1f;
		OnUpdate(mFactor, false);
	}

	void Update()
	{
		if (!mPlaying)
		{
			return;
		}
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		mFactor += mForward ? step : -step;
		if ((mForward && mFactor >= 1f) || (!mForward && mFactor <= 0f))
		{
			Finish();
		}
		else
		{
			OnUpdate(mFactor, false);
		}
	}

	void Finish()
	{
		mFactor = mForward ? 1f : 0f;
		mPlaying = false;
		OnUpdate(mFactor, true);
		EventDelegate.Execute(onFinished);
	}

	/// <summary>Applies the tweened value for factor 0..1.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = from + (to - from) * factor;
	}
}
