using UnityEngine;

/// <summary>
/// A reference held by ID and resolved through SoftReferenceService, so it never keeps a destroyed
/// or recycled object alive: once the service revokes the ID, GetObject returns null. The default
/// value (ID 0) is the null reference, so an unset field is simply empty.
/// </summary>
public struct SoftReference<T> where T : class
{
	/// <summary>
	/// The service's ID for the object; 0 means none.
	/// </summary>
	public uint InternalID { get; private set; }

	public SoftReference(uint internalID) : this()
	{
		InternalID = internalID;
	}

	/// <summary>
	/// Lets an object (or null) be assigned where a soft reference is expected.
	/// </summary>
	public static implicit operator SoftReference<T>(T obj)
	{
		GameObject gameObj = obj as GameObject;
		if (gameObj != null)
		{
			return new SoftReference<T>(SoftReferenceService.Instance.GetSoftRef(gameObj).InternalID);
		}
		GameComponent component = obj as GameComponent;
		if (component != null)
		{
			return new SoftReference<T>(SoftReferenceService.Instance.GetSoftRef(component).InternalID);
		}
		return new SoftReference<T>(0);
	}

	public T GetObject()
	{
		if (InternalID == 0)
		{
			return null;
		}
		return SoftReferenceService.Instance.GetObject<T>(InternalID);
	}

	public void Clear()
	{
		InternalID = 0;
	}
}
