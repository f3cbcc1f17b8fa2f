/*
 * Adds no behaviour of its own; projectiles move exactly as the base movement component does.
 */
using UnityEngine;

public class MovementComponent_Projectile : MovementComponent
{
}
