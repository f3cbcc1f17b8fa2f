/*
 * Base class for game services, providing empty lifecycle hooks and a reliable server-to-client
 * message channel. A subclass calls SendReliableMessageToClients with its own message ID. The
 * header is written here and the subclass payload through WriteReliableMessageToClientData, and
 * ReadReliableMessageFromServerData is the receiving counterpart.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

public abstract class GameService : MonoBehaviour
{
    protected virtual void Init()
    {
    }

    protected virtual void PostInit()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void FixedUpdate()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// With clients null, the message goes to every server connection; with none connected, nothing
    /// is built. Layout: game message type byte, this service's type ID, messageID, then the
    /// subclass payload, sent reliable and ordered.
    /// </summary>
    protected void SendReliableMessageToClients(byte messageID, List<NetConnection> clients = null)
    {
        if (!NetworkService.Instance.IsServer)
            LogService.LogMessage(ELogChannel.Warning, "Trying to send a reliable service message to clients when the server isn't set up.");
        else
        {
            if (clients == null)
                clients = NetworkService.Instance.Server.NetServer.Connections;

            if (clients.Count > 0)
            {
                NetOutgoingMessage msg = NetworkService.Instance.Server.NetServer.CreateMessage();
                msg.Write((byte)ENetworkGameMessageType.ServerGameServiceReliableMessage);
                msg.Write(TypeIDService.Instance.GetIDFromType(GetType()));
                msg.Write(messageID);
                WriteReliableMessageToClientData(msg, messageID);

                NetworkService.Instance.Server.NetServer.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
            }
        }
    }

    protected virtual void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
    }

    public virtual void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
    }
}
