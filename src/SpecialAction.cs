/*
 * Provides the base for timed abilities attached to a SpecialActionComponent. It measures cooldown
 * from TimeStarted and allows a start only when abilities are enabled, the cooldown has run out
 * and enough energy is available. It also fills an ability info panel and offers empty network
 * hooks that subclasses override. SetComponent must be called before PostInit runs, because
 * PostInit uses the owner to decide whether the action is AI-driven, and that choice picks
 * AICooldown over Cooldown. On the server, SendReliableMessageToClients wraps subclass data in a
 * header that names the owner and this action, and sends it only to clients that know the owner.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SpecialAction : GameComponent, IDisplayInfoPanel
{
    public string DisplayName;
    public string DisplayDescription;
    public float Cooldown;
    public float EnergyCost;
    public float Duration;
    /// <summary>
    /// Used instead of Cooldown when the owner has no PlayerControllerComponent; see GetCooldown.
    /// </summary>
    public float AICooldown;
    public string IconAtlasSpriteName;
    /// <summary>
    /// Labels listed here ("Cooldown", "Energy Cost", "Duration", and "Range" in aimed actions) are
    /// left out of the info panel.
    /// </summary>
    public List<string> InfoPanelIgnoreStatList;

    [HideInInspector]
    public float TimeStarted;

	public SpecialActionComponent Component { get; private set; }
    public bool IsHiddenOnHUD { get; protected set; }
    
    /// <summary>
    /// Decided once in PostInit from whatever Component holds at that moment.
    /// </summary>
    protected bool isAIAction { get; private set; }

    protected override void PostInit()
    {
        base.PostInit();

        // An owner without a PlayerControllerComponent counts as AI; if no Component has been set
        // yet, the action stays a player action.
        if(Component != null && Component.GetComponent<PlayerControllerComponent>() == null)
        {
            isAIAction = true;
        }

        // Backdating the start by one cooldown makes the action ready at once: with a cooldown of
        // 5 at time 0, the remaining time is max(0, 5 - (0 + 5)) = 0.
        TimeStarted = -GetCooldown();
    }

    public void SetComponent(SpecialActionComponent component)
    {
        Component = component; 
    }

    public float GetCooldown()
    {
        if (isAIAction)
        {
            return AICooldown;
        }
        else
        {
            return Cooldown;
        }
    }

    public float GetCooldownRemaining()
    {
        // Elapsed time is subtracted from the cooldown and clamped at zero: a cooldown of 8
        // started at 10 gives 5 at time 13.
        return Mathf.Max(0, GetCooldown() - (Time.time - TimeStarted));
    }

	public virtual bool CanStart(bool replicated)
	{
        // Checks run in order: missing owner or disabled abilities, then cooldown, then energy;
        // the first failure returns false.
        if (Component == null || Component.AbilitiesDisabled.CurrentValue == true)
            return false;
		// A cooldown of zero or less skips the time check entirely.
		if(GetCooldown()>0 && Time.time-TimeStarted < GetCooldown())
			return false;
        // Energy is checked only for player actions, so AI actions ignore EnergyCost; this check
        // does not spend any energy.
        if(isAIAction == false && EnergyCost > 0 && Component.CurrentEnergy < EnergyCost)
        {
            // let the player know what the issue is. this will get spammed
            if(PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null && PlayerService.Instance.LocalPlayer.Controlled.gameObject == Component.gameObject)
            {
                // The warning appears only on the HUD of the local player who controls this owner.
                UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();
                UIQuickMessage quickMessage = hudScreen.CreateQuickMessage(hudScreen.QuickMessage.gameObject);
                if(quickMessage != null)
                {
                    quickMessage.Label.text = "Not enough energy";
                    quickMessage.Label.color = Color.red;
                }
            }
            return false;
        }

		return true;
	}
	
	public virtual bool ShouldAIStart()
	{
		return true;
	}

	public virtual void StartAction(bool replicated)
	{
        // Plays this object's audio source, if it has one, on every start; subclasses call this
        // base first.
        if(audio != null)
        {
            audio.Play();
        }
	}

    public virtual void Tick()
    {
        //do nothing
    }

    public virtual void Ended()
    {
        //do nothing
    }

	public virtual void PopulateInfoPanel(UIInfoPanel panel)
	{
		UIInfoPanel_Ability abilityPanel = panel as UIInfoPanel_Ability;

		if(abilityPanel != null)
		{
			if (abilityPanel.Icon != null)
			{
				abilityPanel.Icon.spriteName = IconAtlasSpriteName;
			}

			if (abilityPanel.Title != null && DisplayName != null)
			{
				abilityPanel.Title.text = DisplayName.ToUpper();
			}

			if(abilityPanel.Description != null)
			{
				abilityPanel.Description.text = DisplayDescription;
			}
            
            // Stats appear only when positive, and N0 drops decimals, so 12.4 shows as "12". The
            // panel shows the player Cooldown, not AICooldown.
            if(Cooldown > 0 && !InfoPanelIgnoreStatList.Contains("Cooldown"))
            {
                abilityPanel.AddStat("Cooldown", Cooldown.ToString("N0") + " sec", UIInfoPanel_Stats.EStatSymbol.None);
            }
            if(EnergyCost > 0 && !InfoPanelIgnoreStatList.Contains("Energy Cost"))
            {
                abilityPanel.AddStat("Energy Cost", EnergyCost.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
            }
            if(Duration > 0 && !InfoPanelIgnoreStatList.Contains("Duration"))
            {
                abilityPanel.AddStat("Duration", Duration.ToString("N0") + " sec", UIInfoPanel_Stats.EStatSymbol.None);
            }
		}
	}
    
    //override to send network data to aid client side prediction
    public virtual void WriteNetworkStartData(Lidgren.Network.NetOutgoingMessage msg)
    {
    }

    //override to read network data if needed
    public virtual void ReadNetworkStartData(Lidgren.Network.NetIncomingMessage msg)
    {
    }

    //override to write reliable server->client data that confirms starting the action
    public virtual void WriteNetworkStartResponseData(Lidgren.Network.NetOutgoingMessage msg)
    {
    }

    //override to read reliable server->client data that confirms starting the action
    public virtual void ReadNetworkStartResponseData(Lidgren.Network.NetIncomingMessage msg, bool actionSucceeded)
    {
    }
    
    protected override void SendReliableMessageToClients(byte messageID, List<Lidgren.Network.NetConnection> clients = null)
    {
        // Only the server may send; on a client this logs a warning and returns without sending
        // anything.
        if(!NetworkService.Instance.IsServer)
        {
            LogService.LogMessage(ELogChannel.Warning, "Trying to send a reliable special action message to clients from a client.");
            return;
        }
        
        if(Component != null)
        {
            NetworkComponent networkComponent = Component.GetComponent<NetworkComponent>();

            if(networkComponent != null)
            {
                // When no list is given, every current server connection is the audience.
                if(clients == null)
                {
                    clients = NetworkService.Instance.Server.NetServer.Connections;
                }
                
                //remove all clients that don't know about this object
                for(int i = clients.Count - 1; i >= 0; i--)
                {
                    // Walking backwards keeps indices valid while removing; a connection whose tag
                    // is not a Player is dropped as well.
                    Player player = clients[i].Tag as Player;
                    
                    if(player == null || !player.IsKnown(networkComponent))
                    {
                        clients.RemoveAt(i);
                    }
                }

                if(clients.Count > 0)
                {
                    // The header order is message type, owner network ID, this action's index on
                    // the component, then messageID. The receiver must read it in the same order
                    // before the subclass payload written next.
                    Lidgren.Network.NetOutgoingMessage msg = NetworkService.Instance.Server.NetServer.CreateMessage();
                    msg.Write((byte)ENetworkGameMessageType.ServerSpecialActionReliableMessage);
                    msg.Write(networkComponent.NetworkID);
                    msg.Write(Component.GetActionIndex(this));
                    msg.Write(messageID);

                    WriteReliableMessageToClientData(msg, messageID);

                    // Sent reliable and ordered on the generic reliable sequenced channel, and
                    // only when at least one client remains.
                    NetworkService.Instance.Server.NetServer.SendMessage(msg, clients, Lidgren.Network.NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
                }
            }
        }
    }
    
    /// <summary>
    /// Empty by default; subclasses append their payload for the given messageID here.
    /// </summary>
    protected override void WriteReliableMessageToClientData(Lidgren.Network.NetOutgoingMessage msg, byte messageID) { }

    public override void ReadReliableMessageFromServerData(Lidgren.Network.NetIncomingMessage msg, byte messageID) { }
}
