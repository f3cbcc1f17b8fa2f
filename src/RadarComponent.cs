/*
 * Chooses which radar indicator an object shows from two flags, dead and inside an asteroid belt.
 * It raises NeedsUpdate whenever the choice may have changed, so a reader can refresh it. Death
 * arrives through the DamageComponent's OnDeath event, and belt state through OnEnterAsteroidBelt
 * and OnExitAsteroidBelt. Only the dead flag goes into network initialization data.
 */
using UnityEngine;
using Lidgren.Network;

public class RadarComponent : GameComponent
{
	[Tooltip("The indicator to show on the radar by default.")]
	public GameObject DefaultIndicator;

	[Tooltip("The indicator to show on the radar if this object is dead.")]
	public GameObject DeadIndicator;

	[Tooltip("The indicator to show on the radar if this object is in an asteroid belt.")]
	public GameObject IndicatorInAsteroidBelt;

	[HideInInspector]
	public bool NeedsUpdate = false;


	private bool isDead = false;
	private bool isInAsteroidBelt = false;


	#region GameComponent Methods

	protected override void PostInit()
	{
		base.PostInit();

		DamageComponent damageComp = GetComponent<DamageComponent>();

		if (damageComp != null)
		{
			damageComp.OnDeath += OnDeath;

			// Covers objects that are already dead when PostInit runs.
			if (damageComp.IsDead())
			{
				OnDeath(damageComp, true);
			}
		}
	}

	public override void Recycle()
	{
		base.Recycle();

		isDead = false;
		NeedsUpdate = false;
		isInAsteroidBelt = false;
	}

	#endregion


	#region Main Methods

	/// <summary>
	/// The belt takes priority over death, so a dead object inside a belt still shows
	/// IndicatorInAsteroidBelt.
	/// </summary>
	public GameObject GetActiveIndicator()
	{
		if (isInAsteroidBelt)
		{
			return IndicatorInAsteroidBelt;
		}
		else if (isDead)
		{
			return DeadIndicator;
		}

		return DefaultIndicator;
	}

	private void OnDeath(DamageComponent damageComponent, bool spawnedDead)
	{
		isDead = true;

		// Indicator state doesn't change while in asteroid belt
		if (!isInAsteroidBelt)
		{
			NeedsUpdate = true;
		}
	}

	public void OnEnterAsteroidBelt()
	{
		// Without a belt indicator the belt flag stays false, so such an object keeps its dead or
		// default indicator inside belts.
		if (IndicatorInAsteroidBelt != null)
		{
			NeedsUpdate = true;
			isInAsteroidBelt = true;
		}
	}

	public void OnExitAsteroidBelt()
	{
		if (IndicatorInAsteroidBelt != null)
		{
			NeedsUpdate = true;
			isInAsteroidBelt = false;
		}
	}

	#endregion


	#region Networking (Init)
	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		msg.Write(isDead);
	}

	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		isDead = msg.ReadBoolean();
	}
	#endregion
}
