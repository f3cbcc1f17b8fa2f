/*
 * Manages one space station built from pieces. It keeps a registry of pieces keyed by instance ID,
 * along with workforce totals and building stats, links neighbouring pieces through their attach
 * points, and offers static placement checks for new pieces. Pieces with shuttle bays are paired
 * as they are added; one timer tests the queued pairs with raycasts and stores clear bay-to-bay
 * routes, and a second timer spawns shuttles along those routes while a spawn counter, fed in
 * FixedUpdate only when the local player's controlled object is near, is above one and no hostile
 * has been seen recently. The server owns piece creation, stats and repair charges, and pushes
 * changes to clients through reliable messages whose write and read sides must keep the same field
 * order; cached fields hand the repair target and the changed relationship to the write callback.
 * Save and load rebuild pieces, ownership and player reputations, and PostInit generates pieces
 * procedurally only when no save data exists.
 */
using Lidgren.Network;
using UnityEngine;
using System.Collections.Generic;

public class SSManagerComponent : GameComponent
{
	public const float GridToWorldUnits = 30f;
    /// <summary>
    /// Minimum centre-to-centre distance a new piece must keep from every other city;
    /// CanBuildAtPosition adds AdditionalControlCenterDistance when the builder has no station yet,
    /// so a first Control Center must be 6000 units clear.
    /// </summary>
    public const float MinDistBetweenStations = 5000f;
    /// <summary>
    /// Applied to the radial gap between the build position's distance from the world origin and
    /// each belt's radius, so belts are treated as rings centred on the origin.
    /// </summary>
    public const float MinDistToAsteroidBelt = 1000f;
    /// <summary>
    /// Added to each nebula's own radius to give the keep-out distance from that nebula's centre.
    /// </summary>
    public const float MinDistToNebulae = 1000f;
    /// <summary>
    /// Extra margin added to the city, belt and nebula distance checks, but only while the player
    /// has no station and the piece being placed must therefore be the Control Center.
    /// </summary>
    public const float AdditionalControlCenterDistance = 1000f;
    /// <summary>
    /// Spawn-counter growth per station piece per second: a 10-piece station gains 0.75 per second,
    /// so about one shuttle every 1.3 seconds while the counter is being fed.
    /// </summary>
    private const float ShuttlesSpawnedPerSecondPerBuilding = 0.075f;
    /// <summary>
    /// Interval in seconds of the repeating SpawnShuttle call started in OnEnable.
    /// </summary>
    private const float ShuttleSpawnAttemptFrequency = 0.5f;
    /// <summary>
    /// Upper bound on spawn tries per SpawnShuttle call; a try whose random piece has no stored
    /// routes still uses one up.
    /// </summary>
    private const int NumShuttleSpawnAttempts = 10;
    /// <summary>
    /// Radius of the hostile scan around the station centre; any living hostile inside it postpones
    /// spawning.
    /// </summary>
    private const float StopShuttleSpawnHostileRange = 500f;
    /// <summary>
    /// FixedUpdate feeds the spawn counter only while the local player's controlled object is
    /// within this distance of the station centre; further away, all shuttles are cleared.
    /// </summary>
    private const float StopShuttleSpawnPlayerRange = 500f;
    /// <summary>
    /// Seconds after the last hostile sighting before the counter grows or shuttles spawn again.
    /// </summary>
    private const float ShuttleReturnAfterCombatDelay = 60f;
    /// <summary>
    /// Interval of the repeating LookForShuttleRoutes call; at five pairs per call, up to 20 pairs
    /// are tested per second.
    /// </summary>
    private const float ShuttleRouteCheckFrequency = 0.25f;
    private const int NumShuttleRouteCheckAttempts = 5;
    private const int BuildColliderLayerMask = (1 << 11);
    /// <summary>
    /// Physics layer of the sphere colliders that mark each piece's footprint for the overlap test
    /// in CanBuildAtPosition.
    /// </summary>
    private const int BuildColliderLayer = 11;
    /// <summary>
    /// Query radius for OverlapSphere around a position or a piece, used by the build overlap test
    /// and by neighbour linking and unlinking.
    /// </summary>
    private const float NearbyStationPieceDistance = 300f;
    /// <summary>
    /// Squared, so two attach points connect when their centres are less than 2 units apart.
    /// </summary>
    private const float AttachPointConnectionDistanceSq = 4f;

    /// <summary>
    /// Global switch read in FixedUpdate; while it is true the spawn counter stops growing and
    /// shuttles are no longer cleared by distance.
    /// </summary>
    public static bool ShuttlesDisabled = false;

    /// <summary>
    /// Pieces spawned by PostInit on a new server-side station; Position is an offset from the
    /// manager's own position.
    /// </summary>
    public List<PieceSpawnData> PieceData;
    public ShuttleObject ShuttlePrefab;
    public SSPieceComponent ControlCenterPrefab;
    public GameEffect_StationRepair RepairEffectPrefab;
    /// <summary>
    /// Credits charged per missing hull point in RepairShip; the product is truncated to an int.
    /// </summary>
    public float CostPerRepairPoint;

    public SSAttachPoint EditorAttachPointTarget;
    public SSAttachPoint EditorAttachPointDestination;

    [HideInInspector]
    public string StationName;
    [HideInInspector]
    public CityLogo Logo;
    [HideInInspector]
    public CityStats Stats;

    /// <summary>
    /// Every registered piece, keyed by Unity instance ID; AddPiece refuses duplicates, and on the
    /// server the station destroys itself when RemovePiece empties this.
    /// </summary>
    private Dictionary<int, SSPieceComponent> stationPieces;
    /// <summary>
    /// Subset of pieces with at least one shuttle bay; SpawnShuttle picks a random start piece from
    /// here.
    /// </summary>
    private List<SSPieceComponent> stationPiecesWithShuttleBays;
    /// <summary>
    /// FIFO queue of piece pairs still to be checked for clear bay-to-bay paths; AddPiece fills it
    /// and LookForShuttleRoutes drains it five at a time.
    /// </summary>
    private List<UntestedShuttleRoute> untestedShuttleRoutes;
    /// <summary>
    /// Symmetric adjacency map from piece ID to partner piece ID to every clear bay pair between
    /// them; each route is stored under both directions, and RemovePiece drops both sides.
    /// </summary>
    private Dictionary<int, Dictionary<int, List<ShuttleRoute>>> validShuttleRoutes;
    /// <summary>
    /// Live shuttles keyed by instance ID, ticked from Update.
    /// </summary>
    private Dictionary<int, ShuttleObject> shuttles;
    /// <summary>
    /// Shuttles queued by RemoveShuttle and destroyed at the start of the next Update, so shuttles
    /// is not changed while Update walks it.
    /// </summary>
    private List<ShuttleObject> removedShuttles;
    /// <summary>
    /// Fractional shuttle budget: FixedUpdate adds to it and each successful spawn subtracts 1.
    /// </summary>
    private float shuttleSpawnCounter;
    /// <summary>
    /// Per-player reputation records, created on demand by GetPlayerRelationship or rebuilt from
    /// network or save data.
    /// </summary>
    private Dictionary<Player, CityPlayerRelationship> playerRelationships;
    private FactionComponent cachedFactionComponent;
    /// <summary>
    /// Time.time of the last hostile seen by SpawnShuttle; PostInit sets it to minus the delay so
    /// spawning is not blocked at start.
    /// </summary>
    private float nearbyHostilesTimestamp;
    /// <summary>
    /// Set just before a RepairShip message is sent, so WriteReliableMessageToClientData can write
    /// that ship's network ID.
    /// </summary>
    private MovementComponent_Complex_Ship cachedRepairRequestedTarget;
    /// <summary>
    /// Same hand-off for the ReputationChanged message, holding the relationship whose data is
    /// written.
    /// </summary>
    private CityPlayerRelationship cachedCityPlayerRelationship;
    /// <summary>
    /// Makes PostLoadCheckForNeighbours do its work at most once; Recycle resets it for the next
    /// use of a pooled manager.
    /// </summary>
    private bool postLoadCheckForNeighboursDone = false;

    /// <summary>
    /// A clear route between two bays; the piece soft references let SpawnShuttle check that both
    /// pieces still resolve before it uses the bays.
    /// </summary>
    private struct ShuttleRoute
    {
        public ShuttleBayComponent Bay1;
        public ShuttleBayComponent Bay2;
        public SoftReference<SSPieceComponent> Piece1;
        public SoftReference<SSPieceComponent> Piece2;
    }

    /// <summary>
    /// A piece pair waiting for LookForShuttleRoutes; order within the pair does not matter because
    /// accepted routes are stored both ways.
    /// </summary>
    private struct UntestedShuttleRoute
    {
        public SoftReference<SSPieceComponent> Piece1;
        public SoftReference<SSPieceComponent> Piece2;
    }

    /// <summary>
    /// A footprint collider of the prefab being placed, with its centre moved to the candidate
    /// position and rotation.
    /// </summary>
    private struct BuildColliderInfo
    {
        public SphereCollider Collider;
        public Vector3 Position;
    }

    /// <summary>
    /// Serializable so the piece list can be set up in the inspector.
    /// </summary>
    [System.Serializable]
    public struct PieceSpawnData
    {
        public GameObject PiecePrefab;
        public Vector3 Position;
        public Quaternion Rotation;
    }

    /// <summary>
    /// Set only by SetPlayerOwner and LoadData, and cleared by Recycle; OwnerPlayerID is the
    /// player's game ID, not the saved GUID.
    /// </summary>
    public bool IsPlayerOwned { get; private set; }

    public uint OwnerPlayerID { get; private set; }

    /// <summary>
    /// Sum of Workers over registered pieces, the capacity checked by CanBuildAtPosition.
    /// </summary>
    public int TotalWorkforce { get; private set; }

    /// <summary>
    /// Sum of WorkerCost over registered pieces; with TotalWorkforce 20 and UsedWorkforce 15, a
    /// piece costing 6 workers is refused because 21 exceeds 20.
    /// </summary>
    public int UsedWorkforce { get; private set; }

    public delegate void PieceAddedDelegate(SSPieceComponent piece);

    public delegate void PieceRemovedDelegate(SSPieceComponent piece);

    /// <summary>
    /// Invoked from AddPiece after the piece is registered, parented and linked to neighbours;
    /// Recycle clears both delegates.
    /// </summary>
    public PieceAddedDelegate OnPieceAdded { get; set; }
    /// <summary>
    /// Invoked from RemovePiece after counts and routes are updated but before the piece is
    /// unlinked from its neighbours.
    /// </summary>
    public PieceRemovedDelegate OnPieceRemoved { get; set; }

    /// <summary>
    /// Scratch list shared by all calls to CanBuildAtPosition and cleared at the start of each
    /// overlap test.
    /// </summary>
    private static List<BuildColliderInfo> prefabBuildColliders = new List<BuildColliderInfo>();

    /// <summary>
    /// Validates placing piecePrefab for player and, when the player already has a station, snaps
    /// position and rotation to attachPoint through the ref parameters. Checks run in this order:
    /// credits, distance from other cities, asteroid belts, nebulae, then either the
    /// Control-Center-first rule or the attach point, workforce, owning station and collider
    /// overlap. The first failure returns false, and most failures show a red HUD message, only for
    /// the local player and only when showFailMessages is set.
    /// </summary>
    public static bool CanBuildAtPosition(Player player, SSPieceComponent piecePrefab, ref Vector3 position, ref Quaternion rotation, SSAttachPoint attachPoint, bool showFailMessages)
    {
        if (player == null || piecePrefab == null)
        {
            return false;
        }

        // check enough credits
        if (piecePrefab.BuildCost > player.CurrentCredits)
        {
            if (showFailMessages && player.IsLocalPlayer)
            {
                var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                // CreateQuickMessage can return null, in which case the failure is still returned
                // but nothing is shown.
                var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                if (msg != null)
                {
                    msg.Label.text = "Not enough credits";
                    msg.Label.color = Color.red;
                }
            }

            return false;
        }

        // check position (within MinDistBetweenStations from other city)
        float citySafetyRadius = 0;
        // Example: a first piece placed 5500 units from another city fails because the radius is
        // 5000 + 1000; once the player has a station, the same spot passes this check.
        if (player.SpaceStation == null)
        {
            // not built yet, need to use a larger value to accommodate building shuttles
            citySafetyRadius = AdditionalControlCenterDistance;
        }

        foreach (var s in CityService.Instance.GetCities())
        {
            float buildSafetyRadius = MinDistBetweenStations + citySafetyRadius;

            // The player's own station is skipped, so new pieces can be placed beside it.
            if (s != player.SpaceStation)
            {
                var posOffset = position - s.transform.position;
                if (posOffset.sqrMagnitude < buildSafetyRadius * buildSafetyRadius)
                {
                    if (showFailMessages && player.IsLocalPlayer)
                    {
                        var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                        var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                        if (msg != null)
                        {
                            msg.Label.text = "Trying to build too close to existing city";
                            msg.Label.color = Color.red;
                        }
                    }

                    return false;
                }
            }
        }

        // check position (asteroid belts)
        var originDist = position.magnitude;
        foreach (var belt in GameWorldService.Instance.GetAsteroidBelts())
        {
            if (Mathf.Abs(originDist - belt.BeltRadius) < MinDistToAsteroidBelt + citySafetyRadius)
            {
                if (showFailMessages && player.IsLocalPlayer)
                {
                    var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                    var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                    if (msg != null)
                    {
                        msg.Label.text = "Trying to build too close to an asteroid belt";
                        msg.Label.color = Color.red;
                    }
                }

                return false;
            }
        }

        // check position (distance from nebulae)
        foreach (var nebula in GameWorldService.Instance.GetNebulae())
        {
            // Example: for a player with a station, a nebula of radius 800 needs the position at
            // least 1800 units from its centre.
            var minDist = MinDistToNebulae + citySafetyRadius + nebula.Radius;
            if ((position - nebula.transform.position).sqrMagnitude < (minDist * minDist))
            {
                if (showFailMessages && player.IsLocalPlayer)
                {
                    var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                    var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                    if (msg != null)
                    {
                        msg.Label.text = "Trying to build too close to a nebula";
                        msg.Label.color = Color.red;
                    }
                }

                return false;
            }
        }

        // With no station, the only allowed piece is the player's Control Center prefab; it gets
        // no attach-point, workforce or overlap checks and keeps the position it was given.
        if (player.SpaceStation == null)
        {
            // check this is a control center (always first piece)
            if (player.SpaceStationPrefab == null
                || player.SpaceStationPrefab.ControlCenterPrefab == null
                || piecePrefab != player.SpaceStationPrefab.ControlCenterPrefab)
            {
                if (showFailMessages && player.IsLocalPlayer)
                {
                    var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                    var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                    if (msg != null)
                    {
                        msg.Label.text = "Must build a Control Center first";
                        msg.Label.color = Color.red;
                    }
                }

                return false;
            }                        
        }
        else
        {        
            // check attach point            
            if (attachPoint == null)
            {
                if (showFailMessages && player.IsLocalPlayer)
                {
                    var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                    var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                    if (msg != null)
                    {
                        msg.Label.text = "Must connect to an existing city piece";
                        msg.Label.color = Color.red;
                    }
                }

                return false;
            }         

            // check enough population
            if (piecePrefab.WorkerCost + player.SpaceStation.UsedWorkforce > player.SpaceStation.TotalWorkforce)
            {
                if (showFailMessages && player.IsLocalPlayer)
                {
                    var hud = UIService.Instance.GetScreen<UIScreen_HUD>();
                    var msg = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
                    if (msg != null)
                    {
                        msg.Label.text = "Not enough population";
                        msg.Label.color = Color.red;
                    }
                }

                return false;
            }

            // check parent exists and is same as player owner, calculate position
            SSPieceComponent parentPiece = attachPoint.GetComponentInParent<SSPieceComponent>();
            // An attach point that is not under any piece passes this check; one on another
            // station's piece fails without a message.
            if (parentPiece != null)
            {
                if (parentPiece.SpaceStation == null
                    || parentPiece.SpaceStation != player.SpaceStation)
                {
                    return false;
                }
            }

            // Overwrites the caller's position and rotation, so both the overlap test below and
            // the caller use the snapped placement.
            CalculatePiecePosition(piecePrefab, ref position, ref rotation, attachPoint);
            // Euler angles in degrees, converted to radians for the RotateX, RotateY and RotateZ
            // calls below.
            Vector3 ef = rotation.eulerAngles;

            // check colliders for overlap
            prefabBuildColliders.Clear();
            var buildColliders = piecePrefab.gameObject.GetPrefabComponentsInChildren<SphereCollider>();
            foreach (var col in buildColliders)
            {
                // Only footprint colliders on BuildColliderLayer count; each centre is its local
                // offset rotated about X, then Y, then Z, plus the new position.
                if (col.gameObject.layer == BuildColliderLayer)
                {
                    BuildColliderInfo info = new BuildColliderInfo();
                    info.Collider = col;
                    info.Position = position + col.transform.localPosition.RotateX(ef.x * Mathf.Deg2Rad).RotateY(ef.y * Mathf.Deg2Rad).RotateZ(ef.z * Mathf.Deg2Rad);
                    prefabBuildColliders.Add(info);
                }
            }

            // Nearby pieces are found through any of their colliders and resolved to their root;
            // pieces whose damage component reports them dead are skipped.
            var nearbyColliders = Physics.OverlapSphere(position, NearbyStationPieceDistance);
            if (nearbyColliders != null)
            {
                foreach (var col in nearbyColliders)
                {
                    if (col != null)
                    {
                        var rootTarget = CollisionComponent.GetRootCollisionComponent(col.gameObject);
                        if (rootTarget != null)
                        {
                            var space = rootTarget.GetComponent<SSPieceComponent>();
                            if (space != null)
                            {                                
                                var damage = space.GetComponent<DamageComponent>();
                                if (damage == null || !damage.IsDead())
                                {
                                    // Placed pieces already have world transforms, so their
                                    // footprint centres are read directly instead of being rotated
                                    // like the prefab's.
                                    var otherBuildColliders = space.GetComponentsInChildren<SphereCollider>();
                                    foreach (var otherCol in otherBuildColliders)
                                    {
                                        if (otherCol.gameObject.layer == BuildColliderLayer)
                                        {
                                            foreach (var buildCol in prefabBuildColliders)
                                            {
                                                var offset = otherCol.transform.position - buildCol.Position;
                                                float dist = offset.sqrMagnitude;
                                                // Spheres overlap when the squared centre distance
                                                // is below the squared sum of their radii; radii 10
                                                // and 15 with centres 20 apart give 400 < 625, so
                                                // placement fails, with no message.
                                                if (dist < (buildCol.Collider.radius + otherCol.radius) * (buildCol.Collider.radius + otherCol.radius))
                                                {
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }            
        }
        
        // Also reached by the first Control Center, which skips the attach-point checks.
        return true;
    }

    /// <summary>
    /// Places a prefab so its first attach point meets attachPoint: the new centre lies on the ray
    /// from the parent piece's centre through attachPoint, at the distance the prefab's attach
    /// point sits from the prefab root. Position and rotation stay unchanged when attachPoint is
    /// null, when it has no parent piece, or when the prefab has no attach point.
    /// </summary>
    public static void CalculatePiecePosition(SSPieceComponent piecePrefab, ref Vector3 position, ref Quaternion rotation, SSAttachPoint attachPoint)
    {
        if (attachPoint == null)
        {
            return;
        }
       
        SSPieceComponent parentPiece = attachPoint.GetComponentInParent<SSPieceComponent>();
        if (parentPiece != null)
        {
            // calculate attach position to new (non - overlapping)
            SSAttachPoint attachPointPrefab = null;
            var prefabAttachPoints = piecePrefab.gameObject.GetPrefabComponentsInChildren<SSAttachPoint>();
            // Only the first attach point the prefab enumeration yields is used.
            foreach (var pp in prefabAttachPoints) { attachPointPrefab = pp; break; }
            if (attachPointPrefab != null)
            {
                // Example: a parent at the origin, attachPoint at (10,0,0) and a prefab attach
                // point at (0,0,5) from its root give position (15,0,0).
                Vector3 piecePositionOffset = (attachPoint.transform.position - parentPiece.transform.position).normalized;
                Vector3 prefabPositionOffset = attachPointPrefab.transform.position - piecePrefab.transform.position;
                Vector3 posOffset = attachPoint.transform.position + piecePositionOffset * prefabPositionOffset.magnitude;
                position = posOffset;

                // Yaw that turns the prefab's attach direction to face back at attachPoint. In the
                // example, norm1 is (0,0,1), norm2 is (-1,0,0), the angle is 90 and the cross
                // product has y = -1, so the rotation is -90 degrees about Y, which maps (0,0,1)
                // onto (-1,0,0).
                Vector3 norm1 = prefabPositionOffset.normalized;
                Vector3 norm2 = (attachPoint.transform.position - position).normalized;
                float angle = Vector3.Angle(norm1, norm2);
                // Vector3.Angle is unsigned, so the sign of the cross product's Y component gives
                // the turn direction; only yaw is produced, with pitch and roll left at zero.
                if (Vector3.Cross(norm1, norm2).y < 0)
                {
                    rotation = Quaternion.Euler(0, -angle, 0);
                }
                else
                {
                    rotation = Quaternion.Euler(0, angle, 0);
                }
            }
        }
    }

    /// <summary>
    /// Allocates the collections once per object; Recycle clears them instead of replacing them, so
    /// a pooled manager reuses them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        stationPieces = new Dictionary<int, SSPieceComponent>();
        stationPiecesWithShuttleBays = new List<SSPieceComponent>();
        untestedShuttleRoutes = new List<UntestedShuttleRoute>();
        validShuttleRoutes = new Dictionary<int, Dictionary<int, List<ShuttleRoute>>>();        
        cachedFactionComponent = GetComponent<FactionComponent>();
        shuttles = new Dictionary<int, ShuttleObject>();
        removedShuttles = new List<ShuttleObject>();
        playerRelationships = new Dictionary<Player, CityPlayerRelationship>();
    }

    /// <summary>
    /// On the server, a station with no save data gets a random logo; if it is not player-owned it
    /// also gets a random name and a matching faction; and then it receives the PieceData pieces.
    /// Stations with save data skip this and are rebuilt by LoadData, and clients get the name and
    /// logo through network initialization data.
    /// </summary>
    protected override void PostInit()
    {
        base.PostInit();

        // instantiate station pieces

        if (NetworkService.Instance.IsServer)
        {
            // only generate additional data on server (will be sent to clients)
            if (this.SaveComponentData == null)
            {
                // generate logo
                Logo = CityService.Instance.GetRandomLogo();

                // generate name for fauna stations
                if (!IsPlayerOwned)
                {
                    // A player-owned station must have had SetPlayerOwner called before PostInit,
                    // or it is named and given a faction here like a neutral one.
                    StationName = CityService.Instance.GetRandomName();

                    var faction = GetComponent<FactionComponent>();
                    if (faction != null)
                    {
                        faction.SetFaction(StationName);
                    }
                }

                // generate initial station pieces (used only for procedural generation of cities)
                for (int i = 0; i < PieceData.Count; i++)
                {
                    if (PieceData[i].PiecePrefab != null)
                    {
                        // Each piece is instantiated, parented, sent Init, registered with
                        // AddPiece and then sent PostInit, the same sequence LoadData uses.
                        var go = GameManager.Instance.InstantiateGameObject(PieceData[i].PiecePrefab, transform.position + PieceData[i].Position, PieceData[i].Rotation, false);
                        if (go != null)
                        {
                            go.transform.parent = transform;
                            go.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
                            var piece = go.GetComponent<SSPieceComponent>();
                            if (piece != null)
                            {
                                AddPiece(piece);
                            }
                            go.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
            }            
        }

        // Putting the timestamp a full delay in the past lets FixedUpdate and SpawnShuttle treat
        // the station as out of combat from the start.
        nearbyHostilesTimestamp = -ShuttleReturnAfterCombatDelay;

        CityService.Instance.OnCitySpawned(this);

        // delayed because of PostInit race condition on client with pieces - they re-activate city after it's PostInit
        Invoke("PostLoadCheckForNeighbours", 1.0f);
    }

    /// <summary>
    /// Reactivates every registered piece first and links neighbours in a separate pass, so all
    /// pieces' colliders are active before any OverlapSphere query runs.
    /// </summary>
    private void PostLoadCheckForNeighbours()
    {
        // order of PostInit calls makes things difficult in CityService postloading all commponents refresh, but PostInit here occurs after
        // also distances must be calculated to neighbours must be done after pieces are moved
        // so this is delayed again
        if (!postLoadCheckForNeighboursDone)
        {
            postLoadCheckForNeighboursDone = true;

            foreach (var piece in stationPieces.Values)
            {
                piece.gameObject.SetActive(true);
            }

            foreach (var piece in stationPieces.Values)
            {                
                LookForNeighbours(piece);
            }
        }
    }

    /// <summary>
    /// The repeating timers follow enable state; each first fires one interval after enabling.
    /// </summary>
    private void OnEnable()
    {
        InvokeRepeating("LookForShuttleRoutes", ShuttleRouteCheckFrequency, ShuttleRouteCheckFrequency);
        InvokeRepeating("SpawnShuttle", ShuttleSpawnAttemptFrequency, ShuttleSpawnAttemptFrequency);
    }

    /// <summary>
    /// Disabling stops both timers and removes all shuttles, while route data and the spawn counter
    /// are kept.
    /// </summary>
    private void OnDisable()
    {
        CancelInvoke("SpawnShuttle");
        CancelInvoke("LookForShuttleRoutes");

        ClearShuttles();
    }

    /// <summary>
    /// Returns the manager to a blank state for pooling. On the server it destroys all pieces; on
    /// every side it releases the owning player's station link, notifies CityService, and resets
    /// every collection, cached reference, delegate, owner field, workforce total and stat.
    /// </summary>
    public override void Recycle()
    {
        base.Recycle();

        // recycle all station pieces
        if (NetworkService.Instance.IsServer)
        {
            // Only the server destroys pieces, and clients receive the removals. Each recycle
            // calls back into RemovePiece, which changes stationPieces, so a copy is walked.
            foreach (var piece in new List<SSPieceComponent>(stationPieces.Values))
            {
                if (piece != null)
                {
                    GameManager.Instance.DestroyOrRecycleObject(piece.gameObject);
                }
            }
        }

        // Runs on server and clients alike, so each side clears the player's link to this station.
        if (IsPlayerOwned)
        {
            var player = PlayerService.Instance.GetPlayerByID(OwnerPlayerID);
            if (player != null)
            {
                player.ClearSpaceStation();
            }
        }

        CityService.Instance.OnCityDestroyed(this);

        stationPieces.Clear();
        stationPiecesWithShuttleBays.Clear();
        untestedShuttleRoutes.Clear();
        validShuttleRoutes.Clear();

        ClearShuttles();
        shuttleSpawnCounter = 0;

        cachedFactionComponent = null;
        nearbyHostilesTimestamp = 0;
        cachedRepairRequestedTarget = null;
        playerRelationships.Clear();
        postLoadCheckForNeighboursDone = false;
        OnPieceAdded = null;
        OnPieceRemoved = null;

        IsPlayerOwned = false;
        OwnerPlayerID = 0;
        TotalWorkforce = 0;
        UsedWorkforce = 0;
        // Stats is a struct field, so Clear resets the stored counters in place.
        Stats.Clear();
    }

    /// <summary>
    /// Destroys all live shuttles; shuttles waiting in removedShuttles are simply dropped from that
    /// list without a separate destroy call.
    /// </summary>
    private void ClearShuttles()
    {
        foreach (var shuttle in shuttles.Values)
        {
            if (shuttle != null)
            {
                GameManager.Instance.DestroyOrRecycleObject(shuttle);
            }
        }
        shuttles.Clear();
        removedShuttles.Clear();
    }

    /// <summary>
    /// Only marks ownership; Recycle is what clears it again.
    /// </summary>
    public void SetPlayerOwner(uint playerGameID)
    {
        IsPlayerOwned = true;
        OwnerPlayerID = playerGameID;
    }

    /// <summary>
    /// Feeds the spawn counter while out of combat, while shuttles are enabled and while the local
    /// player's controlled object is within 500 units; once that object moves further away, every
    /// shuttle is removed. With no local player or nothing controlled, neither happens. Example: 10
    /// pieces at a 0.02 s fixed step add 0.015 per step, so the counter passes 1 after about 67
    /// steps.
    /// </summary>
    private void FixedUpdate()
    {
        if (Time.time - nearbyHostilesTimestamp > ShuttleReturnAfterCombatDelay && !ShuttlesDisabled)
        {
            var localPlayer = PlayerService.Instance.LocalPlayer;
            if (localPlayer != null && localPlayer.Controlled != null)
            {
                if ((localPlayer.Controlled.transform.position - transform.position).sqrMagnitude < StopShuttleSpawnPlayerRange * StopShuttleSpawnPlayerRange)
                {
                    shuttleSpawnCounter += Time.fixedDeltaTime * ShuttlesSpawnedPerSecondPerBuilding * stationPieces.Count;
                }
                else
                {
                    ClearShuttles();
                }
            }
        }
    }

    /// <summary>
    /// Removals are applied before the tick loop, so a shuttle queued by RemoveShuttle is destroyed
    /// on the next Update and the dictionary is never changed while it is being walked.
    /// </summary>
    private void Update()
    {
        foreach (var shuttle in removedShuttles)
        {
            var id = shuttle.GetInstanceID();
            if (shuttles.ContainsKey(id))
            {
                shuttles.Remove(id);
            }
            GameManager.Instance.DestroyOrRecycleObject(shuttle);
        }
        removedShuttles.Clear();

        foreach (var shuttle in shuttles.Values)
        {
            shuttle.TickShuttle();
        }
    }

    /// <summary>
    /// Lazy iterator over the live dictionary; adding or removing pieces while a caller is still
    /// enumerating it throws an InvalidOperationException.
    /// </summary>
    public IEnumerable<SSPieceComponent> GetStationPieces()
    {
        foreach (var piece in stationPieces.Values)
        {
            yield return piece;
        }
    }

    /// <summary>
    /// Tests up to five queued pairs per call, oldest first, and drops a pair whose pieces don't
    /// resolve. For each bay pair at about the same height, a ray is cast from bay1 to bay2; any
    /// hit collider other than the two bays' own objects rejects that bay pair, and each clear bay
    /// pair becomes a route under both piece IDs. This method never re-queues a pair, so a rejected
    /// pair stays unconnected.
    /// </summary>
    private void LookForShuttleRoutes()
    {
        for (int i = NumShuttleRouteCheckAttempts;  i > 0 && untestedShuttleRoutes.Count > 0; i--)
        {
            var untestedRoute = untestedShuttleRoutes[0];
            untestedShuttleRoutes.RemoveAt(0);

            var piece1 = untestedRoute.Piece1.GetObject();
            var piece2 = untestedRoute.Piece2.GetObject();
            if (piece1 != null && piece2 != null)
            {
                foreach (var bay1 in piece1.ShuttleBays)
                {
                    foreach (var bay2 in piece2.ShuttleBays)
                    {
                        if (bay1 != null && bay2 != null)
                        {
                            // Example: bays at heights 2.0 and 2.8 are tested, while bays at 2.0
                            // and 3.5 are skipped.
                            if (Mathf.Abs(bay1.transform.position.y - bay2.transform.position.y) <= 1.0f)
                            {
                                var offsetVec = bay2.transform.position - bay1.transform.position;
                                var raycastDist = offsetVec.magnitude;
                                var hits = Physics.RaycastAll(bay1.transform.position, offsetVec.normalized, raycastDist);
                                if (hits != null)
                                {
                                    bool foundObstruction = false;
                                    for (int k = 0; k < hits.Length; k++)
                                    {
                                        if (hits[k].collider != null
                                            && hits[k].collider.gameObject != bay1.gameObject
                                            && hits[k].collider.gameObject != bay2.gameObject)
                                        {
                                            foundObstruction = true;
                                            break;
                                        }
                                    }

                                    if (!foundObstruction)
                                    {
                                        var route = new ShuttleRoute();
                                        route.Bay1 = bay1;
                                        route.Bay2 = bay2;
                                        route.Piece1 = SoftReferenceService.Instance.GetSoftRef(piece1);
                                        route.Piece2 = SoftReferenceService.Instance.GetSoftRef(piece2);

                                        var piece1ID = piece1.GetInstanceID();
                                        var piece2ID = piece2.GetInstanceID();

                                        // Both directions are created so a spawn from either piece
                                        // can find the route, and so RemovePiece can clear the
                                        // partner's entry.
                                        if (false == validShuttleRoutes.ContainsKey(piece1ID))
                                        {
                                            validShuttleRoutes.Add(piece1ID, new Dictionary<int, List<ShuttleRoute>>());
                                        }

                                        if (false == validShuttleRoutes.ContainsKey(piece2ID))
                                        {
                                            validShuttleRoutes.Add(piece2ID, new Dictionary<int, List<ShuttleRoute>>());
                                        }

                                        if (false == validShuttleRoutes[piece1ID].ContainsKey(piece2ID))
                                        {
                                            validShuttleRoutes[piece1ID].Add(piece2ID, new List<ShuttleRoute>());
                                        }

                                        if (false == validShuttleRoutes[piece2ID].ContainsKey(piece1ID))
                                        {
                                            validShuttleRoutes[piece2ID].Add(piece1ID, new List<ShuttleRoute>());
                                        }

                                        validShuttleRoutes[piece1ID][piece2ID].Add(route);
                                        validShuttleRoutes[piece2ID][piece1ID].Add(route);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only queues the shuttle; Update removes and destroys it later.
    /// </summary>
    public void RemoveShuttle(ShuttleObject shuttle)
    {
        removedShuttles.Add(shuttle);
    }

    /// <summary>
    /// Runs one spawn pass at once, with the same hostile, combat-delay and counter checks as the
    /// timed call.
    /// </summary>
    public void SpawnShuttleCheatCommand()
    {
        SpawnShuttle();
    }

    /// <summary>
    /// Scans for living hostiles within 500 units, recording the time and stopping at the first one
    /// found. Once 60 seconds have passed since the last sighting, it makes up to ten tries while
    /// the counter exceeds 1. Each try picks a random bay piece, a random partner by walking that
    /// piece's route dictionary to a random index, and a random route, then spawns a shuttle at
    /// Bay1's StartEndTransform with Bay2 as its end bay.
    /// </summary>
    private void SpawnShuttle()
    {
        if (cachedFactionComponent != null)
        {
            var colliders = Physics.OverlapSphere(transform.position, StopShuttleSpawnHostileRange);
            if (colliders != null)
            {
                foreach (var col in colliders)
                {
                    if (col != null)
                    {
                        var rootTarget = CollisionComponent.GetRootCollisionComponent(col.gameObject);
                        // The station's own object is ignored, and objects without a faction
                        // component never block spawning.
                        if (rootTarget != null && rootTarget.gameObject != gameObject)
                        {
                            var targetDamageComponent = rootTarget.GetComponent<DamageComponent>();
                            if (targetDamageComponent != null && !targetDamageComponent.IsDead())
                            {
                                FactionComponent targetFaction = rootTarget.GetComponent<FactionComponent>();
                                if (targetFaction != null)
                                {
                                    if (FactionService.Instance.GetRelationship(targetFaction.FactionID, cachedFactionComponent.FactionID) == EFactionRelationship.Hostile)
                                    {
                                        nearbyHostilesTimestamp = Time.time;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // This also blocks spawning for the rest of the 60 seconds after an earlier sighting, even
        // when no hostile is in range now.
        if (Time.time - nearbyHostilesTimestamp <= ShuttleReturnAfterCombatDelay)
        {
            return;
        }

        // A try that finds no route, or finds a piece that no longer resolves, uses up an attempt
        // but leaves the counter untouched, so the budget carries over to the next call.
        for (int i = NumShuttleSpawnAttempts; i > 0 && shuttleSpawnCounter > 1.0f && stationPiecesWithShuttleBays.Count > 0; i--)
        {
            var shuttleSpawnPieceIndex = Random.Range(0, stationPiecesWithShuttleBays.Count);
            var piece = stationPiecesWithShuttleBays[shuttleSpawnPieceIndex];
            if (piece != null)
            {
                var pieceID = piece.GetInstanceID();
                if (validShuttleRoutes.ContainsKey(pieceID))
                {
                    // Example: with three partner entries, targetID 2 selects the third key met
                    // during enumeration.
                    var targetID = Random.Range(0, validShuttleRoutes[pieceID].Count);
                    var currentID = 0;
                    List<ShuttleRoute> routeList = null;
                    foreach (var dictEntry in validShuttleRoutes[pieceID])
                    {
                        if (currentID == targetID)
                        {
                            routeList = validShuttleRoutes[pieceID][dictEntry.Key];
                            break;
                        }

                        currentID++;
                    }

                    if (routeList != null && routeList.Count > 0)
                    {
                        var route = routeList[Random.Range(0, routeList.Count)];
                        var validatePiece1 = route.Piece1.GetObject();
                        var validatePiece2 = route.Piece2.GetObject();
                        // Both pieces must still resolve; the bay references stored in the route
                        // are then used directly.
                        if (validatePiece1 != null && validatePiece2 != null)
                        {                            
                            var spawnPosition = route.Bay1.StartEndTransform.position;
                            var targetPos = route.Bay1.transform.position - spawnPosition;
                            targetPos.y = 0;
                            
                            ShuttleObject shuttle = GameManager.Instance.InstantiateScriptableObject(ShuttlePrefab, true) as ShuttleObject;
                            if (shuttle != null)
                            {
                                shuttle.SpaceStation = this;
                                shuttle.Position = spawnPosition;
                                shuttle.StartBay = SoftReferenceService.Instance.GetSoftRef(route.Bay1);
                                shuttle.EndBay = SoftReferenceService.Instance.GetSoftRef(route.Bay2);
                                              
                                shuttles.Add(shuttle.GetInstanceID(), shuttle);
                                // Only a successful spawn spends budget; a counter of 3.4 allows
                                // three spawns in one call, leaving 0.4.
                                shuttleSpawnCounter -= 1.0f;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers a piece. It queues untested pairs with every existing bay piece, gives the piece
    /// the city's faction with this object as instigator, updates and broadcasts server stats, adds
    /// its workforce, parents it, links neighbours, fires OnPieceAdded and, on the server, makes
    /// the piece depend on this network object.
    /// </summary>
    public void AddPiece(SSPieceComponent piece)
    {
        if (piece != null)
        {
            var pieceID = piece.GetInstanceID();
            // A repeated add is logged and ignored, so counts and workforce are not doubled.
            if (stationPieces.ContainsKey(pieceID))
            {
                LogService.LogMessage(ELogChannel.Error, "Adding station piece " + piece.name + " with ID " + pieceID + " that already exists on this station.");
                return;
            }

            if (piece.ShuttleBays.Count > 0)
            {
                // Pairs are queued before the piece joins stationPiecesWithShuttleBays, so it is
                // never paired with itself; a third bay piece queues two pairs.
                foreach (var existingPiece in stationPiecesWithShuttleBays)
                {
                    var untestedRoute = new UntestedShuttleRoute();
                    untestedRoute.Piece1 = SoftReferenceService.Instance.GetSoftRef(piece);
                    untestedRoute.Piece2 = SoftReferenceService.Instance.GetSoftRef(existingPiece);
                    untestedShuttleRoutes.Add(untestedRoute);
                }

                stationPiecesWithShuttleBays.Add(piece);
            }

            stationPieces.Add(pieceID, piece);

            var faction = piece.GetComponent<FactionComponent>();
            if (faction != null)
            {
                faction.SetInstigator(gameObject);
                var cityFaction = GetComponent<FactionComponent>();
                if (cityFaction != null)
                {
                    faction.SetFaction(cityFaction.Faction);
                }
            }

            if (NetworkService.Instance.IsServer)
            {
                // buildings
                Stats.NumberOfBuildings++;
                // Markets and corporate offices are counted separately; any other piece only
                // raises NumberOfBuildings.
                if (piece as SSPieceComponent_Market != null)
                {
                    Stats.MarketCount++;
                }
                else if (piece as SSPieceComponent_CorporateOffice != null)
                {
                    Stats.CorporateOfficeCount++;
                }
                // Clients receive all three counters in the StatsChanged message.
                SendReliableMessageToClients((byte)ENetworkMessageID.StatsChanged);
            }

            TotalWorkforce += piece.Workers;
            UsedWorkforce += piece.WorkerCost;

            piece.transform.parent = transform;
            piece.SetSpaceStation(this);

            LookForNeighbours(piece);

            // notify delegate
            if (OnPieceAdded != null)
            {
                OnPieceAdded.Invoke(piece);
            }            

            if (NetworkService.Instance.IsServer)
            {
                // piece has no guarantee when it will be recycled - prevent this object being recycled before it
                var pieceNetworkComponent = piece.GetComponent<NetworkComponent>();
                var nc = GetComponent<NetworkComponent>();
                if (pieceNetworkComponent != null && nc != null)
                {
                    pieceNetworkComponent.AddRequiredNetworkObject(nc);
                }
            }
        }
    }

    /// <summary>
    /// Links piece with every other piece found within 300 units: each attach-point pair closer
    /// than 2 units marks both points attached and adds each piece to the other's neighbours.
    /// Several close pairs between the same two pieces call AddNeighbour once per pair.
    /// </summary>
    public void LookForNeighbours(SSPieceComponent piece)
    {
        // look for neighbours and setup attach points
        var colliders = Physics.OverlapSphere(piece.transform.position, NearbyStationPieceDistance);
        if (colliders != null)
        {
            foreach (var col in colliders)
            {
                if (col != null)
                {
                    var rootTarget = CollisionComponent.GetRootCollisionComponent(col.gameObject);
                    if (rootTarget != null)
                    {
                        var otherPiece = rootTarget.GetComponent<SSPieceComponent>();
                        if (otherPiece != null && otherPiece != piece)
                        {
                            var thisAttachPoints = piece.GetAttachPoints();
                            var otherAttachPoints = otherPiece.GetAttachPoints();

                            foreach (var thisAttachPoint in thisAttachPoints)
                            {
                                foreach (var otherAttachPoint in otherAttachPoints)
                                {
                                    var distSq = (otherAttachPoint.transform.position - thisAttachPoint.transform.position).sqrMagnitude;
                                    if (distSq < AttachPointConnectionDistanceSq)
                                    {
                                        otherAttachPoint.SetAttached(true);
                                        thisAttachPoint.SetAttached(true);
                                        piece.AddNeighbour(otherPiece);
                                        otherPiece.AddNeighbour(piece);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses AddPiece. It drops the piece from the registry and from both sides of the route
    /// map, lowers server stats and workforce, fires OnPieceRemoved, unlinks attach points still
    /// marked attached within 2 units, clears the piece's neighbours and its network dependency,
    /// and on the server destroys the whole station once no pieces remain.
    /// </summary>
    private void RemovePiece(SSPieceComponent piece)
    {
        if (piece != null)
        {
            var pieceID = piece.GetInstanceID();
            if (stationPieces.ContainsKey(pieceID))
            {
                stationPieces.Remove(pieceID);
            }

            // Each partner's reverse entry is removed before the piece's own entry, so neither
            // half of a symmetric route remains.
            if (validShuttleRoutes.ContainsKey(pieceID))
            {
                var pieceRoutes = validShuttleRoutes[pieceID];
                foreach (var dictEntry in pieceRoutes)
                {
                    validShuttleRoutes[dictEntry.Key].Remove(pieceID);
                }

                validShuttleRoutes.Remove(pieceID);
            }

            if (NetworkService.Instance.IsServer)
            {
                // buildings
                Stats.NumberOfBuildings--;
                if (piece as SSPieceComponent_Market != null)
                {
                    Stats.MarketCount--;
                }
                else if (piece as SSPieceComponent_CorporateOffice != null)
                {
                    Stats.CorporateOfficeCount--;
                }
                SendReliableMessageToClients((byte)ENetworkMessageID.StatsChanged);
            }

            TotalWorkforce -= piece.Workers;
            UsedWorkforce -= piece.WorkerCost;

            if (piece.ShuttleBays.Count > 0)
            {
                stationPiecesWithShuttleBays.Remove(piece);
            }

            // notify delegate
            if (OnPieceRemoved != null)
            {
                OnPieceRemoved.Invoke(piece);
            }

            // look for neighbours and setup attach points
            var colliders = Physics.OverlapSphere(piece.transform.position, NearbyStationPieceDistance);
            if (colliders != null)
            {
                foreach (var col in colliders)
                {
                    if (col != null)
                    {
                        var rootTarget = CollisionComponent.GetRootCollisionComponent(col.gameObject);
                        if (rootTarget != null)
                        {
                            var otherPiece = rootTarget.GetComponent<SSPieceComponent>();
                            if (otherPiece != null && piece != otherPiece)
                            {
                                var thisAttachPoints = piece.GetAttachPoints();
                                var otherAttachPoints = otherPiece.GetAttachPoints();

                                foreach (var thisAttachPoint in thisAttachPoints)
                                {
                                    // Only attach points currently marked attached are considered,
                                    // using the same 2-unit rule as LookForNeighbours.
                                    if (thisAttachPoint.AttachedToNeighbour)
                                    {
                                        foreach (var otherAttachPoint in otherAttachPoints)
                                        {
                                            if (otherAttachPoint.AttachedToNeighbour)
                                            {
                                                var distSq = (otherAttachPoint.transform.position - thisAttachPoint.transform.position).sqrMagnitude;
                                                if (distSq < AttachPointConnectionDistanceSq)
                                                {
                                                    otherAttachPoint.SetAttached(false);
                                                    thisAttachPoint.SetAttached(false);
                                                    otherPiece.RemoveNeighbour(piece);
                                                    piece.RemoveNeighbour(otherPiece);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // remove old stuff
            piece.ClearNeighbours();

            if (NetworkService.Instance.IsServer)
            {
                // remove requirement for station to always be running on server (whether recycled or not)
                var pieceNetworkComponent = piece.GetComponent<NetworkComponent>();
                var nc = GetComponent<NetworkComponent>();
                if (pieceNetworkComponent != null && nc != null)
                {
                    pieceNetworkComponent.RemoveRequiredNetworkObject(nc);
                }

                // Removing the last piece recycles the station itself.
                if (stationPieces.Count <= 0)
                {
                    GameManager.Instance.DestroyOrRecycleObject(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// The recycle and death notifications from a piece both lead to the same removal.
    /// </summary>
    public void OnPieceRecycled(SSPieceComponent piece)
    {
        RemovePiece(piece);
    }

    public void OnPieceDied(SSPieceComponent piece)
    {
        RemovePiece(piece);
    }

    /// <summary>
    /// On the server, a ship with a player controller and a damage component is charged its missing
    /// hull times CostPerRepairPoint, truncated; an undamaged ship, or a player without more
    /// credits than the cost, gets no repair. Other ships are repaired for free. The server then
    /// broadcasts the repair, and the server and each receiving client apply RepairEffectPrefab
    /// through the ship's GameEffectComponent.
    /// </summary>
    public void RepairShip(MovementComponent_Complex_Ship ship)
    {
        if (ship != null)
        {
            if (NetworkService.Instance.IsServer)
            {
                // remove credits
                var playerController = ship.GetComponent<PlayerControllerComponent>();
                if (playerController != null && playerController.Player != null)
                {
                    var damageComponent = ship.GetComponent<DamageComponent>();
                    if (damageComponent != null)
                    {
                        var damageDiff = damageComponent.MaxHull - damageComponent.CurrentHull;
                        if (damageDiff <= 0)
                        {
                            return;
                        }
                        // Example: 40 missing hull at 2.5 credits per point costs 100, which needs
                        // at least 101 credits because the check is strictly greater.
                        int cost = (int)(damageDiff * CostPerRepairPoint);
                        if (playerController.Player.CurrentCredits > cost)
                        {
                            playerController.Player.ModifyCredits(-cost);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // send message to client to repair
                cachedRepairRequestedTarget = ship;
                SendReliableMessageToClients((byte)ENetworkMessageID.RepairShip);
            }

            // apply latest game effect
            var effectComp = ship.GetComponent<GameEffectComponent>();
            if (effectComp != null)
            {
                effectComp.ApplyGameEffect(RepairEffectPrefab);
            }
        }
    }

    /// <summary>
    /// Creates the relationship on first request, so each player has one record per city.
    /// </summary>
    public CityPlayerRelationship GetPlayerRelationship(Player player)
    {
        if (false == playerRelationships.ContainsKey(player))
        {
            playerRelationships.Add(player, new CityPlayerRelationship(this, player));
        }

        return playerRelationships[player];
    }

    /// <summary>
    /// A null relationship sends nothing.
    /// </summary>
    public void OnReputationChanged(CityPlayerRelationship relationship)
    {
        if(relationship != null)
        {
            cachedCityPlayerRelationship = relationship;
            SendReliableMessageToClients((byte)ENetworkMessageID.ReputationChanged);
        }
    }

    /// <summary>
    /// Message IDs are sent as bytes, and member order fixes their values, so server and client
    /// must share it. PieceAdded has no handler in either switch.
    /// </summary>
    private enum ENetworkMessageID : int
    {        
        PieceAdded,
        RepairShip,
        ReputationChanged,
        StatsChanged,
    }

    /// <summary>
    /// Field order here must match ReadNetworkInitializationData: owner ID, name (empty string when
    /// null), logo prefab ID or 0, the relationship count followed by each player's game ID and
    /// relationship data, then the three stat counters.
    /// </summary>
    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        // player
        msg.Write(OwnerPlayerID);
        // logo
        if (StationName != null)
        {
            msg.Write(StationName);
        }
        else
        {
            msg.Write(string.Empty);
        }
        if (Logo != null)
        {
            msg.Write(PrefabRegistryService.Instance.GetPrefabID(Logo.gameObject));
        }
        else
        {
            msg.Write((int)0);
        }
        // reputations
        msg.Write(playerRelationships.Count);
        foreach (var playerRelation in playerRelationships)
        {
            msg.Write(playerRelation.Key.GameID);
            playerRelation.Value.WriteRelationshipData(msg);
        }

        // stats
        Stats.WriteNetworkData(msg);
    }

    /// <summary>
    /// Reads fields in the order written. The owner ID goes through SetPlayerOwner, which also
    /// marks the station player-owned, and the owning player, if known locally, is linked to this
    /// station.
    /// </summary>
    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        // player
        var playerID = msg.ReadUInt32();
        SetPlayerOwner(playerID);
        StationName = msg.ReadString();
        var player = PlayerService.Instance.GetPlayerByID(OwnerPlayerID);
        if (player != null)
        {
            player.SetSpaceStation(this);
        }

        // logo
        var logoID = msg.ReadInt32();
        var logoPrefab = PrefabRegistryService.Instance.GetPrefabByID(logoID) as GameObject;
        if (logoPrefab != null)
        {
            Logo = logoPrefab.GetComponent<CityLogo>();
        }
        else
        {
            LogService.LogMessage(ELogChannel.Error, "Could not find city logo sent from the server with ID " + logoID);
        }

        // reputations
        var numPlayerRelations = msg.ReadInt32();
        // Records for players unknown on this client are skipped over, not added.
        for (int i = 0; i < numPlayerRelations; i++)
        {
            var playerKey = msg.ReadUInt32();
            var keyPlayer = PlayerService.Instance.GetPlayerByID(playerKey);
            if (keyPlayer != null)
            {
                var relation = new CityPlayerRelationship(this, keyPlayer);
                relation.ReadRelationshipData(msg, false);
                playerRelationships.Add(keyPlayer, relation);
            }
            else
            {
                LogService.LogMessage(ELogChannel.Error, "Could not find player with ID " + playerKey + " when loading player-city relationship data from the server.");
                // The relationship's floats are still read past, so the fields after it line up.
                for (int idx = 0; idx < CityPlayerRelationship.CategoryMaxReputations.Length; ++idx)
                {
                    msg.ReadFloat();
                }
            }
        }

        // stats
        Stats.ReadNetworkData(msg);
    }

    /// <summary>
    /// Fills the payload of a server-to-client message from the cached fields; a RepairShip message
    /// carries 0 when the ship or its network component is unavailable.
    /// </summary>
    protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
        switch ((ENetworkMessageID)messageID)
        {            
            case ENetworkMessageID.RepairShip:
                {
                    if (cachedRepairRequestedTarget != null)
                    {
                        var networkComp = cachedRepairRequestedTarget.GetComponent<NetworkComponent>();
                        if (networkComp != null)
                        {
                            msg.Write(networkComp.NetworkID);
                        }
                        else
                        {
                            msg.Write((uint)0);
                        }
                    } else
                    {
                        msg.Write((uint)0);
                    }                    
                }
                break;
            case ENetworkMessageID.ReputationChanged:
                {
                    if (cachedCityPlayerRelationship != null)
                    {
                        msg.Write(cachedCityPlayerRelationship.Player.GameID);
                        cachedCityPlayerRelationship.WriteRelationshipData(msg);
                    }
                }
                break;
            case ENetworkMessageID.StatsChanged:
                Stats.WriteNetworkData(msg);
                break;
        }
    }

    /// <summary>
    /// A received RepairShip runs RepairShip locally, where the server-only charge is skipped and
    /// only the effect is applied. ReputationChanged creates a missing relationship before reading
    /// into it.
    /// </summary>
    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
        switch ((ENetworkMessageID)messageID)
        {           
            case ENetworkMessageID.RepairShip:
                uint networkID = msg.ReadUInt32();
                var networkComp = NetworkService.Instance.GetNetworkObject(networkID);
                if (networkComp != null)
                {
                    RepairShip(networkComp.GetComponent<MovementComponent_Complex_Ship>());
                }
                else
                {
                    LogService.LogMessage(ELogChannel.Error, "Unknown network ID " + networkID + " for object requesting repairs at station " + this.ToString());
                }
                break;
            case ENetworkMessageID.ReputationChanged:
                {
                    var playerID = msg.ReadUInt32();
                    var player = PlayerService.Instance.GetPlayerByID(playerID);
                    if (player != null)
                    {
                        if (!playerRelationships.ContainsKey(player))
                        {
                            playerRelationships.Add(player, new CityPlayerRelationship(this, player));
                        }

                        playerRelationships[player].ReadRelationshipData(msg, true);
                    }
                    else
                    {
                        LogService.LogMessage(ELogChannel.Error, "Got a reputation changed event for an unknown player with ID " + playerID);
                    }
                }
                break;
            case ENetworkMessageID.StatsChanged:
                Stats.ReadNetworkData(msg);
                break;
        }
    }

    /// <summary>
    /// Counters kept on the server and copied to clients; Write and Read use the same order of
    /// three ints.
    /// </summary>
    public struct CityStats
    {
        public int MarketCount;
        public int CorporateOfficeCount;
        public int NumberOfBuildings;

        public void Clear()
        {
            MarketCount = 0;
            CorporateOfficeCount = 0;
            NumberOfBuildings = 0;
        }

        public void WriteNetworkData(NetOutgoingMessage msg)
        {
            msg.Write(MarketCount);
            msg.Write(CorporateOfficeCount);
            msg.Write(NumberOfBuildings);
        }

        public void ReadNetworkData(NetIncomingMessage msg)
        {
            MarketCount = msg.ReadInt32();
            CorporateOfficeCount = msg.ReadInt32();
            NumberOfBuildings = msg.ReadInt32();
        }
    }

    /// <summary>
    /// Reuses the existing save object, overwriting its fields and trimming or growing
    /// StationPieces to the current piece count so entries are reused in place. The logo ID is
    /// written only when a logo exists, and the owner GUID only when the station is player-owned.
    /// </summary>
    public override void SaveData()
    {
        if (SaveComponentData == null)
        {
            SaveComponentData = new SaveComponentData_SSManager();
        }

        var saveData = SaveComponentData as SaveComponentData_SSManager;

        saveData.StationName = StationName;

        if (Logo != null)
        {
            saveData.LogoID = PrefabRegistryService.Instance.GetPrefabID(Logo.gameObject);
        }

        var faction = GetComponent<FactionComponent>();
        if (faction != null)
        {
            saveData.Faction = faction.Faction;
        }

        // player
        if (IsPlayerOwned)
        {            
            var player = PlayerService.Instance.GetPlayerByID(OwnerPlayerID);
            if (player != null)
            {
                saveData.OwnerPlayerGuid = player.PlayerGuid.ToString();
            }
            else
            {
                saveData.OwnerPlayerGuid = null;
                LogService.LogMessage(ELogChannel.Error, "Could not save space station player GUID. Player with ID " + OwnerPlayerID + " not found.");
            }
        }

        // pieces
        if (saveData.StationPieces == null)
        {
            saveData.StationPieces = new List<SaveComponentData_SSManager.SSPieceSaveData>();
        }

        // Example: 7 saved entries and 5 pieces removes entries 5 and 6 before the remaining five
        // are overwritten.
        if (stationPieces.Count < saveData.StationPieces.Count)
        {
            saveData.StationPieces.RemoveRange(stationPieces.Count, saveData.StationPieces.Count - stationPieces.Count);
        }

        int i = 0;
        foreach (var piece in stationPieces.Values)
        {
            if (i >= saveData.StationPieces.Count)
            {
                saveData.StationPieces.Add(new SaveComponentData_SSManager.SSPieceSaveData());
            }
            SaveComponentData_SSManager.SSPieceSaveData savePiece = saveData.StationPieces[i];

            savePiece.PrefabID = PrefabRegistryService.Instance.GetPrefabID(piece.gameObject);
            // Positions are stored in world space, and LoadData instantiates at these positions
            // directly rather than as offsets.
            savePiece.Position = piece.transform.position;
            savePiece.RotationEuler = piece.transform.rotation.eulerAngles;
                        
            var damageComp = piece.GetComponent<DamageComponent>();
            if (damageComp != null)
            {
                savePiece.Hull = damageComp.CurrentHull;
                savePiece.Shields = damageComp.CurrentShields;
            }
            else
            {
                // Pieces without a damage component save zero hull and shields.
                savePiece.Hull = 0;
                savePiece.Shields = 0;
            }

            i++;
        }

        // reputation
        if (saveData.PlayerReputations == null)
        {
            saveData.PlayerReputations = new List<SaveComponentData_SSManager.PlayerReputationSaveData>();
        }

        i = 0;
        // Entries are filled in dictionary enumeration order, one per relationship.
        foreach (var playerRep in playerRelationships)
        {
            if (i >= saveData.PlayerReputations.Count)
            {
                saveData.PlayerReputations.Add(new SaveComponentData_SSManager.PlayerReputationSaveData());
            }
            SaveComponentData_SSManager.PlayerReputationSaveData savePlayers = saveData.PlayerReputations[i];

            savePlayers.PlayerGuid = playerRep.Key.PlayerGuid.ToString();
            playerRep.Value.SaveData(savePlayers);
            
            i++;
        }
    }

    /// <summary>
    /// Restores name, logo and faction, then ownership from the saved GUID, which replaces the
    /// faction with the owning player's and links that player to this station. Pieces are rebuilt
    /// in saved order: each is instantiated at its world position, parented, sent Init, given its
    /// saved hull and shields, registered with AddPiece and sent PostInit. Reputations are rebuilt
    /// for players found by GUID; unknown ones are logged and skipped.
    /// </summary>
    public override void LoadData()
    {
        var loadedData = SaveComponentData as SaveComponentData_SSManager;
        if (loadedData != null)
        {
            StationName = loadedData.StationName;

            // logo
            var logoPrefab = PrefabRegistryService.Instance.GetPrefabByID(loadedData.LogoID) as GameObject;
            if (logoPrefab != null)
            {
                Logo = logoPrefab.GetComponent<CityLogo>();
            }
            else
            {
                LogService.LogMessage(ELogChannel.Error, "Couldn't load city log with ID " + loadedData.LogoID + " when loading station " + StationName);
            }            

            // faction
            var faction = GetComponent<FactionComponent>();
            if (faction != null)
            {
                faction.SetFaction(loadedData.Faction);
            }

            // player
            string ownerPlayerGuidString = loadedData.OwnerPlayerGuid;
            // A missing or empty GUID means a neutral station, and IsPlayerOwned keeps its current
            // value.
            if (ownerPlayerGuidString != null && !string.IsNullOrEmpty(ownerPlayerGuidString))
            {
                var ownerPlayerGuid = new System.Guid(ownerPlayerGuidString);
                var player = PlayerService.Instance.GetPlayerByGuid(ownerPlayerGuid);
                if (player != null)
                {
                    IsPlayerOwned = true;
                    OwnerPlayerID = player.GameID;
                    if (faction != null)
                    {                        
                        faction.SetFaction(player.Faction.ToString());
                    }
                    player.SetSpaceStation(this);
                }
                else
                {
                    LogService.LogMessage(ELogChannel.Error, "Could not find player with specified Guid " + ownerPlayerGuid.ToString() + " when loading space station " + StationName);
                }
            }

            // pieces
            if (loadedData.StationPieces != null)
            {
                foreach (var piece in loadedData.StationPieces)
                {
                    var prefab = PrefabRegistryService.Instance.GetPrefabByID(piece.PrefabID) as GameObject;
                    if (prefab != null)
                    {
                        var go = GameManager.Instance.InstantiateGameObject(prefab, piece.Position, Quaternion.Euler(piece.RotationEuler), false);
                        if (go != null)
                        {                            
                            go.transform.parent = transform;
                            go.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
                            var pieceDamage = go.GetComponent<DamageComponent>();
                            // The damage component's save data is replaced and loaded before
                            // AddPiece and PostInit, so the piece starts at its saved hull and
                            // shields.
                            if (pieceDamage != null) { pieceDamage.SaveComponentData = new SaveComponentData_Damage { Hull = piece.Hull, Shields = piece.Shields }; pieceDamage.LoadData(); }
                            var spComp = go.GetComponent<SSPieceComponent>();
                            if (spComp != null)
                            {
                                AddPiece(spComp);
                            }
                            go.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    else
                    {
                        LogService.LogMessage(ELogChannel.Error, "Could not find prefab with ID " + piece.PrefabID + " while loading space station " + StationName);
                    }
                }
            }

            // reputation
            if (loadedData.PlayerReputations != null)
            {
                foreach (var playerRep in loadedData.PlayerReputations)
                {
                    var player = PlayerService.Instance.GetPlayerByGuid(new System.Guid(playerRep.PlayerGuid));
                    if (player != null)
                    {
                        playerRelationships.Add(player, new CityPlayerRelationship(this, player));
                        playerRelationships[player].LoadData(playerRep);
                    }
                    else
                    {
                        LogService.LogMessage(ELogChannel.Error, "Invalid player with Guid " + playerRep.PlayerGuid + " while loading city reputation data.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Editor hooks; their bodies are empty, so calls to them return immediately.
    /// </summary>
    public void OnEditorPopulateData()
    {
    }

	public void OnEditorInstantiateFromData()
	{        
	}

    public void OnEditorMoveTargetToDestination()
    {
    }
}
