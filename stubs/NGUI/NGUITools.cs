// Stand-in for the NGUI user interface library: helpers for making UI objects, nothing is drawn or played. Written for this project from its callers.
using System.Collections.Generic;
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

	/// <summary>The camera of the UI camera on that layer; else of the first UI camera; else the main camera.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		UICamera found = UICamera.list.Find(c => c != null && c.gameObject.layer == layer);
		if (found == null) found = UICamera.list.Find(c => c != null);
		Camera cam = found != null ? found.GetComponent<Camera>() : null;
		return cam != null ? cam : Camera.main;
	}

	/// <summary>UI sound: the clip is played (silently) on an AudioSource beside the scene's AudioListener, else the main camera.</summary>
	public static void PlaySound(AudioClip clip)
	{
		AudioListener listener = Object.FindObjectOfType<AudioListener>();
		GameObject go = listener != null ? listener.gameObject : Camera.main != null ? Camera.main.gameObject : null;
		if (clip == null || go == null) return;
		AudioSource source = go.GetComponent<AudioSource>() ?? go.AddComponent<AudioSource>();
		source.clip = clip;
		source.Play();
	}
}

/// <summary>
/// Marks a camera as one that sees the UI. currentTouchID names the pointer of the event being
/// sent (-1 left mouse button, -2 right, -3 middle): whoever sends OnClick sets it first.
/// </summary>
public class UICamera : MonoBehaviour
{
	public static int currentTouchID = -1;
	internal static readonly List<UICamera> list = new List<UICamera>();

	private void Awake() { if (!list.Contains(this)) list.Add(this); }
	private void OnDestroy() { list.Remove(this); }
}
