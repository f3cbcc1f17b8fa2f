/*
 * Sets the attached Light's intensity every frame from the city nearest the local player's
 * controlled entity. It averages how close the entity is within EffectRadius with the city's
 * building count. With no player, entity or city, the light is set to 0.
 */
using System.Xml.Serialization;
using UnityEngine;

public class Citylight : MonoBehaviour
{
	public FloatRange IntensityRange;
	public int NumBuildingMaxIntensity;
	public float EffectRadius;

	void Update()
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			SSManagerComponent closestStation = CityService.Instance.GetNearestCity(PlayerService.Instance.LocalPlayer.Controlled.transform.position, true);
			if (closestStation != null)
			{
				// Example: at a quarter of EffectRadius with 50 of 100 buildings, t = (0.75 + 0.5)
				// / 2 = 0.625. Beyond the radius this value goes negative, and since Mathf.Lerp
				// clamps t, that only pulls the result toward Minimum.
				float distPercent = 1f - (closestStation.transform.position - PlayerService.Instance.LocalPlayer.Controlled.transform.position).magnitude / this.EffectRadius;
				float numBuildingsPercent = Mathf.Clamp((float)closestStation.Stats.NumberOfBuildings / (float)this.NumBuildingMaxIntensity, 0, 1);
				light.intensity = Mathf.Lerp(this.IntensityRange.Minimum, this.IntensityRange.Maximum, (distPercent + numBuildingsPercent) / 2);
			}
			else
			{
				light.intensity = 0;
			}
		}
		else
		{
			light.intensity = 0;
		}
	}
}
