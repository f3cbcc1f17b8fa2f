/*
 * Tuning asset for movement: linear and angular acceleration, deceleration and speed caps as
 * DynamicFloat values that are read through CurrentValue, plus a maximum bank angle.
 */
using UnityEngine;

public class MovementData : PooledScriptableObject
{
    [Tooltip("The acceleration in meters per second.")]
    public DynamicFloat Acceleration;
    [Tooltip("Max speed in meters per second.")]
    public DynamicFloat MaxSpeed;
    [Tooltip("The deceleration in meters per second.")]
    public DynamicFloat Deceleration;

    [Tooltip("Max turning speed in radians per second.")]
    public DynamicFloat MaxAngularSpeed;
    [Tooltip("The turning acceleration in radians per second.")]
    public DynamicFloat AngularAcceleration;
    [Tooltip("The turning deceleration in radians per second.")]
    public DynamicFloat AngularDeceleration;
    [Tooltip("The maximum angle in degrees that the ship can tilt.")]
    public float MaxTiltAngle;

    /// <summary>
    /// Readonly fields are not serialised by Unity, so these thresholds keep these values and
    /// cannot be changed per asset.
    /// </summary>
    public readonly float DesiredPositionReachedThreshold = 3;
    /// <summary>
    /// A quarter of a degree stored in radians, about 0.0044.
    /// </summary>
    public readonly float OrientationReachedThreshold = 0.25f * Mathf.Deg2Rad;
    public readonly float StoppedSpeedThreshold = .05f;
    public readonly float TiltAngularThrustThreshold = .05f;
}
