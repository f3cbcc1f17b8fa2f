/*
 * An info panel for a city or station, with labels for services, relationship and size, and an
 * icon with a background. AddStat stacks coloured reputation rows downward from StatStartLocation.
 * Each new row pulls StatEndLocation onto itself, so that marker always sits on the last row.
 */
using UnityEngine;

public class UIInfoPanel_City : UIInfoPanel
{
    #region Fields
    public UILabel Title;
    public UILabel ServicesList;
    public UISprite IconBackground;
    public UISprite Icon;
    public UILabel Relationship;
    public UILabel Size;
    public UIWidget StatStartLocation;
    public UIWidget StatEndLocation;
    public UICityInfoPanelReputationStat StatPrefab;

    /// <summary>
    /// Number of rows added so far. It sets the next row's vertical offset.
    /// </summary>
    private int statCounter;
    #endregion

    #region Functions
    /*/ Public Interface /*/
    public void AddStat(string text, Color color)
    {
        if(StatPrefab != null && StatStartLocation != null)
        {
            GameObject statObject = NGUITools.AddChild(StatStartLocation.gameObject, StatPrefab.gameObject);
            if(statObject != null)
            {
                // Rows are one title height apart, and each row's centre sits half a height below
                // its slot. With a 20 unit title, row 0 sits at -10 and row 2 at -50.
                float y = (-statCounter * StatPrefab.Title.localSize.y) - (StatPrefab.Title.localSize.y * 0.5f);
                statObject.transform.localPosition = new Vector3(statObject.transform.localPosition.x, y, statObject.transform.localPosition.z);
                statObject.name = name;

                // StatEndLocation is moved onto the new row and made its child, so it marks the
                // bottom of the list.
                StatEndLocation.transform.position = statObject.transform.position;
                StatEndLocation.transform.parent = statObject.transform;

                UICityInfoPanelReputationStat stat = statObject.GetComponent<UICityInfoPanelReputationStat>();
                if(stat != null)
                {
                    stat.Title.text = text;
                    stat.Title.color = color;
                    stat.TabSymbol.color = color;
                }

                // Only counts rows that were actually created, so a failed copy leaves no gap in
                // the list.
                statCounter++;
            }
        }
    }
    #endregion
}
