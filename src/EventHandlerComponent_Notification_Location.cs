/*
 * A notification handler with no added behaviour; it acts exactly like its base.
 */
using UnityEngine;

public class EventHandlerComponent_Notification_Location : EventHandlerComponent_Notification
{
}
