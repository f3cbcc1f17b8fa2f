using UnityEngine;

/// <summary>
/// A class for a GameEffect that modifies the game object's engines by the specified modifier amount.
/// </summary>
public class GameEffect_EngineModifier : GameEffect
{
    public float Modifier;
    public float AccelerationModifier;

    protected override void OnAttached()
    {
        if (component != null)
        {
            //We're only interested in complex ship movement components.
            MovementComponent_Complex_Ship movementComp = component.GetComponent<MovementComponent_Complex_Ship>();
            if (movementComp != null)
            {
                // MaxSpeed and both angular values share Modifier; only Acceleration uses
                // AccelerationModifier.
                movementComp.MovementData.MaxSpeed.AddModifier(Modifier);
                movementComp.MovementData.Acceleration.AddModifier(AccelerationModifier);
                movementComp.MovementData.MaxAngularSpeed.AddModifier(Modifier);
                movementComp.MovementData.AngularAcceleration.AddModifier(Modifier);
            }
        }
    }

    protected override void OnRemoved()
    {
        if (component != null)
        {
            //We're only interested in complex ship movement components.
            MovementComponent_Complex_Ship movementComp = component.GetComponent<MovementComponent_Complex_Ship>();
            if (movementComp != null)
            {
                // Must remove exactly the values added in OnAttached, so the fields must not
                // change while attached.
                movementComp.MovementData.MaxSpeed.RemoveModifier(Modifier);
                movementComp.MovementData.Acceleration.RemoveModifier(AccelerationModifier);
                movementComp.MovementData.MaxAngularSpeed.RemoveModifier(Modifier);
                movementComp.MovementData.AngularAcceleration.RemoveModifier(Modifier);
            }
        }
    }
}
