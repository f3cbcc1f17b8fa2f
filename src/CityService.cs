using UnityEngine;
using System.Collections.Generic;

// Keeps the cities (space stations) in the world: each city registers itself when it spawns and
// unregisters when it is recycled. Also hands out names and logos to new cities.
[AddComponentMenu("Scripts/Core/Services/CityService")]
public class CityService : GameService
{
	#region Singleton Variable
	public static CityService Instance { get; private set; }
	#endregion

	// Names for generated (non-player) cities; the name is also the city's faction
	public List<string> CityNames;
	// Logo prefabs (registered with the PrefabRegistryService, since cities send and save them by prefab ID)
	public List<CityLogo> CityLogos;

	private List<SSManagerComponent> cities;

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		cities = new List<SSManagerComponent>();
	}

	#region City Management
	public void OnCitySpawned(SSManagerComponent city)
	{
		if (city != null && !cities.Contains(city))
		{
			cities.Add(city);
		}
	}

	public void OnCityDestroyed(SSManagerComponent city)
	{
		cities.Remove(city);
	}

	public List<SSManagerComponent> GetCities()
	{
		return cities;
	}

	/// <summary>
	/// Player-owned cities are only considered when includePlayerCities is set. Returns null when
	/// there is no city to choose.
	/// </summary>
	public SSManagerComponent GetNearestCity(Vector3 position, bool includePlayerCities)
	{
		SSManagerComponent nearestCity = null;
		float nearestSqrDist = float.MaxValue;

		foreach (SSManagerComponent city in cities)
		{
			if (city != null && (includePlayerCities || !city.IsPlayerOwned))
			{
				float sqrDist = (city.transform.position - position).sqrMagnitude;
				if (sqrDist < nearestSqrDist)
				{
					nearestSqrDist = sqrDist;
					nearestCity = city;
				}
			}
		}

		return nearestCity;
	}

	/// <summary>
	/// Looks the faction up at call time, so a city whose faction changed after it spawned (loaded
	/// or sent by the server) is still found. Returns null when no city has that faction.
	/// </summary>
	public SSManagerComponent GetCityByFactionID(int factionID)
	{
		foreach (SSManagerComponent city in cities)
		{
			if (city != null)
			{
				FactionComponent faction = city.GetComponent<FactionComponent>();
				if (faction != null && faction.FactionID == factionID)
				{
					return city;
				}
			}
		}

		return null;
	}
	#endregion

	#region City Generation
	/// <summary>
	/// A name no current city uses, since the name becomes the city's faction. When every name is
	/// taken, a number is added to a random one.
	/// </summary>
	public string GetRandomName()
	{
		if (CityNames == null || CityNames.Count == 0)
		{
			return "City " + (cities.Count + 1);
		}

		List<string> freeNames = new List<string>();
		foreach (string cityName in CityNames)
		{
			if (!string.IsNullOrEmpty(cityName) && !cities.Exists(city => city != null && city.StationName == cityName))
			{
				freeNames.Add(cityName);
			}
		}

		if (freeNames.Count > 0)
		{
			return freeNames[Random.Range(0, freeNames.Count)];
		}

		return CityNames[Random.Range(0, CityNames.Count)] + " " + (cities.Count + 1);
	}

	public CityLogo GetRandomLogo()
	{
		if (CityLogos == null || CityLogos.Count == 0)
		{
			return null;
		}

		return CityLogos[Random.Range(0, CityLogos.Count)];
	}
	#endregion
}
