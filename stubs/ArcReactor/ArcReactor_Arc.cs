// Stand-in for the Arc Reactor lightning-effect asset: not rebuilt; an arc holds the fields the game sets and renders nothing. Written for this project from its callers.
using UnityEngine;

/// <summary>A lightning arc drawn through its shape transforms for lifetime seconds (nothing is drawn here).</summary>
public class ArcReactor_Arc : MonoBehaviour
{
	public float lifetime;
	public Transform[] shapeTransforms;
}
