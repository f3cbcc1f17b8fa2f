/// <summary>
/// Holds inspector-assigned label and sprite references for one reputation stat row.
/// </summary>
public class UICityInfoPanelReputationStat : UnityEngine.MonoBehaviour 
{
	public UILabel Title;
	public UISprite TabSymbol;
}
