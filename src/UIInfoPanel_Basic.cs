/*
 * An info panel with only a title label and a description label.
 */
using UnityEngine;

public class UIInfoPanel_Basic : UIInfoPanel
{
    #region Fields
    public UILabel Title;
    public UILabel Description;
    #endregion
}
