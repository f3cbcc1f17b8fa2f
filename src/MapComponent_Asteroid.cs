/*
 * A map component for asteroids with no behaviour beyond its base.
 */
using UnityEngine;

public class MapComponent_Asteroid : MapComponent
{
}
