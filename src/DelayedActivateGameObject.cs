using UnityEngine;

/// <summary>
/// Turns Target on Delay seconds after this is enabled, and off again when this is disabled.
/// </summary>
public class DelayedActivateGameObject : MonoBehaviour
{
	public GameObject Target;
	public float Delay;

	void OnEnable()
	{
		// A delay of zero activates the target as soon as invokes next run.
		if (this.Target != null && this.Delay >= 0)
		{
			this.Invoke("DelayedActivate", this.Delay);
		}
	}

	void OnDisable()
	{
		this.CancelInvoke("DelayedActivate");

		if (this.Target != null)
		{
			this.Target.SetActive(false);
		}
	}

	private void DelayedActivate()
	{
		if (this.Target != null)
		{
			this.Target.SetActive(true);
		}
	}
}
