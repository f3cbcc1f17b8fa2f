/// <summary>
/// Anything that can fill in a hover info panel about itself.
/// </summary>
public interface IDisplayInfoPanel
{
	void PopulateInfoPanel(UIInfoPanel panel);
}
