using UnityEngine;

/// <summary>
/// Keeps this widget on screen while following DesiredAttachPoint, clamped inside the screen less
/// the Bounds size.
/// </summary>
public class UIStayOnscreen : MonoBehaviour
{
	public UIWidget DesiredAttachPoint;
	public UIWidget Bounds;
	public bool SphericalAdjustment;

	private void LateUpdate()
	{
		if (this.DesiredAttachPoint != null)
		{
			if (SphericalAdjustment)
			{
				// Figure out where we want to position the object.
				Camera cameraForGameObject = NGUITools.FindCameraForLayer(this.gameObject.layer);
				Vector3 desiredScreenPosition = cameraForGameObject.WorldToScreenPoint(this.DesiredAttachPoint.transform.position);
				// Depth is dropped so the centre, direction and box all lie on the screen plane.
				desiredScreenPosition.z = 0;

				// Figure out the direction to the original screen position.
				Vector3 screenCenter = new Vector3((float)Screen.width * 0.5f, (float)Screen.height * 0.5f, 0);
				Vector3 directionToScreenPosition = (desiredScreenPosition - screenCenter).normalized;

				// Figure out the size of the bounds this object has to remain within on the screen.
				Bounds screenBounds = new Bounds(screenCenter,
												 new Vector3(Screen.width - this.Bounds.width,
														     Screen.height - this.Bounds.height,
															 0)
												);

				// The ray points back toward the centre from outside; the hit distance is how far
				// to pull the widget in.
				Ray distanceRay = new Ray(desiredScreenPosition, -directionToScreenPosition);

				float dist;
				if (screenBounds.IntersectRay(distanceRay, out dist))
				{
					// A point already inside the box stays put.
					if (dist > 0)
					{
						Vector3 worldPosition = cameraForGameObject.ScreenToWorldPoint(desiredScreenPosition - directionToScreenPosition * dist);
						this.transform.position = worldPosition;
					}
					else
					{
						this.transform.position = cameraForGameObject.ScreenToWorldPoint(desiredScreenPosition);
					}
				}
				else
				{
					this.transform.position = cameraForGameObject.ScreenToWorldPoint(desiredScreenPosition);
				}
			}
			else
			{
				// Figure out where we want to position the object.
				Camera cameraForGameObject = NGUITools.FindCameraForLayer(this.gameObject.layer);
				// Depth is dropped here, so ScreenToWorldPoint uses a zero screen depth.
				Vector2 desiredScreenPosition = cameraForGameObject.WorldToScreenPoint(this.DesiredAttachPoint.transform.position);

				// Check to see if we're off the top or bottom of the screen
				if (desiredScreenPosition.y + (this.Bounds.height * 0.5f) > Screen.height)
				{
					desiredScreenPosition.y -= (desiredScreenPosition.y + (this.Bounds.height * 0.5f)) - Screen.height;
				}
				else if (desiredScreenPosition.y - (this.Bounds.height * 0.5f) < 0)
				{
					desiredScreenPosition.y -= (desiredScreenPosition.y - (this.Bounds.height * 0.5f));
				}

				// Check left or to the right.
				if (desiredScreenPosition.x + (this.Bounds.width * 0.5f) > Screen.width)
				{
					desiredScreenPosition.x -= (desiredScreenPosition.x + (this.Bounds.width * 0.5f)) - Screen.width;
				}
				else if (desiredScreenPosition.x - (this.Bounds.width * 0.5f) < 0)
				{
					desiredScreenPosition.x -= (desiredScreenPosition.x - (this.Bounds.width * 0.5f));
				}

				// Now update the position.
				this.transform.position = cameraForGameObject.ScreenToWorldPoint(desiredScreenPosition);
			}
		}
	}
}
