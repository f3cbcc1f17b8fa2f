/// <summary>
/// Reputation categories a city keeps per player. CityPlayerRelationship indexes its arrays by
/// these values, so they run 0..n-1; saves store the names.
/// </summary>
public enum ECityRelationshipCategory
{
	DestroyShip,
	Trade,
	AttackShip,
	LoseShip
}
