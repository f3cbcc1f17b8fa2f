/*
 * Turns a target into position and orientation goals on the ship's MovementComponent_Complex_Ship,
 * and finds the nearest city that is not hostile. The range helpers stop when the distance already
 * lies within the minimum and maximum. Otherwise they aim for the middle of the range, on the line
 * from the target toward the ship. By default the target is flattened to y = 0 first. A null
 * target stops movement, and a ship with no such movement component is left alone.
 */
using UnityEngine;

public class AIControllerComponent_Ship : AIControllerComponent
{
	/// <summary>
	/// How far beyond the maximum range the strafe waypoint lies, as a fraction of that range.
	/// </summary>
	const float StrafePastMaxDistancePercent = 0.15f;

	[Tooltip("The min and max distance this AI wants to be to its target.")]
	public FloatRange DesiredRangeToTarget;

	/// <summary>
	/// Only the position goal is cleared and the orientation goal stays, so StopTurning is a
	/// separate call.
	/// </summary>
	public void StopMoving()
	{
		MovementComponent_Complex_Ship moveComp = gameObject.GetComponent<MovementComponent_Complex_Ship>();
		if(moveComp != null)
		{
			moveComp.ClearDesiredPosition();
		}

	}

	public void StopTurning()
	{
		MovementComponent_Complex_Ship moveComp = gameObject.GetComponent<MovementComponent_Complex_Ship>();
		if(moveComp != null)
		{
			moveComp.ClearDesiredOrientation();
		}
	}

	/// <summary>
	/// Example: with a minimum of 100, a maximum of 300 and the ship 500 units away, the goal is
	/// 200 units short of the target on the ship's side, facing the target. If the maximum is below
	/// the minimum, the minimum alone is used.
	/// </summary>
	public void MoveToDesiredRange(GameObject target, float minimumRange, float maximumRange, bool canMoveToTargetPlane = false)
	{
		if(target == null)
		{
			// Stop moving
			StopMoving();
			return;
		}

		Vector3 targetPos = target.transform.position;

		if(!canMoveToTargetPlane)
		{
			// Only the target is flattened; the distance still includes the ship's own height.
			targetPos.y = 0;
		}

		MovementComponent_Complex_Ship moveComp = gameObject.GetComponent<MovementComponent_Complex_Ship>();
		if(moveComp != null)
		{
			float distToTarget = (this.transform.position - targetPos).magnitude;
			if(distToTarget >= minimumRange && distToTarget <= maximumRange)
			{
				StopMoving();
			}
			else
			{
				float desiredDist = minimumRange;
				if(maximumRange >= minimumRange)
				{
					desiredDist = minimumRange + ((maximumRange - minimumRange) * 0.5f);
				}

				// If the ship sits exactly on the flattened target, the normalized vector is zero
				// and the goal becomes the target point itself.
				Vector3 directionToTarget = (targetPos - this.transform.position).normalized;
				moveComp.SetDesiredPositionAndOrientation(targetPos - (directionToTarget * desiredDist), directionToTarget);
			}
		}
	}
	/// <summary>
	/// Same steps as the GameObject overload, for a bare Transform.
	/// </summary>
	public void MoveToDesiredRange(Transform targetTransform, float minimumRange, float maximumRange, bool canMoveToTargetPlane = false)
	{
		if(targetTransform == null)
		{
			// Stop moving
			StopMoving();
			return;
		}

		Vector3 targetPos = targetTransform.position;

		if(!canMoveToTargetPlane)
		{
			targetPos.y = 0;
		}

		MovementComponent_Complex_Ship moveComp = gameObject.GetComponent<MovementComponent_Complex_Ship>();
		if(moveComp != null)
		{
			float distToTarget = (this.transform.position - targetPos).magnitude;
			if(distToTarget >= minimumRange && distToTarget <= maximumRange)
			{
				StopMoving();
			}
			else
			{
				float desiredDist = minimumRange;
				if(maximumRange >= minimumRange)
				{
					desiredDist = minimumRange + ((maximumRange - minimumRange) * 0.5f);
				}

				Vector3 directionToTarget = (targetPos - this.transform.position).normalized;
				moveComp.SetDesiredPositionAndOrientation(targetPos - (directionToTarget * desiredDist), directionToTarget);
			}
		}
	}

	public void MoveToDesiredRange(GameObject target, bool canMoveToTargetPlane = false)
	{
		MoveToDesiredRange(target, DesiredRangeToTarget.Minimum, DesiredRangeToTarget.Maximum, canMoveToTargetPlane);
	}

	/// <summary>
	/// Like the ranged move with the inspector range, but when the ship is already in range it also
	/// turns to face the target.
	/// </summary>
	public void MoveToDesiredRangeAndOrientation(GameObject target, bool canMoveToTargetPlane = false)
	{
		if(target == null)
		{
			// Stop moving
			StopMoving();
			return;
		}

		Vector3 targetPos = target.transform.position;

		if(!canMoveToTargetPlane)
		{
			targetPos.y = 0;
		}

		MovementComponent_Complex_Ship moveComp = gameObject.GetComponent<MovementComponent_Complex_Ship>();
		if(moveComp != null)
		{
			float distToTarget = (this.transform.position - targetPos).magnitude;
			if(distToTarget >= DesiredRangeToTarget.Minimum && distToTarget <= DesiredRangeToTarget.Maximum)
			{
				StopMoving();
				moveComp.SetDesiredOrientation(targetPos - this.transform.position);
			}
			else
			{
				float desiredDist = DesiredRangeToTarget.Minimum;
				if(DesiredRangeToTarget.Maximum >= DesiredRangeToTarget.Minimum)
				{
					desiredDist = DesiredRangeToTarget.Minimum + ((DesiredRangeToTarget.Maximum - DesiredRangeToTarget.Minimum) * 0.5f);
				}

				Vector3 directionToTarget = (targetPos - this.transform.position).normalized;
				moveComp.SetDesiredPositionAndOrientation(targetPos - (directionToTarget * desiredDist), directionToTarget);
			}
		}
	}

	public void MoveToAndStrafeTarget(GameObject target, bool canMoveToTargetPlane = false)
	{
		if(target == null)
		{
			// Stop moving
			StopMoving();
			return;
		}
		
		Vector3 targetPos = target.transform.position;
		
		if(!canMoveToTargetPlane)
		{
			targetPos.y = 0;
		}
		
		MovementComponent_Complex_Ship moveComp = gameObject.GetComponent<MovementComponent_Complex_Ship>();
		if(moveComp != null)
		{
			Vector3 directionToTarget = targetPos - this.transform.position;
			Vector3 normalizedDir = directionToTarget.normalized;

			float distToTarget = directionToTarget.magnitude;
			float angleToTarget = Vector3.Angle(this.transform.forward, directionToTarget);

			// Example with a maximum of 200: a target 300 away, or one within 45 degrees of the
			// nose, gives a goal 200 units past the target. Otherwise the goal lies 230 units back
			// on the ship's side, facing away. Heading there carries the ship beyond 200, which
			// starts the next pass.
			if(distToTarget > DesiredRangeToTarget.Maximum || angleToTarget < 45f)
			{
				// The target is out of range or ahead, fly through it.
				moveComp.SetDesiredPositionAndOrientation(targetPos + normalizedDir * DesiredRangeToTarget.Maximum, directionToTarget);
			}
			else
			{
				// Strafe past the target.
				moveComp.SetDesiredPositionAndOrientation(targetPos - normalizedDir * DesiredRangeToTarget.Maximum * (1f + StrafePastMaxDistancePercent), - directionToTarget);
			}
		}
	}

	/// <summary>
	/// Only cities other than excludedCity, with more than 10 buildings and not hostile, count.
	/// Squared distances are compared. The result is null without a faction component or when no
	/// city qualifies.
	/// </summary>
	public SSManagerComponent GetNearestNonHostileCity(SSManagerComponent excludedCity)
	{
		FactionComponent factionComp = GetComponent<FactionComponent>();
		if(factionComp != null)
		{
			// Find the closest non hostile city to this ship and return it
			float nearestDist = float.MaxValue;
			SSManagerComponent nearestCity = null;
			
			foreach(SSManagerComponent city in CityService.Instance.GetCities())
			{
				if(city != null && city != excludedCity && city.Stats.NumberOfBuildings > 10)
				{
					FactionComponent cityFactionComp = city.GetComponent<FactionComponent>();
					if(cityFactionComp != null && FactionService.Instance.GetRelationship(factionComp.FactionID, cityFactionComp.FactionID) != EFactionRelationship.Hostile)
					{
						float sqrDist = (city.transform.position - this.transform.position).sqrMagnitude;
						if(sqrDist < nearestDist)
						{
							nearestDist = sqrDist;
							nearestCity = city;
						}
					}
				}
			}

			return nearestCity;
		}

		return null;
	}
}
