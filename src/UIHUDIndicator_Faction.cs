/// <summary>
/// HUD indicator that shows a faction logo over a living ship. It is created only when a living
/// DamageComponent above the source has a FactionComponent whose city has a logo; SetSource copies
/// that logo's sprite and colors, then checks every half second and recycles the indicator once the
/// ship dies.
/// </summary>
public class UIHUDIndicator_Faction : UIHUDIndicator 
{
	public UISprite BlackBackground;
	public UISprite Background;
	public UISprite Icon;

	private const float UpdateFrequency = 0.5f;
	private DamageComponent cachedDamageComp;

	public override bool ShouldCreateIndicator(UnityEngine.GameObject source)
	{
		// Make sure we have a faction from our owning ship
		DamageComponent damageComp = source.GetComponentInParent<DamageComponent>();
		if (damageComp != null && !damageComp.IsDead())		// We only do this for living ships
		{
			FactionComponent factionComp = damageComp.GetComponent<FactionComponent>();
			if (factionComp != null )
			{
				// Make sure we have a logo
				SSManagerComponent city = CityService.Instance.GetCityByFactionID(factionComp.FactionID);
				// A city without a logo gives nothing to draw, so no indicator is made.
				if(city != null && city.Logo != null ) 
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

		// Set up our logo
		cachedDamageComp = source.GetComponentInParent<DamageComponent>();
		if (cachedDamageComp != null)
		{
			FactionComponent factionComponent = cachedDamageComp.GetComponent<FactionComponent>();
			if (factionComponent != null)
			{
				SSManagerComponent city = CityService.Instance.GetCityByFactionID(factionComponent.FactionID);
				if (city != null && city.Logo != null)
				{
					Icon.spriteName = city.Logo.Icon.spriteName;
					Icon.color = city.Logo.Icon.color;
					Background.color = city.Logo.Background.color;
				}
			}
			// Checks right away so a ship that died before setup is recycled without waiting half
			// a second.
			UpdateVisibility();
		}

		// Start a repeating update
		InvokeRepeating("UpdateVisibility", UpdateFrequency, UpdateFrequency);
	}

	private void UpdateVisibility()
	{
		if (cachedDamageComp != null && cachedDamageComp.IsDead())
		{
			GameManager.Instance.DestroyOrRecycleObject(gameObject);
		}
	}
}
