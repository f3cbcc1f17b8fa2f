/*
 * A stats info panel for a ship, with title, corporate logo and name, description, and icon with
 * background.
 */
using UnityEngine;

public class UIInfoPanel_Ship : UIInfoPanel_Stats
{
    #region Fields
    public UILabel Title;
    public UISprite CorporateLogo;
    public UILabel CorporateName;
    public UILabel Description;
    public UISprite Icon;
    public UISprite IconBackground;
    #endregion
}
