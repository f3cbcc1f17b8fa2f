/*
 * Finishes the parent event when activated; the finish acts only on the server.
 */
using UnityEngine;

public class EventHandlerComponent_End : EventHandlerComponent
{
    protected override void OnActivated()
    {
        base.OnActivated();

        if (eventComponent != null)
        {
            eventComponent.FinishEvent();
        }
    }
}
