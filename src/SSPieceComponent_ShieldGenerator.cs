/// <summary>
/// A shield generator piece. After the base panel stats, it adds its ShieldStrength as a Shields
/// line, and unlike the base class it does so even without a local player.
/// </summary>
public class SSPieceComponent_ShieldGenerator : SSPieceComponent
{
	public float ShieldStrength;
	
	#region SSPieceComponent Functions
	public override void PopulateInfoPanel(UIInfoPanel panel)
	{
		base.PopulateInfoPanel(panel);
		
		UIInfoPanel_BuildItem myPanel = panel as UIInfoPanel_BuildItem;
		if (myPanel != null)
		{
			myPanel.AddStat("Shields", ShieldStrength.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
		}
	}
	#endregion
} // class SSPieceComponent_ShieldGenerator
