/*
 * Marks a connection spot on a station piece. It tracks whether a neighbour is attached and shows
 * an optional connection object to match. At Awake it also spawns an optional preview as a hidden
 * child build node, which callers can show or hide.
 */
using UnityEngine;

public class SSAttachPoint : MonoBehaviour
{	
	public bool AttachedToNeighbour { get; private set; }
	public GameObject BuildNode { get; private set; }
	
	public GameObject ConnectionObject;
	public GameObject AttachPointPreview;
	
	#region MonoBehaviour Functions
	private void Awake()
	{
		if (AttachPointPreview != null)
		{
			BuildNode = GameManager.Instance.InstantiateGameObject(AttachPointPreview, transform.position, Quaternion.identity, true);
			BuildNode.transform.parent = transform;
			// The build node starts hidden and only shows when a caller asks for it.
			SetBuildNodeVisible(false);
		}
	}
	#endregion
	
	#region SSAttachPoint Functions
	public void SetBuildNodeVisible(bool visible)
	{
		if (BuildNode != null)
		{
			BuildNode.SetActive(visible);
		}
	}
	
	public void SetAttached(bool attached)
	{
		AttachedToNeighbour = attached;
		
		if (ConnectionObject != null)
		{
			ConnectionObject.SetActive(attached);
		}
	}
	#endregion
} // class SSAttachPoint
