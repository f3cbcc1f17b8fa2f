using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Lists the saved profiles (the files in the profile save folder). Choosing one loads it as the
/// player's profile and remembers it in the preferences; a new one is saved under the typed name
/// and chosen. Both return to the start menu.
/// </summary>
public class UIScreen_ChooseProfile : UIScreen
{
	public UIGrid ProfileGrid;
	public UIProfileListItem ProfileListItemPrefab;
	// The text typed into the new profile's name field.
	public UILabel NewProfileName;

	public override void TransitionOn()
	{
		base.TransitionOn();

		RefreshList();
	}

	/// <summary>
	/// Rebuilds one entry per profile file, sorted by name.
	/// </summary>
	private void RefreshList()
	{
		ClearGrid(this.ProfileGrid);

		if (Directory.Exists(PlayerProfile.SaveDirectory))
		{
			string[] files = Directory.GetFiles(PlayerProfile.SaveDirectory, "*" + PlayerProfile.FileExtension);
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			foreach (string file in files)
			{
				GameObject itemGO = NGUITools.AddChild(this.ProfileGrid.gameObject, this.ProfileListItemPrefab.gameObject);
				itemGO.GetComponent<UIProfileListItem>().NameLabel.text = Path.GetFileNameWithoutExtension(file);
			}
		}

		this.ProfileGrid.Reposition();
	}

	public void OnProfileButtonPressed(UIProfileListItem item)
	{
		PlayerProfile profile = PlayerProfile.LoadProfile(item.NameLabel.text);
		if (profile != null)
		{
			ChooseProfile(profile);
		}
	}

	/// <summary>
	/// Deleting the chosen profile also forgets it, so the start menu no longer offers it.
	/// </summary>
	public void OnDeleteButtonPressed(UIProfileListItem item)
	{
		string profileName = item.NameLabel.text;
		File.Delete(PlayerProfile.GetSavePath(profileName));
		LogService.LogMessage(ELogChannel.General, "Deleted profile " + profileName);

		if (PlayerService.Instance.LoadedProfile != null && PlayerService.Instance.LoadedProfile.ProfileName == profileName)
		{
			PlayerService.Instance.LoadedProfile = null;
		}
		if (GamePreferences.Instance.LastProfileName == profileName)
		{
			GamePreferences.Instance.LastProfileName = null;
			GamePreferences.Instance.SavePreferences();
		}

		RefreshList();
	}

	/// <summary>
	/// A new profile gets fresh GUIDs from its constructor. An empty name or the name of an
	/// existing profile is refused.
	/// </summary>
	public void OnCreateButtonPressed()
	{
		string profileName = this.NewProfileName.text.Trim();
		if (profileName.Length == 0 || File.Exists(PlayerProfile.GetSavePath(profileName)))
		{
			LogService.LogMessage(ELogChannel.Warning, "Cannot create a profile named '" + profileName + "'");
			return;
		}

		PlayerProfile profile = new PlayerProfile();
		profile.ProfileName = profileName;
		profile.SaveProfile();
		LogService.LogMessage(ELogChannel.General, "Created profile " + profileName);

		ChooseProfile(profile);
	}

	public void OnBackButtonPressed()
	{
		ReturnToMenu();
	}

	private void ChooseProfile(PlayerProfile profile)
	{
		PlayerService.Instance.LoadedProfile = profile;
		GamePreferences.Instance.LastProfileName = profile.ProfileName;
		GamePreferences.Instance.SavePreferences();

		ReturnToMenu();
	}
}
