/// <summary>
/// The first byte of every game data message. The values go over the wire as they are, so they
/// must never be renumbered.
/// </summary>
public enum ENetworkGameMessageType : byte
{
	ServerGameWorldInfo = 0,
	ClientGameWorldReady = 1,
	ServerPlayerJoined = 2,
	ServerGameServiceReliableMessage = 3,
	ServerGameObjectInitializationData = 4,
	ServerGameObjectDestructionMessage = 5,
	ServerGameObjectUpdateData = 6,
	ClientGameComponentReliableMessage = 7,
	ServerGameComponentReliableMessage = 8,
	ClientPlayerReliableMessage = 9,
	ServerPlayerReliableMessage = 10,
	ServerSpecialActionReliableMessage = 11
}
