/// <summary>
/// A station piece type with no behaviour beyond the base piece.
/// </summary>
public class SSPieceComponent_Population : SSPieceComponent
{
} // class SSPieceComponent_Population
