using UnityEngine;

/// <summary>
/// Base of every screen. UIService loads each screen once, inactive, and shows or hides it with
/// TransitionOn and TransitionOff: the tweeners on the screen's own object play forward or in
/// reverse, and the screen is deactivated once all of them have finished going off, or at once
/// when it has none.
/// </summary>
public class UIScreen : MonoBehaviour
{
	private int numberOfTweens = 0;
	private int numberOfFinishedTweens = 0;
	private bool transitionOn = false;

	/// <summary>
	/// Tweeners are counted only here, so one added later is never waited on.
	/// </summary>
	protected virtual void Awake()
	{
		this.numberOfTweens = 0;
		foreach (UITweener tweenComp in this.GetComponents<UITweener>())
		{
			tweenComp.AddOnFinished(this.OnTransitionFinished);
			this.numberOfTweens++;
		}
	}

	public virtual void TransitionOn()
	{
		this.transitionOn = true;
		this.numberOfFinishedTweens = 0;
		this.gameObject.SetActive(true);

		if (this.numberOfTweens == 0)
		{
			SetButtonsEnabled(true);
		}

		foreach (UITweener tweenComp in this.GetComponents<UITweener>())
		{
			tweenComp.PlayForward();
		}
	}

	/// <summary>
	/// Buttons are disabled for the exit so they cannot be pressed twice; a full transition on
	/// enables them again.
	/// </summary>
	public virtual void TransitionOff()
	{
		this.transitionOn = false;
		this.numberOfFinishedTweens = 0;

		SetButtonsEnabled(false);

		if (this.numberOfTweens == 0)
		{
			this.gameObject.SetActive(false);
			return;
		}

		foreach (UITweener tweenComp in this.GetComponents<UITweener>())
		{
			tweenComp.PlayReverse();
		}
	}

	private void OnTransitionFinished()
	{
		if (++this.numberOfFinishedTweens == this.numberOfTweens)
		{
			if (this.transitionOn)
			{
				SetButtonsEnabled(true);
			}
			else
			{
				this.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Removes every entry of a list grid, hidden first so the layout skips it even before the
	/// destroy takes effect.
	/// </summary>
	protected static void ClearGrid(UIGrid grid)
	{
		foreach (Transform entry in grid.GetChildList())
		{
			entry.gameObject.SetActive(false);
			GameManager.Instance.DestroyOrRecycleObject(entry.gameObject);
		}
	}

	/// <summary>
	/// Closes this screen and opens the start menu in its place.
	/// </summary>
	protected void ReturnToMenu()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
		UIService.Instance.ActivateScreen(typeof(UIScreen_MenuStart));
	}

	private void SetButtonsEnabled(bool enabled)
	{
		foreach (UIButton buttonComp in this.GetComponentsInChildren<UIButton>())
		{
			buttonComp.enabled = enabled;
		}
	}
}
