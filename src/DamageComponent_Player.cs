/*
 * Adds local-player feedback on top of the shared damage logic. It samples shields and hull before
 * calling the base FixedUpdate or Damage, compares them afterwards, and plays sounds, camera shake
 * and HUD quick messages on the changes that matter. PostInit decides whether the ship belongs to
 * the local player and Recycle clears that flag, so other ships run the base behavior with no
 * feedback.
 */
using UnityEngine;

public class DamageComponent_Player : DamageComponent
  {
    public AudioEffect ShieldsUpSound;
    public AudioEffect ShieldsDownSound;
    public AudioEffect HullDamagedSound;
    public AudioEffect HullLowSound;
    public CameraShake HullDamagedCameraShake;
    public float HullDamagedEffectCooldown;
    public float HullWarningThreshold;

    private bool isLocalPlayer;
    private float lastHullDamageEffectTime;

    #region "Loading/Initialization"

    protected override void PostInit()
      {
      base.PostInit();

      // Without a player controller or a player, isLocalPlayer keeps its false value and no
      // feedback is shown.
      PlayerControllerComponent playerControllerComponent = GetComponent<PlayerControllerComponent>();
      if (playerControllerComponent != null && playerControllerComponent.Player != null)
        {
        isLocalPlayer = playerControllerComponent.Player.IsLocalPlayer;
        }
      }

    public override void Recycle()
      {
      base.Recycle();

      isLocalPlayer = false;
      }

    protected override void FixedUpdate()
      {
      // Shields are sampled before regen to detect the rise from zero, which shows the message
      // only for the local player's ship.
      float lastShields = CurrentShields;
      base.FixedUpdate();

      if (isLocalPlayer && lastShields <= 0f && CurrentShields > 0f)
        {
        if (ShieldsUpSound != null)
          {
          ShieldsUpSound.StartAudio();
          }

        UIScreen_HUD screen = UIService.Instance.GetScreen<UIScreen_HUD>();
        UIQuickMessage message = screen.CreateQuickMessage(screen.QuickMessage.gameObject);
        if (message != null)
          {
          message.Label.text = "Shields up";
          message.Label.color = Color.green;
          }
        }
      }
    #endregion "Loading/Initialization"

    #region "Functionality"

    public override void Damage(DamageComponent.DamageInfo info)
      {
      float lastShields = CurrentShields;
      float lastHull = CurrentHull;

      base.Damage(info);

      if (isLocalPlayer)
        {
        // Fires only on the hit that takes shields from above zero to zero, not on later hits
        // while they are down.
        if (lastShields > 0f && CurrentShields <= 0f)
          {
          if (ShieldsDownSound != null)
            {
            ShieldsDownSound.StartAudio();
            }

          UIScreen_HUD screen = UIService.Instance.GetScreen<UIScreen_HUD>();
          UIQuickMessage message = screen.CreateQuickMessage(screen.QuickMessage.gameObject);
          if (message != null)
            {
            message.Label.text = "Shields down";
            message.Label.color = Color.red;
            }
          }

        if (CurrentHull < lastHull)
          {
          // Shake and sound are rate-limited by HullDamagedEffectCooldown; the low-hull warning
          // below is not.
          if (Time.time - lastHullDamageEffectTime > HullDamagedEffectCooldown)
            {
            if (HullDamagedCameraShake != null)
              {
              Camera.main.GetComponent<CameraComponent>().AddCameraShake(HullDamagedCameraShake, transform.position);
              }

            if (HullDamagedSound != null)
              {
              HullDamagedSound.StartAudio();
              }

            lastHullDamageEffectTime = Time.time;
            }

          // The warning fires once, when a hit carries hull across the threshold and leaves it
          // above zero: with MaxHull 100 and threshold 0.25, going from 30 to 20 warns, 20 to 15
          // does not, and 30 to 0 does not.
          if (CurrentHull > 0f && lastHull / MaxHull > HullWarningThreshold && CurrentHull / MaxHull <= HullWarningThreshold)
            {
            if (HullLowSound != null)
              {
              HullLowSound.StartAudio();
              }

            UIScreen_HUD screen = UIService.Instance.GetScreen<UIScreen_HUD>();
            UIQuickMessage message = screen.CreateQuickMessage(screen.QuickMessage.gameObject);
            if (message != null)
              {
              message.Label.text = "Hull integrity low";
              message.Label.color = Color.red;
              }
            }
          }
        }
      }
    #endregion
  }
