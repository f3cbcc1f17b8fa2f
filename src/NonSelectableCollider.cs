using UnityEngine;

/// <summary>
/// Marker: mouse selection ignores colliders on objects holding this component.
/// </summary>
public class NonSelectableCollider : MonoBehaviour
{
}
