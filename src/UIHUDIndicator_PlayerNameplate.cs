/// <summary>
/// HUD nameplate that shows a player's name over another player's living ship, found through a
/// PlayerControllerComponent above the source, and recycles itself once that ship dies.
/// </summary>
public class UIHUDIndicator_PlayerNameplate : UIHUDIndicator 
{
	public UILabel Text;

	private const float UpdateFrequency = 0.5f;
	private DamageComponent cachedDamageComp;

	public override bool ShouldCreateIndicator(UnityEngine.GameObject source)
	{
		// Only for other players' living ships
		if (source != null)
		{
			PlayerControllerComponent playerComp = source.GetComponentInParent<PlayerControllerComponent>();
			// The local player's own ship never gets a nameplate, and a controller with no Player
			// is skipped.
			if (playerComp != null && playerComp.Player != null && playerComp.Player != PlayerService.Instance.LocalPlayer)
			{
				DamageComponent damageComp = playerComp.GetComponent<DamageComponent>();
				if (damageComp != null && !damageComp.IsDead())		// We only do this for living ships
				{
					return true;
				}
			}
		}
		return false;
	}

	public override void SetSource(UnityEngine.GameObject source)
	{
		base.SetSource(source);

		// Set up our name
		PlayerControllerComponent playerComp = source.GetComponentInParent<PlayerControllerComponent>();
		if (playerComp != null && playerComp.Player != null)
		{
			// The damage component must sit on the same object as the player controller; if it is
			// absent, IndicatorUpdate never recycles the indicator.
			cachedDamageComp = playerComp.GetComponent<DamageComponent>();
			Text.text = playerComp.Player.PlayerName;

			// Start a repeating update
			InvokeRepeating("IndicatorUpdate", UpdateFrequency, UpdateFrequency);
		}
	}

	private void IndicatorUpdate()
	{
		if (cachedDamageComp != null && cachedDamageComp.IsDead())
		{
			GameManager.Instance.DestroyOrRecycleObject(gameObject);
		}
	}
}
