/*
 * Exposes Play, which asks AudioService to play the global sound effect named SoundName.
 */
using UnityEngine;

public class PlayGlobalSoundEffect : MonoBehaviour 
{
	public string SoundName;

	public void Play()
	{
		AudioService.Instance.PlayGlobalSoundEffect(SoundName);
	}
}
