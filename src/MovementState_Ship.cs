/*
 * Ship base state that caches the owner cast to the ship component. ShipComponent is null when the
 * owner is not a ship, which is why ship states check it.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState_Ship : MovementState
{
    public MovementComponent_Complex_Ship ShipComponent { get; private set; }

    public override void Init()
    {
        base.Init();

        ShipComponent = Component as MovementComponent_Complex_Ship;
    }
}
