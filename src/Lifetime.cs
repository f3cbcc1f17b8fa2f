/*
 * Counts down Duration seconds while enabled, then calls OnLifetimeOver and destroys or recycles
 * the object. Disabling cancels the timer, and a Duration of zero or less never expires.
 */
using UnityEngine;

public class Lifetime : MonoBehaviour
{
	public delegate void LifetimeOverDelegate();

	public float Duration;
	public LifetimeOverDelegate OnLifetimeOver;

	void OnEnable()
	{
		if (this.Duration > 0)
		{
			this.Invoke("LifeDone", this.Duration);
		}
	}

	/// <summary>
	/// Calling this while enabled cancels the pending timer and starts the new one.
	/// </summary>
	public void SetDuration(float duration)
	{
		this.Duration = duration;
		this.CancelInvoke("LifeDone");
		if (this.Duration > 0)
		{
			this.Invoke("LifeDone", this.Duration);
		}
	}

	void OnDisable()
	{
		this.CancelInvoke("LifeDone");
	}

	protected void LifeDone()
	{
		if (this.OnLifetimeOver != null)
		{
			this.OnLifetimeOver();
		}

		// Only the server removes a networked object here; an object without a NetworkComponent is
		// removed on any peer.
		if (NetworkService.Instance.IsServer || this.gameObject.GetComponent<NetworkComponent>() == null)
		{
			GameManager.Instance.DestroyOrRecycleObject(this.gameObject);
		}
	}
}
