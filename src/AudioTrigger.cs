/*
 * Starts its AudioEffect whenever any collider enters this trigger, unless the sound is already
 * playing, so repeated entries do not restart it.
 */
using UnityEngine;

public class AudioTrigger : MonoBehaviour
{
	public AudioEffect Sound;

	protected void OnTriggerEnter(Collider collider)
	{
		if(Sound != null)
		{
			if(!Sound.IsPlaying())
			{
				Sound.StartAudio();
			}
		}
	}
}
