/*
 * Runs the server side of a Lidgren network session. It opens a server on the configured port,
 * answers discovery and approval requests, turns each connected client into a player, and keeps
 * each client informed about the networked game objects relevant to its player. Objects reported
 * as spawned or removed are queued and handled on the next Update. Update also drops objects that
 * stopped being relevant, reads incoming messages and respawns killed players after a delay.
 * FixedUpdate sends initialization data for objects a player doesn't know yet, and updates for
 * known ones when the object asks for them.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using System;

public class NetworkServiceServer
{
    public NetServer NetServer { get; private set; }

    /// <summary>
    /// Components registered since the last Update; Update sends their initialization data to every
    /// active player that finds them relevant, then clears the list.
    /// </summary>
    List<NetworkComponent> NewlySpawnedNetworkObjects;
    /// <summary>
    /// Components queued for removal; Update sends destruction messages to players that know them,
    /// clears their network ID and destroys or recycles the object, then clears the list.
    /// </summary>
    List<NetworkComponent> RemovedNetworkObjects;

    //our big id number that we use to give all networked objects an ID.
    static uint NetworkIDTracker;

    //the respawn timers.
    List<PlayerRespawnTimer> playerRespawnTimers;

    /// <summary>
    /// Builds and starts the server at once, so NetworkService.Instance must already exist for its
    /// PortNumber to be read.
    /// </summary>
    public NetworkServiceServer()
    {
        //this is initialized every time: 
        NewlySpawnedNetworkObjects = new List<NetworkComponent>();
        RemovedNetworkObjects = new List<NetworkComponent>();

        // Lidgren only connects peers whose configuration uses the same application identifier, so
        // clients must be built with this one too.
        NetPeerConfiguration config = new NetPeerConfiguration("Thor");

        //we want to enable these messages for discovery and connection approval.
        config.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
        config.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
        config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);

        // With ConnectionApproval enabled, each incoming connect first arrives as an approval
        // message that ReadMessages must approve or deny.
        config.AcceptIncomingConnections = true;
        config.Port = NetworkService.Instance.PortNumber;

        NetServer = new NetServer(config);
        // From here the server is listening, before Update has ever run.
        NetServer.Start();

        playerRespawnTimers = new List<PlayerRespawnTimer>();
    }

    /// <summary>
    /// Drains every message Lidgren has queued since the last call and dispatches it by type;
    /// message types not listed below are ignored.
    /// </summary>
    void ReadMessages()
    {
        NetIncomingMessage message;
        while ((message = NetServer.ReadMessage()) != null)
        {
            switch (message.MessageType)
            {
                //we got a discovery request, send a response:
                case NetIncomingMessageType.DiscoveryRequest: {
                    //send back a response:
                    LogService.LogMessage(ELogChannel.General, "Server got a discovery request from " + message.SenderEndPoint);
                    // No payload message is supplied; the reply goes straight to the requesting
                    // endpoint.
                    NetServer.SendDiscoveryResponse(null, message.SenderEndPoint);
                    break; 
                }

                case NetIncomingMessageType.ConnectionApproval: {
                    LogService.LogMessage(ELogChannel.General, "Server got a connectino approval message from " + message.SenderEndPoint);
                    // A connection is approved whenever it carries any hail message; the contents
                    // are not checked here but are parsed as a PlayerProfile once the connection
                    // reaches Connected.
                    if (message.SenderConnection.RemoteHailMessage != null)
                    {
                        message.SenderConnection.Approve();
                    }
                    else
                    {
                        message.SenderConnection.Deny("Invalid hail message.");
                    }
                    break;
                }

                case NetIncomingMessageType.VerboseDebugMessage: {
                    LogService.LogMessage(ELogChannel.General, message.ReadString());
                    break;
                }
                case NetIncomingMessageType.DebugMessage: {
                    LogService.LogMessage(ELogChannel.General, message.ReadString());
                    break;
                }
                case NetIncomingMessageType.WarningMessage:
                    LogService.LogMessage(ELogChannel.Warning, message.ReadString());
                    break;
                case NetIncomingMessageType.ErrorMessage:
                    LogService.LogMessage(ELogChannel.Error, message.ReadString());
                    break;
                case NetIncomingMessageType.StatusChanged: {
                    // A status-change message carries the new status as a single byte.
                    NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();
                    LogService.LogMessage(ELogChannel.General, "Server got a status changed from : " + message.SenderEndPoint + " with status: " + status);
                    switch (status)
                    {
                        //they authenticated, they're in:
                        case NetConnectionStatus.Connected:
                        {
                            //read the profile from the hail message, and activate the player with it.
                            PlayerProfile profile = new PlayerProfile();
                            // The hail message approved earlier holds the client's saved profile,
                            // including the GUIDs used to activate the player.
                            profile.ReadProfileData(message.SenderConnection.RemoteHailMessage);
                            Guid profileGuid = new Guid(profile.ProfileGuid);
                            Guid factionGuid = new Guid(profile.FactionGuid);
                            Player player = PlayerService.Instance.ActivatePlayer(profileGuid, factionGuid);
                            // Breaking here leaves the connection without a Tag, so later player
                            // messages from it are logged as invalid and its disconnect as
                            // unknown.
                            if (!player)
                            {
                                LogService.LogMessage(ELogChannel.Error, "Failed to activate player with ID: " + profileGuid.ToString());
                                break;
                            }
                            player.PlayerName = profile.ProfileName;
                            player.Profile = profile;
                            player.SetCredits(profile.Credits);
                            // The Tag is how the Disconnected branch and ReadDataMessage find this
                            // player from its connection.
                            message.SenderConnection.Tag = player;
                            player.SetClientNetConnection(message.SenderConnection);

                            // Reply layout: message type byte, this player's GameID, the
                            // active-player count followed by that many (faction string, player
                            // init data) entries, then the same for inactive players.
                            NetOutgoingMessage response = NetServer.CreateMessage();
                            response.Write((byte)ENetworkGameMessageType.ServerGameWorldInfo);
                            response.Write(player.GameID);

                            //the other active players:
                            int count = 0;
                            // Counting needs its own pass because the count must precede the
                            // entries; both passes use the same filter, so the count matches the
                            // entries. Example: active players A, B and the joining C give count
                            // 2, then A's and B's entries.
                            foreach (Player p in PlayerService.Instance.GetActivePlayers())
                            {
                                if (p && p != player)
                                {
                                    count++;
                                }
                            }
                            response.Write(count);
                            foreach(Player p in PlayerService.Instance.GetActivePlayers())
                            {
                                if(p && p != player)
                                {
                                    response.Write(p.Faction.ToString());
                                    p.WriteNetworkInitializationData(response);
                                }
                            }

                            //the inactive players:
                            count = 0;
                            // Same two-pass layout for the inactive players, again leaving out the
                            // joining player.
                            foreach (Player p in PlayerService.Instance.GetInactivePlayers())
                            {
                                if (p && p != player)
                                {
                                    count++;
                                }
                            }
                            response.Write(count);
                            foreach (Player p in PlayerService.Instance.GetInactivePlayers())
                            {
                                if (p && p != player)
                                {
                                    response.Write(p.Faction.ToString());
                                    p.WriteNetworkInitializationData(response);
                                }
                            }
                            // Reliable ordered delivery on this channel makes the world info
                            // arrive before the object initialization messages later sent on the
                            // same channel.
                            NetServer.SendMessage(response, message.SenderConnection, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
                            break;
                        }
                        case NetConnectionStatus.Disconnected:
                        {
                            // Null when activation failed on connect, since the Tag is then never
                            // set.
                            Player player = message.SenderConnection.Tag as Player;
                            if (!player)
                            {
                                LogService.LogMessage(ELogChannel.Error, "Unknown player disconnecting " + message.SenderEndPoint.ToString());
                                break;
                            }
                            // The ship is detached from the player before it is destroyed or
                            // recycled.
                            if (player.Controlled)
                            {
                                GameObject controlled = player.Controlled.gameObject;
                                player.SetControlled(null);
                                GameManager.Instance.DestroyOrRecycleObject(controlled);
                            }
                            player.OnDisconnected();
                            // Once the player is inactive, any pending respawn timer for it is
                            // dropped in Update without spawning.
                            PlayerService.Instance.DeactivatePlayer(player.PlayerGuid);
                            break;
                        }
                    }
                    break;
                }

                //got a data message:
                case NetIncomingMessageType.Data: {
                    ReadDataMessage(message);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// The first byte is an ENetworkGameMessageType; the rest of the layout depends on it. Unknown
    /// types are ignored and the remaining bytes are left unread.
    /// </summary>
    void ReadDataMessage(NetIncomingMessage msg)
    {
        if(msg == null) { return; }

        switch ((ENetworkGameMessageType)msg.ReadByte())
        {
            // Sent by the client after it has handled ServerGameWorldInfo; the server then spawns
            // its avatar and announces it to everyone else.
            case ENetworkGameMessageType.ClientGameWorldReady: {
                Player playerClient = msg.SenderConnection.Tag as Player;
                if (playerClient == null)
                {
                    LogService.LogMessage(ELogChannel.Error, "Invalid player for connection at: " + msg.SenderEndPoint.ToString());
                    break;
                }
                // The profile is required because a first-time spawn fills the ship's inventory
                // from Profile.InventoryData.
                if (playerClient.Profile == null)
                {
                    LogService.LogMessage(ELogChannel.Error, "Invalid player profile for connection at: " + msg.SenderEndPoint.ToString());
                    break;
                }

                // The owner receives its ship's initialization data from inside SpawnPlayerAvatar.
                SpawnPlayerAvatar(playerClient, true);

                //tell everybody else about the new player:
                NetOutgoingMessage joined = NetServer.CreateMessage();
                joined.Write((byte)ENetworkGameMessageType.ServerPlayerJoined);
                joined.Write(playerClient.Faction.ToString());
                playerClient.WriteNetworkInitializationData(joined);

                // The connection list is copied so the sender can be removed; if nobody else is
                // connected, no message is sent.
                List<NetConnection> others = new List<NetConnection>(NetServer.Connections);
                others.Remove(msg.SenderConnection);
                if (others.Count > 0)
                {
                    NetServer.SendMessage(joined, others, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
                }
                break;
            }
            case ENetworkGameMessageType.ClientGameComponentReliableMessage: {
                // Layout after the type byte: network ID, type ID of the target GameComponent, a
                // message-kind byte, then that component's own payload.
                uint networkID = msg.ReadUInt32();
                NetworkComponent component = NetworkService.Instance.GetNetworkObject(networkID);
                if (component == null)
                {
                    LogService.LogMessage(ELogChannel.Warning, "Got a game component message from the client for an unknown object with ID: " + networkID);
                    break;
                }

                int typeID = msg.ReadInt32();
                // Only the first GameComponent on the object whose type maps to typeID reads the
                // message; if none matches, the message is dropped without a log.
                foreach (GameComponent gameComponent in component.gameObject.GetComponents<GameComponent>())
                {
                    if (gameComponent != null && TypeIDService.Instance.GetIDFromType(gameComponent.GetType()) == typeID)
                    {
                        // The kind byte is read here, after both IDs, so it must sit right before
                        // the component's payload.
                        gameComponent.ReadReliableMessageFromClientData(msg, msg.ReadByte());
                        break;
                    }
                }
                break;
            }
            case ENetworkGameMessageType.ClientPlayerReliableMessage: {
                Player playerClient = msg.SenderConnection.Tag as Player;
                if(playerClient == null)
                {
                    LogService.LogMessage(ELogChannel.Error, "Invalid player for connection at: " + msg.SenderEndPoint.ToString());
                    break;
                }

                // Layout after the type byte: a kind byte, then the player's own payload.
                playerClient.ReadReliableMessageFromClientData(msg, msg.ReadByte());
                break;
            }
        }
    }

    //NOTE: these objects aren't initialized, they will be on the next update.
    public void OnNetworkObjectAdded(NetworkComponent component)
    {
        // Unity's bool test rejects null or destroyed components, and Contains stops a component
        // being queued twice before the next Update.
        if(component && !NewlySpawnedNetworkObjects.Contains(component))
        {
            NewlySpawnedNetworkObjects.Add(component);
        }
    }
    public void RemoveNetworkObject(NetworkComponent component)
    {
        // Only queues the component; the destroy happens in Update, after destruction messages
        // have been sent.
        if (component && !RemovedNetworkObjects.Contains(component))
        {
            RemovedNetworkObjects.Add(component);
        }
    }

    /// <summary>
    /// Called per active player each FixedUpdate. Unknown relevant objects get full initialization
    /// data, which marks them known; known ones get an update only when ShouldSendPlayerUpdate
    /// agrees.
    /// </summary>
    void UpdatePlayerWorldState(Player player)
    {
        if(!player) { return; }

        foreach (GameObject obj in player.GetRelevantGameObjects())
        {
            if(obj == null) { continue; }

            NetworkComponent netComponent = obj.GetComponent<NetworkComponent>();
            if(netComponent == null) { continue; }
            if(player.IsKnown(netComponent))
            {
                if(netComponent.ShouldSendPlayerUpdate(player))
                {
                    SendGameObjectUpdateData(player, netComponent);
                }
            }
            else
            {
                SendGameObjectInitializationData(player, netComponent);
            }
        }
    }

    /// <summary>
    /// Sends required objects first, depth-first, so over the ordered channel the client gets them
    /// before the object that needs them. Example: if A requires B and B requires C, the order is
    /// C, B, A.
    /// </summary>
    void SendGameObjectInitializationData(Player player, NetworkComponent component)
    {
        if (!player || player.ClientNetConnection == null || component == null || component.gameObject == null) { return; }

        //figure out the dependancies:
        foreach (uint id in component.GetRequiredNetworkObjects())
        {
            NetworkComponent dependantComponent = NetworkService.Instance.GetNetworkObject(id);
            if (dependantComponent == null) { continue; }

            SendGameObjectInitializationData(player, dependantComponent);
        }

        // Checked after the dependencies, so an object already sent as someone's dependency isn't
        // sent again.
        if (player.IsKnown(component)) { return; }

        // Marked known before sending, so later FixedUpdates send update data for it instead.
        player.SetIsKnown(component, true);

        NetOutgoingMessage response = NetServer.CreateMessage();
        response.Write((byte)ENetworkGameMessageType.ServerGameObjectInitializationData);
        // Layout: type byte, prefab ID, network ID, then each GameComponent's init data in
        // GetComponents order, which the client must read in the same order.
        response.Write(PrefabRegistryService.Instance.GetPrefabID(component.gameObject));
        response.Write(component.NetworkID);

        foreach (GameComponent gameComponent in component.gameObject.GetComponents<GameComponent>())
        {
            if (gameComponent == null) { continue; }
            gameComponent.WriteNetworkInitializationData(response);
            gameComponent.LastTimeNetworkUpdateSent = Time.time;
        }

        NetServer.SendMessage(response, player.ClientNetConnection, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
        component.OnPlayerUpdateSent(player);
    }
    void SendGameObjectDestroyedMessage(Player player, NetworkComponent component)
    {
        // Clearing the known flag makes the object be initialized again if it becomes relevant to
        // this player later.
        if (player && player.ClientNetConnection != null && component != null && component.gameObject != null)
        {
            player.SetIsKnown(component, false);
            NetOutgoingMessage response = NetServer.CreateMessage();
            response.Write((byte)ENetworkGameMessageType.ServerGameObjectDestructionMessage);
            response.Write(component.NetworkID);
            NetServer.SendMessage(response, player.ClientNetConnection, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
        }
    }

    void SendGameObjectUpdateData(Player player, NetworkComponent component)
    {
        if (!player || player.ClientNetConnection == null || component == null || component.gameObject == null) { return; }

        NetOutgoingMessage response = NetServer.CreateMessage();
        response.Write((byte)ENetworkGameMessageType.ServerGameObjectUpdateData);
        response.Write(component.NetworkID);
        // Same component order as the initialization data, so the client can match each
        // component's update.
        foreach(GameComponent gameComponent in component.gameObject.GetComponents<GameComponent>())
        {
            if (gameComponent == null) { continue; }
            gameComponent.WriteNetworkUpdateData(response);
            gameComponent.LastTimeNetworkUpdateSent = Time.time;
        }

        // Unreliable sequenced delivery may lose updates, and an older one arriving after a newer
        // one is dropped, so only the latest state counts.
        NetServer.SendMessage(response, player.ClientNetConnection, NetDeliveryMethod.UnreliableSequenced, 1);
        component.OnPlayerUpdateSent(player);
    }

    #region Player Avatars:
    /// <summary>
    /// Instantiates the world's player prefab at the player's start position, links its controller,
    /// hooks OnPlayerKilled to its death event, then sends Init and PostInit in that order. Returns
    /// null if instantiation fails.
    /// </summary>
    public GameObject SpawnPlayerAvatar(Player player, bool firstTimeSpawned)
    {
        GameObject playerShip = GameManager.Instance.InstantiateGameObject(GameWorldService.Instance.WorldData.PlayerPrefab, GameWorldService.Instance.GetPlayerStartPosition(player), Quaternion.identity, false);
        if (playerShip != null)
        {
            playerShip.name = GameWorldService.Instance.WorldData.PlayerPrefab.name;
            PlayerControllerComponent control = playerShip.GetComponent<PlayerControllerComponent>();
            if(control != null)
            {
                control.SetPlayer(player);
            }

            DamageComponent damage = playerShip.GetComponent<DamageComponent>();
            if(damage)
            {
                damage.OnDeath += OnPlayerKilled;
            }

            // DontRequireReceiver lets components without these methods skip them without an
            // error.
            playerShip.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
            playerShip.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);

            // Only the first spawn loads saved inventory, so respawns don't add the saved items
            // again.
            if (firstTimeSpawned)
            {
                InventoryComponent inventory = playerShip.GetComponent<InventoryComponent>();
                if (inventory != null)
                {
                    //fill the inventory from the player's saved profile:
                    foreach (InventoryItemSaveData item in player.Profile.InventoryData)
                    {
                        inventory.AddInventoryItem(item.PrefabID, item.Count, false);
                    }
                }
            }

            // The owner learns about its new ship at once; if the ship has no NetworkComponent,
            // the null is ignored by the guard.
            SendGameObjectInitializationData(player, playerShip.GetComponent<NetworkComponent>());
        }
        return playerShip;
    }

    /// <summary>
    /// Replaces the player's current ship with an instance of shipPrefab at the same spot. With a
    /// null prefab nothing changes after the check. The old ship is destroyed only after the new
    /// one exists and its data has been sent.
    /// </summary>
    public void ChangePlayerShip(Player player, ShipComponent shipPrefab)
    {
        PlayerControllerComponent oldControlled = player.Controlled;
        if (!oldControlled)
        {
            LogService.LogMessage(ELogChannel.Error, "Attempting to change the player ship when player " + player.PlayerName + " doesn't have a ship.");
            return;
        }

        DamageComponent damage = oldControlled.GetComponent<DamageComponent>();
        if (damage && shipPrefab != null)
        {
            // The old ship is flagged Invincible only when a replacement is actually being made.
            damage.Invincible = true;
        }

        if (shipPrefab != null)
        {
            Vector3 position = player.Controlled.transform.position;
            // The height is flattened. Example: an old ship at (10, 3, -5) puts the new one at
            // (10, 0, -5).
            position.y = 0;

            GameObject newShip = GameManager.Instance.InstantiateGameObject(shipPrefab.gameObject, position, Quaternion.identity, false);
            if (newShip != null)
            {
                PlayerControllerComponent control = newShip.GetComponent<PlayerControllerComponent>();
                if (control != null)
                {
                    control.SetPlayer(player);
                }

                DamageComponent newDamage = newShip.GetComponent<DamageComponent>();
                if (newDamage)
                {
                    newDamage.OnDeath += OnPlayerKilled;
                }

                newShip.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
                newShip.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);

                SendGameObjectInitializationData(player, newShip.GetComponent<NetworkComponent>());

                if (oldControlled)
                {
                    GameManager.Instance.DestroyOrRecycleObject(oldControlled.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Runs when an avatar's DamageComponent reports a death. It queues a respawn timer stamped
    /// with the current time, which Update acts on after PlayerRespawnDelay.
    /// </summary>
    void OnPlayerKilled(DamageComponent damageComponent, bool spawnedDead)
    {
        if (damageComponent && damageComponent.gameObject)
        {
            PlayerControllerComponent controller = damageComponent.gameObject.GetComponent<PlayerControllerComponent>();
            if (controller != null && controller.Player != null)
            {
                //let's spawn a manual timer for this player:
                PlayerRespawnTimer timer = new PlayerRespawnTimer();
                timer.Player = controller.Player;
                timer.TimeDied = Time.time;
                playerRespawnTimers.Add(timer);

                //analytics event:
                if(controller.Player.IsLocalPlayer)
                {
                    GA.API.Design.NewEvent("Played Died", controller.transform.position.x, controller.transform.position.y, controller.transform.position.z);
                }
            }
        }
    }
    /// <summary>
    /// Pairs a player with the Time.time of its death until Update handles the respawn.
    /// </summary>
    class PlayerRespawnTimer
    {
        public Player Player;
        public float TimeDied;
    }

    #endregion

    /// <summary>
    /// Pre-increment makes the first ID 1, so 0 is not handed out unless the counter wraps. The
    /// counter is static, so it is shared by all server instances and is never reset.
    /// </summary>
    public uint GenerateNetworkID()
    {
        return ++NetworkIDTracker;
    }

    public void Shutdown()
    {
        // Connected clients get this reason. With NetServer null afterwards, Update and
        // FixedUpdate must not be called again.
        NetServer.Shutdown("Server shutting down.");
        NetServer = null;
    }

    /// <summary>
    /// Order each frame: queued spawns, queued removals, known objects that are no longer relevant,
    /// incoming messages, then respawns. An object added and removed in the same frame is
    /// initialized and then destroyed for its players.
    /// </summary>
    public void Update()
    {
        //build any new networked objects:
        foreach (NetworkComponent component in NewlySpawnedNetworkObjects)
        {
            if(component == null) { continue; }
            foreach(Player player in PlayerService.Instance.GetActivePlayers())
            {
                if (player == null) { continue; }
                // Players for whom the object isn't relevant yet get it later through
                // UpdatePlayerWorldState.
                if(player.IsRelevant(component.gameObject))
                {
                    SendGameObjectInitializationData(player, component);
                }
            }
        }
        NewlySpawnedNetworkObjects.Clear();

        //destroy any things that were removed:
        for (int i = 0; i < RemovedNetworkObjects.Count; i++)
        {
            NetworkComponent component = RemovedNetworkObjects[i];
            if(component == null) { continue; }

            foreach (Player player in PlayerService.Instance.GetActivePlayers())
            {
                if (player == null) { continue; }
                if (player.IsKnown(component))
                {
                    SendGameObjectDestroyedMessage(player, component);
                }
            }

            // The ID is cleared only after the destruction messages, since they write
            // component.NetworkID.
            component.ClearNetworkID();
            GameManager.Instance.DestroyOrRecycleObject(component.gameObject);
        }
        RemovedNetworkObjects.Clear();

        foreach (Player player in PlayerService.Instance.GetActivePlayers())
        {
            // Each destruction message clears the known flag; the list is then cleared so these
            // objects aren't reported again.
            foreach (NetworkComponent noLongerRelevant in player.GetKnownObjectsNoLongerRelevant())
            {
                if (noLongerRelevant == null) { continue; }
                SendGameObjectDestroyedMessage(player, noLongerRelevant);
            }
            player.ClearKnownObjectsNoLongerRelevant();
        } 

        //read messages:
        ReadMessages();

        //check if people should respawn:
        for (int i = playerRespawnTimers.Count - 1; i >= 0; i--)
        {
            // Walks backward so RemoveAt doesn't skip entries. Example: a player who died at 10
            // with a delay of 5 respawns on the first Update after Time.time passes 15; the timer
            // is removed even when the player has left, and then nothing spawns.
            PlayerRespawnTimer item = playerRespawnTimers[i];
            if (item != null && Time.time - item.TimeDied > GameWorldService.Instance.PlayerRespawnDelay)
            {
                //check if the player is still playing:
                if (PlayerService.Instance.IsPlayerActive(item.Player))
                {
                    SpawnPlayerAvatar(item.Player, false);
                }
                playerRespawnTimers.RemoveAt(i);
            }
        }


    }

    /// <summary>
    /// Sends each active player's object initialization and updates at the physics rate.
    /// </summary>
    public void FixedUpdate()
    {
        //handle individual player state:
        foreach (Player player in PlayerService.Instance.GetActivePlayers())
        {
            UpdatePlayerWorldState(player);
        }
    }
}
