/// <summary>
/// A server the player has joined, kept in GamePreferences' recent servers.
/// </summary>
public class ServerSave
{
	public string ServerName;
	public string IPAddress;
}
