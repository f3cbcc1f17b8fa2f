/*
 * Drives a player-controlled ship, turning mouse and keyboard input into movement, targeting,
 * ability, interaction and UI actions each frame, for the local player only. Each networked
 * request follows one path: a public On/Try method stores its arguments in cached fields and sends
 * a reliable message keyed by ENetworkMessageID. The server decodes that ID in
 * ReadReliableMessageFromClientData and calls the same method or its Internal helper. Clients
 * apply movement changes locally at once, while landing, repairs, cargo and trade run only where
 * NetworkService reports IsServer. The network initialization data carries the owning player's
 * GameID so that remote copies can reattach to it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;

public class PlayerControllerComponent : ControllerComponent
{
    #region Member Variables

	/// <summary>
	/// Maximum length of the ray cast from the mouse cursor in SelectTargetUnderMouse.
	/// </summary>
	private const float SelectionRaycastDistance = 4000.0f;
	/// <summary>
	/// Objects at or below this height fail IsValidTarget and can never be selected.
	/// </summary>
	public const float MaxSelectionDepth = -1000.0f;
	/// <summary>
	/// Radius of the overlap sphere used by the fallback search when the mouse ray hits nothing
	/// selectable.
	/// </summary>
	private const float SelectionSearchDistance = 50.0f;
	private const float TargetValidPastRadarRange = 0.5f;

	public UIAbilityIndicator_Arrow AbilityIndicatorPrefab_Arrow = null;

	/// <summary>
	/// Soft reference to the spawned aim arrow, so StopAimMode can remove it after StartAimMode
	/// created it.
	/// </summary>
	private SoftReference<GameObject> aimIndicatorObject = null;

	/// <summary>
	/// Payload for the MoveToPosition message, read by WriteReliableMessageToServerData, so it is
	/// set before each send.
	/// </summary>
	private Vector3 cachedMoveToPosition = Vector3.zero;
	/// <summary>
	/// Payload for the ChangeOrientation message, set just before sending, like
	/// cachedMoveToPosition.
	/// </summary>
	private Vector3 cachedOrientation = Vector3.zero;

	/// <summary>
	/// Latched true by OnPlayAreaMousePress while the button is down; CheckForInput clears it on
	/// the frame the button is released, which is when a left click acts.
	/// </summary>
	private bool leftPressed = false;
	/// <summary>
	/// Latched like leftPressed; while true, CheckForInput steers the ship toward the cursor every
	/// frame.
	/// </summary>
	private bool rightPressed = false;

	/// <summary>
	/// Item ID and quantity sent with JettisonCargo and BuyAndSellCargo; only set on a non-server
	/// local client before sending.
	/// </summary>
	private int cachedInventoryItemID;
	private int cachedInventoryItemQuantity;

	public readonly List<KeyCode> AbilityHotkeys = new List<KeyCode>() { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.O };

	#endregion

	#region Properties

	public Player Player
	{
		get;
		private set;
	}

    /// <summary>
    /// GameID of the player that last controlled this object; it survives DetachFromPlayer, so the
    /// name and owner can still be sent after detaching. Recycle resets it to 0.
    /// </summary>
    public uint LastPlayerGameID
    {
        get;
        private set;
    }

	public bool IsInBuildMode
	{
		get;
		private set;
	}

	public bool IsInAbilityAimMode
	{
		get;
		private set;
	}

	public SpecialAction_Aimed CurrentAimedAbility
	{
		get;
		private set;
	}

    #endregion

    #region Methods

    /// <summary>
    /// Subscribes to death and then handles an object that is already dead, so something spawned
    /// dead gets the same local-player setup as one that dies later.
    /// </summary>
    protected override void PostInit()
	{
		base.PostInit();

		DamageComponent damageComponent = GetComponent<DamageComponent>();

		if (damageComponent != null)
		{
			damageComponent.OnDeath += OnDeath;

			if (damageComponent.IsDead())
			{
				OnDeath(damageComponent, true);
			}
		}
	}

    /// <summary>
    /// Clears the owner so a pooled object does not carry the previous player into its next use.
    /// </summary>
    public override void Recycle()
    {
		base.Recycle();

        LastPlayerGameID = 0;

		DetachFromPlayer();
    }

	/// <summary>
	/// Undoes the local-player setup from SetPlayer: interpolation is switched off, movement goes
	/// back to client-predicted, and any ability aiming is cancelled. Remote players' ships are
	/// left untouched.
	/// </summary>
	private void OnDeath(DamageComponent damageComponent, bool spawnedDead)
	{
		if (Player != null && Player.IsLocalPlayer)
		{
			if (this.rigidbody != null)
			{
                this.rigidbody.interpolation = RigidbodyInterpolation.None;
			}

			MovementComponent movementComponent = GetComponent<MovementComponent>();

			if (movementComponent != null)
			{
                movementComponent.NetworkBehavior = EClientMovementBehavior.ClientPredicted;
			}

			StopAimMode();
		}
	}

	/// <summary>
	/// Binds a player to this object and, for the local player, makes the camera follow it, turns
	/// on rigidbody interpolation and switches movement to client-controlled. Passing null only
	/// clears Player and leaves LastPlayerGameID as it was.
	/// </summary>
	public void SetPlayer(Player player)
	{
		Player = player;

		if (Player != null)
		{
			Player.SetControlled(this);

            LastPlayerGameID = player.GameID;

			if (Player.IsLocalPlayer)
			{
				if (CameraComponent.MainCamera != null)
				{
					CameraComponent.MainCamera.SetFollowTarget(this.gameObject);
				}

				if (this.rigidbody != null)
				{
                    this.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				}

				MovementComponent movementComponent = GetComponent<MovementComponent>();

				if (movementComponent != null)
				{
                    movementComponent.NetworkBehavior = EClientMovementBehavior.ClientControlled;
				}
			}

			SelectionComponent selectionComponent = GetComponent<SelectionComponent>();

			if (selectionComponent != null)
			{
				selectionComponent.DisplayName = player.PlayerName;
			}
		}
	}

	/// <summary>
	/// Only clears Player; LastPlayerGameID is kept for WriteNetworkInitializationData.
	/// </summary>
	public void DetachFromPlayer()
	{
		Player = null;
	}

	/// <summary>
	/// Input is read only on the machine that owns this ship, so remote copies never react to the
	/// local mouse or keyboard.
	/// </summary>
	private void Update()
	{
		if (Player != null && Player.IsLocalPlayer)
		{
			CheckForInput();
		}
	}

	/// <summary>
	/// Called from outside on a press in the play area; it only latches the buttons, and
	/// CheckForInput acts on them later, so a press that starts elsewhere never counts.
	/// </summary>
	public void OnPlayAreaMousePress()
	{
		if (Input.GetMouseButton(0))
		{
			leftPressed = true;
		}

		if (Input.GetMouseButton(1))
		{
			rightPressed = true;
		}
	}

	/// <summary>
	/// All input work is skipped while there is no main camera, because the mouse rays depend on
	/// it. Movement, abilities and interactions are blocked while dead; selection, ping, salvage
	/// and the UI toggles are not.
	/// </summary>
	private void CheckForInput()
	{
		if (Camera.main == null)
		{
			return;
		}

		bool isDead = false;
		DamageComponent damageComponent = GetComponent<DamageComponent>();

		if (damageComponent != null)
		{
			isDead = damageComponent.IsDead();
		}

        // Escape leaves build mode first; aim mode is only cancelled when build mode is off.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
			if (IsInBuildMode)
			{
				UIScreen_Build buildScreen = UIService.Instance.GetScreen<UIScreen_Build>();

				if (buildScreen != null)
				{
                    buildScreen.DisableBuildMode();
				}
			}
			else if (IsInAbilityAimMode)
			{
                StopAimMode();
			}
        }

		// Re-reading the button makes the flag false on the release frame, so the orientation is
		// still sent that frame and the HUD hears about the move target only once.
		if (rightPressed)
		{
            rightPressed = Input.GetMouseButton(1);

			if (!isDead)
			{
				MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

				if (shipMovement)
				{
					// The cursor is projected onto the horizontal plane at the ship's own height,
					// so the direction stays flat. With the ship at (0,5,0) and a hit at (10,5,0),
					// the orientation is (1,0,0).
					Plane plane = new Plane(Vector3.up, this.gameObject.transform.position);
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					float distance = 0.0f;

					if (plane.Raycast(ray, out distance))
					{
                        Vector3 position = ray.GetPoint(distance);
                        Vector3 desiredOrientation = (position - this.transform.position).normalized;
                        OnChangeOrientation(desiredOrientation);

						if (!rightPressed)
						{
							UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();

							if (hudScreen != null)
							{
								hudScreen.OnLocalPlayerMoveToPosition(position);
							}
						}

						// During fast travel or its charge-up, the ship is also sent toward a
						// point one world width away along that direction, so it keeps heading
						// that way.
						if (shipMovement.CurrentState.GetType() == typeof(MovementState_Ship_FastTravel) || shipMovement.CurrentState.GetType() == typeof(MovementState_Ship_FastTravelChargeUp))
						{
                            OnMoveToPosition(this.transform.position + (desiredOrientation * GameWorldService.Instance.WorldWidth));
						}
					}
				}
			}
		}

		// Space toggles thrust rather than holding it, in the same way as ThrustersToggled.
		if (!isDead && Input.GetKeyUp(KeyCode.Space))
		{
            cachedMovementKeyStates.Thrust = !cachedMovementKeyStates.Thrust;

            SendReliableMessageToServer((byte)ENetworkMessageID.MovementKeyStates);

			// A client applies the new thrust state at once; the server skips this direct call.
			if (!NetworkService.Instance.IsServer)
			{
				InternalApplyMovementKeyPresses();
			}
		}

		// A left click acts on release: it places a build piece in build mode, fires the aimed
		// ability in aim mode, and otherwise selects a target.
		if (leftPressed)
		{
            leftPressed = Input.GetMouseButton(0);

			if (!leftPressed)
			{
				if (IsInBuildMode)
				{
					UIScreen_Build buildScreen = UIService.Instance.GetScreen<UIScreen_Build>();

					if (buildScreen != null)
					{
                        buildScreen.OnBuildPiece();
					}
				}
				else if (IsInAbilityAimMode)
				{
					SpecialActionComponent specialAction = GetComponent<SpecialActionComponent>();

					if (specialAction != null && CurrentAimedAbility != null)
					{
                        specialAction.TryStartSpecialAction(CurrentAimedAbility);
					}

					// Aim mode ends after the click even if the ability could not start.
					StopAimMode();
				}
				else
				{
					SelectTargetUnderMouse();
				}
			}
		}

        // Tab cycles to the nearest hostile; Shift+Tab picks the nearest non-hostile instead.
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                SelectNearestNonHostile();
            }
            else
            {
                SelectNearestHostile();
            }
		}

		// J works as a toggle: it starts fast travel when allowed and otherwise stops it.
		if (Input.GetKeyUp(KeyCode.J) && !isDead)
		{
			MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

			if (shipMovement != null)
			{
				if (shipMovement.CanStartFastTravel())
				{
                    shipMovement.StartFastTravel();
				}
				else
				{
                    shipMovement.StopFastTravel();
				}
			}
		}

		if (Input.GetKeyUp(KeyCode.L) && !isDead)
		{
			MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

			// The client checks CanStartLandingAscent before asking; the server checks it again in
			// TryStartingLandingAscent.
			if (shipMovement != null && shipMovement.CanStartLandingAscent())
			{
                TryStartingLandingAscent();
			}
		}

        if (Input.GetKeyUp(KeyCode.P))
        {
            PingMap();
        }

		if (Input.GetKeyUp(KeyCode.H))
		{
            Salvage();
		}

        if (Input.GetKeyUp(KeyCode.M))
        {
            UIScreen_Map mapScreen = UIService.Instance.GetScreen<UIScreen_Map>();

            if (mapScreen != null && mapScreen.gameObject != null)
            {
				if (mapScreen.gameObject.activeSelf)
				{
                    UIService.Instance.DeactivateScreen(typeof(UIScreen_Map));
				}
				else
				{
                    UIService.Instance.ActivateScreen(typeof(UIScreen_Map));
				}
            }
        }

        if (Input.GetKeyUp(KeyCode.I))
        {
            UIScreen_Inventory invScreen = UIService.Instance.GetScreen<UIScreen_Inventory>();

            if (invScreen != null && invScreen.gameObject != null)
            {
                if (invScreen.gameObject.activeSelf)
                {
                    UIService.Instance.DeactivateScreen(typeof(UIScreen_Inventory));
                }
                else
                {
                    UIService.Instance.ActivateScreen(typeof(UIScreen_Inventory));
                }
            }
        }

        if (Input.GetKeyUp(KeyCode.B))
		{
			UIScreen_Build buildScreen = UIService.Instance.GetScreen<UIScreen_Build>();

			if (buildScreen != null && buildScreen.gameObject != null)
			{
				if (buildScreen.gameObject.activeSelf)
				{
					UIService.Instance.DeactivateScreen(typeof(UIScreen_Build));
				}
				else
				{
					UIService.Instance.ActivateScreen(typeof(UIScreen_Build));
				}
			}
		}

		// Runs every frame, so a target that leaves range, drops below the depth limit or is
		// deactivated is deselected at once.
		if (IsValidTarget(this.Target.GetObject()) == false)
		{
			Target.Clear();
		}

		if (!isDead)
		{
            if (AbilityHotkeys != null)
			{
				for (int i = 0; i < AbilityHotkeys.Count; i++)
				{
                    if (Input.GetKeyUp(AbilityHotkeys[i]))
                    {
						SpecialActionComponent specialAction = GetComponent<SpecialActionComponent>();

						if (specialAction != null)
						{
							SpecialAction theAction = null;
							int count = 0;

							// Walks the HUD action list up to index i; if there are fewer actions
							// than hotkeys, theAction stays null and the key does nothing.
							foreach (SpecialAction action in specialAction.GetHUDSpecialActions())
							{
								if (count == i)
								{
									theAction = action;
									break;
								}

								count += 1;
							}

							if (theAction != null && theAction.CanStart(false))
							{
								SpecialAction_Aimed aimedAction = theAction as SpecialAction_Aimed;

								// Only abilities aimed at the mouse location enter aim mode and
								// wait for a left click; all other abilities start right away.
								if (aimedAction != null && aimedAction.AimType == SpecialAction_Aimed.ESpecialActionAimType.ToMouseLocation)
								{
                                    StartAimMode(aimedAction);
								}
								else
								{
                                    specialAction.TryStartSpecialAction(theAction);
								}
							}
						}
                    }
				}
			}


			// Each interaction on the current target that is enabled and startable for this player
			// fires when its own keyboard shortcut is released.
			GameObject targetObject = Target.GetObject();

			if (targetObject != null)
			{
				InteractionComponent interactionComponent = targetObject.GetComponent<InteractionComponent>();

				if (interactionComponent != null)
				{
					IEnumerable<Interaction> interactions = interactionComponent.GetInteractions();

					foreach (Interaction interaction in interactions)
					{
						if (interaction != null && interaction.IsEnabled(Player) && interaction.CanStart(Player) && Input.GetKeyUp(interaction.KeyboardShortcut))
						{
							interactionComponent.TryStartInteraction(interaction);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A target must be some other active object with a SelectionComponent, above
	/// MaxSelectionDepth, and within 1.5 times radar range on the horizontal plane. Height
	/// difference is ignored because the target's y is replaced with ours. Example: with a radar
	/// range of 100 the radius is 150, so a target 120 units away sideways passes (14400 &lt;
	/// 22500).
	/// </summary>
	private bool IsValidTarget(GameObject obj)
	{
		if (obj != null && obj != this.gameObject && obj.activeSelf && obj.GetComponent<SelectionComponent>() != null)
		{
			if (obj.transform.position.y > MaxSelectionDepth)
			{
				float radarRadius = RadarRange.CurrentValue * 1.5f; // A little extra
				Vector3 myPosition = this.transform.position;
				Vector3 targetPosition = obj.transform.position;

				targetPosition.y = this.transform.position.y;

				if ((targetPosition - myPosition).sqrMagnitude < (radarRadius * radarRadius))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Picks the closest living hostile among the player's relevant objects, using full 3D
	/// distance. An object with no DamageComponent is skipped. The faction is taken from
	/// Player.Controlled, so Player must be set. If no object qualifies, the current target is
	/// kept.
	/// </summary>
	public void SelectNearestHostile()
	{
		GameObject bestGameObject = null;
        float bestDistanceSqr = float.MaxValue;

        FactionComponent factionComponent = Player.Controlled.GetComponent<FactionComponent>();

        if (factionComponent != null)
        {
            foreach (GameObject relevantObject in Player.GetRelevantGameObjects())
            {
                if (IsValidTarget(relevantObject) == true)
                {
                    FactionComponent otherFaction = relevantObject.GetComponent<FactionComponent>();

                    if (otherFaction != null && FactionService.Instance.GetRelationship(factionComponent.FactionID, otherFaction.FactionID) == EFactionRelationship.Hostile)
                    {
						DamageComponent damageComponent = relevantObject.GetComponent<DamageComponent>();

                        if (damageComponent != null && damageComponent.IsDead() == false)
                        {
                            float distSqr = (relevantObject.transform.position - this.transform.position).sqrMagnitude;

                            if (distSqr < bestDistanceSqr)
                            {
                                bestDistanceSqr = distSqr;
                                bestGameObject = relevantObject;
                            }
                        }
                    }
                }
            }

            if (bestGameObject != null)
            {
                Target = SoftReferenceService.Instance.GetSoftRef(bestGameObject);
            }
        }
	}

    /// <summary>
    /// The mirror of SelectNearestHostile: it accepts objects with no faction, non-hostile
    /// factions, or hostile ones that are dead. If none qualify, the target is left unchanged.
    /// </summary>
    public void SelectNearestNonHostile()
    {
        GameObject bestGameObject = null;
        float bestDistanceSqr = float.MaxValue;

        FactionComponent factionComponent = Player.Controlled.GetComponent<FactionComponent>();

        if (factionComponent != null)
        {
            foreach (GameObject relevantObject in Player.GetRelevantGameObjects())
            {
                if (IsValidTarget(relevantObject) == true)
                {
                    DamageComponent damageComponent = relevantObject.GetComponent<DamageComponent>();
                    FactionComponent otherFaction = relevantObject.GetComponent<FactionComponent>();

                    if (otherFaction == null ||
                        FactionService.Instance.GetRelationship(factionComponent.FactionID, otherFaction.FactionID) != EFactionRelationship.Hostile ||
                        (damageComponent != null && damageComponent.IsDead() == true))
                    {
						float distSqr = (relevantObject.transform.position - this.transform.position).sqrMagnitude;

						if (distSqr < bestDistanceSqr)
						{
							bestDistanceSqr = distSqr;
							bestGameObject = relevantObject;
						}
                    }
                }
            }

            if (bestGameObject != null)
            {
                Target = SoftReferenceService.Instance.GetSoftRef(bestGameObject);
            }
        }
    }

	/// <summary>
	/// First tries the nearest ray hit. If that finds nothing valid, it falls back to a proximity
	/// search near where the cursor meets the y=0 plane. If both fail, the target is cleared, so
	/// clicking empty space deselects.
	/// </summary>
	private void SelectTargetUnderMouse()
	{
		bool foundTarget = false;

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		CollisionComponent bestCollisionComponent = null;
		float bestDistance = float.MaxValue;

		RaycastHit[] hits = Physics.RaycastAll(ray, SelectionRaycastDistance);

		if (hits != null)
		{
			for (int i = 0; i < hits.Length; i++)
			{
				// Colliders marked with NonSelectableCollider are passed through, so the ray can
				// pick something behind them.
				if (hits[i].collider != null && hits[i].collider.GetComponent<NonSelectableCollider>() == null)
				{
					// Hits are resolved to their root collision component, so a click on any child
					// collider selects the whole object.
					CollisionComponent collisionComponent = CollisionComponent.GetRootCollisionComponent(hits[i].collider.gameObject);

					if (collisionComponent == null)
					{
						continue;
					}

					if (hits[i].distance < bestDistance)
					{
						bestDistance = hits[i].distance;
						bestCollisionComponent = collisionComponent;
					}
				}
			}

			// If the nearest hit is not a valid target, the fallback search below still runs.
			if (bestCollisionComponent != null && IsValidTarget(bestCollisionComponent.gameObject))
			{
				Target = SoftReferenceService.Instance.GetSoftRef(bestCollisionComponent.gameObject);
				foundTarget = true;
			}
		}

		if (!foundTarget)
		{
			Plane plane = new Plane(Vector3.up, Vector3.zero);
			float distance = 0.0f;

			if (plane.Raycast(ray, out distance))
			{
				Vector3 point = ray.GetPoint(distance);
				GameObject bestOverlapGameObject = null;
				float bestOverlapDistance = float.MaxValue;

				// Collects colliders within SelectionSearchDistance of the cursor's point on the
				// y=0 plane.
				Collider[] overlaps = Physics.OverlapSphere(point, SelectionSearchDistance);

				if (overlaps != null)
				{
					foreach (Collider overlap in overlaps)
					{
						if (overlap != null && overlap.gameObject != null)
						{
							CollisionComponent collisionComponent = CollisionComponent.GetRootCollisionComponent(overlap.gameObject);

							if (collisionComponent != null && collisionComponent.gameObject != null)
							{
								// The ray is re-intersected with the horizontal plane at each
								// candidate's own height, so objects above or below y=0 are
								// measured where the cursor appears over them.
								Plane overlapPlane = new Plane(Vector3.up, collisionComponent.gameObject.transform.position);

								if (overlapPlane.Raycast(ray, out distance))
								{
									Vector3 overlapPoint = ray.GetPoint(distance);
									SelectionComponent selectionComponent = collisionComponent.GetComponent<SelectionComponent>();

									if (selectionComponent != null)
									{
										float sqrDistance = (collisionComponent.gameObject.transform.position - overlapPoint).sqrMagnitude;

										// Both sides are squared. A candidate counts only inside
										// its own SelectionDistance, and the closest such
										// candidate wins: with SelectionDistance 10, a point 8
										// units off gives 64 < 100 and can be chosen.
										if (sqrDistance < bestOverlapDistance && sqrDistance < (selectionComponent.SelectionDistance * selectionComponent.SelectionDistance))
										{
											bestOverlapDistance = sqrDistance;
											bestOverlapGameObject = collisionComponent.gameObject;
										}
									}
								}
							}
						}
					}
				}

				if (bestOverlapGameObject != null)
				{
					Target = SoftReferenceService.Instance.GetSoftRef(bestOverlapGameObject);
					foundTarget = true;
				}
			}
		}

		if (!foundTarget)
		{
			Target.Clear();
		}

		// A final validity check also catches a fallback pick that is out of radar range or below
		// the depth limit.
		if (!IsValidTarget(Target.GetObject()))
		{
            Target.Clear();
		}
	}

	/// <summary>
	/// Sends the new facing to the server; a client also applies it locally at once.
	/// </summary>
	public void OnChangeOrientation(Vector3 orientation)
	{
        cachedOrientation = orientation;

        SendReliableMessageToServer((byte)ENetworkMessageID.ChangeOrientation);

		if (!NetworkService.Instance.IsServer)
		{
			InternalChangeOrientation(orientation);
		}
	}

	/// <summary>
	/// Sends the move target to the server; a client also applies it locally at once.
	/// </summary>
	public void OnMoveToPosition(Vector3 position)
	{
		cachedMoveToPosition = position;

        SendReliableMessageToServer((byte)ENetworkMessageID.MoveToPosition);

		if (!NetworkService.Instance.IsServer)
		{
			InternalMoveToPosition(position);
		}
	}

    /// <summary>
    /// Only starts fast travel; unlike the J key it never stops it.
    /// </summary>
    public void AttemptFastTravel()
    {
        MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

        if (shipMovement != null && shipMovement.CanStartFastTravel())
        {
            shipMovement.StartFastTravel();
        }
    }

	private void InternalMoveToPosition(Vector3 position)
	{
		MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

		if (shipMovement != null)
		{
			shipMovement.SetDesiredPosition(position);
		}
	}

	private void InternalChangeOrientation(Vector3 orientation)
	{
		MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

		if (shipMovement != null)
		{
			shipMovement.SetDesiredOrientation(orientation);
		}
	}

    /// <summary>
    /// Movement key state sent with MovementKeyStates; a single bool, written and read in the same
    /// order on both ends.
    /// </summary>
    public struct MovementControlStates
    {
        public bool Thrust;

        public void WriteNetworkData(NetOutgoingMessage msg)
        {
            if (msg != null)
            {
                msg.Write(this.Thrust);
            }
        }

        public void ReadNetworkData(NetIncomingMessage msg)
        {
            if (msg != null)
            {
                this.Thrust = msg.ReadBoolean();
            }
        }
    }

    private MovementControlStates cachedMovementKeyStates;

	/// <summary>
	/// Pushes the cached thrust flag into the ship's movement. Clients call it when they toggle,
	/// and the server calls it after reading the message.
	/// </summary>
	private void InternalApplyMovementKeyPresses()
	{
		MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

        if (shipMovement != null)
        {
            shipMovement.SetManualThrust(cachedMovementKeyStates.Thrust);
        }
	}

	/// <summary>
	/// The local player hears the ping sound at once and, if not the server, asks the server to
	/// ping. The server forces this object to stay relevant and turns that off again after
	/// PingMapDuration seconds through Unity's Invoke of StopPingMap. On a host that is also the
	/// server, no message is sent and the server branch runs directly.
	/// </summary>
	public void PingMap()
	{
		if (this.Player != null)
		{
			if (this.Player.IsLocalPlayer)
			{
				AudioService.Instance.PlayGlobalSoundEffect(this.Player.PingMapSoundName);

				if (!NetworkService.Instance.IsServer)
				{
                    SendReliableMessageToServer((byte)ENetworkMessageID.PingMap);
				}
			}
			
			if (NetworkService.Instance.IsServer)
			{
				RelevancyComponent relevancyComponent = GetComponent<RelevancyComponent>();

				if (relevancyComponent != null)
				{
					relevancyComponent.SetIsRelevantOverride(true);
				}

				Invoke("StopPingMap", this.Player.PingMapDuration);
			}
		}
	}

	/// <summary>
	/// Asks the special-action component to start the mining shuttle launch action, if it has one.
	/// </summary>
	public void Salvage()
	{
		SpecialActionComponent specialActionComponent = GetComponent<SpecialActionComponent>();

		if (specialActionComponent != null)
		{
			specialActionComponent.TryStartSpecialActionType<SpecialAction_LaunchMiningShuttle>();
		}
	}

	public void ThrustersToggled()
	{
		cachedMovementKeyStates.Thrust = !cachedMovementKeyStates.Thrust;

        SendReliableMessageToServer((byte)ENetworkMessageID.MovementKeyStates);

        if (!NetworkService.Instance.IsServer)
        {
            InternalApplyMovementKeyPresses();
        }
	}

	/// <summary>
	/// The client only sends the request; the ascent starts on the server, which checks
	/// CanStartLandingAscent again.
	/// </summary>
	public void TryStartingLandingAscent()
	{
		if (this.Player != null && this.Player.IsLocalPlayer && !NetworkService.Instance.IsServer)
		{
			SendReliableMessageToServer((byte)ENetworkMessageID.StartLandingAscent);
		}

		if (NetworkService.Instance.IsServer)
		{
			MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

			if (shipMovement != null && shipMovement.CanStartLandingAscent())
			{
				shipMovement.StartLandingAscent();
			}
		}
	}

	/// <summary>
	/// Called by name from PingMap through Invoke, so renaming it would break the scheduled call.
	/// </summary>
	private void StopPingMap()
	{
		if (NetworkService.Instance.IsServer)
		{
			RelevancyComponent relevancyComponent = GetComponent<RelevancyComponent>();

			if (relevancyComponent != null)
			{
				relevancyComponent.SetIsRelevantOverride(false);
			}
		}
	}

    /// <summary>
    /// Repairs only happen on the server while the ship is landed. The landing area must belong to
    /// a space station piece whose station then repairs this ship.
    /// </summary>
    public void OnRequestRepairs()
    {
		if (this.Player != null && this.Player.IsLocalPlayer && !NetworkService.Instance.IsServer)
		{
            SendReliableMessageToServer((byte)ENetworkMessageID.RequestRepairs);
		}

		if (NetworkService.Instance.IsServer)
		{
			MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

			if (shipMovement != null && shipMovement.CurrentState != null && shipMovement.CurrentState.GetType() == typeof(MovementState_Ship_Landed))
			{
                LandingAreaComponent landingArea = shipMovement.DesiredLandingArea.GetObject();

                if (landingArea != null)
                {
                    SSPieceComponent ssPiece = landingArea.GetComponent<SSPieceComponent>();

                    if (ssPiece != null && ssPiece.SpaceStation != null)
                    {
						ssPiece.SpaceStation.RepairShip(shipMovement);
                    }
                }
			}
		}
    }	

    /// <summary>
    /// A client caches the item and quantity as the message payload. The server removes the items
    /// from this ship's inventory when handling that message, or directly when it is the caller.
    /// </summary>
    public void OnJettisonCargo(int inventoryItemID, int quantity)
    {
		if (this.Player != null && this.Player.IsLocalPlayer && !NetworkService.Instance.IsServer)
		{
            cachedInventoryItemID = inventoryItemID;
            cachedInventoryItemQuantity = quantity;

            SendReliableMessageToServer((byte)ENetworkMessageID.JettisonCargo);
		}

        if (NetworkService.Instance.IsServer)
        {
            InventoryComponent inventoryComponent = GetComponent<InventoryComponent>();

            if (inventoryComponent != null)
            {
				inventoryComponent.RemoveInventoryItem(inventoryItemID, quantity, true);
            }
        }
    }

    /// <summary>
    /// Positive quantity buys from the station the ship is landed at, negative sells to it. The
    /// trade itself runs only on the server, and both inventories plus the station's market must
    /// exist.
    /// </summary>
    public void OnBuySellResource(int inventoryItemID, int quantity)
    {
		if (this.Player != null && this.Player.IsLocalPlayer && !NetworkService.Instance.IsServer)
		{
            cachedInventoryItemID = inventoryItemID;
            cachedInventoryItemQuantity = quantity;

            SendReliableMessageToServer((byte)ENetworkMessageID.BuyAndSellCargo);
		}

        if (NetworkService.Instance.IsServer)
        {
			InventoryComponent inventoryComponent = GetComponent<InventoryComponent>();

			if (inventoryComponent != null)
            {
                MovementComponent_Complex_Ship shipMovement = GetComponent<MovementComponent_Complex_Ship>();

                if (shipMovement != null && shipMovement.CurrentState != null && shipMovement.CurrentState.GetType() == typeof(MovementState_Ship_Landed))
                {
                    LandingAreaComponent landingArea = shipMovement.DesiredLandingArea.GetObject();

                    if (landingArea != null)
                    {
                        SSPieceComponent ssPiece = landingArea.GetComponent<SSPieceComponent>();

						if (ssPiece != null && ssPiece.SpaceStation != null)
						{
						    InventoryComponent spaceStationInventory = ssPiece.SpaceStation.GetComponent<InventoryComponent>();
						    MarketComponent spaceStationMarket = ssPiece.SpaceStation.GetComponent<MarketComponent>();

                            if (spaceStationInventory != null && spaceStationMarket != null)
                            {
                                // Positive = buying
                                // Negative = selling

                                if (quantity > 0)
                                {
                                    int unitPrice = spaceStationMarket.GetPrice(inventoryItemID);

									// The buy is capped by station stock and then by affordable
									// units, with negative credits counted as 0 and the division
									// rounding down. Example: asking for 10 with 6 in stock, price
									// 20 and 100 credits gives min(10,6)=6, then
									// min(6,100/20=5)=5, and the player is charged 100.
									quantity = Math.Min(quantity, spaceStationInventory.GetCount(inventoryItemID));
                                    // No more than the player's credits pay for.
                                    quantity = (unitPrice > 0) ? Math.Min(quantity, Math.Max(this.Player.CurrentCredits, 0) / unitPrice) : quantity;
                                    // The value AddInventoryItem returns becomes the quantity
                                    // taken from the station and paid for, so both sides use the
                                    // same amount. A price of 0 or less skips both the credit cap
                                    // and the charge.
                                    quantity = inventoryComponent.AddInventoryItem(inventoryItemID, quantity, false);
                                    spaceStationInventory.RemoveInventoryItem(inventoryItemID, quantity, false);

                                    if (unitPrice > 0)
                                    {
                                        this.Player.ModifyCredits(-(unitPrice * quantity));
                                    }
                                }
                                else
                                {
                                    // Negating int.MinValue would overflow, so it maps to
                                    // int.MaxValue and is then capped by what the player holds. A
                                    // quantity of 0 also lands in this branch, with 0 as the
                                    // amount.
                                    quantity = (quantity == int.MinValue) ? int.MaxValue : -quantity;
                                    quantity = Math.Min(quantity, inventoryComponent.GetCount(inventoryItemID));
                                    // The amount the station accepts is removed from the player
                                    // and paid at unitPrice each. Example: selling -3 at price 15
                                    // moves 3 items and credits 45.
                                    quantity = spaceStationInventory.AddInventoryItem(inventoryItemID, quantity, false);
                                    inventoryComponent.RemoveInventoryItem(inventoryItemID, quantity, false);

                                    int unitPrice = spaceStationMarket.GetPrice(inventoryItemID);

                                    if (unitPrice > 0)
                                    {
                                        this.Player.ModifyCredits(unitPrice * quantity);
                                    }
                                }

                                // Trading with any station other than the player's own counts as a
                                // trade reputation event with that station.
                                if (ssPiece.SpaceStation != this.Player.SpaceStation)
                                {
                                    CityPlayerRelationship relationship = ssPiece.SpaceStation.GetPlayerRelationship(this.Player);

                                    if (relationship != null)
                                    {
                                        relationship.OnReputationEvent(ECityRelationshipCategory.Trade);
                                    }
                                }
							}
						}
                    }
                }
			}
        }
    }

	public void SetInBuildMode(bool enabled)
	{
		IsInBuildMode = enabled;
	}

	/// <summary>
	/// Ignored while already aiming, so the first ability keeps aim mode. The arrow indicator is
	/// spawned at the origin with its length set to the ability's range.
	/// </summary>
	public void StartAimMode(SpecialAction_Aimed action)
	{
		if (!IsInAbilityAimMode)
		{
			IsInAbilityAimMode = true;
			CurrentAimedAbility = action;

			if (AbilityIndicatorPrefab_Arrow != null)
			{
				GameObject newObject = GameManager.Instance.InstantiateGameObject(AbilityIndicatorPrefab_Arrow.gameObject, Vector3.zero, AbilityIndicatorPrefab_Arrow.gameObject.transform.rotation, true);

				if (newObject != null)
				{
					aimIndicatorObject = SoftReferenceService.Instance.GetSoftRef(newObject);

					UIAbilityIndicator_Arrow arrow = newObject.GetComponent<UIAbilityIndicator_Arrow>();

					if (arrow != null)
					{
						arrow.SetLength(action.Range);
						arrow.gameObject.SetActive(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless aim mode is active; otherwise it clears the aimed ability and removes
	/// the arrow through the game manager.
	/// </summary>
	public void StopAimMode()
	{
		if (IsInAbilityAimMode)
		{
            IsInAbilityAimMode = false;
			CurrentAimedAbility = null;

			GameObject theObject = aimIndicatorObject.GetObject();

			if (theObject != null)
			{
                GameManager.Instance.DestroyOrRecycleObject(theObject);
			}
		}
	}

    /// <summary>
    /// These values are cast to bytes as message IDs, so their order defines the wire format and
    /// must match on client and server.
    /// </summary>
    private enum ENetworkMessageID
    {
		MoveToPosition,
        ChangeOrientation,
        MovementKeyStates,
		PingMap,
        StartLandingAscent,
        RequestRepairs,
        JettisonCargo,
        BuyAndSellCargo,
	}

	/// <summary>
	/// Always writes a bool and then a uint: true with the current player's GameID, or false with
	/// LastPlayerGameID, which is 0 after Recycle. ReadNetworkInitializationData reads them in the
	/// same order.
	/// </summary>
	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		base.WriteNetworkInitializationData(msg);

        if (this.Player != null)
        {
            msg.Write(true);
            msg.Write(this.Player.GameID);
        }
        else
        {
            msg.Write(false);
            msg.Write(LastPlayerGameID);
        }
	}

	/// <summary>
	/// Looks for the active player with the received GameID. If the flag was true it binds that
	/// player fully; otherwise it only records the ID and shows the name. If no active player
	/// matches, nothing changes.
	/// </summary>
	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		base.ReadNetworkInitializationData(msg);

        bool isPlayer = msg.ReadBoolean();
		uint playerID = msg.ReadUInt32();

		foreach (Player player in PlayerService.Instance.GetActivePlayers())
		{
			if (player != null && player.GameID == playerID)
			{
                if (isPlayer)
                {
                    SetPlayer(player);
                }
                else
                {
                    LastPlayerGameID = playerID;

                    SelectionComponent selectionComponent = GetComponent<SelectionComponent>();

                    if (selectionComponent != null)
                    {
                        selectionComponent.DisplayName = player.PlayerName;
                    }
                }
				break;
			}
		}
	}

    /// <summary>
    /// Writes the payload for each message ID from the cached fields; IDs with no data send only
    /// the ID. The field order must match ReadReliableMessageFromClientData.
    /// </summary>
    protected override void WriteReliableMessageToServerData(NetOutgoingMessage msg, byte messageID)
    {
        switch ((ENetworkMessageID)messageID)
        {
            case ENetworkMessageID.MoveToPosition:
                msg.Write(cachedMoveToPosition.x);
                msg.Write(cachedMoveToPosition.y);
                msg.Write(cachedMoveToPosition.z);
                break;
            case ENetworkMessageID.ChangeOrientation:
                msg.Write(cachedOrientation.x);
                msg.Write(cachedOrientation.y);
                msg.Write(cachedOrientation.z);
                break;
            case ENetworkMessageID.MovementKeyStates:
                cachedMovementKeyStates.WriteNetworkData(msg);
                break;
            case ENetworkMessageID.PingMap:
                break;
            case ENetworkMessageID.StartLandingAscent:
                break;
            case ENetworkMessageID.RequestRepairs:
                break;
            case ENetworkMessageID.JettisonCargo:
                msg.Write(cachedInventoryItemID);
                msg.Write(cachedInventoryItemQuantity);
                break;
            case ENetworkMessageID.BuyAndSellCargo:
                msg.Write(cachedInventoryItemID);
                msg.Write(cachedInventoryItemQuantity);
                break;
		}
    }

	/// <summary>
	/// Server-side decoding of client requests. Movement goes straight to the Internal helpers,
	/// while the other requests call the public methods, whose IsServer branches do the work.
	/// </summary>
	public override void ReadReliableMessageFromClientData(NetIncomingMessage msg, byte messageID)
	{
		switch ((ENetworkMessageID)messageID)
		{
            case ENetworkMessageID.MoveToPosition:
                // The three reads are evaluated left to right, which matches the x, y, z write
                // order.
                InternalMoveToPosition(new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat()));
                break;
            case ENetworkMessageID.ChangeOrientation:
				InternalChangeOrientation(new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat()));
                break;
            case ENetworkMessageID.MovementKeyStates:
                cachedMovementKeyStates.ReadNetworkData(msg);
                InternalApplyMovementKeyPresses();
                break;
            case ENetworkMessageID.PingMap:
                PingMap();
                break;
            case ENetworkMessageID.StartLandingAscent:
                TryStartingLandingAscent();
                break;
            case ENetworkMessageID.RequestRepairs:
                OnRequestRepairs();
                break;
            case ENetworkMessageID.JettisonCargo:
                // Reads the item ID first and the quantity second, the same order they were
                // written.
                OnJettisonCargo(msg.ReadInt32(), msg.ReadInt32());
                break;
            case ENetworkMessageID.BuyAndSellCargo:
                OnBuySellResource(msg.ReadInt32(), msg.ReadInt32());
                break;
		}
	}

    #endregion
}
