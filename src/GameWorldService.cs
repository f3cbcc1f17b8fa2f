/*
 * Singleton world service that starts a play session, runs server-side prop spawning and
 * autosaving, and keeps lists of spawned asteroid belts, nebulae and ships. Init creates the empty
 * collections. PostInit fills the category cooldown tables from WorldData and builds a shuffled
 * list of every registered prefab that carries a SpawnComponent. StartGameWorld runs once: it
 * builds the world through WorldData, replaces the intro assets with the star and the HUD, and on
 * the server starts SpawnUpdate and AutoSave on repeating timers. GetLastTimeSpawned and
 * IsCategoryOnCooldown read back the spawn times that SpawnUpdate records.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameWorldService : GameService {

    #region Constants

    /// <summary>
    /// SpawnUpdate runs every 0.1 s and makes 5 tests per call, so when enough spawnable prefabs
    /// exist this gives up to 50 spawn checks per second.
    /// </summary>
    private const float SpawnUpdateFrequency = 0.1f;
    private const int SpawnTestsPerUpdate = 5;

    /// <summary>
    /// Seconds between repeating AutoSave calls on the server; the first autosave also waits this
    /// long after StartGameWorld.
    /// </summary>
    private const float AutoSaveFrequency = 30.0f;

    #endregion

    #region Public Properties

    public static GameWorldService Instance { get; private set; }

    public bool GameWorldStarted { get; private set; }

    #endregion

    #region Inspector Assigned

    public float PlayerRespawnDelay;

    public float WorldWidth;

    public WorldGeneratorData WorldData;

    public GameObject IntroMenuAssets;

    public StarComponent StarPrefab;

    #endregion

    #region Protected/Private Fields

    /// <summary>
    /// Set from outside this class. On the server, StartGameWorld reaches WorldData.CreateWorld,
    /// which reads WorldSave.WorldGenerated, so WorldSave must be assigned before then.
    /// </summary>
    [HideInInspector]
    public WorldSave WorldSave;

    /// <summary>
    /// Assigned by WorldGeneratorData when it creates or reloads the gate object;
    /// GetPlayerStartPosition falls back to it.
    /// </summary>
    [HideInInspector]
    public GameObject JumpGate;

    /// <summary>
    /// Holds the spawnable prefabs in shuffled order and is filled once in PostInit. SpawnUpdate
    /// walks it round-robin from currentSpawnCursor, which keeps its place between calls.
    /// </summary>
    private List<SpawnComponent> 			spawnComponents;
    private int                             currentSpawnCursor;
    private List<AsteroidBeltComponent>     asteroidBelts;
    private List<NebulaComponent>           nebulae;
    private Dictionary<int, ShipComponent>  ships;

    /// <summary>
    /// spawnTimes is keyed by SpawnUniqueID and categorySpawnTimes by the hash code of a category
    /// string; both hold the Time.time of the last successful spawn. categoryCooldowns maps the
    /// same category hashes to cooldowns in seconds.
    /// </summary>
    private Dictionary<int, float> spawnTimes;
    private Dictionary<int, float> categorySpawnTimes;
    private Dictionary<int, float> categoryCooldowns;

    #endregion


    #region Service Management

    // Service Initialization
    protected override void Init() {
        base.Init();
        // A second instance only logs an error and then takes over Instance.
        if (Instance != null) {
            LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + this.ToString());
        }
        Instance = this;
        spawnComponents = new List<SpawnComponent>();
        spawnTimes = new Dictionary<int, float>();
        categorySpawnTimes = new Dictionary<int, float>();
        categoryCooldowns = new Dictionary<int, float>();
        asteroidBelts = new List<AsteroidBeltComponent>();
        nebulae = new List<NebulaComponent>();
        ships = new Dictionary<int, ShipComponent>();
    }

    // Post Service Initialization
    protected override void PostInit() {
        base.PostInit();

        if (WorldData != null) {
            // Only named categories get entries, and Dictionary.Add throws if two entries share a
            // category string. The spawn time is seeded with Time.time, so each category starts on
            // cooldown and nothing in it spawns until its cooldown has passed once.
            for (int nextIndex = 0; nextIndex < WorldData.CategoryCooldowns.Count; ++nextIndex) {
                if (!string.IsNullOrEmpty(WorldData.CategoryCooldowns[nextIndex].Category)) {
                    categoryCooldowns.Add(WorldData.CategoryCooldowns[nextIndex].Category.GetHashCode(), WorldData.CategoryCooldowns[nextIndex].Cooldown);
                    categorySpawnTimes.Add(WorldData.CategoryCooldowns[nextIndex].Category.GetHashCode(), Time.time);
                }
            }
        }

        // Get all spawnable prefabs
        List<SpawnComponent> prefabList = new List<SpawnComponent>();
        foreach (GameObject prefab in PrefabRegistryService.Instance.GetPrefabs<GameObject>()) {
            if (prefab != null) {
                SpawnComponent spawnComponent = prefab.GetComponent<SpawnComponent>();
                if (spawnComponent != null) {
                    // InitSpawnData is called on the prefab asset itself, before any instance of
                    // it exists.
                    spawnComponent.InitSpawnData();
                    prefabList.Add(spawnComponent);
                }
            }
        }

        // Randomize the order of the list
        while (prefabList.Count > 0) {
            int randomIndex = UnityEngine.Random.Range(0, prefabList.Count);
            spawnComponents.Add(prefabList[randomIndex]);
            prefabList.RemoveAt(randomIndex);
        }
    }

    #endregion

    #region Unity Functions

    private void OnApplicationQuit() {
        // If we are the server, and our world is running, then save our world on shutdown
        if (NetworkService.Instance.IsServer && WorldSave != null && GameWorldStarted) {
            WorldSave.SaveWorld();
        }
    }

    public void StartGameWorld() {
        // The flag makes repeated calls do nothing, so the world, the star and the timers are each
        // created only once.
        if (!GameWorldStarted) {
            GameWorldStarted = true;

            if (WorldData != null) { WorldData.CreateWorld(); }
            CameraComponent.MainCamera.OnGameStarted();
            AudioService.Instance.OnGameStarted();
            GA.API.Design.NewEvent("Game Started");

            // Remove Intro Background
            GameManager.Instance.DestroyOrRecycleObject(IntroMenuAssets);

            // Instanitate star
            GameManager.Instance.InstantiateGameObject(StarPrefab.gameObject, Vector3.zero, Quaternion.identity);

            // Show the HUD after a short delay
            Invoke("ShowHUD", 1.5f);

            // Invoke and InvokeRepeating find methods by their string names, so renaming ShowHUD,
            // SpawnUpdate or AutoSave stops those calls without any error. Spawning and autosaving
            // run only where this instance is the server, and each first fires one period after
            // the start.
            if (NetworkService.Instance.IsServer) {
                InvokeRepeating("SpawnUpdate", SpawnUpdateFrequency, SpawnUpdateFrequency);       // 10 times per second
                InvokeRepeating("AutoSave", AutoSaveFrequency, AutoSaveFrequency);
            }
        }
    }

    void ShowHUD() {
        UIService.Instance.ActivateScreen(typeof(UIScreen_HUD));
        UIService.Instance.ActivateScreen(typeof(UIScreen_Help));
    }

    #endregion

    /// <summary>
    /// Picks a start position in this order: the player's space station position with y set to 0,
    /// then the jump gate's position, then the fixed point (10000, 0, 10000) when neither exists.
    /// </summary>
    public Vector3 GetPlayerStartPosition(Player player) {
        if (player != null && player.SpaceStation != null) {
            Vector3 pos = player.SpaceStation.transform.position;
            pos.y = 0;
            return pos;
        }
        else if (Instance.JumpGate != null) {
            // Player stations havent been implemented in design yet, so spawn players on the gate for now
            return Instance.JumpGate.transform.position;
        }
        else {
            return new Vector3(10000, 0, 10000);
        }
    }

    #region Prop Spawning

    /// <summary>
    /// Tests up to SpawnTestsPerUpdate prefabs, continuing from where the previous call stopped.
    /// For example, with three prefabs and the cursor at 1, it tests 1, 2 and 0, finds the cursor
    /// back at 1 and stops after three tests instead of five, so no prefab is tested twice in one
    /// call.
    /// </summary>
    private void SpawnUpdate() {
        // Save the original spawn cursor
        int startingIndex = currentSpawnCursor;

        // Number of spawn conditions to test during this iteration
        int testCount = SpawnTestsPerUpdate;

        // If we have no spawning prefabs then we can't spawn anything
        if (spawnComponents.Count > 0) {
            // Test the required number of prefabs to see if we can spawn them
            for (; testCount > 0; --testCount) {
                SpawnComponent nextComponent = spawnComponents[currentSpawnCursor];

                // Test to see if the component can spawn
                if (nextComponent.CanSpawn()) {
                    // Try to spawn, based on the sapwn rate of the component.. will only succeed if a random number is less than the spawn rate
                    if (nextComponent.TrySpawn()) {
                        // Indexer assignment adds the entry on the first spawn and overwrites it
                        // after that; GetLastTimeSpawned and IsCategoryOnCooldown read these
                        // times.
                        spawnTimes[nextComponent.SpawnUniqueID] = Time.time;
                        categorySpawnTimes[nextComponent.CategoryID] = Time.time;
                    }
                }

                // Update the current component index to the next index
                ++currentSpawnCursor;
                if (currentSpawnCursor >= spawnComponents.Count) {
                    currentSpawnCursor = 0;
                }

                // If we have wrapped around back to our original index, then just stop
                if (currentSpawnCursor == startingIndex) {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Called every AutoSaveFrequency seconds on the server; does nothing while WorldSave is unset.
    /// </summary>
    private void AutoSave() {
        // Save the world
        if (WorldSave != null) {
            WorldSave.SaveWorld();
        }
    }

    /// <summary>
    /// Returns 0 for an ID that has never spawned, which reads the same as a spawn at the very
    /// start of play.
    /// </summary>
    public float GetLastTimeSpawned(int spawnID) {
        if (spawnTimes.ContainsKey(spawnID)) {
            return spawnTimes[spawnID];
        }
        return 0;
    }

    /// <summary>
    /// True only while less than the cooldown has passed since the category last spawned. For
    /// example, cooldown 30 with the last spawn at 100 s and now at 120 s gives 20 &lt; 30, so the
    /// result is true. A category missing from either table is never on cooldown.
    /// </summary>
    public bool IsCategoryOnCooldown(int categoryID) {
        if (categorySpawnTimes.ContainsKey(categoryID) && categoryCooldowns.ContainsKey(categoryID)) {
            return (Time.time - categorySpawnTimes[categoryID]) < categoryCooldowns[categoryID];
        }
        return false;
    }

    #endregion

    #region World Tracking

    public void OnAsteroidBeltSpawned(AsteroidBeltComponent belt) {
        asteroidBelts.Add(belt);
    }

    /// <summary>
    /// These iterators read the live collection lazily, so adding to it while a caller is still
    /// enumerating throws InvalidOperationException.
    /// </summary>
    public IEnumerable<AsteroidBeltComponent> GetAsteroidBelts() {
        foreach (AsteroidBeltComponent belt in asteroidBelts) {
            yield return belt;
        }
    }

    public void OnNebulaSpawned(NebulaComponent nebula) {
        nebulae.Add(nebula);
    }

    public IEnumerable<NebulaComponent> GetNebulae() {
        foreach (NebulaComponent nebula in nebulae) {
            yield return nebula;
        }
    }

    /// <summary>
    /// Ships are keyed by Unity instance ID, so registering the same ship again overwrites its
    /// entry instead of duplicating it; null is ignored.
    /// </summary>
    public void OnShipSpawned(ShipComponent ship) {
        if (ship != null) {
            ships[ship.GetInstanceID()] = ship;
        }
    }

    public void OnShipDestroyed(ShipComponent ship) {
        if (ship != null) {
            int shipInstanceID = ship.GetInstanceID();
            if (ships.ContainsKey(shipInstanceID)) {
                ships.Remove(shipInstanceID);
            }
        }
    }

    public IEnumerable<ShipComponent> GetShips() {
        foreach (ShipComponent ship in ships.Values) {
            yield return ship;
        }
    }

    #endregion
}
