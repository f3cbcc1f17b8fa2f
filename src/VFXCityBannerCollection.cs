/*
 * Asset that lists the banner prefabs VFXCityBanner picks from at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFXCityBannerCollection : PooledScriptableObject
{
	public List<GameObject> Banners;
} // class VFXCityBannerCollection
