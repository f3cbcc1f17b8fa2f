/*
 * Decides whether an object may land: it must lie within ValidLandingAngle degrees of straight up
 * from at least one landing spot. With a 30 degree limit, an object directly above a spot passes
 * at 0 degrees.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandingAreaComponent : GameComponent
{
    public float ValidLandingAngle;
    public List<Transform> LandingSpots;

    public bool IsInValidLandingPosition(GameObject obj)
    {
        if (obj != null)
        {
            foreach (Transform spot in LandingSpots)
            {
                if (Vector3.Angle((obj.transform.position - spot.position), new Vector3(0, 1, 0)) < ValidLandingAngle)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
