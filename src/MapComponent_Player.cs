/*
 * Picks the map indicator for a player object and keeps it current through death and pooling.
 * PostInit marks the object local only when its PlayerControllerComponent's player is local;
 * anything else gets DisabledInNebulae and DisabledInAsteroidBelts set instead. Recycle clears
 * both outcomes, so a pooled object starts neutral before the next PostInit.
 */
using UnityEngine;

public class MapComponent_Player : MapComponent
{
	[Tooltip("The indicator to show on the map for the local player.")]
	public GameObject LocalPlayerIndicator;
	[Tooltip("The indicator to show on the map for the local player when dead.")]
	public GameObject LocalPlayerDeadIndicator;

	private bool isLocalPlayer = false;

	protected override void PostInit()
	{
		base.PostInit ();

		PlayerControllerComponent playerController = GetComponent<PlayerControllerComponent> ();

		if(playerController != null && playerController.Player != null && playerController.Player.IsLocalPlayer)
		{
			isLocalPlayer = true;
		}
		else
		{
			DisabledInNebulae = true;
			DisabledInAsteroidBelts = true;
		}
	}

	public override void Recycle ()
	{
		base.Recycle ();

		isLocalPlayer = false;
		DisabledInNebulae = false;
		DisabledInAsteroidBelts = false;
	}

	public override GameObject GetMapIndicator ()
	{
		if(isLocalPlayer)
		{
			if(isDead)
			{
				return LocalPlayerDeadIndicator;
			}
			else
			{
				return LocalPlayerIndicator;
			}
		}

		return base.GetMapIndicator ();
	}

	protected override void OnDeath (DamageComponent damageComponent, bool spawnedDead)
	{
		base.OnDeath (damageComponent, spawnedDead);

		if(isLocalPlayer)
		{
			// Flags the indicator as changed, so the dead variant now returned by GetMapIndicator
			// replaces the live one.
			IndicatorChanged = true;
			isActive = true;
		}
	}
}
