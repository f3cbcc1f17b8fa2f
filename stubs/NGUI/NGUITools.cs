// Stand-in for the NGUI user interface library: helpers for making UI objects, nothing is drawn or played. Written for this project from its callers.
using System.Linq;
using UnityEngine;

/// <summary>Helper calls of the UI library.</summary>
public static class NGUITools
{
	/// <summary>Clones the prefab and parents the clone under parent, at its origin, unscaled, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = new Vector3(1f, 1f, 1f);
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>The first enabled camera whose culling mask holds the layer (the UI camera for the UI's layer).</summary>
	public static Camera FindCameraForLayer(int layer) { return Camera.allCameras.FirstOrDefault(c => (c.cullingMask & (1 << layer)) != 0); }

	/// <summary>UI sound: the clip is played (silently) on an AudioSource on the main camera, one not playing, so that
	/// sounds played together overlap as one-shots do.</summary>
	public static void PlaySound(AudioClip clip)
	{
		Camera cam = Camera.main;
		if (clip == null || cam == null) return;
		AudioSource source = cam.GetComponents<AudioSource>().FirstOrDefault(s => !s.isPlaying) ?? cam.gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.Play();
	}
}

/// <summary>
/// The UI's event source. currentTouchID names the pointer of the event being sent
/// (-1 left mouse button, -2 right, -3 middle): whoever sends OnClick sets it first.
/// </summary>
public class UICamera : MonoBehaviour
{
	public static int currentTouchID = -1;
}
