/*
 * Gives each involved player the credit amount on the server, and plays the sound on the machine
 * where that player is the local one.
 */
using UnityEngine;

public class EventHandlerComponent_RewardCredits : EventHandlerComponent
{
    public int Amount;
    public AudioClip Sound;

    protected override void OnActivated()
    {
        base.OnActivated();

        if (Amount > 0 && eventComponent != null)
        {
            foreach (Player involvedPlayer in eventComponent.GetInvolvedPlayers())
            {
                // The handler also runs on clients, which skip the credit change.
                if (NetworkService.Instance.IsServer)
                {
                    involvedPlayer.ModifyCredits(Amount);
                }

                if (involvedPlayer == PlayerService.Instance.LocalPlayer && Sound != null)
                {
                    NGUITools.PlaySound(Sound);
                }
            }
        }
    }
}
