/*
 * While enabled, keeps one randomly chosen banner prefab from a collection as a child, and
 * replaces it with another random pick every 15 to 45 seconds. OnEnable starts the cycle, and
 * OnDisable cancels the pending swap and removes the current banner. Each new banner copies this
 * object's scale and takes Rotation as its TweenRotation target.
 */
using System;
using System.Linq;
using UnityEngine;

public class VFXCityBanner : MonoBehaviour
{
	public VFXCityBannerCollection Banners;
	public Vector3 Rotation;
	
	private GameObject bannerInstance;
	private readonly FloatRange BannerDuration = new FloatRange(15, 45);
	
	#region MonoBehaviour Functions
	private void OnEnable()
	{
		ChooseNewBanner();
	}
	
	private void OnDisable()
	{
		// Cancelling leaves no swap pending while disabled, so the next OnEnable does not start a
		// second timer chain beside an old one.
		CancelInvoke("ChooseNewBanner");
		RemoveBanner();
	}
	#endregion

	#region Utility Functions
	private void RemoveBanner()
	{
		if (bannerInstance != null)
		{
			GameManager.Instance.DestroyOrRecycleObject(bannerInstance);
			bannerInstance = null;
		}
	}
	
	private void ChooseNewBanner()
	{
		// The current banner is removed first, so at most one exists at a time.
		RemoveBanner();
		
		if (Banners != null && Banners.Banners.Count > 0)
		{
			// The integer Random.Range excludes its maximum, so the index runs from 0 to Count-1.
			GameObject newBannerPrefab = Banners.Banners[UnityEngine.Random.Range(0, Banners.Banners.Count)];
			if (newBannerPrefab != null)
			{
				bannerInstance = GameManager.Instance.InstantiateGameObject(newBannerPrefab, transform.position, transform.rotation, true);
				if (bannerInstance != null)
				{
					bannerInstance.transform.localScale = transform.localScale;
					bannerInstance.transform.parent = transform;
					
					TweenRotation tweenRot = bannerInstance.GetComponent<TweenRotation>();
					if (tweenRot != null)
					{
						tweenRot.to = Rotation;
					}
				}
			}
			
			// The next swap is scheduled only when banners exist, so an empty or missing
			// collection ends the cycle. The float Range gives a delay from 15 to 45 seconds.
			Invoke("ChooseNewBanner", UnityEngine.Random.Range(BannerDuration.Minimum, BannerDuration.Maximum));
		}
	}
	#endregion
}
