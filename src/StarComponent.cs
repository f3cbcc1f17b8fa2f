using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Component for game objects which describe the star in the environment to apply recurring damage to anything exposed to it.
/// </summary>
public class StarComponent : GameComponent
{
	private const float NearbyObjectCheckFrequency = 1.0f;
	public float Radius;
	public FloatRange DamagePerSecond;

	// stores the list of objects that our star is currently affecting
	private Dictionary<int, DamageComponent> affectedObjects;
	/// <summary>
	/// This is scratch space for CheckRelevancy and is empty between calls.
	/// </summary>
	private Dictionary<int, DamageComponent> tempAffectedObjects;

	protected override void Awake()
	{
		base.Awake();
		affectedObjects = new Dictionary<int, DamageComponent>();
		tempAffectedObjects = new Dictionary<int, DamageComponent>();
	}

	protected override void PostInit()
	{
		// parent
		base.PostInit();

		// periodically scan for objects within our radius that we should consider affecting
		InvokeRepeating("CheckRelevancy", NearbyObjectCheckFrequency, NearbyObjectCheckFrequency);
	}

	/// <summary>
	/// This runs once per second. Objects newly in range are added, and tracked objects not seen
	/// this pass are dropped. New additions never enter the scratch list, so they survive the pass.
	/// </summary>
	private void CheckRelevancy()
	{
		// everything starts off as being "unchecked". We remove anything in the list instead of adding to it.
		foreach(KeyValuePair<int, DamageComponent> iter in affectedObjects)
		{
			// copy into the unchecked list
			tempAffectedObjects.Add(iter.Key, iter.Value);
		}

		// look for objects nearby
		Collider[] objects = Physics.OverlapSphere(transform.position, Radius);
		if(objects != null)
		{
			// loop through and track anything we find
			foreach(Collider col in objects)
			{
				// is it valid?
				if(col != null)
				{
					// are we colliding with a game object?
					CollisionComponent collisionComp = CollisionComponent.GetRootCollisionComponent(col.gameObject);
					// The star's own object is never burned.
					if(collisionComp != null && collisionComp.gameObject != gameObject)
					{
						// contains a damage component
						DamageComponent damage = collisionComp.GetComponent<DamageComponent>();
						if(damage != null)
						{
							// Keying by DamageComponent ID means a ship with several colliders in
							// range counts only once.
							int instanceID = damage.GetInstanceID();
							if(!affectedObjects.ContainsKey(instanceID))
							{
								// add to our list so we start affecting it
								affectedObjects.Add(instanceID, damage);
							}
							else
							{
								// still checked, don't remove this one
								tempAffectedObjects.Remove(instanceID);
							}
						}
					}
				}
			}
		}

		// remove anything remaining in the "unchecked" list - those are gone now
		foreach(DamageComponent comp in tempAffectedObjects.Values)
		{
			// remove from main list so it stops getting damaged
			affectedObjects.Remove(comp.GetInstanceID());
		}
		// The clear is required because the next pass uses Add, which throws on a key left over
		// from this pass.
		tempAffectedObjects.Clear();
	}

	private void FixedUpdate()
	{
		// go through each damage component that we want to affect and apply burning damage
		foreach(DamageComponent damage in affectedObjects.Values)
		{
			// figure out temperature based on proximity to the star
			float alpha = Mathf.Clamp((Radius - (damage.transform.position - transform.position).magnitude) / Radius, 0.0f, 1.0f);

			// apply the damage
			DamageComponent.DamageInfo info = new DamageComponent.DamageInfo();
			// Damage is per second, scaled to one fixed step. For example, a range of 10 to 50 at
			// alpha 0.75 gives 40/s, which is 0.8 per 0.02 s step.
			info.Damage = Mathf.Lerp(DamagePerSecond.Minimum, DamagePerSecond.Maximum, alpha) * Time.fixedDeltaTime;
			info.ImpactEffectCooldown = 0.25f;
			info.SourceID = damage.GetInstanceID();
			info.ImpactPoint = damage.transform.position;
			info.ImpactNormal = (transform.position - damage.transform.position).normalized;

			// add extra information about the selected collider
			info.SourceID = GetInstanceID();
			info.ImpactEffectCooldown = 0.25f;
			CollisionComponent collisionComp = damage.GetComponent<CollisionComponent>();
			if(collisionComp != null && collisionComp.Colliders != null && collisionComp.Colliders.Count > 0)
			{
				// select a random collider
				info.Collider = collisionComp.Colliders[UnityEngine.Random.Range(0, collisionComp.Colliders.Count)];
			}

			// send the message
			damage.Damage(info);
		}
	}

}
