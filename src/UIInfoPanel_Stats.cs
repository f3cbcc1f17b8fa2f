/*
 * Base for info panels that list name and value stat rows. Each AddStat call creates a row from
 * StatPrefab under StatStartLocation. The row is placed below the previous ones and marked by
 * StatEndLocation, then its labels are filled and a symbol sprite is chosen. The rows keep the
 * order of the AddStat calls.
 */
using UnityEngine;

public abstract class UIInfoPanel_Stats : UIInfoPanel
{
    #region Enums
    /// <summary>
    /// Selects the sprite shown beside a stat value. None hides the symbol.
    /// </summary>
    public enum EStatSymbol
    {
        None,
        Credits,
        WorkforceIncrease,
        WorkforceDecrease
    }
    #endregion

    #region Fields
    public UIWidget StatStartLocation;
    public UIWidget StatEndLocation;
    public UIInfoPanelStat StatPrefab;

    /// <summary>
    /// Rows created so far. It sets the next row's offset.
    /// </summary>
    private int statCounter;
    #endregion

    #region Functions
    protected UIInfoPanel_Stats() { }

    /*/ Utility /*/
    private UIInfoPanelStat CreateStat()
    {
        // StatPrefab.StatName is required because its height sets the spacing between rows.
        if(StatPrefab != null && StatPrefab.StatName != null && StatStartLocation != null)
        {
            GameObject statObject = NGUITools.AddChild(StatStartLocation.gameObject, StatPrefab.gameObject);
            if(statObject != null)
            {
                // The spacing is one StatName height per row, with each row centred half a height
                // lower. With a height of 20, the fourth row (counter 3) lands at y = -70.
                float y = (-statCounter * StatPrefab.StatName.localSize.y) - (StatPrefab.StatName.localSize.y * 0.5f);
                statObject.transform.localPosition = new Vector3(statObject.transform.localPosition.x, y, statObject.transform.localPosition.z);
                statObject.name = name;

                // Moves StatEndLocation onto the new row and parents it there, so the marker
                // always sits on the newest row.
                StatEndLocation.transform.position = statObject.transform.position;
                StatEndLocation.transform.parent = statObject.transform;

                statCounter++;

                // Returns null when the copy has no UIInfoPanelStat, and both AddStat overloads
                // then skip filling.
                return statObject.GetComponent<UIInfoPanelStat>();
            }
        }
        return null;
    }
    public void AddStat(string name, string value, EStatSymbol symbol)
    {
        UIInfoPanelStat stat = CreateStat();
        if(stat != null)
        {
            // A colon is appended, so "Damage" shows as "Damage:".
            stat.StatName.text = name + ":";
            stat.StatValue.text = value;
            // Without a condition the condition label is hidden by zero alpha.
            stat.StatCondition.alpha = 0;
            SetSymbol(stat, symbol);
        }
    }
    public void AddStat(string name, string value, EStatSymbol symbol, string condition)
    {
        UIInfoPanelStat stat = CreateStat();
        if(stat != null)
        {
            stat.StatName.text = name + ":";
            stat.StatValue.text = value;
            // This overload shows the condition text and keeps the prefab's alpha.
            stat.StatCondition.text = condition;
            SetSymbol(stat, symbol);
        }
    }
    private void SetSymbol(UIInfoPanelStat stat, EStatSymbol symbol)
    {
        if(stat != null)
        {
            switch(symbol)
            {
                case EStatSymbol.None:
                    // For None the sprite is hidden instead of being given a name. Other cases
                    // keep the prefab's alpha.
                    stat.StatSymbol.alpha = 0;
                    break;
                case EStatSymbol.Credits:
                    stat.StatSymbol.spriteName = "Tex_CreditSymbol";
                    break;
                case EStatSymbol.WorkforceIncrease:
                    stat.StatSymbol.spriteName = "Tex_WorkforceIncreaseSymbol";
                    break;
                case EStatSymbol.WorkforceDecrease:
                    stat.StatSymbol.spriteName = "Tex_WorkforceDecreaseSymbol";
                    break;
            }
        }
    }
    #endregion
}
