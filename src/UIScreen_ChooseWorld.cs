using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Lists the saved worlds (the files in the world save folder). Choosing one loads it as the world
/// to host and remembers it in the preferences; a new one is saved, ungenerated, under the typed
/// name and chosen. Both return to the start menu.
/// </summary>
public class UIScreen_ChooseWorld : UIScreen
{
	public UIGrid WorldGrid;
	// One entry per world; its label shows the name, and its choose and delete buttons pass the
	// entry to OnWorldButtonPressed and OnDeleteButtonPressed.
	public GameObject WorldListItemPrefab;
	// The text typed into the new world's name field.
	public UILabel NewWorldName;

	public override void TransitionOn()
	{
		base.TransitionOn();

		RefreshList();
	}

	private void RefreshList()
	{
		ClearGrid(this.WorldGrid);

		if (Directory.Exists(WorldSave.SaveDirectory))
		{
			string[] files = Directory.GetFiles(WorldSave.SaveDirectory, "*" + WorldSave.FileExtension);
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			foreach (string file in files)
			{
				NGUITools.AddChild(this.WorldGrid.gameObject, this.WorldListItemPrefab).GetComponentInChildren<UILabel>().text = Path.GetFileNameWithoutExtension(file);
			}
		}

		this.WorldGrid.Reposition();
	}

	public void OnWorldButtonPressed(GameObject entry)
	{
		WorldSave world = WorldSave.LoadWorld(entry.GetComponentInChildren<UILabel>().text);
		if (world != null)
		{
			ChooseWorld(world);
		}
	}

	/// <summary>
	/// Deleting the chosen world also forgets it, so the start menu no longer offers it.
	/// </summary>
	public void OnDeleteButtonPressed(GameObject entry)
	{
		string worldName = entry.GetComponentInChildren<UILabel>().text;
		File.Delete(WorldSave.GetSavePath(worldName));
		LogService.LogMessage(ELogChannel.General, "Deleted world " + worldName);

		if (GameWorldService.Instance.WorldSave != null && GameWorldService.Instance.WorldSave.WorldName == worldName)
		{
			GameWorldService.Instance.WorldSave = null;
		}
		if (GamePreferences.Instance.LastWorldName == worldName)
		{
			GamePreferences.Instance.LastWorldName = null;
			GamePreferences.Instance.SavePreferences();
		}

		RefreshList();
	}

	/// <summary>
	/// A new world is generated when it is first hosted. An empty name or the name of an existing
	/// world is refused.
	/// </summary>
	public void OnCreateButtonPressed()
	{
		string worldName = this.NewWorldName.text.Trim();
		if (worldName.Length == 0 || File.Exists(WorldSave.GetSavePath(worldName)))
		{
			LogService.LogMessage(ELogChannel.Warning, "Cannot create a world named '" + worldName + "'");
			return;
		}

		WorldSave world = new WorldSave();
		world.WorldName = worldName;
		world.SaveWorld();
		LogService.LogMessage(ELogChannel.General, "Created world " + worldName);

		ChooseWorld(world);
	}

	public void OnBackButtonPressed()
	{
		ReturnToMenu();
	}

	private void ChooseWorld(WorldSave world)
	{
		GameWorldService.Instance.WorldSave = world;
		GamePreferences.Instance.LastWorldName = world.WorldName;
		GamePreferences.Instance.SavePreferences();

		ReturnToMenu();
	}
}
