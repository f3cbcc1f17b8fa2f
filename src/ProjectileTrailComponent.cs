/*
 * Spawns the optional trail effect at PostInit, facing backward along the projectile and parented
 * to it, and keeps it through a soft reference. On Recycle, the trail's VFXProjectileTrail, if
 * any, is detached and the reference cleared.
 */
using UnityEngine;

public class ProjectileTrailComponent : GameComponent
{
	public GameObject TrailParticleEffect;

	SoftReference<GameObject> trailInstance;


	public ProjectileTrailComponent()
	{
	}


	#region GameComponent Methods
	protected override void PostInit()
	{
		base.PostInit();

		if (TrailParticleEffect != null)
		{
			GameObject trailObj = GameManager.Instance.InstantiateGameObject(TrailParticleEffect, transform.position, Quaternion.LookRotation(-transform.forward), true);
			if (trailObj != null)
			{
				trailObj.transform.parent = transform;

				trailInstance = SoftReferenceService.Instance.GetSoftRef(trailObj);
			}
		}
	}

	public override void Recycle()
	{
		base.Recycle();

		GameObject trailObj = trailInstance.GetObject();

		if (trailObj != null)
		{
			VFXProjectileTrail projectileTrail = trailObj.GetComponent<VFXProjectileTrail>();

			if (projectileTrail != null)
			{
				projectileTrail.Detach();
			}

			trailInstance.Clear();
		}
	}
	#endregion
}
