using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gathers an object's colliders and passes the engine's trigger and collision messages on as
/// events, naming this object as the source.
/// </summary>
public class CollisionComponent : GameComponent
{
	public delegate void TriggerDelegate(Collider collider, GameObject source);
	public delegate void CollisionDelegate(Collision collision, GameObject source);

	public TriggerDelegate OnTrigger;
	public CollisionDelegate OnCollision;

	/// <summary>
	/// Every collider on this object and its children, gathered in Awake.
	/// </summary>
	public List<Collider> Colliders { get; private set; }

	/// <summary>
	/// The collision component that owns a collider's object: the nearest one on the object or
	/// its parents, so the several colliders of one ship map to one component. Null if none.
	/// </summary>
	public static CollisionComponent GetRootCollisionComponent(GameObject obj)
	{
		for (Transform t = obj != null ? obj.transform : null; t != null; t = t.parent)
		{
			CollisionComponent collisionComponent = t.GetComponent<CollisionComponent>();
			if (collisionComponent != null)
			{
				return collisionComponent;
			}
		}
		return null;
	}

	protected override void Awake()
	{
		base.Awake();

		Colliders = new List<Collider>(GetComponentsInChildren<Collider>());
	}

	public override void Recycle()
	{
		base.Recycle();

		// Listeners subscribe again on Init, so a pooled object drops the old ones.
		OnTrigger = null;
		OnCollision = null;
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (OnTrigger != null)
		{
			OnTrigger(collider, gameObject);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (OnCollision != null)
		{
			OnCollision(collision, gameObject);
		}
	}
}
