/// <summary>
/// Three faction relationship levels, implicitly numbered 0 to 2 from Hostile to Friendly.
/// </summary>
public enum EFactionRelationship
{
	Hostile,
	Neutral,
	Friendly
}
