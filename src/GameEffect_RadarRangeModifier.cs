/*
 * Adds a flat modifier to the radar range of the controller on this effect's object while the
 * effect is attached, and takes it off when the effect is removed. AI-driven controllers get
 * AIModifier and all others get Modifier.
 */
using UnityEngine;

public class GameEffect_RadarRangeModifier : GameEffect
{
    public float Modifier;
    public float AIModifier;

    protected override void OnAttached()
    {
        if (component != null)
        {
            ControllerComponent controller = component.GetComponent<ControllerComponent>();
            if (controller != null)
            {
                // Removal below takes the same branch, so the value taken off matches the one
                // added, as long as Modifier and AIModifier stay unchanged while attached.
                if (controller as AIControllerComponent != null)
                {
                    controller.RadarRange.AddModifier(AIModifier);
                }
                else
                {
                    controller.RadarRange.AddModifier(Modifier);
                }
            }
        }
    }

    protected override void OnRemoved()
    {
        if (component != null)
        {
            ControllerComponent controller = component.GetComponent<ControllerComponent>();
            if (controller != null)
            {
                if (controller as AIControllerComponent != null)
                {
                    controller.RadarRange.RemoveModifier(AIModifier);
                }
                else
                {
                    controller.RadarRange.RemoveModifier(Modifier);
                }
            }
        }
    }
}
