using UnityEngine;

/// <summary>
/// Mining phase of the shuttle: holds at the mining target for MineDuration seconds, then hands
/// over to ReturnCargo.
/// </summary>
public class AIState_Ship_MiningShuttle_Mine : AIState_Ship_MiningShuttle
{
#pragma warning disable 649

    /// <summary>
    /// Seconds spent mining, measured from TimePushed; zero or less ends mining on the first update
    /// that finds the target.
    /// </summary>
    public float MineDuration;

#pragma warning restore 649

    // Called every time AI enters this state from another type of state.
    public override void OnPushed()
    {
        base.OnPushed();

        // Target the mining target, and use necessary abilities
        if (MiningShipAIComponent != null)
        {
            // Re-aim at the mining target every time the state is entered, since an earlier state
            // may have pointed Target elsewhere.
            MiningShipAIComponent.Target = MiningShipAIComponent.MiningTarget;

            MiningShipAIComponent.TryToUseSpecialActions();
        }
    }

    // Called once per frame that AI is in this state.
    public override void OnUpdate()
    {
        if (MiningShipAIComponent != null)
        {
            GameObject targetObject = MiningShipAIComponent.MiningTarget.GetObject();

            if (targetObject != null)
            {
                // Move within range of the target
                MiningShipAIComponent.MoveToDesiredRangeAndOrientation(targetObject, true);

                // Time.time and TimePushed are both in seconds, so with MineDuration 5 and a push
                // at 10.0, cargo return starts on the first frame after 15.0.
                if (Time.time - TimePushed > MineDuration)
                {
                    // Mining is complete, so push return cargo state
                    MiningShipAIComponent.PushState(typeof(AIState_Ship_MiningShuttle_ReturnCargo));
                }
            }
            else
            {
                // A mining target that no longer exists ends mining at once, so the shuttle never
                // waits on a missing object.
                MiningShipAIComponent.PushState(typeof(AIState_Ship_MiningShuttle_ReturnCargo));
            }
        }
    }

    // Called every time AI leaves this state for another type of state.
    public override void OnPopped()
    {
        // This runs whenever the state is left, including the early exit on a missing target, so
        // the transfer below is skipped when the mining target is gone.
        base.OnPopped();

        // Transfer cargo from AI to his target
        if (MiningShipAIComponent != null && MiningShipAIComponent.MiningTarget.GetObject() != null)
        {
            // Inventory moves from the mining target to the shuttle, using the object the target
            // resolves to at pop time.
            MiningShipAIComponent.TransferInventory(MiningShipAIComponent.gameObject, MiningShipAIComponent.MiningTarget.GetObject());
        }
    }
}

/// <summary>
/// Approach phase: keeps closing on the mining target and switches to Mine once inside the maximum
/// desired range.
/// </summary>
public class AIState_Ship_MiningShuttle_MoveToTarget : AIState_Ship_MiningShuttle
{
    // Called once per frame that AI is in this state.
    public override void OnUpdate()
    {
        if (MiningShipAIComponent != null)
        {
            GameObject targetObject = MiningShipAIComponent.MiningTarget.GetObject();

            if (targetObject != null)
            {
                MiningShipAIComponent.MoveToDesiredRangeAndOrientation(targetObject, true);

                // Squared distances avoid a square root; with Maximum 50 the test is sqrMagnitude
                // below 2500.
                if (((MiningShipAIComponent.transform.position - targetObject.transform.position).sqrMagnitude < ((MiningShipAIComponent.DesiredRangeToTarget.Maximum) * (MiningShipAIComponent.DesiredRangeToTarget.Maximum))))
                {
                    MiningShipAIComponent.PushState(typeof(AIState_Ship_MiningShuttle_Mine));
                }
            }
        }
    }
}

/// <summary>
/// Return phase: flies to the named socket on the return target, or to its centre, and docks once
/// within ReturnRange.
/// </summary>
public class AIState_Ship_MiningShuttle_ReturnCargo : AIState_Ship_MiningShuttle
{
#pragma warning disable 649

    /// <summary>
    /// Socket looked up on the return target's SocketComponent; if it is not found the ship heads
    /// for the target's own position.
    /// </summary>
    public string ReturnSocketName;

#pragma warning restore 649

    // Called once per frame that AI is in this state.
    public override void OnUpdate()
    {
        if (MiningShipAIComponent != null)
        {
            GameObject targetObject = MiningShipAIComponent.ReturnTarget.GetObject();

            if (targetObject != null)
            {
                Transform socketTransform;

                // Pick either the closest socket, or the center of the host
                SocketComponent socketComponent = targetObject.GetComponent<SocketComponent>();

                if (socketComponent != null &&
                    socketComponent.GetSocket(ReturnSocketName, out socketTransform))
                {
                    MiningShipAIComponent.MoveToDesiredRange(socketTransform, 0.0f, 0.0f, true);
                }
                else
                {
                    MiningShipAIComponent.MoveToDesiredRange(targetObject, 0.0f, 0.0f, true);
                }

                // Range is measured to the target's centre, not to the socket, so a socket further
                // out than ReturnRange from the centre can keep the ship from docking.
                if (((MiningShipAIComponent.transform.position - targetObject.transform.position).sqrMagnitude < ((MiningShipAIComponent.ReturnRange) * (MiningShipAIComponent.ReturnRange))))
                {
                    // Dock the ship
                    MiningShipAIComponent.DockShuttle();
                }
            }
        }
    }
}
