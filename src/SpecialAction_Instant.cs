using System;

using UnityEngine;

using Lidgren.Network;

/// <summary>
/// Components of this class are instant effect special actions which have some aim.
/// 
/// E.g. are used for weapons firing lasers.
/// </summary>
public class SpecialAction_Instant : SpecialAction_Aimed
{
	// how many shots to fire in total
	public int NumberOfShots = 0;

	// how long to wait between shots when starting fire
	public float DelayBetweenShots = 0f;

	// per-shot damage to apply to targets
	public float DamagePerShot = 0f;

	// amount of random variation to apply to where the shots fire
	public float AimErrorConeAngle = 0f;

	// optional effect to spawn at impact sites
	[Tooltip("The tracer explosion effect to use to visualize any impacts.")]
	public GameObject TracerExplosionPrefab = null;

	// internal tracking variables
	private float timeToNextShot = 0f;
	private int shotsRemaining = 0;
	private bool cachedReplicated = false;
	/// <summary>
	/// Replicated starts keep the seed read in ReadNetworkStartData, so both ends draw the same
	/// sequence of aim errors for a volley.
	/// </summary>
	private int cachedRandomSeed = 0;
	private System.Random numberGenerator = null;
	private VFXTracer cachedTracerEffect = null;
	
	protected override void Awake()
	{
		// parent
		base.Awake();

		// warning about invalid settings
		if (AimType == ESpecialActionAimType.ToMouseLocation)
		{
			// This only logs. AimType is left unchanged and the action can still start.
			LogService.LogMessage(ELogChannel.Error, "Instant actions cannot be set to aim at the mouse location. This is not currently supported.");
		}

		// cache any tracer effects
		VFXTracer tracerEffect = GetComponentInChildren<VFXTracer>();
		if(tracerEffect != null)
		{
			// cache the effect
			cachedTracerEffect = tracerEffect;
		}
	}

	public override void PopulateInfoPanel(UIInfoPanel panel)
	{
		// parent
		base.PopulateInfoPanel(panel);

		// cast to ability panel
		UIInfoPanel_Ability abilityPanel = panel as UIInfoPanel_Ability;
		if(abilityPanel != null)
		{
			// show number of shots per cycle
			if(NumberOfShots > 0 && !InfoPanelIgnoreStatList.Contains("Shots"))
			{
				abilityPanel.AddStat("Shots", NumberOfShots.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
			}

			// show damage per shot
			if(DamagePerShot > 0.0f && !InfoPanelIgnoreStatList.Contains("Damage Per Shot"))
			{
				abilityPanel.AddStat("Damage Per Shot", DamagePerShot.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
			}
		}
	}

	public override bool CanStart(bool replicated)
	{
		// parent
		if(!base.CanStart(replicated))
		{
			return false;
		}

		// must have at least one shot
		if(NumberOfShots < 1)
		{
			return false;
		}

		// any range?
		if(Range <= 0)
		{
			return false;
		}

		// success
		return true;
	}

	public override void StartAction(bool replicated)
	{
		// parent
		base.StartAction(replicated);

		// is our source valid?
		if(Component == null)
		{
			return;
		}

		// initialize any tracking variables
		cachedReplicated = replicated;
		// The first shot fires inside StartAction, so DelayBetweenShots only spaces the second and
		// later shots.
		shotsRemaining = NumberOfShots;
		timeToNextShot = DelayBetweenShots;

		// select a random seed
		if(!replicated)
		{
			// this is the client so make up a good random seed
			cachedRandomSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		}

		// initialize the number generator
		numberGenerator = new System.Random(cachedRandomSeed);

		// the first shot is always fired immediately
		FireShot();
	}

	public override void Tick()
	{
		// parent
		base.Tick();
		
		// handling firing the gun
		if(shotsRemaining > 0)
		{
			// waiting to fire?
			timeToNextShot -= Time.fixedDeltaTime;
			if(timeToNextShot <= 0)
			{
				// reset the timer
				timeToNextShot = DelayBetweenShots;

				// fire!
				FireShot();
			}
		}
	}

	private void FireShot()
	{
		// count down
		shotsRemaining--;

		// is our source valid?
		if(Component == null || Component.gameObject == null)
		{
			return;
		}

		// get the socket position
		SocketComponent socket = Component.gameObject.GetComponent<SocketComponent>();
		if(socket != null)
		{
			// where are we aiming?
			Vector3 aimPoint = CalculateAim(cachedReplicated);

			// angle from source to target
			float errorAngle = (float)((numberGenerator.NextDouble() * AimErrorConeAngle) - (AimErrorConeAngle * 0.5f)) * Mathf.Deg2Rad;
			Vector3 projectionAngle = ((aimPoint - gameObject.transform.position).normalized * Range).RotateY(errorAngle);
			Vector3 projectionVector = projectionAngle.normalized;

			// cast a ray out 
			CollisionComponent hitObject = null;
			Collider hitCollider = null;
			// A miss leaves hitPoint at full range, so the tracer still draws out to Range.
			Vector3 hitPoint = gameObject.transform.position + projectionAngle;
			Vector3 hitNormal = Vector3.zero;

			// check for hits
			float closestHit = float.MaxValue;
			RaycastHit[] rayResults = Physics.RaycastAll(gameObject.transform.position, projectionVector, Range);
			if(rayResults != null)
			{
				for(int i=0; i<rayResults.Length; ++i)
				{
					// check for valid hit?
					if(rayResults[i].collider != null && rayResults[i].collider.gameObject != null)
					{
						// get the game component if it has one
						CollisionComponent objectHit = CollisionComponent.GetRootCollisionComponent(rayResults[i].collider.gameObject);
						if(objectHit == null)
						{
							continue;
						}
						// check for hitting ourself
						else if(objectHit.gameObject == Component.gameObject)
						{
							continue;
						}
					
						// find the closest hit object that's not us
						if(rayResults[i].distance < closestHit)
						{
							// cache so we don't search the results again
							closestHit = rayResults[i].distance;
							hitCollider = rayResults[i].collider;
							hitObject = objectHit;
							hitPoint = rayResults[i].point;
							hitNormal = rayResults[i].normal;
						}
					}
				}
			}

			// default to our component as the instigator
			FactionComponent facComp = Component.GetComponent<FactionComponent>();
			GameObject instigator = null;
			if(facComp != null)
			{
				instigator = facComp.GetInstigator();
			}
			if(instigator == null)
			{
				instigator = Component.gameObject;
			}

			// did we hit something?
			if(hitObject != null && hitObject.gameObject != instigator)
			{
				// contains a damage component
				DamageComponent damage = hitObject.GetComponent<DamageComponent>();
				if(damage != null)
				{
					// construct the damage packet
					DamageComponent.DamageInfo info = new DamageComponent.DamageInfo();
					info.Damage = DamagePerShot;
					info.Collider = hitCollider;
					info.ImpactPoint = hitPoint;
					info.ImpactNormal = hitNormal;
					info.Instigator = instigator;
					info.SourceID = GetInstanceID();
					info.ImpactEffectCooldown = 0.5f;

					// damage the target
					damage.Damage(info);
				}
			}

			// spawn a tracer effect
			if(cachedTracerEffect != null)
			{
				// spawn the tracer visuals
				cachedTracerEffect.SpawnTracer(hitPoint);
			}

			// spawn an explosion effect to add an extra effect element
			if(TracerExplosionPrefab != null && hitObject != null)
			{
				// The explosion spawns only on a hit, never at the end point of a miss.
				GameManager.Instance.InstantiateGameObject(TracerExplosionPrefab, hitPoint, Quaternion.identity, true);
			}
		}
	}

	/// <summary>
	/// The seed is written after the base data, so ReadNetworkStartData must read it in the same
	/// position.
	/// </summary>
	public override void WriteNetworkStartData(NetOutgoingMessage msg)
	{
		// parent
		base.WriteNetworkStartData(msg);

		// write additional data
		if(msg != null && NetworkService.Instance.IsServer)
		{
			// sent the random seed so the client has the same visuals
			msg.Write(cachedRandomSeed);
		}
	}

	public override void ReadNetworkStartData(NetIncomingMessage msg)
	{
		// parent
		base.ReadNetworkStartData(msg);

		// read additional data
		if(msg != null && !NetworkService.Instance.IsServer)
		{
			// clients use the random sed the server sent
			cachedRandomSeed = msg.ReadInt32();
		}
	}

}
