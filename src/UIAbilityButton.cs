/*
 * Shows one ability on the HUD as a clickable button with its icon, hotkey and cooldown.
 * SetAbility must be called first: it stores the ability, sets the icon and works out the key
 * label, and every later step reads that stored Ability. Start caches the cooldown sprite and
 * label, and FixedUpdate uses them each physics step to show or hide the countdown. A click starts
 * the ability or enters aim mode, and hovering hands the ability to an info panel.
 */
using UnityEngine;

public class UIAbilityButton : MonoBehaviour, IDisplayInfoPanel
{
    #region Fields
    public GameObject Icon;
    public GameObject KeyLabel;
    public GameObject CooldownIndicator;
    public GameObject CooldownLabel;

    /// <summary>
    /// Cached in Start; while either is null, FixedUpdate neither fills nor shows that part of the
    /// cooldown display.
    /// </summary>
    private UISprite cooldownIndicatorSprite;
    private UILabel cooldownIndicatorLabel;
    #endregion

    #region Functions
    /*/ Properties /*/
    public SpecialAction Ability { get; private set; }
    /*/ Unity Functions /*/
    private void Start()
    {
        if(CooldownIndicator != null)
        {
            cooldownIndicatorSprite = CooldownIndicator.GetComponent<UISprite>();
        }
        if(CooldownLabel != null)
        {
            cooldownIndicatorLabel = CooldownLabel.GetComponent<UILabel>();
        }
    }
    /*/ Public Interface /*/
    public void SetAbility(SpecialAction ability)
    {
        // The new ability is stored even when it is null, so OnClick, FixedUpdate and
        // PopulateInfoPanel all see the change. The icon and key label are only updated for a
        // non-null ability.
        Ability = ability;
        if(Ability != null)
        {
            if(Icon != null)
            {
                UISprite icon = Icon.GetComponent<UISprite>();
                if(icon != null)
                {
                    icon.spriteName = ability.IconAtlasSpriteName;
                }
            }

            if(Ability.Component != null && Ability.Component.gameObject != null)
            {
                PlayerControllerComponent playerController = Ability.Component.gameObject.GetComponent<PlayerControllerComponent>();
                // Only the local player's buttons get a key label, and only when a hotkey list
                // exists.
                if(playerController != null && playerController.Player != null && playerController.Player.IsLocalPlayer == true &&
                   playerController.AbilityHotkeys != null)
                {
                    if(KeyLabel != null)
                    {
                        UILabel keyLabel = KeyLabel.GetComponent<UILabel>();
                        if(keyLabel != null)
                        {
                            // The hotkey is matched by position: i counts where this ability sits
                            // in the owner's HUD action list, and the same index picks the key. If
                            // the ability is third, AbilityHotkeys[2] is used.
                            int i = 0;
                            foreach(SpecialAction action in Ability.Component.GetHUDSpecialActions())
                            {
                                if(action == ability)
                                {
                                    // If the ability's index is past the end of the hotkey list,
                                    // the label keeps its previous text.
                                    if(i < playerController.AbilityHotkeys.Count)
                                    {
                                        // The "Alpha" prefix is removed from the key's name, so a
                                        // key named "Alpha1" shows as "1".
                                        keyLabel.text = playerController.AbilityHotkeys[i].ToString().Replace("Alpha", string.Empty);
                                    }
                                    break;
                                }
                                i++;
                            }
                        }
                    }
                }
            }
        }
    }
    private void OnClick()
    {
        // CanStart(false) must pass before anything happens, so a click during cooldown or while
        // the ability is blocked does nothing.
        if(enabled && Ability != null && Ability.Component != null && Ability.Component.gameObject != null && Ability.CanStart(false))
        {
            PlayerControllerComponent playerController = Ability.Component.gameObject.GetComponent<PlayerControllerComponent>();
            if(playerController != null && playerController.Player != null && playerController.Player.IsLocalPlayer == true)
            {
                SpecialAction_Aimed aimedAction = Ability as SpecialAction_Aimed;
                // Abilities aimed at the mouse position are not started here. Control passes to
                // the player controller's aim mode, which picks the target.
                if(aimedAction != null && aimedAction.AimType == SpecialAction_Aimed.ESpecialActionAimType.ToMouseLocation)
                {
                    playerController.StartAimMode(aimedAction);
                }
                else
                {
                    Ability.Component.TryStartSpecialAction(Ability);
                }
            }
        }
    }
    private void FixedUpdate()
    {
        bool isCooling = false;
        if(Ability != null)
        {
            // The remaining time drives both the fill and the text. A positive value means the
            // ability is cooling down.
            float remainingCooldown = Ability.GetCooldownRemaining();
            if(remainingCooldown > 0)
            {
                isCooling = true;
                if(CooldownIndicator != null && cooldownIndicatorSprite != null)
                {
                    CooldownIndicator.SetActive(true);
                    // The fill shows the share of cooldown still left. 3 seconds left of 10 gives
                    // 0.3. A Cooldown of zero or less gives 0, so the division is never by zero.
                    cooldownIndicatorSprite.fillAmount = Ability.Cooldown > 0 ? (remainingCooldown / Ability.Cooldown) : 0;
                }
                if(CooldownLabel != null && cooldownIndicatorLabel != null)
                {
                    CooldownLabel.SetActive(true);
                    // Under one second one decimal is shown, so 0.43 reads "0.4". From one second
                    // up the value is cut to whole seconds, so 2.7 reads "2".
                    if(remainingCooldown < 1)
                    {
                        cooldownIndicatorLabel.text = remainingCooldown.ToString("0.0");
                    }
                    else
                    {
                        cooldownIndicatorLabel.text = ((int)remainingCooldown).ToString();
                    }
                }
            }
        }
        // With no ability, or no time left, both cooldown widgets are hidden.
        if(isCooling == false)
        {
            if(CooldownIndicator != null)
            {
                CooldownIndicator.SetActive(false);
            }
            if(CooldownLabel != null)
            {
                CooldownLabel.SetActive(false);
            }
        }
    }
    /// <summary>
    /// With no ability set, the panel is left as it is.
    /// </summary>
    public void PopulateInfoPanel(UIInfoPanel panel)
    {
        if(Ability != null)
        {
            Ability.PopulateInfoPanel(panel);
        }
    }
    #endregion
}
