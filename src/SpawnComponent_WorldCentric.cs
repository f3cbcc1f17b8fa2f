/*
 * Spawns this object at a randomly sampled point on the y = 0 plane, retrying up to ten samples. A
 * sample is rejected when any player or city is inside the minimum of its range, or when none is
 * inside the maximum. With SpawnInNebulae false, a sample inside a nebula is rejected too. A range
 * whose bounds are both 0 skips its check.
 */
using UnityEngine;

public class SpawnComponent_WorldCentric : SpawnComponent {

	public FloatRange RangeFromAnyCity;
	public FloatRange RangeFromAnyPlayer;
	public bool SpawnInNebulae;

	/// <summary>
	/// Squared copies are made in InitSpawnData so the checks compare sqrMagnitude; a city range of
	/// 100-400 becomes 10000-160000.
	/// </summary>
	private FloatRange rangeFromAnyCitySq;
	private FloatRange rangeFromAnyPlayerSq;

	public override void InitSpawnData() {
		base.InitSpawnData();

		rangeFromAnyCitySq = new FloatRange(RangeFromAnyCity.Minimum * RangeFromAnyCity.Minimum, RangeFromAnyCity.Maximum * RangeFromAnyCity.Maximum);
		rangeFromAnyPlayerSq = new FloatRange(RangeFromAnyPlayer.Minimum * RangeFromAnyPlayer.Minimum, RangeFromAnyPlayer.Maximum * RangeFromAnyPlayer.Maximum);
	}
	
	public override bool TrySpawn() {
		int attemptsThisTick = NumRandomPositionAttempts;
		while (attemptsThisTick > 0) {
			// Starts from a point on the x axis at a random distance within RangeFromWorldCenter
			// and turns it with RotateY by a random value from 0 to 2π.
			Vector3 spawnPosition = new Vector3(Random.Range(RangeFromWorldCenter.Minimum, RangeFromWorldCenter.Maximum), 0, 0).RotateY(Random.Range(0, Mathf.PI * 2));

			// Check against player distance
			if (RangeFromAnyPlayer.Minimum > 0 || RangeFromAnyPlayer.Maximum > 0) {
				bool inRange = false;
				bool tooClose = false;
				foreach (Player player in PlayerService.Instance.GetActivePlayers()) {
					if (player != null && player.Controlled != null) {
						float sqDistance = (player.Controlled.transform.position - spawnPosition).sqrMagnitude;

						// One player too close rejects the sample at once, even if another player
						// is within range.
						if (sqDistance < rangeFromAnyPlayerSq.Minimum) {
							tooClose = true;
							break;
						} else if (sqDistance < rangeFromAnyPlayerSq.Maximum) {
							inRange = true;
						}
					}
				}

				if (tooClose || !inRange) {
					attemptsThisTick--;
					continue;
				}
			}

			// Check against city distance
			if (RangeFromAnyCity.Minimum > 0 || RangeFromAnyCity.Maximum > 0) {
				bool inRange = false;
				bool tooClose = false;
				foreach (SSManagerComponent city in CityService.Instance.GetCities()) {
					if (city != null) {
						float sqDistance = (city.transform.position - spawnPosition).sqrMagnitude;

						if (sqDistance < rangeFromAnyCitySq.Minimum) {
							tooClose = true;
							break;
						} else if (sqDistance < rangeFromAnyCitySq.Maximum) {
							inRange = true;
						}
					}
				}

				if (tooClose || !inRange) {
					attemptsThisTick--;
					continue;
				}
			}

			// Check to see if we need to be in a nebula to be spawned
			if (!SpawnInNebulae) {
				bool isInNebula = false;
				foreach (NebulaComponent nebula in GameWorldService.Instance.GetNebulae()) {
					if ((spawnPosition - nebula.transform.position).sqrMagnitude < nebula.Radius * nebula.Radius) {
						isInNebula = true;
						break;
					}
				}

				if (isInNebula) {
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
