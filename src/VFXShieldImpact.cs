using UnityEngine;

/// <summary>
/// A shield hit effect whose shimmer turns to face the side of the shield that was hit.
/// </summary>
public class VFXShieldImpact : MonoBehaviour
{
	// The part that faces the hit; the whole effect when not set
	public Transform Shimmer;

	public void SetShimmerFacing(Vector3 impactNormal)
	{
		if (impactNormal.sqrMagnitude > 0)
		{
			(Shimmer != null ? Shimmer : transform).rotation = Quaternion.LookRotation(impactNormal);
		}
	}
}
