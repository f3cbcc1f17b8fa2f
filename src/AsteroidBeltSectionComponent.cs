/*
 * One arc-shaped slice of the belt that holds asteroids only while it is active. The first section
 * to wake scans the prefab registry once into static lists of client-only and rich asteroid
 * prefabs, sorted by name so every peer indexes them in the same order. SetSectionActive spawns or
 * destroys the asteroids. Spawning seeds System.Random with NumberGeneratorSeed, so the same seed
 * and prefab lists reproduce the same positions and prefab choices. Rich asteroids are spawned
 * only on the server and are tied to the owning belt's network object.
 */
using System.Collections.Generic;
using Random = System.Random;
using UnityEngine;

public class AsteroidBeltSectionComponent : GameComponent
{
    /// <summary>
    /// Shared by all sections and set once, so the registry scan happens a single time.
    /// </summary>
    static bool AsteroidDataLoaded;
    static List<AsteroidComponent_ClientOnly> ClientAsteroidComponents;
    static List<AsteroidComponent_Rich> RichAsteroidComponents;

#pragma warning disable 649 // Variable never assigned

    public float SectionLength;
    public FloatRange UpperHeightRange;
    public FloatRange LowerHeightRange;

    public FloatRange RichUpperHeightRange;
    public FloatRange RichLowerHeightRange;

    public float PercentAboveShipPlane;
    public int AsteroidsPerSection;

    public IntRange RichAsteroidCount;

#pragma warning restore 649 // Variable never assigned

    public bool SectionActive { get; private set; }

    [HideInInspector]
    public AsteroidBeltComponent Owner;

    [HideInInspector]
    public int NumberGeneratorSeed;

    List<SoftReference<GameObject>> asteroids;

    static void LoadAsteroidData()
    {
        if (!AsteroidDataLoaded)
        {
            AsteroidDataLoaded = true;

            ClientAsteroidComponents = new List<AsteroidComponent_ClientOnly>();
            RichAsteroidComponents = new List<AsteroidComponent_Rich>();

            foreach (GameObject prefab in PrefabRegistryService.Instance.GetPrefabs<GameObject>())
            {
                if (prefab != null)
                {
                    AsteroidComponent_ClientOnly clientAsteroidComp = prefab.GetComponent<AsteroidComponent_ClientOnly>();

                    // A prefab with the client-only component goes into that list and is never
                    // checked for the rich component.
                    if (clientAsteroidComp != null)
                    {
                        ClientAsteroidComponents.Add(clientAsteroidComp);
                    }
                    else
                    {
                        AsteroidComponent_Rich richAsteroidComp = prefab.GetComponent<AsteroidComponent_Rich>();

                        if (richAsteroidComp != null)
                        {
                            RichAsteroidComponents.Add(richAsteroidComp);
                        }
                    }
                }
            }

            // Sort data 
            ClientAsteroidComponents.Sort(CompareAsteroidsByName);
            RichAsteroidComponents.Sort(CompareAsteroidsByName);
        }
    }

    static int CompareAsteroidsByName(AsteroidComponent comp1, AsteroidComponent comp2)
    {
        // The ordering by ToString fixes the index that the seeded generator's Next picks on each
        // peer.
        return (comp1.ToString().CompareTo(comp2.ToString()));
    }

    protected override void Awake()
    {
        base.Awake();

        if (!AsteroidDataLoaded)
        {
            LoadAsteroidData();
        }

        asteroids = new List<SoftReference<GameObject>>();
    }

    public override void Recycle()
    {
        base.Recycle();

        Owner = null;

        SectionActive = false;
        DestroyAsteroids();
    }

    public void SetSectionActive(bool active)
    {
        // Calls that repeat the current state do nothing, so asteroids are not spawned twice or
        // destroyed twice.
        if (active != SectionActive)
        {
            SectionActive = active;

            if (SectionActive)
            {
                SpawnAsteroids();
            }
            else
            {
                DestroyAsteroids();
            }
        }
    }

    void SpawnAsteroids()
    {
        Vector3 beltCenter = transform.position;
        // beltNormal points from the origin out through the section center. positionNormal is that
        // vector turned 90° about Y, so it runs along the ring.
        Vector3 beltNormal = beltCenter.normalized;
        Vector3 positionNormal = beltNormal.RotateY(90f * Mathf.Deg2Rad);
        // A fresh generator on each spawn means a reactivated section rebuilds exactly the same
        // layout.
        Random numberGenerator = new Random(NumberGeneratorSeed);

        // Spawn regular asteroids
        for (int asteroidIter = 0; asteroidIter < AsteroidsPerSection; asteroidIter++)
        {
            Vector3 nextPosition = beltCenter;
            // Radial offset, uniform in [-1200, 1200), across the 2400-wide band.
            nextPosition += (beltNormal * ((float)numberGenerator.NextDouble() * AsteroidBeltComponent.AsteroidBeltWidth - (AsteroidBeltComponent.AsteroidBeltWidth * 0.5f)));

            // NextDouble lies in [0, 1), so this is true with probability about
            // PercentAboveShipPlane, read as a fraction. For example, 0.3 puts about 30% of
            // asteroids above the plane.
            if (numberGenerator.NextDouble() > (1.0 - PercentAboveShipPlane))
            {
                nextPosition.y += numberGenerator.NextFloatBetween(UpperHeightRange.Minimum, UpperHeightRange.Maximum);
            }
            else
            {
                nextPosition.y -= numberGenerator.NextFloatBetween(LowerHeightRange.Minimum, LowerHeightRange.Maximum);
            }

            // Offset along the ring, up to half the section length either side of the center.
            nextPosition += (positionNormal * numberGenerator.NextFloatBetween(-SectionLength * 0.5f, SectionLength * 0.5f));

            // Needs at least one registered client-only prefab; Next(0, Count) picks an index from
            // 0 to Count-1.
            GameObject newAsteroid = GameManager.Instance.InstantiateGameObject(ClientAsteroidComponents[numberGenerator.Next(0, ClientAsteroidComponents.Count)].gameObject, nextPosition, Quaternion.identity, true);

            if (newAsteroid != null)
            {
                newAsteroid.transform.parent = this.transform;

                asteroids.Add(SoftReferenceService.Instance.GetSoftRef(newAsteroid));
            }
        }

        // Spawn rich asteroids
        if (NetworkService.Instance.IsServer)
        {
            // The rich asteroids draw from the same generator after the regular loop, so their
            // count and positions depend on AsteroidsPerSection draws having come first.
            NetworkComponent ownerNetworkComponent = Owner.GetComponent<NetworkComponent>();

            // Next's upper bound is exclusive, so +1 makes Maximum inclusive. A range of 2 to 4
            // yields 2, 3 or 4.
            int numberOfRichRocks = numberGenerator.Next(RichAsteroidCount.Minimum, RichAsteroidCount.Maximum + 1);

            for (int iter = 0; iter < numberOfRichRocks; iter++)
            {
                Vector3 nextPosition = beltCenter;
                nextPosition += (beltNormal * ((float)numberGenerator.NextDouble() * AsteroidBeltComponent.AsteroidBeltWidth - (AsteroidBeltComponent.AsteroidBeltWidth * 0.5f)));

                if (numberGenerator.NextDouble() > (1.0 - PercentAboveShipPlane))
                {
                    nextPosition.y += numberGenerator.NextFloatBetween(RichUpperHeightRange.Minimum, RichUpperHeightRange.Maximum);
                }
                else
                {
                    nextPosition.y -= numberGenerator.NextFloatBetween(RichLowerHeightRange.Minimum, RichLowerHeightRange.Maximum);
                }

                nextPosition += (positionNormal * numberGenerator.NextFloatBetween(-SectionLength * 0.5f, SectionLength * 0.5f));

                GameObject newRichAsteroid = GameManager.Instance.InstantiateGameObject(RichAsteroidComponents[numberGenerator.Next(0, RichAsteroidComponents.Count)].gameObject, nextPosition, Quaternion.identity, true);

                if (newRichAsteroid != null)
                {
                    newRichAsteroid.transform.parent = this.transform;

                    asteroids.Add(SoftReferenceService.Instance.GetSoftRef(newRichAsteroid));

                    AsteroidComponent_Rich asteroidComponent = newRichAsteroid.GetComponent<AsteroidComponent_Rich>();

                    if (asteroidComponent != null)
                    {
                        // The owner lets the rich asteroid send the belt's network ID to clients.
                        asteroidComponent.Owner = Owner;
                    }

                    NetworkComponent networkComponent = newRichAsteroid.GetComponent<NetworkComponent>();
                    
                    if (networkComponent != null)
                    {
                        networkComponent.AddRequiredNetworkObject(ownerNetworkComponent);
                    }
                }
            }
        }
    }

    void DestroyAsteroids()
    {
        for (int asteroidIter = 0; asteroidIter < asteroids.Count; asteroidIter++)
        {
            // A soft reference can resolve to null once its asteroid is gone; those entries are
            // skipped.
            GameObject asteroid = asteroids[asteroidIter].GetObject();

            if (asteroid != null)
            {
                GameManager.Instance.DestroyOrRecycleObject(asteroid);
            }
        }

        // The list is cleared whether or not each asteroid still existed.
        asteroids.Clear();
    }
}
