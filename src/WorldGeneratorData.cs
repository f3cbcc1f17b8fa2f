/*
 * Data asset that builds the game world for GameWorldService. CreateWorld always creates the
 * background. On the server it either generates a fresh world once, marks the save as generated
 * and writes it, or rebuilds players and objects from the stored save. GenerateWorld places
 * content in a fixed order: asteroid belts, nebulae, planets, cities, then the jump gate. Later
 * steps test against earlier results: nebulae and cities avoid whatever is registered with
 * GameWorldService, and the gate is placed beside a generated city.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WorldGeneratorData : PooledScriptableObject {

    #region Classes

    [Serializable]
    public struct SpawnCategoryCooldown {
        public string Category;
        public int Cooldown;
    }


    #endregion


    public GameObject PlayerPrefab;

    public GameObject JumpGatePrefab;

    /// <summary>
    /// Target distance from the origin for the gate; the city whose distance from the origin is
    /// closest to this value gets the gate.
    /// </summary>
    public float JumpGateOrbitRadius;

    public GameObject SpaceBackground;

    /// <summary>
    /// The count ranges are read with the integer Random.Range, which excludes Maximum, so for
    /// example 2..5 yields 2, 3 or 4. Each paired float range is a distance from the origin.
    /// </summary>
    public IntRange AsteroidBelts;
    public FloatRange AsteroidBeltRange;

    public IntRange Nebulae;
    public FloatRange NebulaeRange;

    public IntRange Planets;
    public FloatRange PlanetRange;

    public IntRange Cities;
    public FloatRange CityRange;

    public List<SSManagerComponent> CityPrefabs;

    public AsteroidBeltComponent AsteroidBeltPrefab;

    public List<NebulaComponent> NebulaPrefabs;

    public List<SpawnCategoryCooldown> CategoryCooldowns;


    public void CreateWorld() {
        GameManager.Instance.InstantiateGameObject(SpaceBackground, Vector3.zero, Quaternion.identity, false);

        if (NetworkService.Instance.IsServer) {
            // A world is generated once per save. The flag is set and saved immediately, so later
            // launches take the load branch.
            if (!GameWorldService.Instance.WorldSave.WorldGenerated) {
                GenerateWorld();
                GameWorldService.Instance.WorldSave.WorldGenerated = true;
                GameWorldService.Instance.WorldSave.SaveWorld();
            }
            else {
                // Load our world from the past
                // Create our players
                foreach (var player in GameWorldService.Instance.WorldSave.Players) {
                    // Players are restored before objects. A GUID that PlayerService already knows
                    // is skipped, and new Guid throws FormatException for a malformed string.
                    Guid playerGuid = new Guid(player.PlayerGuid);
                    if (PlayerService.Instance.GetPlayerByGuid(playerGuid) == null) {
                        Player loadPlayer = PlayerService.Instance.CreateInactivePlayer(new Guid(player.PlayerGuid), new Guid(player.FactionGuid));
                        if (loadPlayer != null) {
                            loadPlayer.PlayerName = player.PlayerName;
                        }
                    }
                }

                // Load our objects
                foreach (SaveGameObject gameObjectInfo in GameWorldService.Instance.WorldSave.SaveObjects) {
                    // Each object is rebuilt in a fixed order: create it at the origin, send Init,
                    // give it its SaveGameObject and call LoadObject, then send PostInit. This way
                    // loading runs on an initialized object, and PostInit sees the loaded state.
                    if (gameObjectInfo != null) {
                        GameObject prefab = PrefabRegistryService.Instance.GetPrefabByID(gameObjectInfo.PrefabID) as GameObject;
                        if (prefab != null) {
                            GameObject savedObject = GameManager.Instance.InstantiateGameObject(prefab, Vector3.zero, Quaternion.identity, false);
                            if (savedObject != null) {
                                // The gate is recognised by its prefab, so
                                // GameWorldService.JumpGate points at the reloaded instance.
                                if (prefab == JumpGatePrefab) { GameWorldService.Instance.JumpGate = savedObject; }
                                // Call inti methods since we have just instantiated
                                savedObject.SendMessage("Init", SendMessageOptions.DontRequireReceiver);

                                // Assign our savegame to the object
                                SaveComponent saveComponent = savedObject.GetComponent<SaveComponent>();
                                if (saveComponent != null) {
                                    saveComponent.SaveGameObject = gameObjectInfo;
                                    saveComponent.LoadObject();
                                }
                                else {
                                    LogService.LogMessage(ELogChannel.Error, "Object " + savedObject.name + " loaded from save game has no save component.");
                                }

                                // Call post init methods
                                savedObject.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
                            }
                            else {
                                LogService.LogMessage(ELogChannel.Error, "Could not instantiate saved game object " + gameObjectInfo.ObjectName + " with ID " + gameObjectInfo.PrefabID);
                            }
                        }
                        else {
                            LogService.LogMessage(ELogChannel.Error, "Could not find prefab for save game object " + gameObjectInfo.ObjectName + " with ID " + gameObjectInfo.PrefabID);
                        }
                    }
                }
            }
        }
    }

    public void GenerateWorld() {
        // Spawn our asteroid belts.
        int beltCount = UnityEngine.Random.Range(AsteroidBelts.Minimum, AsteroidBelts.Maximum);
        // The belt span is split evenly by count. For example, a range of 1000–5000 with 4 belts
        // gives a step of 1000. Each belt adds 800–1200 to the running radius, so the first belt
        // lands at 1800–2200 and the last near 4200–5800.
        if (beltCount > 0 && AsteroidBeltPrefab != null) {
            float beltRadiusRange = (AsteroidBeltRange.Maximum - AsteroidBeltRange.Minimum) / beltCount;

            // Radii accumulate from AsteroidBeltRange.Minimum, so the first belt sits near one step
            // out from it.
            float currentRadius = AsteroidBeltRange.Minimum;
            
            for (int beltID = 0; beltID < beltCount; ++beltID) {
                GameObject newBelt = GameManager.Instance.InstantiateGameObject(AsteroidBeltPrefab.gameObject, Vector3.zero, Quaternion.identity, false);
                if (newBelt != null) {
                    AsteroidBeltComponent beltComponent = newBelt.GetComponent<AsteroidBeltComponent>();
                    if (beltComponent != null) {
                        // Try to keep the belts somewhat equidistant, but add some variance
                        currentRadius += beltRadiusRange * UnityEngine.Random.Range(0.8f, 1.2f);
                        
                        beltComponent.SetBeltRadius(currentRadius);
                        
                        // Initialize and PostInitialize the belt after setting it up
                        newBelt.SendMessage("Init");
                        newBelt.SendMessage("PostInit");
                    }
                }
            }
        }

        // Spawn the nebulae.
        int nebulaeCount = UnityEngine.Random.Range(Nebulae.Minimum, Nebulae.Maximum);
        // nebulaeCount drops only when an instantiation succeeds, so rejected positions are drawn
        // again until the count is met.
        while (nebulaeCount > 0) {
            NebulaComponent prefab = NebulaPrefabs[UnityEngine.Random.Range(0, NebulaPrefabs.Count)];
            if (prefab != null) {
                // The candidate lies at a random distance within NebulaeRange along +X, then is
                // turned about Y by a random 0–360 degree angle.
                Vector3 position = new Vector3(UnityEngine.Random.Range(NebulaeRange.Minimum, NebulaeRange.Maximum), 0, 0).RotateY(UnityEngine.Random.Range(0f, 360f));

                // Test if we would overlap with any other nebulas.  Only do this test for the server
                bool hasOverlap = false;
                foreach (NebulaComponent nebula in GameWorldService.Instance.GetNebulae()) {
                    // Compares squared distances with the new prefab's maximum radius squared. For
                    // example, a maximum radius of 500 rejects any spot within 500 units of a
                    // registered nebula's centre.
                    if ((position - nebula.transform.position).sqrMagnitude < (prefab.RadiusRange.Maximum * prefab.RadiusRange.Maximum)) {
                        hasOverlap = true;
                        break;
                    }
                }

                // If we have an overlap, then don't spawn the nebula.  (Server validation)
                if (!hasOverlap) {
                    GameObject nebulaObj = GameManager.Instance.InstantiateGameObject(prefab.gameObject, position, UnityEngine.Quaternion.identity);
                    if (nebulaObj != null) {
                        --nebulaeCount;
                    }
                }
            }
        }

        // Generate planets.
        List<GameObject> planets = new List<GameObject>();
        // Every registered prefab with a MovementComponent_Planet is a planet candidate.
        foreach (GameObject prefab in PrefabRegistryService.Instance.GetPrefabs<GameObject>()) {
            if (prefab != null) {
                MovementComponent_Planet planetMovement = prefab.GetComponent<MovementComponent_Planet>();
                if (planetMovement != null) {
                    planets.Add(prefab);
                }
            }
        }

        int planetCount = UnityEngine.Random.Range(Planets.Minimum, Planets.Maximum);
        if (planetCount > 0) {
            // Orbits sit at the centres of equal slots. For example, a range of 2000–6000 with 4
            // planets gives slots 1000 wide, centred at 2500, 3500, 4500 and 5500, each moved by
            // up to ±250.
            float planetOrbitRange = (PlanetRange.Maximum - PlanetRange.Minimum) / planetCount;
            float planetOrbitRadius = PlanetRange.Minimum + planetOrbitRange * 0.5f;

            // Each chosen prefab is removed from the list, so no planet type repeats, and the loop
            // also ends once the candidates run out.
            while (planetCount > 0 && planets.Count > 0) {
                // Pick a random planet.
                GameObject planet = planets[UnityEngine.Random.Range(0, planets.Count)];
                if (planet != null) {
                    float randomOrbitRadius = planetOrbitRadius + UnityEngine.Random.Range(-planetOrbitRange * 0.25f, planetOrbitRange * 0.25f);
                    Vector3 randomStartPosition = new Vector3(randomOrbitRadius, 0, 0).RotateY(UnityEngine.Random.Range(0f, 360f));      // Let the movement component place the planet on the initial movement update
                    GameManager.Instance.InstantiateGameObject(planet, randomStartPosition, UnityEngine.Quaternion.identity);

                    // Decrement the planet count.
                    planets.Remove(planet);
                    --planetCount;
                    // Update the planet distance from the world center.
                    planetOrbitRadius += planetOrbitRange;
                }
            }
        }


        // Spawn our cities
        List<GameObject> cities = new List<GameObject>();

        int cityCount = UnityEngine.Random.Range(Cities.Minimum, Cities.Maximum);
        if (cityCount > 0 && CityPrefabs.Count > 0) {
            while (cityCount > 0) {
                Vector3 randomPosition = Vector3.zero;
                SSManagerComponent randomCity = CityPrefabs[UnityEngine.Random.Range(0, CityPrefabs.Count)];
                if (randomCity != null) {
                    // Positions are drawn again and again until one passes every distance rule
                    // below.
                    while (true) {
                        randomPosition = new Vector3(UnityEngine.Random.Range(CityRange.Minimum, CityRange.Maximum), 0, 0).RotateY(UnityEngine.Random.Range(0f, 360f));

                        // Min distance from objects
                        bool isValidPosition = true;
                        foreach (GameObject city in cities) {
                            float minDistFromCities = 6000f;
                            // Cities must be at least 6000 units apart; the check uses squared
                            // distances to avoid a square root.
                            if ((randomPosition - city.transform.position).sqrMagnitude < minDistFromCities * minDistFromCities) {
                                isValidPosition = false;
                                break;
                            }
                        }

                        // Min distance from Asteroids
                        float magnitude = randomPosition.magnitude;
                        foreach (AsteroidBeltComponent belt in GameWorldService.Instance.GetAsteroidBelts()) {
                            // Belts are treated as rings around the origin: a spot whose distance
                            // from the origin is within 3200 of a belt radius is rejected. For
                            // example, a belt at 10000 and a candidate at 12000 give a gap of 2000
                            // < 3200.
                            if (Mathf.Abs(magnitude - belt.BeltRadius) < 3200f) {
                                isValidPosition = false;
                                break;
                            }
                        }

                        // Min distance from Nebulae
                        magnitude = randomPosition.magnitude;
                        foreach (NebulaComponent nebula in GameWorldService.Instance.GetNebulae()) {
                            // The clearance grows with each nebula's own Radius; for example, a
                            // nebula of radius 1500 needs 3500 units.
                            float minDist = 2000f + nebula.Radius;
                            if ((randomPosition- nebula.transform.position).sqrMagnitude < (minDist*minDist)) {
                                isValidPosition = false;
                                break;
                            }
                        }

                        // Place object
                        if (isValidPosition) {
                            break;
                        }
                    }

                    // The instance is kept so that later candidates and the jump gate can measure
                    // against it.
                    cities.Add(GameManager.Instance.InstantiateGameObject(randomCity.gameObject, randomPosition, Quaternion.identity));

                    // Decrement the count
                    --cityCount;
                }
            }
        }

        // Add our jump gate at the closest point to the jump gate channel
        if (JumpGatePrefab != null) {
            GameObject gateAssociation = null;
            float minimumOrbitDistance = float.MaxValue;
            // Chooses the city whose distance from the origin is nearest JumpGateOrbitRadius. For
            // example, a target of 20000 with cities at 15000 and 22000 gives gaps of 5000 and
            // 2000, so the second city is chosen.
            foreach (GameObject city in cities) {

                // Get the distance from the target orbit distance for the gate
                float distFromGateTarget = Mathf.Abs(JumpGateOrbitRadius - city.transform.position.magnitude);
                if (distFromGateTarget < minimumOrbitDistance) {
                    gateAssociation = city;
                    minimumOrbitDistance = distFromGateTarget;
                }
            }

            // Find the nearest city
            if (gateAssociation != null) {
                // The gate sits 300 units along +X and 300 along −Z from that city and faces the
                // (−1, 0, −1) direction. When no city was placed, no gate is created here.
                GameWorldService.Instance.JumpGate = GameManager.Instance.InstantiateGameObject(JumpGatePrefab, gateAssociation.transform.position + new Vector3(300, 0, -300), Quaternion.LookRotation(new Vector3(-1f, 0, -1f).normalized));
            }
        }
    }
}
