// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenPosition, TweenScale, TweenWidth) and UIPlayTween: they play in game time.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private bool mStarted;
	private float mDelayLeft;
	private float mFactor;
	private float mDirection = 1f;

	/// <summary>How far the tween has played, 0 to 1.</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	// An enabled tween plays: the first frame starts it (the delay begins), later frames advance it.
	protected void Update() { Advance(Time.deltaTime); }

	private void Advance(float delta)
	{
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
			delta = 0f;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f) return;
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}
		mFactor += (duration > 0f ? delta / duration : 0f) * mDirection;
		if (style == Style.Loop && (mFactor > 1f || mFactor < 0f))
		{
			mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDirection = -mDirection;
		}
		if (style == Style.Once && (duration <= 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = duration <= 0f ? (mDirection > 0f ? 1f : 0f) : Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	private void Sample(float factor, bool isFinished)
	{
		float v = Mathf.Clamp01(factor);
		if (method == Method.EaseIn) v = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - v));
		else if (method == Method.EaseOut) v = Mathf.Sin(0.5f * Mathf.PI * v);
		else if (method == Method.EaseInOut) v -= Mathf.Sin(2f * Mathf.PI * v) / (2f * Mathf.PI);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(v) : v, isFinished);
	}

	/// <summary>Sets the tweened value for a sampled point, 0 = from, 1 = to.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>Plays towards to (forward) or from (reverse) from where the tween stands.</summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		if (!mStarted) Advance(0f);
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	/// <summary>Back to the start of the current direction, value set there; the delay applies again.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

	public void SetOnFinished(EventDelegate del) { EventDelegate.Set(onFinished, del); }

	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	public void RemoveOnFinished(EventDelegate del) { EventDelegate.Remove(onFinished, del); }
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIRect mRect;
	private float mValue = 1f;

	/// <summary>The alpha of the object's widget or panel; kept here when it has none.</summary>
	public float value
	{
		get { return Rect != null ? mRect.alpha : mValue; }
		set { if (Rect != null) mRect.alpha = value; else mValue = value; }
	}

	private UIRect Rect { get { return mRect != null ? mRect : (mRect = GetComponent<UIRect>()); } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	private UIWidget mWidget;

	public int value
	{
		get { return Widget != null ? mWidget.width : 0; }
		set { if (Widget != null) mWidget.width = value; }
	}

	private UIWidget Widget { get { return mWidget != null ? mWidget : (mWidget = GetComponent<UIWidget>()); } }

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from + (to - from) * factor); }
}

public class UIPlayTween : MonoBehaviour
{
	/// <summary>The object whose tweens play; this object when none is set.</summary>
	public GameObject tweenTarget { get; set; }
	public bool includeChildren;
	public bool resetOnPlay;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private UITweener[] mTweens;

	/// <summary>Plays the tweens on tweenTarget (this object when none); onFinished runs once they have all stopped.</summary>
	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		mTweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		foreach (UITweener tw in mTweens)
		{
			tw.Play(forward);
			if (resetOnPlay) tw.ResetToBeginning();
		}
	}

	private void Update()
	{
		if (mTweens == null) return;
		foreach (UITweener tw in mTweens)
		{
			if (tw != null && tw.enabled) return;
		}
		mTweens = null;
		EventDelegate.Execute(onFinished);
	}
}
