/// <summary>
/// Marks asteroid prefabs that each peer spawns locally in active sections.
/// </summary>
public class AsteroidComponent_ClientOnly : AsteroidComponent
{
}
