/*
 * Base class for a timed effect attached to a GameEffectComponent. SetComponent attaches it,
 * PostInit schedules its self-removal, and Recycle or OnComponentDestroyed run OnRemoved and
 * detach it.
 */
using UnityEngine;

public abstract class GameEffect : GameComponent
{
    [Tooltip("How long the effect lasts before being destroyed.")]
    public float Duration;

    protected GameEffectComponent component { get; private set; }
    public float TimeApplied { get; private set; }

    public void SetComponent(GameEffectComponent target)
    {
        if (target != null)
        {
            component = target;
            transform.parent = target.transform;
            TimeApplied = Time.time;
            OnAttached();
        }
    }

    protected override void PostInit()
    {
        base.PostInit();

        // A Duration of zero or less schedules nothing, so the effect lasts until it is removed.
        if (Duration > 0)
        {
            Invoke("RemoveSelf", Duration);
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        if (component != null)
        {
            OnRemoved();

            // Notifies the owner so it drops this effect from its dictionary.
            component.OnEffectCompleted(this);
            component = null;
        }

        transform.parent = null;
    }

    public void OnComponentDestroyed()
    {
        OnRemoved();
        // Cleared before destroy or recycle, so a following Recycle skips OnEffectCompleted while
        // the owner is still iterating over its effects.
        component = null;
        transform.parent = null;
        GameManager.Instance.DestroyOrRecycleObject(gameObject);
    }

    protected void RemoveSelf()
    {
        GameManager.Instance.DestroyOrRecycleObject(gameObject);
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnRemoved()
    {
    }
}
