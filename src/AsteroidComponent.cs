/// <summary>
/// Base type that belt sections use to sort asteroid prefabs by name.
/// </summary>
public class AsteroidComponent : GameComponent
{
}
