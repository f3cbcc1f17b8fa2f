/*
 * Runs the client side of a Lidgren network session. The constructor starts a NetClient and sends
 * a discovery request to the given address on the port from NetworkService. Update must be called
 * each frame to drain incoming messages. A discovery response leads to a connect request carrying
 * the loaded profile, status changes are only logged, and data messages go to ReadDataMessage.
 * ReadDataMessage reads a leading type byte and then the fields in the exact order the server
 * wrote them, passing them to players, game services, replicated objects, their components and
 * special actions. Most handlers do nothing when NetworkService reports that this process is the
 * server. After Shutdown sets NetClient to null, a further Update call would throw.
 */
using System;
using UnityEngine;
using Lidgren.Network;

public class NetworkServiceClient 
{
	public NetworkServiceClient(string ipAddress)
    {
        // Setup the configuration for the client
        NetPeerConfiguration config = new NetPeerConfiguration("Thor");
        // Lidgren only lets peers with the same application identifier talk to each other.
        // Discovery responses are off by default, so without enabling them Update would never see
        // the reply to the discovery request sent below.
        config.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);

        // Create the client
        NetClient = new NetClient(config);

        // Start up the client
        NetClient.Start();

        // This sends an unconnected discovery request rather than connecting. The connection is
        // only attempted once Update receives the server's DiscoveryResponse.
        NetClient.DiscoverKnownPeer(ipAddress, NetworkService.Instance.PortNumber);
    }

    /// <summary>
    /// Assigned once in the constructor and set to null by Shutdown.
    /// </summary>
    public NetClient NetClient { get; private set; }

	public void Shutdown()
	{
        // This should clean shutdown.
        NetClient.Shutdown("Client disconnecting.");
        // Once this is null, any later call to Update, Shutdown or ReadDataMessage's send path
        // dereferences null and throws.
        NetClient = null;
	}

	public void FixedUpdate()
	{

	}

	public void Update()
	{
        // Handle incoming messages or connection requests from the server
        NetIncomingMessage msg;
        // ReadMessage returns null when the queue is empty, so each call handles every message
        // received since the previous call. Message types not tested below are read and ignored.
        while ((msg = NetClient.ReadMessage()) != null)
        {
            if (msg.MessageType == NetIncomingMessageType.DiscoveryResponse)
            {
                LogService.LogMessage(ELogChannel.General, "Client got a discovery response from server: " + msg.SenderEndPoint);

                var outMsg = NetClient.CreateMessage();

                // A connect request needs both a local player and a loaded profile. If either is
                // missing, the response is logged and skipped with no connection attempt, and only
                // another discovery response would lead to one.
                if (PlayerService.Instance.LocalPlayer == null)
                {
                    LogService.LogMessage(ELogChannel.Error, "Client trying to connect to a server without a local player.");
                    continue;
                }

                if (PlayerService.Instance.LoadedProfile == null)
                {
                    LogService.LogMessage(ELogChannel.Error, "Client trying to connect to a server without a loaded profile.");
                    continue;
                }

                // The profile data goes into the hail message that travels with the connection
                // request to the responding server's endpoint.
                PlayerService.Instance.LoadedProfile.WriteProfileData(outMsg);
                NetClient.Connect(msg.SenderEndPoint, outMsg);
            }
            else if (msg.MessageType == NetIncomingMessageType.StatusChanged)
            {
                // In a Lidgren StatusChanged message the first byte holds the new
                // NetConnectionStatus. The status is logged here, and the switch below takes no
                // action for any value.
                NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();
                LogService.LogMessage(ELogChannel.General, "Client got a status changed message from the server : " + status);

                switch (status)
                {
                    case NetConnectionStatus.Connected:
                        break;
                }
            }
            else if (msg.MessageType == NetIncomingMessageType.Data)
            {
                ReadDataMessage(msg);
            }
        }
	}

    /// <summary>
    /// Every read advances the message's position, so each case must read its fields in the same
    /// order and with the same types the server used to write them. A type code with no matching
    /// case reads nothing further.
    /// </summary>
    void ReadDataMessage(NetIncomingMessage msg)
    {
        if (msg == null)
        {
            return;
        }

        // The type code is a single byte, so at most 256 distinct game message types can be sent.
        ENetworkGameMessageType messageCode = (ENetworkGameMessageType)msg.ReadByte();

        switch (messageCode)
        {
            case ENetworkGameMessageType.ServerGameWorldInfo:
                {
                    // Only a pure client loads the world from this message. The
                    // ClientGameWorldReady reply below is sent in both cases, so the server is
                    // told the client is ready even when this process is also the server.
                    if (NetworkService.Instance.IsServer == false)
                    {
                        // First set our game player ID
                        if (PlayerService.Instance.LocalPlayer == null)
                        {
                            LogService.LogMessage(ELogChannel.Error, "Client trying to set up game world without a valid local player.");
                            break;
                        }
                        
                        // The layout is the local player's game ID as a uint32, then the
                        // active-player count and entries, then the inactive-player count and
                        // entries. Each entry is a faction Guid string followed by that player's
                        // initialization data.
                        PlayerService.Instance.LocalPlayer.SetGameID(msg.ReadUInt32());

                        // Now load all the other players
						int numOfPlayers = msg.ReadInt32();

                        for (int i = 0; i < numOfPlayers; i++)
                        {
                            // The player Guid is generated locally, and only the faction Guid
                            // comes from the server. new Guid throws FormatException if the string
                            // is not a valid Guid.
                            Guid factionGuid = new Guid(msg.ReadString());

                            // Instantiate a new player with net init data
                            Player player = PlayerService.Instance.ActivatePlayer(Guid.NewGuid(), factionGuid);
                            if (player != null)
                            {
                                player.ReadNetworkInitializationData(msg);
                            }
                        }

						// Second list, same entry layout as the first, but these players are
						// created inactive instead of activated.
						numOfPlayers = msg.ReadInt32();

                        for (int i = 0; i < numOfPlayers; i++)
                        {
                            Guid factionGuid = new Guid(msg.ReadString());

                            // Instantiate a new player with net init data
                            Player player = PlayerService.Instance.CreateInactivePlayer(Guid.NewGuid(), factionGuid);
                            if (player != null)
                            {
                                player.ReadNetworkInitializationData(msg);
                            }
                        }

						// Start the game world up on the client
						GameWorldService.Instance.StartGameWorld();
                    }

                    // Send a message telling the server we've received the init data
                    NetOutgoingMessage returnMessage = NetClient.CreateMessage();
                    returnMessage.Write((byte)ENetworkGameMessageType.ClientGameWorldReady);

                    // ReliableOrdered only guarantees ordering among messages on the same sequence
                    // channel, here channel 2.
                    NetClient.SendMessage(returnMessage, NetClient.ServerConnection, NetDeliveryMethod.ReliableOrdered, 2);
                }
                break;
            case ENetworkGameMessageType.ServerPlayerJoined:
                {
                    if (NetworkService.Instance.IsServer == false)
                    {
                        string factionGuid = msg.ReadString();

                        // Instantiate a new player with net init data
                        Player player = PlayerService.Instance.ActivatePlayer(Guid.NewGuid(), new Guid(factionGuid));
                        if (player != null)
                        {
                            player.ReadNetworkInitializationData(msg);
                        }
                    }
                }
                break;
            case ENetworkGameMessageType.ServerGameServiceReliableMessage:
                {
                    if (NetworkService.Instance.IsServer == false)
                    {
                        // The layout is the service type ID as an int32, a service-specific
                        // message type byte, then a payload the service reads itself. If no
                        // service matches the ID, the rest of the message is left unread.
                        int typeID = msg.ReadInt32();

                        // Find what game service this is
                        GameService service = GameManager.Instance.GetServiceByTypeID(typeID);
                        if (service != null)
                        {
                            byte messageType = msg.ReadByte();
                            service.ReadReliableMessageFromServerData(msg, messageType);
                        }
                    }
                }
                break;
            case ENetworkGameMessageType.ServerGameObjectInitializationData:
                {
                    if (NetworkService.Instance.IsServer == false)
                    {
                        // The layout is the prefab ID, the network ID, then each GameComponent's
                        // initialization data. An unknown prefab ID stops handling before the
                        // network ID is read.
                        int prefabID = msg.ReadInt32();
                        GameObject prefab = PrefabRegistryService.Instance.GetPrefabByID(prefabID) as GameObject;

                        // Check that it's valid
                        if (prefab == null)
                        {
                            LogService.LogMessage(ELogChannel.Error, "Unknown network object with prefab ID: " + prefabID + " sent from the server.");
                            break;
                        }

                        // Check that we don't already have this object
                        uint netID = msg.ReadUInt32();

                        NetworkComponent existingObjectCheck = NetworkService.Instance.GetNetworkObject(netID);
                        // A duplicate network ID is only logged. Handling continues, so a second
                        // object is still instantiated and given the same ID.
                        if (existingObjectCheck != null)
                        {
                            LogService.LogMessage(ELogChannel.Error, "Received network initialization data from the server for object that already exists: " + (existingObjectCheck.gameObject != null ? existingObjectCheck.gameObject.name : existingObjectCheck.name));
                        }

                        // Create the object from the prefab
                        GameObject netObject = GameManager.Instance.InstantiateGameObject(prefab, Vector3.zero, Quaternion.identity, false);
                        if (netObject == null)
                        {
                            LogService.LogMessage(ELogChannel.Error, "Failed to replicate game object from prefab: " + prefab.name);
                            break;
                        }

                        // Stick all data sent from the server on it
                        netObject.SendMessage("Init", SendMessageOptions.DontRequireReceiver);

                        // Init is sent before the network ID and server data are applied, and
                        // PostInit after them. DontRequireReceiver means objects without those
                        // methods raise no error.
                        NetworkComponent netComponent = netObject.GetComponent<NetworkComponent>();

                        if (netComponent == null)
                        {
                            LogService.LogMessage(ELogChannel.Error, "GameObject replicated from server has no network component.");
                        }
                        else
                        {
                            netComponent.SetNetworkID(netID);

                            // Read Network Data
                            GameComponent[] components = netObject.GetComponents<GameComponent>();
                            // Components read consecutive slices of the same message in
                            // GetComponents order, so the server must have written their data in
                            // that same component order. Time.time stamps when each component last
                            // received server data.
                            for (int i = 0; i < components.Length; i++)
                            {
                                GameComponent component = components[i];
                                if (component != null)
                                {
                                    component.ReadNetworkInitializationData(msg);
                                    component.LastTimeNetworkUpdateReceived = Time.time;
                                }
                            }
                        }

                        netObject.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
                    }
                }
                break;
            case ENetworkGameMessageType.ServerGameObjectDestructionMessage:
                if (NetworkService.Instance.IsServer == false)
                {
                    // The network ID is cleared before the object is handed to
                    // DestroyOrRecycleObject. An unknown ID is logged and handling ends, and
                    // return behaves like break here because nothing follows the switch.
                    uint networkID = msg.ReadUInt32();

                    // Do we have a valid network ID for this?
                    NetworkComponent netObject = NetworkService.Instance.GetNetworkObject(networkID);
                    if (netObject == null)
                    {
                        LogService.LogMessage(ELogChannel.Error, "Received network destruction message from the server for object that doesn't exist with ID " + networkID);
                        return;
                    }

                    netObject.ClearNetworkID();
                    GameManager.Instance.DestroyOrRecycleObject(netObject.gameObject);
                }
                break;
            case ENetworkGameMessageType.ServerGameObjectUpdateData:
                if (NetworkService.Instance.IsServer == false)
                {
                    // The layout is the network ID, then each GameComponent's update data in
                    // GetComponents order, mirroring the initialization layout.
                    uint networkID = msg.ReadUInt32();

                    // Do we have a valid network ID for this?
                    NetworkComponent netObject = NetworkService.Instance.GetNetworkObject(networkID);
                    if (netObject == null)
                    {
                        LogService.LogMessage(ELogChannel.Error, "Got a game object network update for an unknown object with ID: " + networkID);
                        return;
                    }

                    // Update components
                    GameComponent[] components = netObject.gameObject.GetComponents<GameComponent>();
                    for (int i = 0; i < components.Length; i++)
                    {
                        GameComponent component = components[i];
                        if (component != null)
                        {
                            component.ReadNetworkUpdateData(msg);
                            component.LastTimeNetworkUpdateReceived = Time.time;
                        }
                    }
                }
                break;
            case ENetworkGameMessageType.ServerGameComponentReliableMessage:
                if (NetworkService.Instance.IsServer == false)
                {
                    uint networkID = msg.ReadUInt32();

                    // Do we have a valid network ID for this?
                    NetworkComponent netObject = NetworkService.Instance.GetNetworkObject(networkID);
                    if (netObject == null)
                    {
                        LogService.LogMessage(ELogChannel.Warning, "Got a game component message from the server for an unknown object with ID: " + networkID);
                        return;
                    }

                    // The layout is the network ID, the component type ID, a message type byte and
                    // the payload. The first component whose type maps to this ID through
                    // TypeIDService handles it. If none matches, the type byte and payload are
                    // left unread.
                    int typeID = msg.ReadInt32();

                    // Now find our GameComponent
                    GameComponent[] components = netObject.gameObject.GetComponents<GameComponent>();
                    for (int i = 0; i < components.Length; i++)
                    {
                        GameComponent component = components[i];
                        if (component != null && TypeIDService.Instance.GetIDFromType(component.GetType()) == typeID)
                        {
                            byte reliableMessageType = msg.ReadByte();
                            component.ReadReliableMessageFromServerData(msg, reliableMessageType);
                            break;
                        }
                    }
                }
                break;
            case ENetworkGameMessageType.ServerPlayerReliableMessage:
                if (NetworkService.Instance.IsServer == false)
                {
                    // Players are matched by GameID with a linear scan of active players only, so
                    // inactive players never receive these messages.
                    uint gameID = msg.ReadUInt32();
                    
                    // Do we have a valid network ID for this?
                    Player player = null;
                    foreach (var p in PlayerService.Instance.GetActivePlayers())
                    {
                        if (p.GameID == gameID)
                        {
                            player = p;
                            break;
                        }
                    }

                    if (player == null)
                    {
                        LogService.LogMessage(ELogChannel.Warning, "Got a Player reliable message from the server for an unknown player with ID: " + gameID);
                        return;
                    }

                    byte reliableType = msg.ReadByte();
                    player.ReadReliableMessageFromServerData(msg, reliableType);
                }
                break;
            case ENetworkGameMessageType.ServerSpecialActionReliableMessage:
                if (NetworkService.Instance.IsServer == false)
                {
                    uint networkID = msg.ReadUInt32();

                    // Do we have a valid network ID for this?
                    NetworkComponent netObject = NetworkService.Instance.GetNetworkObject(networkID);
                    if (netObject == null)
                    {
                        LogService.LogMessage(ELogChannel.Warning, "Got a special action message from the server for an unknown object with ID: " + networkID);
                        return;
                    }

                    // If the object has no SpecialActionComponent, the index and payload are left
                    // unread.
                    SpecialActionComponent specialActionComponent = netObject.GetComponent<SpecialActionComponent>();
                    if (specialActionComponent != null)
                    {
                        // The index is a position in GetSpecialActions' enumeration order,
                        // counting from zero. For example, index 2 selects the third action
                        // yielded. A negative or too-large index matches nothing, and the message
                        // is ignored.
                        int index = msg.ReadInt32();

                        int count = 0;
                        foreach (var specialAction in specialActionComponent.GetSpecialActions())
                        {
                            // Match
                            if (count == index)
                            {
                                byte reliableType = msg.ReadByte();
                                specialAction.ReadReliableMessageFromServerData(msg, reliableType);
                                break;
                            }
                            count++;
                        }
                    }
                }
                break;
        }
    }
}
