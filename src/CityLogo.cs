/*
 * Holds the two sprites, background and icon, that make up a city logo.
 */
using UnityEngine;

public class CityLogo : MonoBehaviour
{
	public UISprite Background;
	public UISprite Icon;
}
