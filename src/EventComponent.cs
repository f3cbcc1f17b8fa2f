/*
 * Runs a named-event sequence for an object and the EventHandlerComponents beneath it, and tracks
 * which players are close enough to be involved. The server fires each event and relays its name
 * to clients as a reliable message, and both sides then activate the handlers whose ActivateEvent
 * matches. After a short delay SpawnEvent fires and a coroutine rechecks involvement every quarter
 * second, firing StartEvent on the server when a player first comes in range. Recycle resets
 * flags, timers and lists for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public class EventComponent : GameComponent
{
    private enum ENetworkMessageID
    {
        Event
    }

    private const float EventUpdateFrequency = 0.25f;

    /// <summary>
    /// Soft references to objects spawned for this event; spawn handlers add to it, other handlers
    /// read it, and Recycle empties it.
    /// </summary>
    public List<SoftReference<GameObject>> Spawned { get; private set; }
    [Tooltip("How long until the mission is removed if it hasn't been started yet.")]
    public float Lifetime = 0.0f;
    [Tooltip("The name of the event to fire when the event is spawned.")]
    public string SpawnEvent = "MissionSpawn";
    [Tooltip("The name of the event to fire when the event starts.")]
    public string StartEvent = "MissionStart";

    private bool started = false;
    private bool ended = false;
    private List<EventHandlerComponent> eventHandlers;
    private List<Player> involvedPlayers;
    private string cachedEventName;

    protected override void Awake()
    {
        base.Awake();

        eventHandlers = new List<EventHandlerComponent>();
        involvedPlayers = new List<Player>();
        // Handlers are collected once here, including any on this object itself, so handlers added
        // later are never fired.
        foreach (EventHandlerComponent component in GetComponentsInChildren<EventHandlerComponent>())
        {
            eventHandlers.Add(component);
        }

        Spawned = new List<SoftReference<GameObject>>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        // Slight delay so that all of the components are initd and spawned first.
        Invoke("StartEventUpdate", 0.1f);

        if (NetworkService.Instance.IsServer && Lifetime > 0.0f)
        {
            // Cancelled in EventUpdate once the event starts, so only an unstarted event expires.
            Invoke("DestroyEvent", Lifetime);
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        started = false;
        ended = false;

        CancelInvoke("StartEventUpdate");
        // The string form is needed because the coroutine was started by name.
        StopCoroutine("InternalEventUpdate");
        CancelInvoke("DestroyEvent");

        involvedPlayers.Clear();
        Spawned.Clear();
    }

    private void DestroyEvent()
    {
        GameManager.Instance.DestroyOrRecycleObject(gameObject);
    }

    private void StartEventUpdate()
    {
        // This only has an effect on the server, since SendEvent ignores calls elsewhere.
        SendEvent(SpawnEvent);

        StartCoroutine("InternalEventUpdate");
    }

    private IEnumerator InternalEventUpdate()
    {
        while (true)
        {
            EventUpdate();

            yield return new WaitForSeconds(EventUpdateFrequency);
        }
    }

    protected virtual void EventUpdate()
    {
        // Rebuilt from scratch on each tick, so a player who leaves range drops out on the next
        // pass.
        involvedPlayers.Clear();
        foreach (Player player in PlayerService.Instance.GetActivePlayers())
        {
            if (player != null && player.Controlled != null)
            {
                float relevancy = player.GetRelevancyRange();
                float distance = (player.Controlled.transform.position - transform.position).sqrMagnitude;
                // Squared lengths avoid a square root: with relevancy 100, a player 80 away gives
                // 6400 < 10000 and is involved. Contains skips a player listed twice.
                if (distance < relevancy * relevancy && !involvedPlayers.Contains(player))
                {
                    involvedPlayers.Add(player);
                }
            }
        }

        // StartEvent sets started through InternalSendEvent, so this fires at most once per run.
        if (NetworkService.Instance.IsServer && !started && involvedPlayers.Count > 0)
        {
            SendEvent(StartEvent);
            CancelInvoke("DestroyEvent");
        }
    }

    public bool IsPlayerInvolvedInEvent(Player player)
    {
        return player != null && involvedPlayers.Contains(player);
    }

    public IEnumerable<Player> GetInvolvedPlayers()
    {
        foreach (Player player in involvedPlayers)
        {
            yield return player;
        }
    }

    public void SendEvent(string eventName)
    {
        if (NetworkService.Instance.IsServer)
        {
            // Stored first because WriteReliableMessageToClientData reads it for the Event message
            // and takes no name argument.
            cachedEventName = eventName;
            SendReliableMessageToClients((byte)ENetworkMessageID.Event);

            // Handle the event on the server as well.
            InternalSendEvent(eventName);
        }
    }

    private void InternalSendEvent(string eventName)
    {
        // Clients also reach this through the relayed message, so started is set on every machine
        // that receives the start.
        if (eventName == StartEvent)
        {
            started = true;
        }

        foreach (EventHandlerComponent eventHandler in eventHandlers)
        {
            // A handler activates at most once until recycled, so a repeated event name does
            // nothing more here.
            if (eventHandler != null && eventHandler.ActivateEvent == eventName)
            {
                eventHandler.Activate();
            }
        }
    }

    public void FinishEvent()
    {
        if (NetworkService.Instance.IsServer && !ended)
        {
            // Set first so that a second call, such as one from another End handler, does nothing.
            ended = true;

            GameManager.Instance.DestroyOrRecycleObject(gameObject);
        }
    }

    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        msg.Write(started);
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        // A client joining after the start replays StartEvent locally so its handlers catch up;
        // SpawnEvent is not replayed.
        started = msg.ReadBoolean();

        // Make sure the clients get handled correctly.
        if (started)
        {
            InternalSendEvent(StartEvent);
        }
    }

    protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
        ENetworkMessageID messageType = (ENetworkMessageID)messageID;
        switch (messageType)
        {
            case ENetworkMessageID.Event:
                if (cachedEventName != null)
                {
                    msg.Write(cachedEventName);
                }
                else
                {
                    msg.Write(string.Empty);
                }
                break;
        }
    }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
        ENetworkMessageID messageType = (ENetworkMessageID)messageID;
        switch (messageType)
        {
            case ENetworkMessageID.Event:
                string eventName = msg.ReadString();
                // Clients run the handlers without any IsServer check, so handlers that must act
                // only on the server check it themselves.
                InternalSendEvent(eventName);
                break;
        }
    }
}
