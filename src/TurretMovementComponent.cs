using System;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// Turrets are fixed-base attached weapons that rotate to track a moving target.
/// 
/// It is intended to be attached to a GameObject that has SocketComponents for firing weapons,
/// such as beam cannons, lasers, machine guns, mortars and rockets.
/// </summary>
public class TurretMovementComponent : GameComponent
{
	/// <summary>
	/// Clients close the gap to the server's orientation over roughly this many seconds.
	/// </summary>
	private const float InterpolateToServerTime = 0.2f;

	public GameObject TurretBase;
	public GameObject Turret;
	public float TurnSpeed;
	/// <summary>
	/// This is a unit direction that is compared against world-space directions to the target.
	/// </summary>
	public Vector3 CurrentOrientation { get; private set; }
	
	// networking
	private Vector3 lastServerOrientation;

	// cache AI if there is one
	private AIControllerComponent_Turret aiComponent;

	// stores our current target, which should be a valid target for the socket to shoot at
	private SoftReference<GameObject> aimTarget;

	protected override void Awake()
	{
		// parent
		base.Awake();

		// validate
		if(TurretBase == null || Turret == null)
		{
			LogService.LogMessage(ELogChannel.Error, "Invalid TurretBase or Turret reference on component " + name);
		}

		// might have AI
		aiComponent = GetComponent<AIControllerComponent_Turret>();
	}

	protected override void PostInit()
	{
		// parent
		base.PostInit();

		// init faced forward
		if(NetworkService.Instance.IsServer)
		{
			SetCurrentOrientation(new Vector3(0, 0, 1));
		}
	}

	/// <summary>
	/// Turn the turret towards its target, and on clients towards the orientation sent by the server.
	/// </summary>
	protected virtual void FixedUpdate()
	{
		// responsible for tracking the AI object
		if(NetworkService.Instance.IsServer && aiComponent != null)
		{
			// might have a target
			GameObject AITarget = aiComponent.Target.GetObject();
			if(AITarget != null)
			{
				aimTarget = SoftReferenceService.Instance.GetSoftRef(AITarget);
			}
			else
			{
				aimTarget.Clear();
			}
		}

		// responsible for tracking the target
		GameObject target = aimTarget.GetObject();
		if(target != null && Turret != null)
		{
			// figure out the angle adjustment we can make this frame
			Vector3 desiredOrientation = (target.transform.position - Turret.transform.position).normalized;
			float angleToTarget = Vector3.Angle(CurrentOrientation, desiredOrientation);
			float maxAngleThisFrame = TurnSpeed * Time.fixedDeltaTime;
			
			// make sure we don't flip out and follow the socket position if closer than the max angle
			SetCurrentOrientation(Vector3.Lerp(CurrentOrientation, desiredOrientation, Mathf.Clamp(maxAngleThisFrame / angleToTarget, 0, 1)));
		}

		// we always follow the server position - determined by network updates and update rate on the AI component
		if(!NetworkService.Instance.IsServer)
		{
			float angleToTarget = Vector3.Angle(CurrentOrientation, lastServerOrientation);
			if(angleToTarget > 0)
			{
				// determined by how long we will take to move to the target position based on this framerate
				// this ensures consistent interpolation even with variations in framerate
				float maxAngleThisFrame = angleToTarget * Time.fixedDeltaTime / InterpolateToServerTime;
				SetCurrentOrientation(Vector3.Lerp(CurrentOrientation, lastServerOrientation, Mathf.Clamp(maxAngleThisFrame / angleToTarget, 0, 1)));
			}
		}
	}

	private void SetCurrentOrientation(Vector3 orientation)
	{
		CurrentOrientation = orientation.normalized;

		// Rotate the turret to face the target object
		Vector3 desiredRot = Quaternion.LookRotation(CurrentOrientation).eulerAngles;
		Vector3 currentRot = transform.rotation.eulerAngles;

		// rotate base (we assume left and right rotation is on a component from the base)
		if(TurretBase != null)
		{
			// Yaw is taken relative to this object's own rotation and applied around the base's
			// local Z axis. Pitch goes on the turret's local X axis.
			TurretBase.transform.localRotation = Quaternion.Euler(0, 0, desiredRot.y - currentRot.y);
		}

		// rotate the turret (we assume up and down rotation is on a component from the torso)
		if(Turret != null)
		{
			Turret.transform.localRotation = Quaternion.Euler(desiredRot.x - currentRot.x, 0, 0);
		}
	}

	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		// send down the current target orientation so it knows how to render this
		if(msg != null)
		{
			// The order is x, y, z, which ReadNetworkInitializationData reads back in the same
			// order.
			msg.Write(CurrentOrientation.x);
			msg.Write(CurrentOrientation.y);
			msg.Write(CurrentOrientation.z);
		}
	}

	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		// update orientation immediately to the given
		if(msg != null)
		{
			SetCurrentOrientation(new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat()));
		}
	}

	public override void WriteNetworkUpdateData(NetOutgoingMessage msg)
	{
		if(msg != null)
		{
			// write out the server's current orientation so the client can predict where we are facing
			msg.Write(CurrentOrientation.x);
			msg.Write(CurrentOrientation.y);
			msg.Write(CurrentOrientation.z);

			// give the client enough information so it can find the matching target
			bool targetWritten = false;
			GameObject target = aimTarget.GetObject();
			if(target != null)
			{
				NetworkComponent targetNetComp = target.GetComponent<NetworkComponent>();
				if(targetNetComp != null)
				{
					msg.Write(targetNetComp.NetworkID);
					targetWritten = true;
				}
			}
			if(!targetWritten)
			{
				// A zero is written when there is no networked target. The reader replaces its
				// target only when the lookup finds an object.
				msg.Write((UInt32)0);
			}
		}
	}

	/// <summary>
	/// The layout is three floats followed by a UInt32 target ID, matching WriteNetworkUpdateData.
	/// </summary>
	public override void ReadNetworkUpdateData(NetIncomingMessage msg)
	{
		// clients and servers receive network updates, but only clients use the data in this app
		if(msg != null)
		{
			// read out the new current orientation
			lastServerOrientation = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());

			// read back the target of the turret
			UInt32 targetID = msg.ReadUInt32();
			NetworkComponent targetNetComp = NetworkService.Instance.GetNetworkObject(targetID);
			if(targetNetComp != null && aimTarget.GetObject() != targetNetComp.gameObject)
			{
				aimTarget = SoftReferenceService.Instance.GetSoftRef(targetNetComp.gameObject);
			}
		}
	}

}
