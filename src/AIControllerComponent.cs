/*
 * Runs an AI as a set of state objects. In PostInit, a non-networked or authoritative instance
 * clones each state prefab once, binds each clone to this controller and pushes the combat
 * default, or else the non-combat default. While the object is enabled, AIUpdate runs every 0.2
 * seconds and forwards to the current state's OnUpdate unless AIDisabled is set, and death stops
 * that timer. States call back into TargetNearestEnemy, ClearTarget, PushState and
 * TryToUseSpecialActions and read the shared Target soft reference. Holding a target takes a
 * ticket from the target's perceptible component, and ClearTarget gives it back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AIControllerComponent : ControllerComponent
{
	/// <summary>
	/// Seconds between AIUpdate calls, and also the delay before the first call after enabling.
	/// </summary>
	private const float AIUpdateFrequency = 0.2f;

	/// <summary>
	/// Being static, this pauses AIUpdate for every controller at once; states keep their data and
	/// resume once it is cleared.
	/// </summary>
	public static bool AIDisabled = false;

	/// <summary>
	/// Only its runtime type is used: PushState looks up the cloned state of that type, so a prefab
	/// of the same type must be in StatePrefabs.
	/// </summary>
	public AIState DefaultCombatState;
	public AIState DefaultNonCombatState;

	public AIState CurrentState	{ get; private set; }

	/// <summary>
	/// PushState takes the first clone whose type matches exactly, so at most one state per type
	/// can ever be reached.
	/// </summary>
	public List<AIState>	StatePrefabs;
	/// <summary>
	/// Built once and kept through Recycle, so a pooled controller does not clone its states again.
	/// </summary>
	private List<AIState>	states;


	protected override void PostInit()
	{
		base.PostInit();

		NetworkComponent networkComp = GetComponent<NetworkComponent>();
		// Without a network component the AI always runs locally; with one, only the authoritative
		// side builds states and picks a starting state.
		if(networkComp == null || networkComp.IsAuthoritative())
		{
			if(states == null)
			{
				states = new List<AIState>();
				GameManager gameManager = GameManager.Instance;
				foreach(AIState prefab in StatePrefabs)
				{
					AIState newState = gameManager.InstantiateScriptableObject(prefab, false) as AIState;
					if(newState != null)
					{
						// The state is bound before Init so that Init can already use its
						// controller.
						newState.SetComponent(this);
						newState.Init();
						states.Add(newState);
					}
				}
			}
			// When both defaults are set, the combat default wins; combat states switch to the
			// non-combat default themselves when they find no target.
			if(DefaultCombatState != null)
			{
				PushState(DefaultCombatState.GetType());
			}
			else if(DefaultNonCombatState != null)
			{
				PushState(DefaultNonCombatState.GetType());
			}
		}

		DamageComponent dmg = GetComponent<DamageComponent>();
		if(dmg != null)
		{
			dmg.OnDeath += OnDeath;

			// Subscribing before checking IsDead covers objects that arrive already dead, which
			// would otherwise never raise OnDeath.
			if(dmg.IsDead())
			{
				OnDeath(dmg, true);
			}
		}
	}

	/// <summary>
	/// Pops the current state and gives back the target's ticket; the cloned states are kept for
	/// the next use.
	/// </summary>
	public override void Recycle()
	{
		base.Recycle();

		if(CurrentState != null)
		{
			CurrentState.OnPopped();
			CurrentState = null;
		}

		ClearTarget();
	}

	private void OnEnable()
	{
		// Restarted on every enable, so an AI whose timer was cancelled by death runs again after
		// being disabled and re-enabled.
		InvokeRepeating("AIUpdate", AIUpdateFrequency, AIUpdateFrequency);
	}

	private void OnDisable()
	{
		CancelInvoke("AIUpdate");
	}

	private void OnDeath(DamageComponent damageComp, bool spawnedDead)
	{
		ClearTarget();

		// Only the update timer stops; CurrentState stays assigned until Recycle.
		CancelInvoke("AIUpdate");
	}

	private void AIUpdate()
	{
		if(!AIDisabled)
		{
			if(CurrentState != null)
			{
				CurrentState.OnUpdate();
			}
		}
	}

	/// <summary>
	/// The state is replaced, not stacked: the old one gets OnPopped and is dropped. A null type or
	/// one with no matching clone leaves the current state as it is. Pushing the type that is
	/// already current pops it and pushes it again, which resets TimePushed.
	/// </summary>
	public void PushState(Type t)
	{
		if(t != null)
		{
			AIState newState = null;
			foreach(AIState state in states)
			{
				if(state.GetType() == t)
				{
					newState = state;
					break;
				}
			}

			if(newState != null)
			{
				// Cleanup the last state
				if(CurrentState != null)
				{
					CurrentState.OnPopped();
				}

				// Make this the current state.
				CurrentState = newState;
				CurrentState.TimePushed = Time.time;
				CurrentState.OnPushed();
			}
		}
	}

	/// <summary>
	/// Turrets override this because their aim can differ from the transform's forward.
	/// </summary>
	public virtual Vector3 GetFacing()
	{
		return this.transform.forward;
	}

	/// <summary>
	/// Scores hostile, living, perceptible objects within radar range by threat divided by distance
	/// and targets the highest. Unless ignoreTickets is set, a target other than the current one must
	/// have free AI tickets and one is taken when it is chosen.
	/// </summary>
	public void TargetNearestEnemy(bool ignoreTickets = false)
	{
		// Find the best valid target
		float highestModifier = float.MinValue;
		CollisionComponent targetCollisionComp = null;

		FactionComponent thisFactionComp = this.GetComponent<FactionComponent>();
		if(thisFactionComp != null)
		{
			// Example of the score: a threat modifier of 4 at 20 units scores 0.2 and loses to a
			// modifier of 2 at 5 units, which scores 0.4.
			Collider[] colliders = Physics.OverlapSphere(this.transform.position, RadarRange.CurrentValue);
			if(colliders != null)
			{
				foreach(Collider col in colliders)
				{
					if(col != null)
					{
						// Colliders are resolved to their root object, and the controller's own
						// object is skipped.
						CollisionComponent tempColComp = CollisionComponent.GetRootCollisionComponent(col.gameObject);
						if(tempColComp != null && tempColComp.gameObject != this.gameObject)
						{
							DamageComponent damageComp = tempColComp.GetComponent<DamageComponent>();
							if(damageComp != null && !damageComp.IsDead())
							{
								AIPerceptibleComponent perceptibleComp = tempColComp.GetComponent<AIPerceptibleComponent>();
								if(perceptibleComp != null && perceptibleComp.IsPerceptible)
								{
									bool validAITarget = ignoreTickets;
									if(!validAITarget)
									{
										// The current target stays eligible with zero tickets left
										// because it already holds one of them.
										validAITarget = perceptibleComp.CurrentAITickets > 0 || tempColComp.gameObject == Target.GetObject();
									}

									if(validAITarget)
									{
										FactionComponent factionComp = tempColComp.GetComponent<FactionComponent>();
										if(factionComp != null
											&& FactionService.Instance.GetRelationship(factionComp.FactionID, thisFactionComp.FactionID) == EFactionRelationship.Hostile)
										{
											float threatModifier = AIPerceptibleComponent.GetThreatModifier(perceptibleComp.ThreatRating);
											
										    float distancePenalty = (tempColComp.gameObject.transform.position - this.transform.position).magnitude;

											// Keeps a candidate at the exact same position from
											// causing a division by zero.
											if(distancePenalty <= 0)
											{
												distancePenalty = 1;
											}
											
											float targetModifier = (threatModifier / distancePenalty);
											
											if(targetModifier > highestModifier)
											{
												highestModifier = targetModifier;
												targetCollisionComp = tempColComp;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// First check to see if we need to switch our target
			GameObject oldTarget = Target.GetObject();
			// The old ticket is given back before the new one is taken; if TakeTicket fails, the
			// controller ends up with no target at all.
			if(targetCollisionComp != null && targetCollisionComp.gameObject != oldTarget)
			{
				ClearTarget();

				AIPerceptibleComponent perceptibleComp = targetCollisionComp.GetComponent<AIPerceptibleComponent>();
				if(perceptibleComp != null)
				{
					if(ignoreTickets || perceptibleComp.TakeTicket(this))
					{
						Target = SoftReferenceService.Instance.GetSoftRef(targetCollisionComp.gameObject);
					}
				}
			}
			else
			{
				// Check to see if our current target is still valid
				if(oldTarget != null)
				{
					// Reached when no candidate was found or the best one is the current target;
					// the target is kept only if it is still alive, inside radar range (squared
					// distances, so no square root) and perceptible, and is dropped otherwise.
					DamageComponent damageComp = oldTarget.GetComponent<DamageComponent>();
					if(damageComp != null && !damageComp.IsDead())
					{
						if((oldTarget.transform.position - this.transform.position).sqrMagnitude < RadarRange.CurrentValue * RadarRange.CurrentValue)
						{
							AIPerceptibleComponent perceptibleComp = oldTarget.GetComponent<AIPerceptibleComponent>();
							if(perceptibleComp != null && perceptibleComp.IsPerceptible)
							{
								return;
							}
						}
					}

					ClearTarget();
				}
			}
		}	
	}
	
	public void ClearTarget()
	{
		// The ticket is given back only if the target object still exists; Target is cleared in
		// every case.
		GameObject target = Target.GetObject();
		if(target != null)
		{
			AIPerceptibleComponent perceptibleComp = target.GetComponent<AIPerceptibleComponent>();
			if(perceptibleComp != null)
			{
				perceptibleComp.ReturnTicket(this);
			}
		}

		Target.Clear();
	}

	public void TryToUseSpecialActions()
	{
		SpecialActionComponent specialActionComp = GetComponent<SpecialActionComponent>();
		if(specialActionComp != null)
		{
			// The loop stops at the first action that both wants to start and starts, so each call
			// starts at most one action.
			foreach(SpecialAction specialAction in specialActionComp.GetSpecialActions())
			{
				if(specialAction != null && specialAction.ShouldAIStart())
				{
					if(specialActionComp.TryStartSpecialAction(specialAction))
					{
						break;
					}
				}
			}
		}
	}
}
