/*
 * Creates every screen in ScreenPrefabsToLoad once under UIRoot, keeps it inactive and indexed by
 * its concrete type, then turns on the starting screens. Screens are afterwards looked up and
 * shown or hidden by type, with activeScreens recording which are on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// This service handles the creation, management, and destruction of UI screens and popups
[AddComponentMenu("Scripts/Core/Services/UIService")]
public class UIService : GameService
{
	#region Singleton Variable
	public static UIService Instance { get; private set; }
	#endregion

	public GameObject UIRoot;
	public List<UIScreen> StartingScreenPrefabs;
	public List<UIScreen> ScreenPrefabsToLoad;
	public UIConfirmationDialogBox ConfirmationDialogBoxPrefab;

	private Dictionary<Type, UIScreen> loadedScreens;
	private List<UIScreen> activeScreens;

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		loadedScreens = new Dictionary<Type, UIScreen>();
		activeScreens = new List<UIScreen>();
	}
	
	protected override void PostInit()
	{
		base.PostInit();

		// Load the screens up front
		foreach (UIScreen screenPrefab in ScreenPrefabsToLoad)
		{
			if (screenPrefab != null)
			{
				GameObject screenGO = NGUITools.AddChild(UIRoot, screenPrefab.gameObject);
				if (screenGO != null)
				{
					screenGO.SetActive(false);
					UIScreen screen = screenGO.GetComponent<UIScreen>();
					if (screen != null)
					{
						// Keyed by the exact runtime type, so two prefabs with the same screen
						// type make Add throw.
						loadedScreens.Add(screen.GetType(), screen);
					}
				}
			}
		}

		// Activate the default screens
		foreach (UIScreen startingScrean in StartingScreenPrefabs)
		{
			// Only the prefab's type is used, so a starting screen must also be in
			// ScreenPrefabsToLoad; otherwise ActivateScreen finds nothing and skips it.
			ActivateScreen(startingScrean.GetType());
		}
	}

	public T GetScreen<T>() where T : UIScreen
	{
		Type t = typeof(T);
		// Lookup is by exact type, so asking for a base screen type returns null.
		if (loadedScreens.ContainsKey(t))
		{
			return loadedScreens[t] as T;
		}
		return null;
	}

	public UIScreen GetScreen(Type t)
	{
		if (loadedScreens.ContainsKey(t))
		{
			return loadedScreens[t];
		}
		return null;
	}

	public void ActivateScreen(Type t)
	{
		UIScreen screen = GetScreen(t);
		// The active list makes repeated activation a no-op rather than a second transition.
		if (screen != null && !activeScreens.Contains(screen))
		{
			screen.TransitionOn();
			activeScreens.Add(screen);
		}
	}

	public void DeactivateScreen(Type t)
	{
		UIScreen screen = GetScreen(t);
		if (screen != null && activeScreens.Contains(screen))
		{
			screen.TransitionOff();
			activeScreens.Remove(screen);
		}
	}
}
