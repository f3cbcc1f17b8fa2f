/*
 * Base class for an action a player can trigger on an object. IsEnabled and CanStart default to
 * true, and subclasses override them and supply StartInteraction.
 */
using UnityEngine;

public abstract class Interaction : PooledScriptableObject
{
    public string IconAtlasSpriteName;
    public KeyCode KeyboardShortcut;
    public string DisplayName;
    public string DisplayDescription;

    /// <summary>
    /// Set by the owning InteractionComponent before it calls Init, so an override of Init can read
    /// it.
    /// </summary>
    public InteractionComponent Component { get; private set; }

    public void SetComponent(InteractionComponent component)
    {
        Component = component;
    }

    public virtual bool IsEnabled(Player player)
    {
        return true;
    }

    public virtual bool CanStart(Player player)
    {
        return true;
    }

    public abstract void StartInteraction(Player player);
}
