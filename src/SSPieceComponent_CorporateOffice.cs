/// <summary>
/// A station piece type with no behaviour beyond the base piece.
/// </summary>
public class SSPieceComponent_CorporateOffice : SSPieceComponent
{
} // class SSPieceComponent_CorporateOffice
