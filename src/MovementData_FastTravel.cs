/*
 * Adds fast-travel timings in seconds and the distance below which a cruise target is ignored. The
 * states compare these timings against Time.time.
 */
using UnityEngine;

public class MovementData_FastTravel : MovementData
{
    public readonly float FastTravelChargeUpTime = 6;
    public readonly float FastTravelChargeDownTime = 2;
    public readonly float FastTravelIgnoreDesiredPosDist = 500;
}
