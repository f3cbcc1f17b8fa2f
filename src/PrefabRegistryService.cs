using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

// A list of every prefab that exists in the game
[AddComponentMenu("Scripts/Core/Services/PrefabRegistryService")]
public class PrefabRegistryService : GameService
{
	#region Singleton Variable
	public static PrefabRegistryService Instance { get; private set; }
	#endregion

	private List<UnityEngine.Object>					prefabs;
	private Dictionary<int, UnityEngine.Object>			prefabsByID;

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		prefabs			= new List<UnityEngine.Object>();

		// Create a list of all prefab objects
		GameObject[] gameObjects = Resources.FindObjectsOfTypeAll<GameObject>();	// Note - this function is a bit odd. It returns even inactive objects, but also doesn't return things that aren't loaded

		// Add game objects
		foreach (GameObject go in gameObjects)
		{
			// GameObjects without the "Pooled" tag are left out of the registry entirely.
			if (go.tag == "Pooled")	// Note that this means every prefab must be tagged as "Pooled"
			{
				prefabs.Add(go);
			}
		}
		// Add the scriptable objects
		PooledScriptableObject[] scriptableObjects = Resources.FindObjectsOfTypeAll<PooledScriptableObject>();	// Note - this function is a bit odd. It returns even inactive objects, but also doesn't return things that aren't loaded
		foreach (PooledScriptableObject scriptableObject in scriptableObjects)
		{
			prefabs.Add(scriptableObject);
		}

		// Create a dictionary of all prefabs by their name (hash) as an ID
		prefabsByID = new Dictionary<int, UnityEngine.Object>();
		foreach (UnityEngine.Object prefab in prefabs)
		{
			// The ID is the name's string hash, so two prefabs with equal names, or names whose
			// hashes collide, conflict. The second one stays in the prefabs list but cannot be
			// found by ID.
			int prefabKey = prefab.name.GetHashCode();
			if (prefabsByID.ContainsKey(prefabKey))
			{
				LogService.LogMessage(ELogChannel.Error, "Conflicting prefab ID found for asset " + prefab.name + ". Each prefab must have a unique name.");
			}
			else
			{
				prefabsByID.Add(prefabKey, prefab);
			}
		}
	}

	public T[] GetPrefabs<T>() where T : UnityEngine.Object
	{
		List<T> found = new List<T>();
		foreach (UnityEngine.Object prefab in prefabs)
		{
			T castPrefab = prefab as T;
			if (castPrefab != null)
			{
				found.Add(castPrefab);
			}
		}
		return found.ToArray();
	}

	public UnityEngine.Object GetPrefabByID(int id)
	{
		if (prefabsByID.ContainsKey(id))
		{
			return prefabsByID[id];
		}
		return null;
	}

	/// <summary>
	/// Gives the same hash used as the registry key, or 0 for a null object. This does not check
	/// that the ID is actually registered.
	/// </summary>
	public int GetPrefabID(UnityEngine.Object obj)
	{
		if (obj != null && obj.name != null)
		{
			return obj.name.GetHashCode();
		}
		return 0;
	}
}
