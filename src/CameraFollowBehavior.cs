using UnityEngine;

/// <summary>
/// How the camera follows a ship: how far back along its view direction it sits, and how quickly
/// it catches up (a FollowSpeed of 0 keeps the ship locked in the centre).
/// </summary>
[System.Serializable]
public class CameraFollowBehavior
{
	public float Distance = 150.0f;
	public float FollowSpeed = 5.0f;
}
