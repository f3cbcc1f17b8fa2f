/// <summary>
/// Describes a corporation with its display name and icon sprites.
/// </summary>
public class Corporation : PooledScriptableObject
{
	public string DisplayName;
	/// <summary>
	/// Icons are stored as sprite names, not as sprite references.
	/// </summary>
	public string IconSpriteName;
	public string IconBackgroundSpriteName;
}
