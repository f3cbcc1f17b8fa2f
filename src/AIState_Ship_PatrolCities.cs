/*
 * Moves between cities that are not hostile until a hostile target appears, then pushes the combat
 * default. Within 250 units of the destination the ship halts and waits TimeSpentAtCities seconds.
 * It then heads to the nearest qualifying city other than the current one. If the destination is
 * lost, it picks the nearest city again.
 */
using UnityEngine;

public class AIState_Ship_PatrolCities : AIState_Ship
{
	/// <summary>
	/// Seconds to wait within 250 units of a city before choosing the next one.
	/// </summary>
	public float TimeSpentAtCities;

	private float timeArrivedAtCity;

	private bool arrivedAtCity = false;

	private SoftReference<SSManagerComponent> destination;

	public override void OnPushed()
	{
		base.OnPushed();

		arrivedAtCity = false;

		destination = SoftReferenceService.Instance.GetSoftRef(ShipComponent.GetNearestNonHostileCity(null));
	}

	public override void OnUpdate()
	{
		if(ShipComponent != null)
		{
			if(ShipComponent.DefaultCombatState != null)
			{
				// Tickets are ignored here, so any perceptible hostile in radar range starts
				// combat.
				ShipComponent.TargetNearestEnemy(true);
				GameObject target = ShipComponent.Target.GetObject();
				if(target != null && ShipComponent.DefaultCombatState != null)
				{
					ShipComponent.PushState(ShipComponent.DefaultCombatState.GetType());
					return;
				}
			}

			// Move to the current destination
			SSManagerComponent city = destination.GetObject();
			if(city != null)
			{
				float distSqr = (city.transform.position - ShipComponent.transform.position).sqrMagnitude;
				// Arrival radius of 250 units, compared squared.
				if(distSqr > 250f * 250f)
				{
					ShipComponent.MoveToDesiredRangeAndOrientation(city.gameObject);
				}
				else
				{
					ShipComponent.StopMoving();
					ShipComponent.StopTurning();
					
					// The first tick in range records the arrival time; later ticks wait until the
					// stay has passed.
					if(!arrivedAtCity)
					{
						arrivedAtCity = true;
						timeArrivedAtCity = Time.time;
					}
					else if(Time.time - timeArrivedAtCity > TimeSpentAtCities)
					{
						arrivedAtCity = false;
						// Only the city just visited is excluded, so the ship can go back and
						// forth between two nearby cities.
						destination = SoftReferenceService.Instance.GetSoftRef(ShipComponent.GetNearestNonHostileCity(city));
					}
				}
			}
			else
			{
				destination = SoftReferenceService.Instance.GetSoftRef(ShipComponent.GetNearestNonHostileCity(null));
			}
		}
	}
}
