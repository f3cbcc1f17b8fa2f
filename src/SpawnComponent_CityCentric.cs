/*
 * Spawns this object at a random city's position flattened to y = 0. Only cities whose building
 * count lies within CitySize qualify. When a player range is set, no player may be closer than its
 * minimum and at least one must be inside its maximum.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnComponent_CityCentric : SpawnComponent {

	public FloatRange RangeFromAnyPlayer;
	public IntRange CitySize; // number of buildings

	private FloatRange rangeFromAnyPlayerSq;
	
	public override void InitSpawnData() {
		base.InitSpawnData();

		// Squared bounds let the checks skip square roots: 50-200 becomes 2500-40000.
		rangeFromAnyPlayerSq = new FloatRange(RangeFromAnyPlayer.Minimum * RangeFromAnyPlayer.Minimum, RangeFromAnyPlayer.Maximum * RangeFromAnyPlayer.Maximum);
	}

	public override bool TrySpawn() {
		int attemptsThisTick = NumRandomPositionAttempts;
		
		List<SSManagerComponent> cities = new List<SSManagerComponent>();
		foreach (SSManagerComponent city in CityService.Instance.GetCities()) {
			if (city != null) {
				cities.Add(city);
			}
		}

		// Each city is tried at most once; the loop ends after ten rejections or when the list
		// runs out.
		while (attemptsThisTick > 0 && cities.Count > 0) {
			int cityIndex = Random.Range(0, cities.Count);
			SSManagerComponent city = cities[cityIndex];
			cities.RemoveAt(cityIndex);

			if (city.Stats.NumberOfBuildings < CitySize.Minimum || city.Stats.NumberOfBuildings > CitySize.Maximum) {
				attemptsThisTick--;
				continue;
			}
			
			Vector3 spawnPosition = new Vector3(city.transform.position.x, 0, city.transform.position.z);

			// Check against player distance
			if (RangeFromAnyPlayer.Minimum > 0 || RangeFromAnyPlayer.Maximum > 0) {
				bool inRange = false;
				bool tooClose = false;
				foreach (Player player in PlayerService.Instance.GetActivePlayers()) {
					if (player != null && player.Controlled != null) {
						float sqDistance = (player.Controlled.transform.position - spawnPosition).sqrMagnitude;

						if (sqDistance < rangeFromAnyPlayerSq.Minimum) {
							tooClose = true;
							break;
						} else if (sqDistance < rangeFromAnyPlayerSq.Maximum) {
							inRange = true;
						}
					}
				}

				// A player closer than the minimum stops the scan at once, even if another player
				// is in range.
				if (tooClose || !inRange) {
					attemptsThisTick--;
					continue;
				}
			}

			GameManager.Instance.InstantiateGameObject(gameObject, spawnPosition, Quaternion.identity, true);
			return true;
		}
		return false;
	}
}
