using UnityEngine;

/// <summary>
/// Lists the recent servers kept in the preferences. Choosing one makes it the start menu's server
/// and remembers it; a new one is added under the typed name and address and chosen. Both return to
/// the start menu.
/// </summary>
public class UIScreen_ChooseServer : UIScreen
{
	public UIGrid ServerGrid;
	public UIServerListItem ServerListItemPrefab;
	// The text typed into the new server's name and address fields.
	public UILabel NewServerName;
	public UILabel NewServerAddress;

	public override void TransitionOn()
	{
		base.TransitionOn();

		RefreshList();
	}

	private void RefreshList()
	{
		ClearGrid(this.ServerGrid);

		foreach (ServerSave server in GamePreferences.Instance.GetRecentServers())
		{
			GameObject itemGO = NGUITools.AddChild(this.ServerGrid.gameObject, this.ServerListItemPrefab.gameObject);
			UIServerListItem item = itemGO.GetComponent<UIServerListItem>();
			item.NameLabel.text = server.ServerName;
			item.AddressLabel.text = server.IPAddress;
		}

		this.ServerGrid.Reposition();
	}

	public void OnServerButtonPressed(UIServerListItem item)
	{
		ServerSave server = GamePreferences.Instance.GetRecentServer(item.NameLabel.text);
		if (server != null)
		{
			ChooseServer(server);
		}
	}

	/// <summary>
	/// Removing the chosen server also clears it from the start menu.
	/// </summary>
	public void OnDeleteButtonPressed(UIServerListItem item)
	{
		string serverName = item.NameLabel.text;
		GamePreferences.Instance.RemoveRecentServer(serverName);

		UIScreen_MenuStart menu = UIService.Instance.GetScreen<UIScreen_MenuStart>();
		if (menu != null && menu.LoadedServer != null && menu.LoadedServer.ServerName == serverName)
		{
			menu.LoadedServer = null;
		}
		if (GamePreferences.Instance.LastServerName == serverName)
		{
			GamePreferences.Instance.LastServerName = null;
			GamePreferences.Instance.LastServerIP = null;
		}
		GamePreferences.Instance.SavePreferences();

		RefreshList();
	}

	/// <summary>
	/// Both a name and an address are needed; a known name only gets its address updated.
	/// </summary>
	public void OnCreateButtonPressed()
	{
		string serverName = this.NewServerName.text.Trim();
		string address = this.NewServerAddress.text.Trim();
		if (serverName.Length == 0 || address.Length == 0)
		{
			LogService.LogMessage(ELogChannel.Warning, "A server needs a name and an address");
			return;
		}

		ServerSave server = new ServerSave();
		server.ServerName = serverName;
		server.IPAddress = address;
		GamePreferences.Instance.AddRecentServer(server);

		ChooseServer(GamePreferences.Instance.GetRecentServer(serverName));
	}

	public void OnBackButtonPressed()
	{
		ReturnToMenu();
	}

	private void ChooseServer(ServerSave server)
	{
		UIService.Instance.GetScreen<UIScreen_MenuStart>().LoadedServer = server;
		GamePreferences.Instance.LastServerName = server.ServerName;
		GamePreferences.Instance.LastServerIP = server.IPAddress;
		GamePreferences.Instance.SavePreferences();

		ReturnToMenu();
	}
}
