using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data asset that sets up the death effects and the sinking spiral for DeathComponent.
/// </summary>
public class DeathBehavior : PooledScriptableObject
  {
    // Trail effects persist until the object recycles, so this is a good place to put projectile streamers and thrust flames.
    public List<GameObject> TrailEffects;

    // Death effects are quick one-time effects like explosions.
    public List<GameObject> DeathEffects;
    public int NumDeathEffects;
    public FloatRange DeathEffectsFrequency;
    public bool RandomDeathEffectLocation;

    /// <summary>
    /// Once the object is below this world Y, it is removed 10 s later.
    /// </summary>
    public float DeathSpiralDestroyDepth = -300f;
    public float DeathSpiralTransitionTime = 5f;
    /// <summary>
    /// Given as positive speeds. DeathComponent negates them to get downward velocity.
    /// </summary>
    public FloatRange DeathSpiralDownSpeedRange = new FloatRange(1.5f, 1.5f);
    public float DeathSpiralMaxLateralSpeed = 3f;
    /// <summary>
    /// The maximum also caps rigidbody.maxAngularVelocity during the spiral.
    /// </summary>
    public FloatRange DeathSpiralAngularSpeedRange = new FloatRange(-0.1f, 0.1f);
  }
