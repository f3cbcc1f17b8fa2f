/*
 * Base class that gives every game component the same lifecycle hooks, network serialization
 * points, save and load points, and a reliable per-component message channel. Each hook is empty
 * here. Both send methods write the same header: message type, the object's NetworkID, this
 * component's type ID and the caller's messageID. They then call the matching virtual Write method
 * so a subclass can append its payload, and the receiving Read method gets the messageID to choose
 * its layout.
 */
using UnityEngine;
using Lidgren.Network;

public abstract class GameComponent : MonoBehaviour
{
    [HideInInspector]
    public float LastTimeNetworkUpdateSent;

    [HideInInspector]
    public float LastTimeNetworkUpdateReceived;

    [HideInInspector]
    public SaveComponentData SaveComponentData;

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void Init()
    {
    }

    protected virtual void PostInit()
    {
    }

    public virtual void Recycle()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
    }

    public virtual void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
    }

    public virtual void WriteNetworkUpdateData(NetOutgoingMessage msg)
    {
    }

    public virtual void ReadNetworkUpdateData(NetIncomingMessage msg)
    {
    }

    protected void SendReliableMessageToServer(byte messageID)
    {
        NetworkServiceClient netClient = NetworkService.Instance.Client;
        if (netClient == null)
        {
            // With no client, the message is dropped after a warning.
            LogService.LogMessage(ELogChannel.Warning, "Trying to send a reliable message to the server when the client doesn't exist.");
            return;
        }

        NetworkComponent netComp = GetComponent<NetworkComponent>();
        if (netComp == null)
        {
            LogService.LogMessage(ELogChannel.Warning, "Trying to send a reliable message to the server without a network component.");
            return;
        }

        NetOutgoingMessage msg = netClient.NetClient.CreateMessage();
        msg.Write((byte)ENetworkGameMessageType.ClientGameComponentReliableMessage);
        msg.Write(netComp.NetworkID);
        msg.Write(TypeIDService.Instance.GetIDFromType(GetType()));
        msg.Write(messageID);
        // Subclass payload follows the header, written in the subclass's order.
        WriteReliableMessageToServerData(msg, messageID);
        // Sent reliable and ordered on channel 2.
        netClient.NetClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, 2);
    }

    protected virtual void WriteReliableMessageToServerData(NetOutgoingMessage msg, byte messageID)
    {
    }

    public virtual void ReadReliableMessageFromClientData(NetIncomingMessage msg, byte messageID)
    {
    }

    protected virtual void SendReliableMessageToClients(byte messageID, System.Collections.Generic.List<NetConnection> clients = null)
    {
        if(!NetworkService.Instance.IsServer)
        {
            LogService.LogMessage(ELogChannel.Warning, "Trying to send a reliable component message to clients from a client.");
            return;
        }
        NetworkServiceServer netServer = NetworkService.Instance.Server;

        NetworkComponent netComp = GetComponent<NetworkComponent>();
        if (netComp == null)
        {
            // Unlike the client path, a missing NetworkComponent returns without logging.
            return;
        }

        if (clients == null)
        {
            clients = netServer.NetServer.Connections;
        }

        // Iterates backwards so RemoveAt does not skip entries. Entries are removed from the list
        // that was passed in.
        for (int iter = clients.Count - 1; iter >= 0; iter--)
        {
            Player player = clients[iter].Tag as Player;
            // Connections without a Player tag, or whose player does not know this network object,
            // are dropped.
            if (player == null || !player.IsKnown(netComp))
            {
                clients.RemoveAt(iter);
            }
        }

        // Nothing is sent when no recipient is left.
        if (clients.Count > 0)
        {
            NetOutgoingMessage msg = netServer.NetServer.CreateMessage();
            msg.Write((byte)ENetworkGameMessageType.ServerGameComponentReliableMessage);
            msg.Write(netComp.NetworkID);
            msg.Write(TypeIDService.Instance.GetIDFromType(this.GetType()));
            msg.Write(messageID);
            WriteReliableMessageToClientData(msg, messageID);
            netServer.NetServer.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
        }
    }

    protected virtual void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
    }

    public virtual void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
    }

    public virtual void SaveData()
    {
    }

    public virtual void LoadData()
    {
    }
}
