/*
 * Base quick message component holding the label for its text.
 */
using UnityEngine;

public class UIQuickMessage : MonoBehaviour
{
	public UILabel Label;
}
