using UnityEngine;
using System.Collections.Generic;

// This service assists with creating and resolving soft references
// Once you create a soft reference on an object, it's guaranteed to exist as long as that object exists. This means *never* holding a reference to an object that might be destroyed and recycled, instead always holding soft references.
// The cost for this is that any destroyed object's instance id must be removed from this list. This happens via the OnObjectDestroyed call, which you must make whenever destroying an object.
[AddComponentMenu("Scripts/Core/Services/SoftReferenceService")]
public class SoftReferenceService : GameService
{
	#region Singleton Variable
	public static SoftReferenceService Instance { get; private set; }
	#endregion

	/// <summary>
	/// Static counter, pre-incremented, so the first ID handed out is 1. ID 0 is reserved for the
	/// null reference.
	/// </summary>
	private static uint																SoftReferenceIDCounter;
	private Dictionary<uint, object>												ObjectsBySoftReferenceID;
	/// <summary>
	/// Keyed by Unity instance ID. One object always maps to the same soft reference ID until it is
	/// revoked.
	/// </summary>
	private Dictionary<int, uint>													SoftReferenceIDsByObjectID;

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		ObjectsBySoftReferenceID = new Dictionary<uint, object>();
		SoftReferenceIDsByObjectID = new Dictionary<int, uint>();
	}

	// When an object is destroyed, all soft refs are invalidated
	// While it's assumed for that object's GameObject, this function is also called for all custom components found in that object
	// This means if you have a component derived class that contains references, they are revoked when that component is destroyed and this function is called
	// You can also call this function to revoke soft references during game play (if you have no more references to a particular object for instance)
	public void OnObjectDestroyed(GameObject obj)
	{
		if (obj != null)
		{
			// Revoke refs on the object itself
			int objID = obj.GetInstanceID();
			if (SoftReferenceIDsByObjectID.ContainsKey(objID))
			{
				if (ObjectsBySoftReferenceID.ContainsKey(SoftReferenceIDsByObjectID[objID]))
				{
					ObjectsBySoftReferenceID.Remove(SoftReferenceIDsByObjectID[objID]);
				}
				SoftReferenceIDsByObjectID.Remove(objID);
			}

			// Revoke refs on all custom components
			GameComponent[] components = obj.GetComponents<GameComponent>();
			foreach (GameComponent component in components)
			{
				if (component != null)
				{
					int compID = component.GetInstanceID();
					if (SoftReferenceIDsByObjectID.ContainsKey(compID))
					{
						if (ObjectsBySoftReferenceID.ContainsKey(SoftReferenceIDsByObjectID[compID]))
						{
							ObjectsBySoftReferenceID.Remove(SoftReferenceIDsByObjectID[compID]);
						}
						SoftReferenceIDsByObjectID.Remove(compID);
					}
				}
			}
		}
	}

	public SoftReference<GameObject> GetSoftRef(GameObject obj)
	{
		if (obj != null)
		{
			int objectID = obj.GetInstanceID();

			// See if we've already created a soft ref for this object
			if (SoftReferenceIDsByObjectID.ContainsKey(objectID))
			{
				uint refID = SoftReferenceIDsByObjectID[objectID];
				return new SoftReference<GameObject>(refID);
			}

			// Otherwise we need to create an ID
			uint referenceID = ++SoftReferenceIDCounter;
			SoftReferenceIDsByObjectID.Add(objectID, referenceID);
			ObjectsBySoftReferenceID.Add(referenceID, obj);
			return new SoftReference<GameObject>(referenceID);
		}
		else
		{
			// Create a null version of the reference
			return new SoftReference<GameObject>(0);
		}
	}

	public SoftReference<T> GetSoftRef<T>(T component) where T : GameComponent
	{
		if (component != null)
		{
			int objectID = component.GetInstanceID();

			// See if we've already created a soft ref for this object
			if (SoftReferenceIDsByObjectID.ContainsKey(objectID))
			{
				uint refID = SoftReferenceIDsByObjectID[objectID];
				return new SoftReference<T>(refID);
			}

			// Otherwise we need to create an ID
			uint referenceID = ++SoftReferenceIDCounter;
			SoftReferenceIDsByObjectID.Add(objectID, referenceID);
			ObjectsBySoftReferenceID.Add(referenceID, component);
			return new SoftReference<T>(referenceID);
		}
		else
		{
			// Create a null version of the reference
			return new SoftReference<T>(0);
		}
	}

	#region Low-Level Functions
	// Note - GetSoftRef<T> is actually a higher level, more useful function. Most things should use that instead
	// You only use those if you already have a reference ID
	// Note - don't use these functions unless you're sure you want them
	// Pass in the return value of a SoftReference (internalID)
	// If T is not the type of element at the passed in id, it will cause problems
	public T GetObject<T>(uint objectID) where T : class
	{
		object obj = null;
		if (ObjectsBySoftReferenceID.TryGetValue(objectID, out obj))
		{
			return obj as T;
		}
		return null;
	}
	#endregion
}
