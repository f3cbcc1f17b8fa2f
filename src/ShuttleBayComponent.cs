/*
 * Game component holding one Transform, which shuttles use as their final point inside the end
 * bay.
 */
using UnityEngine;

public class ShuttleBayComponent : GameComponent {

	public Transform StartEndTransform;
}
