/*
 * Owns an entity's special actions and energy, and keeps their starts and stops in step across the
 * network. On its first run, PostInit instantiates one action per asset at its named socket; later
 * Init and PostInit calls are forwarded to those instances. FixedUpdate regenerates energy and
 * ticks running actions until their Duration runs out. A start asked for by the local player's
 * client goes to the server, which checks CanStart again, starts the action, broadcasts
 * StartAction and answers the sender with StartActionServerResponse. Actions travel as their index
 * in SpecialActions, so server and clients must build the same list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

public class SpecialActionComponent : GameComponent {

	/// <summary>
	/// Serializable so Unity's inspector can edit each prefab and socket pair in
	/// SpecialActionAssets.
	/// </summary>
	[Serializable]
	public struct EquippedSpecialAction {
		public SpecialAction ActionPrefab;
		public string SocketName;
	}
	
	public List<EquippedSpecialAction> SpecialActionAssets;
	public float StartingEnergy;
	public float EnergyRegenRate;
	
	/// <summary>
	/// Built once in PostInit and holds only instances that spawned with a SpecialAction component,
	/// so its indices can differ from SpecialActionAssets when entries are skipped.
	/// </summary>
	private List<SpecialAction> SpecialActions;
	private List<SpecialAction> RunningSpecialActions;

	/// <summary>
	/// Hand-off to the network write callbacks: it is set just before each send, and the callbacks
	/// read it to write the action's index and data.
	/// </summary>
	private SpecialAction cachedStartSpecialAction;
	/// <summary>
	/// The server's CanStart verdict for the client request being answered.
	/// </summary>
	private bool cachedStartSpecialActionSuccess;

	public float CurrentEnergy { get; private set; }
	public float MaxEnergy { get; private set; }
	public DynamicBool EnergyRegenDisabled { get; private set; }
	public DynamicBool AbilitiesDisabled { get; private set; }

	/// <summary>
	/// Cast to byte as the message ID, so StartAction is 0, StartActionServerResponse 1 and
	/// StopAction 2; reordering changes what each side reads.
	/// </summary>
	private enum ENetworkMessageID {
		StartAction,
		StartActionServerResponse,
		StopAction
	}

	protected override void Awake() {
		base.Awake();

		EnergyRegenDisabled = new DynamicBool();
		AbilitiesDisabled = new DynamicBool();

		RunningSpecialActions = new List<SpecialAction>();
	}

	/// <summary>
	/// Refills energy to StartingEnergy on each init; while SpecialActions is still null, the
	/// actions get their Init from PostInit instead.
	/// </summary>
	protected override void Init() {
		base.Init();

		MaxEnergy = StartingEnergy;
		CurrentEnergy = MaxEnergy;

		// If we already have spawned in the special actions then call their init
		if (SpecialActions != null) {
			foreach (SpecialAction specialAction in SpecialActions) {
				if (specialAction != null) {
					specialAction.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	protected override void PostInit() {
		base.PostInit();

		// If we haven't instantiated the special actions yet then instantiate them
		if (SpecialActions == null) {
			SpecialActions = new List<SpecialAction>();

			SocketComponent socketComponent = GetComponent<SocketComponent>();
			if (socketComponent != null) {
				for (int i = 0; i < SpecialActionAssets.Count; i++) {
					if (SpecialActionAssets[i].ActionPrefab != null) {
						Transform socketTransform;
						// Assets with no prefab or an unknown socket are skipped without a log.
						if (socketComponent.GetSocket(SpecialActionAssets[i].SocketName, out socketTransform)) {
							GameObject specialActionObject = GameManager.Instance.InstantiateGameObject(SpecialActionAssets[i].ActionPrefab.gameObject, socketTransform.position, socketTransform.rotation);
							if (specialActionObject != null) {
								// Parented to the socket so the action follows it.
								specialActionObject.transform.parent = socketTransform;

								SpecialAction specialActionComponent = specialActionObject.GetComponent<SpecialAction>();
								if (specialActionComponent != null) {
									// Links the action to this component before its Init and
									// PostInit are sent.
									specialActionComponent.SetComponent(this);
									SpecialActions.Add(specialActionComponent);

									specialActionObject.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
									specialActionObject.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
								}
							}
						}
					}
				}
			}
		} else { // If we already spawned in the special actions then just call their PostInit
			foreach (SpecialAction specialAction in SpecialActions) {
				if (specialAction != null) {
					specialAction.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	/// <summary>
	/// Drops running actions and EnergyRegenDisabled modifiers for pooled reuse; the next Init
	/// refills energy.
	/// </summary>
	public override void Recycle() {
		base.Recycle();

		RunningSpecialActions.Clear();
		EnergyRegenDisabled.ClearModifiers();
	}

	private void FixedUpdate() {
		// Example: a rate of 5 with fixedDeltaTime 0.02 adds 0.1 per step, capped at MaxEnergy.
		if (CurrentEnergy < MaxEnergy && EnergyRegenRate > 0 && !EnergyRegenDisabled.CurrentValue) {
			CurrentEnergy += EnergyRegenRate * Time.fixedDeltaTime;
			if (CurrentEnergy > MaxEnergy) {
				CurrentEnergy = MaxEnergy;
			}
		}

		// Walks backwards so RemoveAt does not skip the next entry.
		for (int i = RunningSpecialActions.Count - 1; i >= 0; i--) {
			SpecialAction specialAction = RunningSpecialActions[i];
			if (specialAction != null) {
				specialAction.Tick();
				// An action started at 10.0 with Duration 2 ends on the first step with Time.time
				// of 12.0 or more.
				if (Time.time - specialAction.TimeStarted >= specialAction.Duration) {
					specialAction.Ended();
					RunningSpecialActions.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Negative values spend energy and positive ones restore it; the result stays within
	/// 0..MaxEnergy.
	/// </summary>
	public void ModifyEnergy(float value) {
		CurrentEnergy = Mathf.Clamp(CurrentEnergy + value, 0.0f, MaxEnergy);
	}

	/// <summary>
	/// Accepts only actions owned by this component.
	/// </summary>
	public bool TryStartSpecialAction(SpecialAction action) {
		if (action != null && GetActionIndex(action) != -1) {
			return InternalTryStartSpecialAction(action);
		}
		return false;
	}

	public bool TryStartSpecialActionType<T>() where T : SpecialAction {
		for (int i = 0; i < SpecialActions.Count; i++) {
			// Picks the first action whose type is T or derives from T.
			if (typeof(T).IsAssignableFrom(SpecialActions[i].GetType())) {
				return InternalTryStartSpecialAction(SpecialActions[i]);
			}
		}
		return false;
	}
	
	private bool InternalTryStartSpecialAction(SpecialAction action) {
		if (action != null) {
			// The server starts the action at once and broadcasts it. A client only sends a
			// request, and only for the local player, so true there means the request was sent,
			// not that the action started.
			if (NetworkService.Instance.IsServer) {
				if (action.CanStart(false)) {
					InternalStartSpecialAction(action, false);

					cachedStartSpecialAction = action;
					SendReliableMessageToClients((byte)ENetworkMessageID.StartAction);

					return true;
				}
			} else {
				PlayerControllerComponent playerControllerComponent = GetComponent<PlayerControllerComponent>();
				if (playerControllerComponent != null && playerControllerComponent.Player != null && playerControllerComponent.Player.IsLocalPlayer) {
					if (action.CanStart(false)) {
						cachedStartSpecialAction = action;
						SendReliableMessageToServer((byte)ENetworkMessageID.StartAction);

						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// replicated is false for a start the server made itself and true for one taken from a network
	/// message.
	/// </summary>
	private void InternalStartSpecialAction(SpecialAction action, bool replicated) {
		if (action != null) {
			// An action already running is not restarted, so its energy cost is not charged twice.
			if (!RunningSpecialActions.Contains(action)) {
				CurrentEnergy -= action.EnergyCost;
				RunningSpecialActions.Add(action);
				
				action.TimeStarted = Time.time;
				action.StartAction(replicated);
			}
		}
	}

	/// <summary>
	/// Ends and removes the action, then sends its index so clients end their copy.
	/// </summary>
	public void StopAction(SpecialAction action) {
		// Only the server stops actions; clients stop theirs from the StopAction handler below.
		if (NetworkService.Instance.IsServer && action != null && RunningSpecialActions.Contains(action)) {
			action.Ended();

			RunningSpecialActions.Remove(action);

			cachedStartSpecialAction = action;
			SendReliableMessageToClients((byte)ENetworkMessageID.StopAction);
		}
	}
	
	public IEnumerable<SpecialAction> GetSpecialActions() {
		for (int i = 0; i < SpecialActions.Count; i++) {
			yield return SpecialActions[i];
		}
	}

	/// <summary>
	/// Same order as SpecialActions, leaving out actions flagged IsHiddenOnHUD.
	/// </summary>
	public IEnumerable<SpecialAction> GetHUDSpecialActions() {
		for (int i = 0; i < SpecialActions.Count; i++) {
			if (SpecialActions[i].IsHiddenOnHUD == false) {
				yield return SpecialActions[i];
			}
		}
	}

	/// <summary>
	/// Compares by reference and returns -1 when the action is not owned; this index is what goes
	/// over the wire.
	/// </summary>
	public int GetActionIndex(SpecialAction action) {
		for (int i = 0; i < SpecialActions.Count; i++) {
			if (action == SpecialActions[i]) {
				return i;
			}
		}
		return -1;
	}
	
	#region Networking

	protected override void WriteReliableMessageToServerData(NetOutgoingMessage msg, byte messageID) {
		switch ((ENetworkMessageID)messageID) {
			case ENetworkMessageID.StartAction: {
				if (cachedStartSpecialAction != null) {
					// The index is written before the action's own data, and the server reads them
					// in that order.
					msg.Write(GetActionIndex(cachedStartSpecialAction));
					cachedStartSpecialAction.WriteNetworkStartData(msg);
					// Cleared after writing so a stale action is not sent again.
					cachedStartSpecialAction = null;
				}
			} break;
		}
	}

	public override void ReadReliableMessageFromClientData(NetIncomingMessage msg, byte messageID) {
		switch ((ENetworkMessageID)messageID) {
			case ENetworkMessageID.StartAction: {
				int specialActionIndex = msg.ReadInt32();
				bool specialActionFound = false;
				// The index comes off the wire, so an out-of-range value or a null slot only logs
				// a warning.
				if (specialActionIndex >= 0 && specialActionIndex < SpecialActions.Count) {
					SpecialAction specialAction = SpecialActions[specialActionIndex];
					if (specialAction != null) {
						specialAction.ReadNetworkStartData(msg);
						cachedStartSpecialAction = specialAction;
						// The server repeats the CanStart check with true. If it passes, the start
						// is broadcast; either way only the requester gets the verdict.
						if (specialAction.CanStart(true)) {
							InternalStartSpecialAction(specialAction, true);
							cachedStartSpecialActionSuccess = true;
							SendReliableMessageToClients(messageID);
						} else {
							cachedStartSpecialActionSuccess = false;
						}
						SendReliableMessageToClients((byte)ENetworkMessageID.StartActionServerResponse, new List<NetConnection>() { msg.SenderConnection });
						cachedStartSpecialAction = null;
						specialActionFound = true;
						// break leaves the switch, skipping the warning check.
						break;
					}
				}
				if (!specialActionFound) {
					LogService.LogMessage(ELogChannel.Warning, "Client requested special action start with index: " + specialActionIndex + " not found on the server");
				}
			} break;
		}
	}

	protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID) {
		switch ((ENetworkMessageID)messageID) {
			case ENetworkMessageID.StartAction: {
				if (cachedStartSpecialAction != null) {
					// The cache is kept here because the server handler still needs it for the
					// response it sends right after; that handler clears it.
					msg.Write(GetActionIndex(cachedStartSpecialAction));
					cachedStartSpecialAction.WriteNetworkStartData(msg);
				}
			} break;

			case ENetworkMessageID.StartActionServerResponse: {
				if (cachedStartSpecialAction != null) {
					msg.Write(GetActionIndex(cachedStartSpecialAction));
					msg.Write(cachedStartSpecialActionSuccess);
					cachedStartSpecialAction.WriteNetworkStartResponseData(msg);
				}
			} break;

			case ENetworkMessageID.StopAction: {
				if (cachedStartSpecialAction != null) {
					msg.Write(GetActionIndex(cachedStartSpecialAction));
					cachedStartSpecialAction = null;
				}
			} break;
		}
	}

	public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID) {
		switch ((ENetworkMessageID)messageID) {
			case ENetworkMessageID.StartAction: {
				int specialActionIndex = msg.ReadInt32();
				bool specialActionFound = false;
				if (specialActionIndex >= 0 && specialActionIndex < SpecialActions.Count) {
					SpecialAction specialAction = SpecialActions[specialActionIndex];
					if (specialAction != null) {
						specialAction.ReadNetworkStartData(msg);
						// The client starts the action without its own CanStart check and deducts
						// the energy cost locally too.
						InternalStartSpecialAction(specialAction, true);
						specialActionFound = true;
						break;
					}
				}
				if (!specialActionFound) {
					LogService.LogMessage(ELogChannel.Warning, "Server requested special action start with index: " + specialActionIndex + " not found on the client");
				}
			} break;

			// Hands the server's success flag and response data to the action that made the
			// request.
			case ENetworkMessageID.StartActionServerResponse: {
				int specialActionIndex = msg.ReadInt32();
				bool specialActionFound = false;
				if (specialActionIndex >= 0 && specialActionIndex < SpecialActions.Count) {
					SpecialAction specialAction = SpecialActions[specialActionIndex];
					if (specialAction != null) {
						bool success = msg.ReadBoolean();
						specialAction.ReadNetworkStartResponseData(msg, success);
						specialActionFound = true;
						break;
					}
				}
				if (!specialActionFound) {
					LogService.LogMessage(ELogChannel.Warning, "Server send special action start response with index: " + specialActionIndex + " not found on the client");
				}
			} break;

			case ENetworkMessageID.StopAction: {
				int specialActionIndex = msg.ReadInt32();
				bool specialActionFound = false;
				if (specialActionIndex >= 0 && specialActionIndex < SpecialActions.Count) {
					SpecialAction specialAction = SpecialActions[specialActionIndex];
					if (specialAction != null) {
						specialActionFound = true;
						// Ended runs only if the action was still running here, so an action that
						// already timed out locally is not ended twice.
						if (RunningSpecialActions.Remove(specialAction)) specialAction.Ended();
					}
				}
				if (!specialActionFound) {
					LogService.LogMessage(ELogChannel.Warning, "Server requested special action stop with index: " + specialActionIndex + " not found on the client");
				}
			} break;
		}
	}
	#endregion
}
