// Stand-in for the NGUI user interface library: tweens move their value over time and call back when done, nothing is drawn. Written for this project from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animates a value between from (factor 0) and to (factor 1). It moves only after PlayForward
/// or PlayReverse: each Update advances the factor by Time.deltaTime / duration (a duration of
/// 0 or less reaches the end on the next Update). On reaching the end it samples the end value,
/// stops, and calls every callback added with AddOnFinished (they stay for later plays).
/// Needs the object active for Update to run.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;

	private float factor;
	private bool forward = true;
	private bool playing;
	private readonly List<Action> onFinished = new List<Action>();

	public void AddOnFinished(Action callback)
	{
		onFinished.Add(callback);
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	private void Play(bool playForward)
	{
		forward = playForward;
		playing = true;
	}

	protected virtual void Update()
	{
		if (!playing) return;
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		factor = Mathf.Clamp(factor + (forward ? step : -step), 0f, 1f);
		Sample(factor);
		if (forward ? factor < 1f : factor > 0f) return;
		playing = false;
		foreach (Action callback in onFinished.ToArray()) callback();
	}

	/// <summary>Applies the value at factor f (0..1).</summary>
	protected abstract void Sample(float f);
}

/// <summary>Turns the local rotation between two sets of Euler angles.</summary>
public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float f) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, f)); }
}

/// <summary>Fades the alpha of the widget or panel on the same object.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void Sample(float f)
	{
		float a = Mathf.Lerp(from, to, f);
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.alpha = a;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.alpha = a;
	}
}
