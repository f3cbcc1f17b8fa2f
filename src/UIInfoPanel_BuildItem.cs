/*
 * A stats info panel for a build item, with title, level, description, build info and icon.
 */
using UnityEngine;

public class UIInfoPanel_BuildItem : UIInfoPanel_Stats
{
    #region Fields
    public UILabel Title;
    public UILabel Level;
    public UILabel Description;
    public UILabel BuildInfoDescription;
    public UISprite Icon;
    #endregion
}
