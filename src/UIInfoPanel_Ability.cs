/*
 * A stats info panel for an ability. SetAbility lets the ability fill this panel itself, and a
 * null ability leaves the panel unchanged.
 */
using UnityEngine;

public class UIInfoPanel_Ability : UIInfoPanel_Stats
{
    #region Fields
    public UILabel Title;
    public UILabel Level;
    public UILabel Description;
    public UILabel TargetDescription;
    public UISprite Icon;
    #endregion

    #region Functions
    /*/ Public Interface /*/
    public void SetAbility(SpecialAction ability)
    {
        if(ability != null)
        {
            ability.PopulateInfoPanel(this);
        }
    }
    #endregion
}
