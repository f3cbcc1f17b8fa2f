// Stand-in for the GameAnalytics service (GA): not rebuilt; design events are written to standard output and sent nowhere. Written for this project from its callers.
using System.Globalization;

/// <summary>Entry point of the analytics service.</summary>
public static class GA
{
	public static readonly GA_API API = new GA_API();

	public class GA_API
	{
		public readonly GA_Design Design = new GA_Design();
	}

	/// <summary>Design events: a name, optionally with a world position.</summary>
	public class GA_Design
	{
		public void NewEvent(string eventName)
		{
			System.Console.WriteLine("GA design event: " + eventName);
		}

		public void NewEvent(string eventName, float x, float y, float z)
		{
			System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "GA design event: {0} at ({1}, {2}, {3})", eventName, x, y, z));
		}
	}
}
