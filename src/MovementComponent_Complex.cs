/*
 * Drives a rigidbody through a set of movement states and steers it toward a goal position and
 * facing. Awake makes per-object copies of MovementData and of each state in MovementStates.
 * PushState switches CurrentState, and the server announces each switch to clients with a reliable
 * ChangeState message. Each FixedUpdate refreshes the goal from a tracked target, runs the current
 * state's OnFixedUpdate, then applies the base class's client-side interpolation. The steering
 * helpers scale by Time.fixedDeltaTime, so each call applies one fixed step's worth of change.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using System.Reflection;

public class MovementComponent_Complex : MovementComponent
{
	private enum ENetworkMessageID
	{
		ChangeState
	}

	public MovementStateCollection MovementStates;
	public MovementData MovementDataPrefab;
	
	public MovementState CurrentState { get; private set; }
	public MovementState PreviousState { get; private set; }
	public MovementData MovementData { get; private set; }
	public bool DesiredPositionReached { get; protected set; }
	public bool DesiredOrientationReached { get; protected set; }

	protected Vector3 desiredPosition = Vector3.zero;
	/// <summary>
	/// While this holds an object, FixedUpdate copies that object's position into desiredPosition
	/// every step.
	/// </summary>
	protected SoftReference<GameObject> desiredTarget;
	protected Vector3 DesiredOrientation = new Vector3(0, 0, 0);
	[HideInInspector]
	public float CurrentThrottle;

	protected List<MovementState> states = null;

	protected override void Awake ()
	{
		base.Awake();

		if(MovementDataPrefab != null)
		{
			MovementData = GameManager.Instance.InstantiateScriptableObject(MovementDataPrefab, true) as MovementData;
		}

		states = new List<MovementState>();

		if(MovementStates != null)
		{
			foreach(MovementState state in MovementStates.States)
			{
				// Each state asset is copied so objects do not share state data. A copy gets this
				// component before its Init runs, and copies that fail the cast to MovementState
				// are dropped.
				MovementState newMovementState = GameManager.Instance.InstantiateScriptableObject(state, false) as MovementState;

				if(newMovementState != null)
				{
					states.Add(newMovementState);
					newMovementState.SetComponent(this);
					newMovementState.Init();
				}
			}
		}
	}

	protected override void Init ()
	{
		base.Init();

		DesiredPositionReached = true;
		DesiredOrientationReached = true;
		rigidbody.velocity = Vector3.zero;
		// Starts with both goals marked reached and the body at rest; the angular speed cap comes
		// from the copied MovementData.
		rigidbody.angularVelocity = Vector2.zero;
		if(MovementData != null)
		{
			rigidbody.maxAngularVelocity = MovementData.MaxAngularSpeed.CurrentValue;
		}
	}

	protected override void PostInit()
	{
		base.PostInit ();

		// Looks the starting state up by type, so the per-object copy from Awake is pushed, not
		// the asset. Recycle clears CurrentState, so a reused object pushes it again here.
		if(CurrentState == null && MovementStates != null && MovementStates.StartingState != null)
		{
			PushState(MovementStates.StartingState.GetType());
		}

		DesiredOrientation = new Vector3(0, 0, 1);
	}

	public override void Recycle ()
	{
		base.Recycle ();
		
		if(CurrentState != null)
		{
			CurrentState.OnPopped();
			CurrentState = null;
		}
	}

	public bool IsAuthoritative()
	{
		return NetworkService.Instance.IsServer || NetworkBehavior == EClientMovementBehavior.ClientControlled;
	}

	/// <summary>
	/// Returns the first state, in Awake's order, whose type is t or derives from it, so a base
	/// type matches its first subclass. A null t or no match gives null.
	/// </summary>
	public MovementState GetState(System.Type t)
	{
		if(t != null)
		{
			foreach(MovementState state in states)
			{
				if(t.IsAssignableFrom(state.GetType()))
				{
					return state;
				}
			}
		}
		
		return null;
	}
	public T GetState<T>() where T : MovementState
	{
		System.Type t = typeof(T);
		
		foreach(MovementState state in states)
		{
			if(t.IsAssignableFrom(state.GetType()))
			{
				return state as T;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Pushing the current state again does nothing and sends no message. Otherwise the old state
	/// gets OnPopped before the new one gets its timestamp and OnPushed, and PreviousState keeps
	/// the old one. Only one state is active, so a push replaces the current state rather than
	/// stacking.
	/// </summary>
	public void PushState(System.Type t)
	{
		MovementState state = GetState(t);

		if(state != null)
		{
			if(CurrentState == null || CurrentState != state)
			{
				PreviousState = CurrentState;

				if(PreviousState != null)
				{
					PreviousState.OnPopped();
				}

				CurrentState = state;
				CurrentState.PushedTimestamp = Time.time;
				CurrentState.OnPushed();

				// Clients receive the switch in ReadReliableMessageFromServerData, which calls
				// PushState on their side; there IsServer is false, so nothing is sent back.
				if(NetworkService.Instance.IsServer)
				{
					SendReliableMessageToClients((byte)ENetworkMessageID.ChangeState);
				}
			}
		}
		else
		{
			LogService.LogMessage(ELogChannel.Error, "Attempting to push state " + (t != null ? t.ToString(): "null") + " that doesn't exist on movement component " + name);
		}
	}

	protected override void FixedUpdate()
	{
		GameObject target = desiredTarget.GetObject();

		if(target != null)
		{
			desiredPosition = target.transform.position;
		}

		if(CurrentState != null)
		{
			CurrentState.OnFixedUpdate();
		}
		
		if(!NetworkService.Instance.IsServer)
		{
			InterpolateToServerPosition();
		}
	}

	/// <summary>
	/// Turns only about Y. angleToFace is the unsigned angle in radians; timeToFace is how long the
	/// current spin takes to close it, and timeToZero is how long braking takes. Example: 0.5 rad
	/// left at 1 rad/s gives timeToFace 0.5 s, and an angular acceleration of 4 gives timeToZero
	/// 0.25 s, so it keeps accelerating. At 2 rad/s the times are 0.5 s to stop against 0.25 s to
	/// face, so it brakes. Within OrientationReachedThreshold it only brakes and reports timeToFace
	/// 0.
	/// </summary>
	public void TurnToFace(MovementData movementData, Vector3 orientation, out float timeToFace, out float angleToFace)
	{
		orientation.Normalize();
		
		angleToFace = Vector3.Angle(gameObject.transform.forward, orientation.normalized) * Mathf.Deg2Rad;
		
		if(System.Math.Abs(angleToFace) > movementData.OrientationReachedThreshold)
		{
			float currentLateralAngularSpeed = Mathf.Abs(rigidbody.angularVelocity.y);
			timeToFace = currentLateralAngularSpeed > 0.0f ? angleToFace / currentLateralAngularSpeed : float.MaxValue;
			float timeToZero = currentLateralAngularSpeed / movementData.AngularAcceleration.CurrentValue;
			
			if(timeToZero > timeToFace) // Too close to our desired orientation to continue trying to turn
			{
				SlowTurning(movementData);
			}
			else
			{
				Vector3 cross = Vector3.Cross(gameObject.transform.forward, orientation);
				
				// The sign of the cross product's Y picks the shorter turning direction about Y.
				if(cross.y < 0.0f)
				{
					rigidbody.angularVelocity += new Vector3(0.0f, -movementData.AngularAcceleration.CurrentValue * Time.fixedDeltaTime, 0.0f);
				}
				else
				{
					rigidbody.angularVelocity += new Vector3(0.0f, movementData.AngularAcceleration.CurrentValue * Time.fixedDeltaTime, 0.0f);
				}
				
				// Clamping rebuilds the vector, which also zeroes any X or Z angular velocity.
				if(rigidbody.angularVelocity.y > movementData.MaxAngularSpeed.CurrentValue)
				{
					rigidbody.angularVelocity = new Vector3(0.0f, movementData.MaxAngularSpeed.CurrentValue, 0.0f);
				}
				else if(rigidbody.angularVelocity.y < -movementData.MaxAngularSpeed.CurrentValue)
				{
					rigidbody.angularVelocity = new Vector3(0.0f, -movementData.MaxAngularSpeed.CurrentValue, 0.0f);
				}
			}
		}
		else
		{
			SlowTurning(movementData);
			timeToFace = 0.0f;
		}
	}

	/// <summary>
	/// Adds Acceleration × throttle × fixed step along forward; a negative throttle pushes
	/// backward, and no speed cap is applied here.
	/// </summary>
	public void ApplyThrottle(float throttle, MovementData movementData)
	{
		rigidbody.velocity += gameObject.transform.forward * movementData.Acceleration.CurrentValue * Time.fixedDeltaTime * throttle;
	}

	public void SlowdownIfAboveMaxSpeed(MovementData movementData)
	{
		// Assure we aren't going above the max speed
		float currentSpeed = rigidbody.velocity.magnitude;
		
		if(currentSpeed > movementData.MaxSpeed.CurrentValue)
		{
			// The clamp stops the cut at MaxSpeed. Example: MaxSpeed 10, speed 12, Deceleration 50
			// and a 0.02 s step give 1.0, so speed becomes 11; at speed 10.5 only 0.5 is removed.
			float amountToSubtract = Mathf.Clamp(movementData.Deceleration.CurrentValue * Time.fixedDeltaTime, 0.0f, currentSpeed - movementData.MaxSpeed.CurrentValue);
			rigidbody.velocity -= rigidbody.velocity.normalized * amountToSubtract;
		}
	}

	public void SlowMovement(MovementData movementData, float reverseThrottleAmount)
	{
		reverseThrottleAmount = Mathf.Clamp(reverseThrottleAmount, 0.0f, 1.0f);
		// Removes up to Deceleration × amount × step against the current direction, clamped to the
		// speed so it stops at zero rather than reversing. At rest the normalized vector is zero,
		// so nothing changes.
		rigidbody.velocity -= rigidbody.velocity.normalized * Mathf.Clamp(movementData.Deceleration.CurrentValue * Time.fixedDeltaTime * reverseThrottleAmount, 0.0f, rigidbody.velocity.magnitude);
	}

	public void SlowTurning(MovementData movementData)
	{
		if(rigidbody.angularVelocity.y > 0.0f)
		{
			rigidbody.angularVelocity -= new Vector3(0.0f, Mathf.Clamp(movementData.AngularDeceleration.CurrentValue * Time.fixedDeltaTime, 0.0f, rigidbody.angularVelocity.y), 0.0f);
		}
		else
		{
			rigidbody.angularVelocity += new Vector3(0.0f, Mathf.Clamp(movementData.AngularDeceleration.CurrentValue * Time.fixedDeltaTime, 0.0f, -rigidbody.angularVelocity.y), 0.0f);
		}
	}

	public void ClearDesiredPosition()
	{
		desiredTarget.Clear();
		desiredPosition = transform.position;
		DesiredPositionReached = true;
	}

	public virtual void SetDesiredTarget(GameObject target)
	{
		desiredTarget = SoftReferenceService.Instance.GetSoftRef(target);

		if(target != null)
		{
			desiredPosition = target.transform.position;
			DesiredPositionReached = false;
		}
	}
	
	public virtual void SetDesiredPosition(Vector3 newDesiredPosition)
	{
		desiredTarget.Clear();
		desiredPosition = newDesiredPosition;
		DesiredPositionReached = false;
	}

	public Vector3 GetDesiredPosition()
	{
		return desiredPosition;
	}

	public Vector3 GetDesiredOrientation()
	{
		return DesiredOrientation;
	}

	public void ClearDesiredOrientation()
	{
		DesiredOrientation = transform.forward;
		DesiredOrientationReached = true;
	}
	
	public void SetDesiredOrientation(Vector3 newDesiredOrientation)
	{
		DesiredOrientation = newDesiredOrientation;
		
		// A zero vector cannot be normalized, so the current facing is used instead.
		if(DesiredOrientation == Vector3.zero)
		{
			DesiredOrientation = transform.forward;
		}
		
		DesiredOrientation.Normalize();
		DesiredOrientationReached = false;
	}

	public void SetDesiredPositionAndOrientation(Vector3 newDesiredPosition, Vector3 newDesiredOrientation)
	{
		SetDesiredPosition(newDesiredPosition);
		
		DesiredOrientation = newDesiredOrientation;
		
		if(DesiredOrientation == Vector3.zero)
		{
			DesiredOrientation = transform.forward;
		}
		
		DesiredOrientation.Normalize();
		DesiredOrientationReached = false;
	}

	/// <summary>
	/// Appends the current state's type ID and its own data after the base snapshot, or an int 0
	/// when there is no state; the reader expects exactly this order.
	/// </summary>
	public override void WriteNetworkInitializationData (NetOutgoingMessage msg)
	{
		base.WriteNetworkInitializationData (msg);

		if(CurrentState != null)
		{
			msg.Write(TypeIDService.Instance.GetIDFromType(CurrentState.GetType()));
			CurrentState.WriteNetworkInitializationData(msg);
		}
		else
		{
			msg.Write(0);
		}
	}
	public override void ReadNetworkInitializationData (NetIncomingMessage msg)
	{
		base.ReadNetworkInitializationData (msg);

		System.Type type = TypeIDService.Instance.GetTypeFromID(msg.ReadInt32());

		if(type != null)
		{
			// State data is read before PushState, so the state holds the server's values when
			// OnPushed runs. The data is read even when the state is already current and the push
			// does nothing.
			MovementState state = GetState(type);	
			
			if(state != null)
			{
				state.ReadNetworkInitializationData(msg);
			}

			PushState(type);
		}
		else
		{
			LogService.LogMessage(ELogChannel.Error, "Received invalid movement state from server.");
		}
	}

	/// <summary>
	/// Sent from PushState on the server, so CurrentState is the state just pushed; the payload
	/// matches the state part of the initialization format.
	/// </summary>
	protected override void WriteReliableMessageToClientData (NetOutgoingMessage msg, byte messageID)
	{
		base.WriteReliableMessageToClientData (msg, messageID);


		ENetworkMessageID eMessageID = (ENetworkMessageID)messageID;
		
		switch(eMessageID)
		{
		case ENetworkMessageID.ChangeState:

			msg.Write(TypeIDService.Instance.GetIDFromType(CurrentState.GetType()));
			CurrentState.WriteNetworkInitializationData(msg);
			break;
		}
	}

	public override void ReadReliableMessageFromServerData (NetIncomingMessage msg, byte messageID)
	{
		base.ReadReliableMessageFromServerData (msg, messageID);

		
		ENetworkMessageID eMessageID = (ENetworkMessageID)messageID;
		
		switch(eMessageID)
		{
		case ENetworkMessageID.ChangeState:

			System.Type type = TypeIDService.Instance.GetTypeFromID(msg.ReadInt32());

			if(type != null)
			{
				MovementState state = GetState(type);	
				
				if(state != null)
				{
					state.ReadNetworkInitializationData(msg);
				}

				PushState(type);
			}
			else
			{
				LogService.LogMessage(ELogChannel.Error, "Received invalid movement state from server.");
			}

			break;
		}
	}

	public override void WriteNetworkUpdateData (NetOutgoingMessage msg)
	{
		base.WriteNetworkUpdateData (msg);

		if(msg != null)
		{
			// Each goal is a flag followed by three floats only while the goal is still open, so a
			// reached goal costs one bool.
			msg.Write(DesiredPositionReached);
			if(!DesiredPositionReached)
			{
				msg.Write(desiredPosition.x);
				msg.Write(desiredPosition.y);
				msg.Write(desiredPosition.z);
			}
			
			msg.Write(DesiredOrientationReached);
			if(!DesiredOrientationReached)
			{
				msg.Write(DesiredOrientation.x);
				msg.Write(DesiredOrientation.y);
				msg.Write(DesiredOrientation.z);
			}
		}
	}

	public override void ReadNetworkUpdateData (NetIncomingMessage msg)
	{
		base.ReadNetworkUpdateData (msg);

		// ClientControlled clients keep their own goals; the goal fields are then read past.
		if(msg != null && NetworkBehavior == EClientMovementBehavior.ClientPredicted)
		{
			DesiredPositionReached = msg.ReadBoolean();
			if(!DesiredPositionReached)
			{
				desiredPosition = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			}
			DesiredOrientationReached = msg.ReadBoolean();
			if(!DesiredOrientationReached)
			{
				DesiredOrientation = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			}
		}
		else if(msg != null)
		{
			// Each flag is read first, and its three floats are skipped only when it was false,
			// which mirrors the writer's layout.
			if(!msg.ReadBoolean()) { msg.ReadFloat(); msg.ReadFloat(); msg.ReadFloat(); }
			if(!msg.ReadBoolean()) { msg.ReadFloat(); msg.ReadFloat(); msg.ReadFloat(); }
		}
	}
}
