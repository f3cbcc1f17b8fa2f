/// <summary>
/// A station piece type with no behaviour beyond the base piece.
/// </summary>
public class SSPieceComponent_Market : SSPieceComponent
{
} // class SSPieceComponent_Market
