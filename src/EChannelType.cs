/// <summary>
/// Network channels by name. The server's reliable ordered traffic uses channel 0, so generic
/// reliable messages stay in order with it.
/// </summary>
public enum EChannelType
{
	GenericReliableSequenced = 0
}
