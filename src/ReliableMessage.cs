/// <summary>
/// Message IDs of the game services' reliable messages, sent as the byte after the service type ID.
/// </summary>
public static class ReliableMessage
{
	public enum EMessageType : byte
	{
		ExecuteConsoleCommand
	}
}
