using UnityEngine;

/// <summary>
/// Components of this class are special actions which have some aim, and spawn a game object that moves along
/// the direction of the aim.
/// 
/// E.g. are used for firing artillery shells, missiles, homing rockets, etc.
/// </summary>
public class SpecialAction_Spawn : SpecialAction_Aimed
{
	// optional object to spawn
	public GameObject SpawnObjectPrefab = null;
	
	public SpecialAction_Spawn()
	{
	}

	public override void StartAction(bool replicated)
	{
		// parent
		base.StartAction(replicated);
	
		// validate parent
		if(Component == null)
		{
			return;
		}

		// only server spawns objects
		if(!NetworkService.Instance.IsServer)
		{
			return;
		}

		// spawn any 3D game objects
		if(SpawnObjectPrefab != null)
		{
			SocketComponent socket = Component.gameObject.GetComponent<SocketComponent>();
			if(socket != null)
			{
				// instantiate the game object locally
				GameObject instanceObject = GameManager.Instance.InstantiateGameObject(SpawnObjectPrefab, gameObject.transform.position, Quaternion.identity, false);
				if(instanceObject != null)
				{
					// where are we aiming?
					Vector3 aimPoint = CalculateAim(replicated);

					// angle from source to target
					Vector3 projectionVector = (aimPoint - gameObject.transform.position).normalized;

					// setup velocity for projectiles
					if(instanceObject.rigidbody != null)
					{
						// With a zero ProjectileVelocity, the prefab's own velocity is kept and no
						// lifetime is set.
						if(ProjectileVelocity > 0)
						{
							instanceObject.rigidbody.velocity = projectionVector * ProjectileVelocity;
						}

						// add momentum of the firing ship onto it
						if(Component.gameObject.rigidbody != null)
						{
							// check which way the projectiles are traveling to ensure reverse projectiles remain horizontal relative to source ship
							float angleBetween = Vector3.Angle(projectionVector, Component.gameObject.rigidbody.velocity.normalized);
							// Ship momentum is added only when the ship moves within 90 degrees of
							// the firing direction. Only the component along that direction is
							// used. For example, a velocity of (10,0,0) fired along (1,1,0)/sqrt2
							// adds (5,5,0).
							if(angleBetween < 90)
							{
								// only influence the projectile from the shooting objects velocity along the projectile vector
								Vector3 forwardVelocity = Vector3.Project(Component.gameObject.rigidbody.velocity, projectionVector);

								// add to the projectile
								instanceObject.rigidbody.velocity += forwardVelocity;
							}
						}
					}

					// face into the direction of the projectile
					instanceObject.transform.rotation = Quaternion.Euler(Quaternion.LookRotation(projectionVector).eulerAngles + SpawnObjectPrefab.transform.eulerAngles);

					// set how long it lives until to the amount of time it takes it to travel the range of the ability
					// we establish this by assuming lifetime = distance / speed
					Lifetime lifetime = instanceObject.GetComponent<Lifetime>();
					if(lifetime != null && ProjectileVelocity > 0)
					{
						// For example, a Range of 100 at a speed of 50 gives a lifetime of 2
						// seconds.
						lifetime.SetDuration(Range / ProjectileVelocity);
					}

					// assign the faction on this projectile to the same on the person who spawned it
					FactionComponent faction = instanceObject.GetComponent<FactionComponent>();
					if(faction != null)
					{
						// assign the instigator of the projectile to be who we are
						faction.SetInstigator(Component.gameObject);
					}
					else
					{
						LogService.Instance.Log(ELogChannel.Warning, Component.gameObject + " spawned a game object with no faction component: " + instanceObject);
					}

					// if it has an AI on it, the parent might know what it should target
					AIControllerComponent aiComponent = instanceObject.GetComponent<AIControllerComponent>();
					if(aiComponent != null)
					{
						// assign any targeting info to the game instance
						aiComponent.Target = cachedTarget;
					}

					// make sure it knows it was just created
					instanceObject.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
					instanceObject.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

}
