/*
 * Base for a state of a complex movement component. It provides hooks for being pushed, for each
 * physics step and for being popped, plus network initialisation hooks. Subclasses read
 * PushedTimestamp against Time.time for their timeouts.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState : PooledScriptableObject
{
    public MovementComponent_Complex Component { get; private set; }
    
    [HideInInspector]
    public float PushedTimestamp;
    
    #region Model

    /// <summary>
    /// The owning component must be set before the state's hooks run, since subclasses read
    /// Component without always checking it.
    /// </summary>
    public virtual void SetComponent(MovementComponent_Complex component)
    {
        Component = component;
    }

    #endregion
    #region States

    public virtual void OnPushed()
    {
    }

    public virtual void OnFixedUpdate()
    {
    }

    public virtual void OnPopped()
    {
    }

    #endregion
    #region Networking
    
    public virtual void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        
    }

    public virtual void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        
    }

    #endregion
}
