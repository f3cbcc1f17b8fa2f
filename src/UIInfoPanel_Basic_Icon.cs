/*
 * A basic info panel that adds an icon sprite. Event notifications fill it.
 */
using UnityEngine;

public class UIInfoPanel_Basic_Icon : UIInfoPanel_Basic
{
    #region Fields
    public UISprite Icon;
    #endregion
}
