/*
 * Holds per-object copies of interaction assets and routes a player's request to start one from
 * client to server and back. A client checks the interaction locally and sends its type ID to the
 * server. The server looks that type up among its copies, runs it for the sending player, and
 * sends the type ID plus that player's GameID back to that player's connection only. The client
 * then runs the same interaction for the named player. Messages carry only type IDs, and lookups
 * take the first copy whose type matches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class InteractionComponent : GameComponent
{
    private enum ENetworkMessageID : int
    {
        StartAction = 0,
    }

    public List<Interaction> InteractionAssets;

    /// <summary>
    /// Runtime copies made in PostInit, each bound to this component; the network handlers search
    /// these, not InteractionAssets.
    /// </summary>
    private List<Interaction> interactions;
    private bool interactionsLoaded;

    /// <summary>
    /// Set just before each send so the matching Write override can put them into the outgoing
    /// message.
    /// </summary>
    private Interaction cachedInteraction;
    private Player cachedPlayer;

    protected override void Awake()
    {
        base.Awake();

        interactions = new List<Interaction>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        // The flag keeps the copies from being made twice if PostInit runs again on a reused
        // object.
        if (!interactionsLoaded)
        {
            interactionsLoaded = true;
            
            foreach (Interaction interaction in InteractionAssets)
            {
                // A copy that does not come back as an Interaction is skipped, so interactions can
                // hold fewer entries than InteractionAssets.
                Interaction interactionCopy = GameManager.Instance.InstantiateScriptableObject(interaction, false) as Interaction;
                if (interactionCopy != null)
                {
                    interactionCopy.SetComponent(this);
                    interactionCopy.Init();

                    interactions.Add(interactionCopy);
                }
            }
        }
    }

    public IEnumerable<Interaction> GetInteractions()
    {
        for(int i=0;i<interactions.Count;++i)
        {
            yield return interactions[i];
        }
    }

    /// <summary>
    /// Client-side entry point: it checks the local player's permissions first, so a request that
    /// would fail is not sent. Nothing runs locally here; the interaction runs when the server's
    /// reply arrives.
    /// </summary>
    public void TryStartInteraction(Interaction interaction)
    {
        if (NetworkService.Instance.IsClient && interaction != null && interaction.IsEnabled(PlayerService.Instance.LocalPlayer) && interaction.CanStart(PlayerService.Instance.LocalPlayer))
        {
            cachedInteraction = interaction;

            SendReliableMessageToServer((byte)ENetworkMessageID.StartAction);
        }
    }

    /// <summary>
    /// Reached on the server from a client's request and on the client from the server's reply,
    /// with the same enabled and start checks each time.
    /// </summary>
    private void InternalTryStartInteraction(Interaction interaction, Player player)
    {
        if (interaction != null && player != null && interaction.IsEnabled(player) && interaction.CanStart(player))
        {
            interaction.StartInteraction(player);

            if (NetworkService.Instance.IsServer)
            {
                cachedInteraction = interaction;
                cachedPlayer = player;

                // Only the requesting player's connection gets the reply, so other clients do not
                // run this interaction.
                SendReliableMessageToClients((byte)ENetworkMessageID.StartAction, new List<NetConnection>() { player.ClientNetConnection });
            }
        }
    }

    protected override void WriteReliableMessageToServerData(NetOutgoingMessage msg, byte messageID)
    {
        ENetworkMessageID id = (ENetworkMessageID)messageID;
        switch(id)
        {
            case ENetworkMessageID.StartAction:
                {
                    if (cachedInteraction != null)
                    {
                        msg.Write(TypeIDService.Instance.GetIDFromType(cachedInteraction.GetType()));
                    }
                    else
                    {
                        msg.Write((int)0);
                    }
                }
                break;
        }
    }

    public override void ReadReliableMessageFromClientData(NetIncomingMessage msg, byte messageID)
    {
        ENetworkMessageID id = (ENetworkMessageID)messageID;
        switch (id)
        {
            case ENetworkMessageID.StartAction:
                {
                    int interactionID = msg.ReadInt32();
                    System.Type interactionType = TypeIDService.Instance.GetTypeFromID(interactionID);
                    bool interactionFound = false;
                    if (interactionType != null)
                    {
                        foreach(Interaction interaction in interactions)
                        {
                            if (interaction.GetType() == interactionType)
                            {
                                interactionFound = true;
                                // The player comes from the Tag on the sender's connection; a Tag
                                // that is not a Player gives null, and InternalTryStartInteraction
                                // then does nothing.
                                InternalTryStartInteraction(interaction, msg.SenderConnection.Tag as Player);
                                break;
                            }
                        }
                    }
                    // Logs both an unregistered type ID and a registered type that this object has
                    // no copy of.
                    if (interactionType == null || !interactionFound)
                    {
                        LogService.LogMessage(ELogChannel.Error, "Received a start interaction message from client " + msg.SenderEndPoint + " with an unknown interaction with ID " + interactionID);
                    }
                }
                break;
        }
    }

    protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
        ENetworkMessageID id = (ENetworkMessageID)messageID;
        switch (id)
        {
            case ENetworkMessageID.StartAction:
                {
                    if (cachedInteraction != null && cachedPlayer != null)
                    {
                        msg.Write(TypeIDService.Instance.GetIDFromType(cachedInteraction.GetType()));
                    }
                    else
                    {
                        msg.Write((int)0);
                    }
                    if (cachedPlayer != null)
                    {
                        msg.Write(cachedPlayer.GameID);
                    }
                    else
                    {
                        msg.Write((uint)0);
                    }
                }
                break;
        }
    }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
        ENetworkMessageID id = (ENetworkMessageID)messageID;
        switch (id)
        {
            case ENetworkMessageID.StartAction:
                {
                    int interactionID = msg.ReadInt32();
                    // Read order must match the write: interaction ID first, then the player's
                    // GameID.
                    uint playerGameID = msg.ReadUInt32();
                    bool playerFound = false;
                    // If no active player has this GameID, the interaction is not run and an error
                    // is logged.
                    foreach (Player player in PlayerService.Instance.GetActivePlayers())
                    {
                        if (player.GameID == playerGameID)
                        {
                            playerFound = true;
                            System.Type interactionType = TypeIDService.Instance.GetTypeFromID(interactionID);
                            bool interactionFound = false;
                            if (interactionType != null)
                            {
                                foreach (Interaction interaction in interactions)
                                {
                                    if (interaction.GetType() == interactionType)
                                    {
                                        interactionFound = true;
                                        // On the client IsServer is false, so this runs the
                                        // interaction without sending anything back.
                                        InternalTryStartInteraction(interaction, player);
                                        break;
                                    }
                                }
                            }
                            if (interactionType == null || !interactionFound)
                            {
                                LogService.LogMessage(ELogChannel.Error, "Received a start interaction message from server with an unknown interaction with ID " + interactionID);
                            }
                            break;
                        }
                    }
                    if (!playerFound)
                    {
                        LogService.LogMessage(ELogChannel.Error, "Received a start interaction message from the server for an unknown player with ID " + playerGameID);
                    }
                }
                break;
        }
    }
}
