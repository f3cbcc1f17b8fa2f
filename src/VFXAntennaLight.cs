/*
 * Makes an antenna light blink by switching particle emission on for 3 to 6 seconds and off for 2
 * to 4 seconds, with each duration picked at random. The light starts lit on enable. Disabling
 * cancels both pending switches, so enabling again starts a fresh cycle.
 */
using System;
using UnityEngine;

public class VFXAntennaLight : MonoBehaviour
{
	#region Main Methods
	private static FloatRange OnDurationRange = new FloatRange(3.0f, 6.0f);
	private static FloatRange OffDurationRange = new FloatRange(2.0f, 4.0f);

	private void OnEnable()
	{
		TurnLightOn();
	}

	private void OnDisable()
	{
		CancelInvoke("TurnLightOn");
		CancelInvoke("TurnLightOff");
	}

		private void TurnLightOn()
	{
		if (particleSystem != null)
		{
			particleSystem.enableEmission = true;
		}

		Invoke("TurnLightOff", UnityEngine.Random.Range(OnDurationRange.Minimum, OnDurationRange.Maximum));
	}

	private void TurnLightOff()
	{
		if (particleSystem != null)
		{
			particleSystem.enableEmission = false;
		}

		Invoke("TurnLightOn", UnityEngine.Random.Range(OffDurationRange.Minimum, OffDurationRange.Maximum));
	}
	#endregion
}
