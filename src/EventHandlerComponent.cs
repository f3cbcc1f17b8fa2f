/*
 * Base for actions that an EventComponent triggers by name: each handler fires once per use,
 * optionally after a delay, and subclasses put their work in OnActivated.
 */
using Lidgren.Network;
using UnityEngine;

public abstract class EventHandlerComponent : GameComponent
{
    [Tooltip("The event that activates this handler.")]
    public string ActivateEvent;
    [Tooltip("The amount of time to wait after the event fires before activating this handler.")]
    public float ActivateDelay;

    protected EventComponent eventComponent;

    private bool activated = false;

    protected override void Awake()
    {
        base.Awake();

        // Searches this object and its parents, so the handler must sit under an EventComponent to
        // find one.
        eventComponent = GetComponentInParent<EventComponent>();
    }

    public override void Recycle()
    {
        base.Recycle();

        activated = false;

        CancelInvoke("OnActivated");
        CancelInvoke("EndEventTimer");
    }

    public void Activate()
    {
        if (!activated)
        {
            // Set before any delay, so a repeat activation while waiting is ignored.
            activated = true;
            if (ActivateDelay > 0.0f)
            {
                Invoke("OnActivated", ActivateDelay);
            }
            else
            {
                OnActivated();
            }
        }
    }

    protected virtual void OnActivated()
    {
    }
}
