/*
 * Singleton that owns an optional server and an optional client, drives both from Unity's Update
 * and FixedUpdate, and indexes network components by NetworkID. StartServer and StartClient each
 * create their side at most once. Both sides can exist together, in which case IsServer and
 * IsClient are both true. OnDestroy shuts down and clears both sides, so afterwards both flags
 * read false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;

public class NetworkService : GameService {

    #region Public Properties

    public readonly string LocalHostIPAddress = "127.0.0.1";
    public readonly int PortNumber = 25000;

    public static NetworkService Instance { get; private set; }

    public NetworkServiceServer Server { get; private set; }

    public NetworkServiceClient Client { get; private set; }

    public bool IsServer { get { return Server != null; } }

    public bool IsClient { get { return Client != null; } }

    #endregion

    #region Protected/Private Fields

    /// <summary>
    /// Local index of network components; a component registered under an existing NetworkID
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<uint, NetworkComponent> NetworkObjects;

    #endregion

    #region Service Methods

    // Service Initialization
    protected override void Init() {
        base.Init();
        if (Instance != null) {
            LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + this.ToString());
        }
        Instance = this;

        NetworkObjects = new Dictionary<uint, NetworkComponent>();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (Client != null) {
            Client.Shutdown();
            Client = null;
        }

        if (Server != null) {
            Server.Shutdown();
            Server = null;
        }
    }

    protected override void Update() {
        base.Update();
        if (Server != null ) {
            Server.Update(); 
        }
        if (Client != null) {
            Client.Update(); 
        }
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();
        if (Server != null) {
            Server.FixedUpdate();
        }
        if (Client != null) {
            Client.FixedUpdate();
        }
    }

    #endregion

    #region Networking

    /// <summary>
    /// Calling this while a server already exists does nothing; IsServer is true from the first
    /// call on.
    /// </summary>
    public void StartServer() {
        if (Server == null) {
            Server = new NetworkServiceServer();
        }
    }

    public void StartClient(string ipAddress) {
        if (Client == null) {
            Client = new NetworkServiceClient(ipAddress);
        }
    }

    #endregion

    #region Network Object Indexing

    /// <summary>
    /// Only additions are passed on to the server; OnNetworkObjectRemoved updates the local index
    /// alone.
    /// </summary>
    public void OnNetworkObjectAdded(NetworkComponent component) {
        if (component != null) {
            NetworkObjects[component.NetworkID] = component;

            // Add it on the server if we need to
            if (Server != null) {
                Server.OnNetworkObjectAdded(component);
            }
        }
    }

    public void OnNetworkObjectRemoved(NetworkComponent component) {
        if (component != null && NetworkObjects.ContainsKey(component.NetworkID)) {
            NetworkObjects.Remove(component.NetworkID);
        }
    }

    /// <summary>
    /// Returns null for an unknown ID instead of throwing.
    /// </summary>
    public NetworkComponent GetNetworkObject(uint networkID) {
        if (NetworkObjects.ContainsKey(networkID)) {
            return NetworkObjects[networkID];
        }
        return null;
    }

    #endregion
}
