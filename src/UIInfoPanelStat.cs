/*
 * Holds one stat row's name, value, condition labels and symbol sprite for UIInfoPanel_Stats.
 */
using UnityEngine;

public class UIInfoPanelStat : MonoBehaviour
{
    #region Fields
    public UILabel StatName;
    public UILabel StatValue;
    public UILabel StatCondition;
    public UISprite StatSymbol;
    #endregion
}
