/*
 * Shows a notification for the parent event on the local machine, optionally only to involved
 * players, and fills its icon, title and description from the fields.
 */
using System;
using UnityEngine;

public class EventHandlerComponent_Notification : EventHandlerComponent
{
    public UINotification Notification;

    public string IconSpriteName;
    public string Title;
    public string Description;
    [Tooltip("If true, the notification is only displayed for players who are close (in the player's relevancy range) to the event.")]
    public bool OnlyInvolvedPlayers;

    protected override void OnActivated()
    {
        base.OnActivated();

        // Nothing is shown when the local player has no controlled object.
        if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
        {
            // Show the notification to anyone who is involved.
            if (!OnlyInvolvedPlayers || (eventComponent != null && eventComponent.IsPlayerInvolvedInEvent(PlayerService.Instance.LocalPlayer)))
            {
                // The notification should only be displayed for nearby players.
                if (NetworkService.Instance.IsServer && eventComponent != null && !PlayerService.Instance.LocalPlayer.IsRelevant(eventComponent.gameObject))
                {
                    // On the server the local player must also be relevant to the event's object;
                    // clients skip this check.
                    return;
                }

                UINotification notification = CreateNotification();
                if (notification != null)
                {
                    notification.TransitionOn();
                }
            }
        }
    }

    protected virtual UINotification CreateNotification()
    {
        // Returns null when the template or the event is missing, so the caller shows nothing.
        if (Notification != null && eventComponent != null)
        {
            UINotification notif = UINotification.Create(Notification, eventComponent.gameObject);
            if (notif != null)
            {
                if (notif.IconSprite != null)
                {
                    notif.IconSprite.spriteName = IconSpriteName;
                }

                if (notif.Title != null && Title != null)
                {
                    // A null Title keeps the prefab's title text; otherwise the title is
                    // upper-cased.
                    notif.Title.text = Title.ToUpper();
                }

                if (notif.Description != null)
                {
                    notif.Description.text = Description;
                }

                return notif;
            }
        }

        return null;
    }
}
