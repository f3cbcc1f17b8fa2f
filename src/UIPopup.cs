/*
 * This shows a popup by playing every UITweener on the same object forward and hides it by playing
 * them in reverse, counting finish callbacks to know when all have completed. Buttons in children
 * are disabled as soon as hiding starts and are re-enabled only once showing has fully finished.
 * After hiding finishes, the object is either destroyed or recycled, or deactivated.
 */
using UnityEngine;

public class UIPopup : MonoBehaviour
{
	private int numberOfTweens = 0;
	private int numberOfFinishedTweens = 0;
	/// <summary>
	/// Subclasses set this so the finished popup goes to GameManager's destroy-or-recycle instead
	/// of being deactivated.
	/// </summary>
	protected bool destroyOnTransitionOff = false;
	private bool transitionOn = false;

	protected virtual void Awake()
	{
		this.numberOfFinishedTweens = 0;
		foreach (MonoBehaviour behavior in this.GetComponents<MonoBehaviour>())
		{
			UITweener tweenComp = behavior as UITweener;
			if (tweenComp != null)
			{
				// Every tweener reports here, and numberOfTweens is counted once so that
				// completion means all of them have reported.
				tweenComp.AddOnFinished(this.OnTransitionFinished);
				numberOfTweens++;
			}
		}
	}

	public virtual void TransitionOn()
	{
		this.transitionOn = true;
		this.gameObject.SetActive(true);
		// The count is reset so that a transition interrupted partway is counted again from zero.
		this.numberOfFinishedTweens = 0;
		foreach (MonoBehaviour behavior in this.GetComponents<MonoBehaviour>())
		{
			UITweener tweenComp = behavior as UITweener;
			if (tweenComp != null)
			{
				tweenComp.PlayForward();
			}
		}
	}

	public void TransitionOff()
	{
		this.transitionOn = false;
		this.numberOfFinishedTweens = 0;

		foreach (UIButton buttonComp in this.GetComponentsInChildren<UIButton>())
		{
			if (buttonComp != null)
			{
				buttonComp.enabled = false;
			}
		}

		foreach (MonoBehaviour behavior in this.GetComponents<MonoBehaviour>())
		{
			UITweener tweenComp = behavior as UITweener;
			if (tweenComp != null)
			{
				tweenComp.PlayReverse();
			}
		}
	}

	private void OnTransitionFinished()
	{
		// With no tweeners the callback is never registered, so nothing in this method runs.
		if (++this.numberOfFinishedTweens == this.numberOfTweens)
		{
			if (this.transitionOn)
			{
				foreach (UIButton buttonComp in this.GetComponentsInChildren<UIButton>())
				{
					if (buttonComp != null)
					{
						buttonComp.enabled = true;
					}
				}
			}
			else if (this.destroyOnTransitionOff)
			{
				GameManager.Instance.DestroyOrRecycleObject(this.gameObject);
			}
			else
			{
				this.gameObject.SetActive(false);
			}
		}
	}
}
