/*
 * Returns Vector3.right rotated by RotateY through a random angle from 0 to 2π.
 */
using UnityEngine;

public class MathHelper
{
    public static Vector3 RandomUnitVector()
    {
        return Vector3.right.RotateY(UnityEngine.Random.Range(0.0f, Mathf.PI * 2.0f));
    }
}
