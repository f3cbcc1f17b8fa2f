/*
 * Flies a pooled shuttle from the start bay to the end bay and then to that bay's
 * StartEndTransform, drawn with Graphics.DrawMesh rather than as a GameObject. Each TickShuttle
 * call advances the route state, steps Position toward desiredPosition and draws the mesh.
 * SpaceStation.RemoveShuttle is called at the route's end, after MaxLifetime seconds, or when a
 * bay no longer resolves.
 */
using UnityEngine;

public class ShuttleObject : PooledScriptableObject {

	/// <summary>
	/// Seconds after Init before TickShuttle removes the shuttle, whatever its route state.
	/// </summary>
	private const float MaxLifetime = 30.0f;

	public float Speed;
	public Mesh ShuttleMesh;
	public Material ShuttleMaterial;

	private EDestinationState destinationState;
	private Vector3 desiredPosition;
	private float timeInitiated;

	[HideInInspector]
	public SSManagerComponent SpaceStation;
	[HideInInspector]
	public SoftReference<ShuttleBayComponent> StartBay;
	[HideInInspector]
	public SoftReference<ShuttleBayComponent> EndBay;
	[HideInInspector]
	public Vector3 Position;

	private enum EDestinationState {
		NoDestination,
		StartBay,
		EndBay,
		InsideBuilding
	}

	public override void Init() {
		base.Init();

		destinationState = EDestinationState.NoDestination;
		timeInitiated = Time.time;
	}

	public override void Recycle() {
		base.Recycle();

		SpaceStation = null;
		StartBay.Clear();
		EndBay.Clear();
	}

	/// <summary>
	/// Squared distance, so 4.0 means within 2 units: an offset of (1,1,1) gives 3 &lt; 4 and
	/// counts as arrived.
	/// </summary>
	private bool IsDesiredPositionReached() {
		return (Position - desiredPosition).sqrMagnitude < 4.0f;
	}

	public void TickShuttle() {
		if (Time.time - timeInitiated > MaxLifetime) {
			SpaceStation.RemoveShuttle(this);
			return;
		}

		switch (destinationState) {
			// The first tick only picks the start bay as target; it does not wait for arrival.
			case EDestinationState.NoDestination : {
				ShuttleBayComponent startBay = StartBay.GetObject();
				if (startBay != null) {
					desiredPosition = startBay.transform.position;
				} else {
					SpaceStation.RemoveShuttle(this);
				}
				destinationState = EDestinationState.StartBay;
				} break;

			case EDestinationState.StartBay : {
				if (IsDesiredPositionReached()) {
					ShuttleBayComponent endBay = EndBay.GetObject();
					if (endBay != null) {
						desiredPosition = endBay.transform.position;
					} else {
						SpaceStation.RemoveShuttle(this);
					}
					destinationState = EDestinationState.EndBay;
				}
				} break;

			case EDestinationState.EndBay : {
				if (IsDesiredPositionReached()) {
					ShuttleBayComponent endBay = EndBay.GetObject();
					if (endBay != null) {
						desiredPosition = endBay.StartEndTransform.position;
					} else {
						SpaceStation.RemoveShuttle(this);
					}
					destinationState = EDestinationState.InsideBuilding;
				}
				} break;

			case EDestinationState.InsideBuilding : {
				if (IsDesiredPositionReached()) {
					SpaceStation.RemoveShuttle(this);
				}
				} break;
		}

		// Steps a fixed Speed * deltaTime toward the target, e.g. 10 * 0.02 = 0.2 units per tick;
		// arrival is judged by the 2-unit radius, not by an exact position.
		Vector3 directionToTarget = (desiredPosition - Position).normalized;
		Position += directionToTarget * Speed * Time.deltaTime;

		if (ShuttleMesh != null) {
			// Faces the mesh along its travel direction and draws it on layer 0 for this frame
			// only, so it is seen only while TickShuttle keeps being called.
			Graphics.DrawMesh(ShuttleMesh, Position, Quaternion.LookRotation((desiredPosition - Position).normalized), ShuttleMaterial, 0);
		}
	}
}
