using UnityEngine;

/// <summary>
/// Keeps this UI object over a world object: each LateUpdate the object's screen position through
/// the main camera is taken into the UI camera's space.
/// </summary>
public class UIAttachToWorldObject : MonoBehaviour
{
	public SoftReference<GameObject> AttachedTo;

	private void LateUpdate()
	{
		GameObject attachedObject = this.AttachedTo.GetObject();
		if (attachedObject != null && Camera.main != null)
		{
			Vector3 screenPosition = Camera.main.WorldToScreenPoint(attachedObject.transform.position);
			screenPosition.z = 0;
			this.transform.position = NGUITools.FindCameraForLayer(this.gameObject.layer).ScreenToWorldPoint(screenPosition);
		}
	}
}
