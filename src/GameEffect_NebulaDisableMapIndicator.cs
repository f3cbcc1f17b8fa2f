/*
 * Hides an object's map indicator while the effect is attached, if its MapComponent is flagged
 * DisabledInNebulae.
 */
using UnityEngine;

/// <summary>
/// An effect that disables a map indicator while the effect exists
/// </summary>
public class GameEffect_NebulaDisableMapIndicator: GameEffect
{
    protected override void OnAttached()
    {
        if (component != null)
        {
            MapComponent mapComp = component.GetComponent<MapComponent>();
            if (mapComp != null && mapComp.DisabledInNebulae)
            {
                mapComp.IndicatorDisabled.AddModifier(true);
            }
        }
    }

    protected override void OnRemoved()
    {
        if (component != null)
        {
            MapComponent mapComp = component.GetComponent<MapComponent>();
            // Checks the same flag as OnAttached, so the modifier removed matches the one added as
            // long as DisabledInNebulae has not changed.
            if (mapComp != null && mapComp.DisabledInNebulae)
            {
                mapComp.IndicatorDisabled.RemoveModifier(true);
            }
        }
    }
}
