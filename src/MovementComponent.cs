/*
 * Replicates a rigidbody's position, rotation and velocities from server to clients and eases
 * clients toward the server's values. The server writes one full snapshot, then per-update fields
 * chosen by the replicate flags. Clients store what they read in the lastServer fields, and
 * FixedUpdate on a non-server bleeds the stored errors into the transform at a pace set by
 * NetworkBehavior. PostInit also snaps the starting height onto a fixed plane. Each write method
 * and its read method must handle the same fields in the same order, since the messages carry no
 * field markers.
 */
using Lidgren.Network;
using UnityEngine;
using System;

public class MovementComponent : GameComponent
{
	/// <summary>
	/// Tuning for each behavior: a position or rotation error below its threshold is dropped, and a
	/// larger one is spread over InterpolateToServerTime seconds.
	/// </summary>
	protected struct InterpolationData
	{
		public float InterpolateToServerTime;
		public float InterpolateToServerPositionThreshold;
		public float InterpolateToServerRotationThreshold;
	}

	public enum EStartingPlane
	{
		Custom,
		SpaceStation,
		Ship,
		Comet
	}

	protected static InterpolationData[] interpolationBehaviors = null;

	public const float ShipPlane = 0.0f;
	public const float SpaceStationPlane = -130.0f;
	public const float CometPlane = -40.0f;
	public MovementComponent.EStartingPlane StartingPlane;

	public bool replicateRotation = false;
	public bool replicateVelocity = false;
	public bool replicateAngularVelocity = false;

	protected Vector3 lastServerPosition = Vector3.zero;
	protected Vector3 lastServerPositionDelta = Vector3.zero;
	protected Quaternion lastServerRotation = Quaternion.identity;
	protected float lastServerRotationDelta = 0.0f;

	static MovementComponent()
	{
		// Holds one entry per EClientMovementBehavior value, indexed by the value cast to int, so
		// the enum values must run from zero without gaps. Only the two behaviors set below get
		// nonzero tuning. Any other value keeps zeros, and then an error is applied in full at
		// once.
		interpolationBehaviors = new InterpolationData[Enum.GetValues(typeof(EClientMovementBehavior)).Length];
		interpolationBehaviors[(int)EClientMovementBehavior.ClientPredicted].InterpolateToServerPositionThreshold = 0.1f;
		interpolationBehaviors[(int)EClientMovementBehavior.ClientPredicted].InterpolateToServerRotationThreshold = 5.0f;
		interpolationBehaviors[(int)EClientMovementBehavior.ClientPredicted].InterpolateToServerTime = 0.25f;
		interpolationBehaviors[(int)EClientMovementBehavior.ClientControlled].InterpolateToServerPositionThreshold = 5.0f;
		interpolationBehaviors[(int)EClientMovementBehavior.ClientControlled].InterpolateToServerRotationThreshold = 45.0f;
		interpolationBehaviors[(int)EClientMovementBehavior.ClientControlled].InterpolateToServerTime = 0.5f;
	}

	/// <summary>
	/// Chooses the interpolation row, and in ReadNetworkUpdateData decides whether server
	/// velocities are applied; Recycle resets it to ClientPredicted.
	/// </summary>
	public EClientMovementBehavior NetworkBehavior { get; set; }

	protected override void Awake ()
	{
		base.Awake();

		if(rigidbody == null)
		{
			LogService.LogMessage(ELogChannel.Error, "GameObject " + gameObject.name + " has a movement component but no rigid body.");
		}
	}

	protected override void PostInit ()
	{
		base.PostInit ();

		// Snaps the height onto the plane for the starting kind; Custom keeps the placed height.
		switch(StartingPlane)
		{
		case MovementComponent.EStartingPlane.Ship:
		{
		Transform transform = this.gameObject.transform;
			Vector3 position = transform.position;
			transform.position = new Vector3(position.x, ShipPlane, position.z);
			break;
			}
		case MovementComponent.EStartingPlane.SpaceStation:
		{
		Transform transform = this.gameObject.transform;
			Vector3 position = transform.position;
			transform.position = new Vector3(position.x, SpaceStationPlane, position.z);
			break;
			}
		case MovementComponent.EStartingPlane.Comet:
		{
		Transform transform = this.gameObject.transform;
			Vector3 position = transform.position;
			transform.position = new Vector3(position.x, CometPlane, position.z);
			break;
			}
		}
	}

	public override void Recycle ()
	{
		base.Recycle ();

		NetworkBehavior = EClientMovementBehavior.ClientPredicted;
	}

	protected virtual void FixedUpdate()
	{
		// Only clients ease toward server values; the server's own transform is what it writes
		// out.
		if(NetworkService.Instance.IsServer == false)
		{
			InterpolateToServerPosition();
		}
	}

	protected void InterpolateToServerPosition()
	{
		// Errors below the threshold are discarded without moving, so a client can rest up to that
		// far from the server. Example for ClientPredicted with a 0.02 s fixed step: 0.02 / 0.25
		// applies 8% of the remaining delta per step. A 1.0 delta moves 0.08, then 0.0736, and so
		// on, shrinking until it drops under 0.1 and is cleared.
		if(lastServerPositionDelta.magnitude < interpolationBehaviors[(int)NetworkBehavior].InterpolateToServerPositionThreshold)
		{
			lastServerPositionDelta = Vector3.zero;
		}
		else
		{
			if(interpolationBehaviors[(int)NetworkBehavior].InterpolateToServerTime > 0.0f)
			{
				Vector3 toAdd = lastServerPositionDelta * Time.fixedDeltaTime / interpolationBehaviors[(int)NetworkBehavior].InterpolateToServerTime;
				
				this.gameObject.transform.position += toAdd;
				lastServerPositionDelta -= toAdd;
			}
			else
			{
				this.gameObject.transform.position += lastServerPositionDelta;
				lastServerPositionDelta = Vector3.zero;
			}
		}

		if(replicateRotation)
		{
			// lastServerRotationDelta is in degrees, from Quaternion.Angle, which matches
			// RotateTowards's step. As with position, each step turns a fraction of the remaining
			// angle toward lastServerRotation.
			if(lastServerRotationDelta < interpolationBehaviors[(int)NetworkBehavior].InterpolateToServerRotationThreshold)
			{
				lastServerRotationDelta = 0.0f;
			}
			else
			{
				if(interpolationBehaviors[(int)NetworkBehavior].InterpolateToServerTime > 0.0f)
				{
					float toRotate = lastServerRotationDelta * Time.fixedDeltaTime / interpolationBehaviors[(int)NetworkBehavior].InterpolateToServerTime;
					
					this.gameObject.transform.rotation = Quaternion.RotateTowards(this.gameObject.transform.rotation, lastServerRotation, toRotate);
					lastServerRotationDelta -= toRotate;
				}
				else
				{
					this.gameObject.transform.rotation = Quaternion.RotateTowards(this.gameObject.transform.rotation, lastServerRotation, lastServerRotationDelta);
					lastServerRotationDelta = 0.0f;
				}
			}
		}
	}
	
	/// <summary>
	/// Writes the full snapshot as twelve floats: position, Euler rotation, velocity and angular
	/// velocity, whatever the replicate flags say. ReadNetworkInitializationData reads them back in
	/// this order.
	/// </summary>
	public override void WriteNetworkInitializationData (NetOutgoingMessage msg)
	{
		if(msg != null)
		{
			msg.Write(this.gameObject.transform.position.x);
			msg.Write(this.gameObject.transform.position.y);
			msg.Write(this.gameObject.transform.position.z);
			msg.Write(this.gameObject.transform.rotation.eulerAngles.x);
			msg.Write(this.gameObject.transform.rotation.eulerAngles.y);
			msg.Write(this.gameObject.transform.rotation.eulerAngles.z);
			msg.Write(this.gameObject.rigidbody.velocity.x);
			msg.Write(this.gameObject.rigidbody.velocity.y);
			msg.Write(this.gameObject.rigidbody.velocity.z);
			msg.Write(this.gameObject.rigidbody.angularVelocity.x);
			msg.Write(this.gameObject.rigidbody.angularVelocity.y);
			msg.Write(this.gameObject.rigidbody.angularVelocity.z);
		}
	}

	public override void ReadNetworkInitializationData (NetIncomingMessage msg)
	{
		if(msg != null)
		{
			// Applies the snapshot directly instead of interpolating. C# evaluates the ReadFloat
			// calls left to right, so they fill x, y and z in the written order.
			lastServerPosition = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			transform.position = lastServerPosition;
			lastServerRotation = Quaternion.Euler(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			transform.rotation = lastServerRotation;
			rigidbody.velocity = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			rigidbody.angularVelocity = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
		}
	}

	/// <summary>
	/// Position is always sent. Rotation, velocity and angular velocity follow only when their
	/// flags are set, so a reader whose flags differ would misread every later field.
	/// </summary>
	public override void WriteNetworkUpdateData (NetOutgoingMessage msg)
	{
		if(msg != null)
		{
			msg.Write(this.gameObject.transform.position.x);
			msg.Write(this.gameObject.transform.position.y);
			msg.Write(this.gameObject.transform.position.z);

			if(replicateRotation)
			{
				msg.Write(this.gameObject.transform.rotation.eulerAngles.x);
				msg.Write(this.gameObject.transform.rotation.eulerAngles.y);
				msg.Write(this.gameObject.transform.rotation.eulerAngles.z);
			}

			if(replicateVelocity)
			{
				msg.Write(this.gameObject.rigidbody.velocity.x);
				msg.Write(this.gameObject.rigidbody.velocity.y);
				msg.Write(this.gameObject.rigidbody.velocity.z);
			}

			if(replicateAngularVelocity)
			{
				msg.Write(this.gameObject.rigidbody.angularVelocity.x);
				msg.Write(this.gameObject.rigidbody.angularVelocity.y);
				msg.Write(this.gameObject.rigidbody.angularVelocity.z);
			}
		}
	}

	public override void ReadNetworkUpdateData (NetIncomingMessage msg)
	{
		if(msg != null)
		{
			lastServerPosition = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			// Stores the error instead of moving, so FixedUpdate can ease it out. A new update
			// replaces any remainder rather than adding to it.
			lastServerPositionDelta = lastServerPosition - transform.position;

			if(replicateRotation)
			{
				lastServerRotation = Quaternion.Euler(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
				lastServerRotationDelta = Quaternion.Angle(transform.rotation, lastServerRotation);
			}

			// ClientControlled clients skip setting velocities, which keeps local physics in
			// charge; the velocity floats are then read past, so later components stay in step.
			if(NetworkBehavior == EClientMovementBehavior.ClientPredicted)
			{
				if(replicateVelocity)
				{
					rigidbody.velocity = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
				}
				
				if(replicateAngularVelocity)
				{
					rigidbody.angularVelocity = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
				}
			}
			else
			{
				// Skips six floats when both flags are set, three with one flag, and none
				// otherwise.
				for(int i = (replicateVelocity ? 3 : 0) + (replicateAngularVelocity ? 3 : 0); i > 0; i--) { msg.ReadFloat(); }
			}
		}
	}
}
