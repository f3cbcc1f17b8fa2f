using UnityEngine;

/// <summary>
/// Edge arrow that points toward a target outside the main camera's view, coloured by state.
/// </summary>
public class UITargetOffscreenIndicator : MonoBehaviour
{
	public UISprite Sprite;

	public Color HostileColor;
	public Color DeadColor;
	public Color NeutralColor;

	public bool IsActive { get; private set; }
	public int ScreenEdgePadding;

	private void Awake()
	{
		this.Sprite.alpha = 0;
		this.IsActive = false;
	}

	private void LateUpdate()
	{
		// Hidden at the start of every frame, so it shows only when the checks below place it
		// again.
		this.Sprite.alpha = 0;
		this.IsActive = false;

		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if ((localPlayer != null) && (localPlayer.Controlled != null) && (this.Sprite != null))
		{
			GameObject target = localPlayer.Controlled.Target.GetObject();
			if (target != null)
			{
				Vector3 screenPos = Camera.main.WorldToViewportPoint(target.transform.position);
				// Viewport coordinates outside 0 to 1 on either axis, or a target behind the
				// camera, mean the target is off screen.
				if ((screenPos.z < 0) ||
					(screenPos.x < 0) ||
					(screenPos.x > 1) ||
					(screenPos.y < 0) ||
					(screenPos.y > 1))
				{

					// Figure out where we want to position the object.
					Vector3 desiredScreenPosition = Camera.main.WorldToScreenPoint(target.transform.position);
					desiredScreenPosition.z = 0;

					// Figure out the direction to the original screen position.
					Vector3 screenCenter = new Vector3((float)Screen.width * 0.5f, (float)Screen.height * 0.5f, 0);
					// Behind the camera the projection comes out mirrored through the screen centre, so
					// it is turned back and pushed past the screen's edges.
					if (screenPos.z < 0)
					{
						desiredScreenPosition = screenCenter - (desiredScreenPosition - screenCenter).normalized * (Screen.width + Screen.height);
					}
					Vector3 directionToScreenPosition = (desiredScreenPosition - screenCenter).normalized;

					// Figure out the size of the bounds this object has to remain within on the screen.
					Bounds screenBounds = new Bounds(screenCenter,
													 new Vector3(Screen.width - (this.ScreenEdgePadding * 2),
																 Screen.height - (this.ScreenEdgePadding * 2),
																 0)
													);

					Ray distanceRay = new Ray(desiredScreenPosition, -directionToScreenPosition);

					float dist;
					if (screenBounds.IntersectRay(distanceRay, out dist))
					{
						Camera cameraForGameObject = NGUITools.FindCameraForLayer(this.gameObject.layer);
						Vector3 worldPosition = cameraForGameObject.ScreenToWorldPoint(desiredScreenPosition - directionToScreenPosition * dist);
						this.transform.position = worldPosition;
						// atan2 in Unity is bugged, we just need to know which direction we're facing, so just use cross product and angles
						Vector3 forwardVector = new Vector3(0, 1, 0);
						// Vector3.Angle is unsigned, so the cross product's sign picks a clockwise
						// or anticlockwise turn from screen up.
						if (Vector3.Cross(forwardVector, directionToScreenPosition).z < 0)
						{
							this.transform.rotation = Quaternion.Euler(0, 0, -Vector3.Angle(forwardVector, directionToScreenPosition));
						}
						else
						{
							this.transform.rotation = Quaternion.Euler(0, 0, Vector3.Angle(forwardVector, directionToScreenPosition));
						}
					}

					Color spriteColor = this.NeutralColor;

					DamageComponent damageComp = target.GetComponent<DamageComponent>();
					if ((damageComp != null) && damageComp.IsDead() == true)
					{
						spriteColor = this.DeadColor;
					}
					else
					{
						FactionComponent targetFactionComp = target.GetComponent<FactionComponent>();
						if (targetFactionComp != null)
						{
							EFactionRelationship relationship = FactionService.Instance.GetRelationship(localPlayer.FactionID, targetFactionComp.FactionID);
							if (relationship == EFactionRelationship.Hostile)
							{
								spriteColor = this.HostileColor;
							}
						}
					}
					this.Sprite.color = spriteColor;

					// Lets other code check whether the arrow is being shown this frame.
					this.IsActive = true;
				}
			}
		}
	}
}
