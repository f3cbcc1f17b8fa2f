/// <summary>
/// How a client treats a moving object: ClientPredicted follows the server's goals, while
/// ClientControlled (the local player's ship) keeps its own. Used as an array index, so the values
/// run 0..n-1.
/// </summary>
public enum EClientMovementBehavior
{
	ClientPredicted,
	ClientControlled
}
