using UnityEngine;

/// <summary>
/// World-space aiming arrow for abilities aimed with the mouse: it sits on the local player's
/// ship, points at the mouse on the play plane, and is stretched along its forward axis (the art is
/// one unit long) to the ability's range.
/// </summary>
public class UIAbilityIndicator_Arrow : MonoBehaviour
{
	public void SetLength(float length)
	{
		this.transform.localScale = new Vector3(1, 1, length);
	}

	private void LateUpdate()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if (localPlayer != null && localPlayer.Controlled != null && Camera.main != null)
		{
			Vector3 origin = localPlayer.Controlled.transform.position;
			this.transform.position = origin;

			Plane plane = new Plane(Vector3.up, origin);
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			float distance;
			if (plane.Raycast(ray, out distance))
			{
				Vector3 direction = ray.GetPoint(distance) - origin;
				direction.y = 0;
				if (direction.sqrMagnitude > 0)
				{
					this.transform.rotation = Quaternion.LookRotation(direction.normalized);
				}
			}
		}
	}
}
