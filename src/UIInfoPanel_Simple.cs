/*
 * An info panel holding a single description label.
 */
using UnityEngine;

public class UIInfoPanel_Simple : UIInfoPanel
{
    #region Fields
    public UILabel Description;
    #endregion
}
