/// <summary>
/// The first byte of every game data message. The values are fixed by the literal bytes some
/// writers use (0, 1, 2, 4, 5, 6, 7, 8, 11), so they must never be renumbered.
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
