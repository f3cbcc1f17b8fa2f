/// <summary>
/// Channels for LogService; Error, Warning and General also go to the console in debug builds.
/// </summary>
public enum ELogChannel
{
	General,
	Warning,
	Error,
	GameObject
}
