/*
 * Asteroid owned by a belt that the server spawns and sends over the network. It writes the
 * owner's network ID so clients can find the belt. On clients, PostInit reparents it under that
 * belt so it turns with the ring. When it is salvaged, it clears the local player's target if that
 * target is this asteroid.
 */
using Lidgren.Network;
using UnityEngine;

public class AsteroidComponent_Rich : AsteroidComponent
{
    [HideInInspector]
    public AsteroidBeltComponent Owner;

    protected override void PostInit()
    {
        base.PostInit();

        // The server keeps the parent that the section set. A client reparents only when an owner
        // was resolved.
        if (!NetworkService.Instance.IsServer &&
            Owner != null)
        {
            // Controlled by belt simulation on client, not delivered by server.
            transform.parent = Owner.transform;
        }

        InventoryComponent invComponent = GetComponent<InventoryComponent>();

        if (invComponent != null)
        {
            invComponent.OnSalvaged += OnSalvaged;
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        Owner = null;
    }

    void OnSalvaged(InventoryComponent invComp)
    {
        // Clear target if it's this object
        if (PlayerService.Instance.LocalPlayer != null &&
             PlayerService.Instance.LocalPlayer.Controlled != null &&
             PlayerService.Instance.LocalPlayer.Controlled.Target.GetObject() == this.gameObject)
        {
            PlayerService.Instance.LocalPlayer.Controlled.Target.Clear();
        }
    }

    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        if (Owner != null)
        {
            NetworkComponent ownerNetworkComp = Owner.GetComponent<NetworkComponent>();

            if (ownerNetworkComp != null)
            {
                msg.Write(ownerNetworkComp.NetworkID);
            }
            else
            {
                // 0 is written when there is no owner network component. The reader always reads
                // one 32-bit value, so the message stays the same size.
                msg.Write(0);
            }
        }
        else
        {
            msg.Write(0);
        }
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        uint networkId = msg.ReadUInt32();

        NetworkComponent networkComponent = NetworkService.Instance.GetNetworkObject(networkId);

        if (networkComponent != null)
        {
            // The owner is whatever AsteroidBeltComponent the resolved network object carries.
            Owner = networkComponent.GetComponent<AsteroidBeltComponent>();
        }
        else
        {
			LogService.LogMessage(ELogChannel.Error, "Asteroid component receiving network ID " + networkId + " for owner that doesn't exist.");
        }
    }
}
