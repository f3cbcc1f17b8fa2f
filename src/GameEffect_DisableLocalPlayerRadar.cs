using UnityEngine;

/// <summary>
/// An effect that, for the local player, disables the radar component and disables the radar indicator from being up for the duration of the effect.
/// Ideal for use to disable a radar when a ship receives a critical.
/// </summary>
public class GameEffect_DisableLocalPlayerRadar : GameEffect
{
    /// <summary>
    /// Only acts when the host is the local player's ship; other players' radar is untouched.
    /// </summary>
    protected override void OnAttached()
    {
        if(component != null)
        {
            PlayerControllerComponent pcComp = component.GetComponent<PlayerControllerComponent>();
            if(pcComp != null && pcComp.Player != null && pcComp.Player.IsLocalPlayer)
            {
                UIService.Instance.GetScreen<UIScreen_HUD>().Radar.SetRadarEnabled(false);
                //It seems silly to have to do this, but it's because when you are using a cloak and it's on (so the energy system is disabling the radar)
                //it won't turn back on after this effect completes.
                DamageComponent damageComp = component.GetComponent<DamageComponent>();
                if(damageComp != null)
                {
                    // Removing the effect on death turns the radar back on, even when a cloak's
                    // energy system had it switched off.
                    damageComp.OnDeath += new DamageComponent.DeathDelegate(OnDeath);
                }
            }
        }
    }

    protected override void OnRemoved()
    {
        if (component != null)
        {
            DamageComponent damageComp = component.GetComponent<DamageComponent>();
            if (damageComp != null)
            {
                damageComp.OnDeath -= new DamageComponent.DeathDelegate(OnDeath);
            }

            PlayerControllerComponent pcComp = component.GetComponent<PlayerControllerComponent>();
            if (pcComp != null && pcComp.Player != null && pcComp.Player.IsLocalPlayer)
            {
                // Must check the same conditions as OnAttached so the radar is only re-enabled
                // where it was disabled.
                UIService.Instance.GetScreen<UIScreen_HUD>().Radar.SetRadarEnabled(true);
            }
        }
    }

    void OnDeath(DamageComponent damageComp, bool spawnedDead)
    {
        RemoveSelf();
    }
}
