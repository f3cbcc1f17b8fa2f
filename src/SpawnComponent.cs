/*
 * Base spawn rule for a prefab. InitSpawnData assigns ids and reads any relevancy override, and
 * CanSpawn checks the object and category cooldowns kept by GameWorldService. TrySpawn looks for a
 * position near a random active player and instantiates a copy of this GameObject there. Positions
 * sit just inside the chosen player's relevancy range, within the world-centre band, clear of
 * other players' ranges and, if required, inside a nebula. Subclasses replace TrySpawn with other
 * placement rules.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnComponent : GameComponent {
	
	/// <summary>
	/// Position samples shared by all player attempts in one TrySpawn call, not counted per player.
	/// </summary>
	protected const int NumRandomPositionAttempts = 10;
	protected const int NumRandomPlayerAttempts = 2;
	/// <summary>
	/// Both ends are 0.95, so candidates sit at exactly 95% of the relevancy range from the player,
	/// and other players must be at least that fraction of their range away.
	/// </summary>
	protected readonly FloatRange RelevancySpawnRange = new FloatRange(0.95f, 0.95f);

	[Tooltip("A tag identifying the category of the spawn.")]
	public string Category;
	[Tooltip("The time to wait after spawning this object before it can be spawned again.")]
	public float Cooldown;
	[Tooltip("The min/max range in world coordinates that this object can spawn from the center of the world.")]
	public FloatRange RangeFromWorldCenter;
	public bool OnlySpawnInNebulae;

	protected bool objectHasRelevancyOverride;
	protected float objectRelevancyRange;

	protected static int UniqueIDCounter = 0;
	public int SpawnUniqueID { get; private set; }
	public int CategoryID { get; private set; }

	public virtual void InitSpawnData() {
		// The static counter gives each InitSpawnData call a fresh id starting at 1, so calling it
		// again on the same object changes the id.
		SpawnUniqueID = ++UniqueIDCounter;
		if (!string.IsNullOrEmpty(Category)) {
			// An empty Category leaves CategoryID unchanged, which is 0 unless it was set before.
			CategoryID = Category.GetHashCode();
		}

		RelevancyComponent relevancyComponent = GetComponent<RelevancyComponent>();
		if (relevancyComponent != null && relevancyComponent.RelevancyRangeOverride.UseOverride) {
			objectHasRelevancyOverride = relevancyComponent.RelevancyRangeOverride.UseOverride;
			objectRelevancyRange = relevancyComponent.RelevancyRangeOverride.Value;
		} else {
			objectHasRelevancyOverride = false;
			objectRelevancyRange = 0.0f;
		}
	}

	public bool CanSpawn() {
		// Check cooldown on the object
		if (Cooldown > 0 && Time.time - GameWorldService.Instance.GetLastTimeSpawned(SpawnUniqueID) < Cooldown) {
			return false;
		}

		// Check category cooldown
		if (GameWorldService.Instance.IsCategoryOnCooldown(CategoryID)) {
			return false;
		}

		return true;
	}

	public virtual bool TrySpawn() {
		int positionAttempts = NumRandomPositionAttempts;
		int playerAttempts = NumRandomPlayerAttempts;

		// Gather a list of active players so we can potentially modify the list itself
		List<Player> activePlayers = new List<Player>();
		foreach (Player player in PlayerService.Instance.GetActivePlayers()) {
			if (player != null && player.Controlled != null) {
				activePlayers.Add(player);
			}
		}

		List<Player> candidates = new List<Player>(activePlayers);

		// Each pass removes its player from candidates, so no player is drawn twice; with no
		// controlled active players nothing is tried and false is returned.
		while (playerAttempts > 0 && candidates.Count > 0) {
			int candidateIndex = Random.Range(0, candidates.Count);
			Player candidatePlayer = candidates[candidateIndex];
			candidates.RemoveAt(candidateIndex);

			float effectiveRelevancyRange = candidatePlayer.GetRelevancyRange();
			if (objectHasRelevancyOverride && objectRelevancyRange > effectiveRelevancyRange) {
				effectiveRelevancyRange = objectRelevancyRange;
			}

			// Example: band 100-500, player 450 units out, range 100: min is max(100, 350) = 350
			// and max is min(500, 550) = 500, so this player is usable; a player 700 out gives 600
			// > 500 and is skipped.
			float playerDistanceFromCenter = candidatePlayer.Controlled.transform.position.magnitude;
			float adjustedSpawnMin = Mathf.Max(RangeFromWorldCenter.Minimum, playerDistanceFromCenter - effectiveRelevancyRange);
			float adjustedSpawnMax = Mathf.Min(RangeFromWorldCenter.Maximum, playerDistanceFromCenter + effectiveRelevancyRange);
			if (adjustedSpawnMin < adjustedSpawnMax) {
				while (positionAttempts > 0) {
					Vector3 candidatePosition = candidatePlayer.Controlled.transform.position + MathHelper.RandomUnitVector() * Random.Range(RelevancySpawnRange.Minimum, RelevancySpawnRange.Maximum) * effectiveRelevancyRange;
					float candidateDistanceFromCenter = candidatePosition.magnitude;

					// Check against the specified world range
					if (candidateDistanceFromCenter >= RangeFromWorldCenter.Minimum && candidateDistanceFromCenter <= RangeFromWorldCenter.Maximum) {
						bool canSpawnHere = true;

						// Check to make sure players aren't within the relevancy range of the candidate position
						foreach (Player comparePlayer in activePlayers) {
							if (candidatePlayer != comparePlayer) {
								float comparePlayerRelevancyRange = comparePlayer.GetRelevancyRange();
								if (objectHasRelevancyOverride && objectRelevancyRange > comparePlayerRelevancyRange) {
									comparePlayerRelevancyRange = objectRelevancyRange;
								}
								// Another player blocks the spot when closer than 0.95 of its own
								// range, or of the object's override when that is larger.
								if ((candidatePosition - comparePlayer.Controlled.transform.position).magnitude < RelevancySpawnRange.Minimum * comparePlayerRelevancyRange) {
									canSpawnHere = false;
									break;
								}
							}
						}

						// Make sure if we need to be in a nebula, that we are
						bool isInNebula = false;
						if (OnlySpawnInNebulae) {
							foreach (NebulaComponent nebula in GameWorldService.Instance.GetNebulae()) {
								if ((candidatePosition - nebula.transform.position).sqrMagnitude < nebula.Radius * nebula.Radius) {
									isInNebula = true;
									break;
								}
							}
						}

						if (canSpawnHere) {
							if (!OnlySpawnInNebulae || isInNebula) {
								GameManager.Instance.InstantiateGameObject(gameObject, candidatePosition, Quaternion.identity, true);
								return true;
							}
						}
					}
					// Reached on every rejected sample, so once all ten are spent, later players
					// go straight to their own decrement.
					positionAttempts--;
				}
			}
			playerAttempts--;
		}
		return false;
	}
}
