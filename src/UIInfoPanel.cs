/*
 * Base for tooltip-style info panels that appear beside the mouse cursor. Awake marks each panel
 * to be destroyed once it transitions off. Create copies a prefab under the HUD screen. On the
 * first LateUpdate the panel is placed once next to the cursor and then pushed back inside the
 * screen.
 */
using UnityEngine;

public abstract class UIInfoPanel : UIPopup
{
    #region Fields
    public UISprite Frame;

    /// <summary>
    /// Gap in pixels between the cursor and the panel's corner.
    /// </summary>
    private Vector3 MouseOffset = new Vector3(25, 25, 0);
    /// <summary>
    /// Placement runs only once, so the panel does not follow the cursor after it first appears.
    /// </summary>
    private bool positionUpdated;
    #endregion

    #region Functions
    protected UIInfoPanel() { }

    protected override void Awake()
    {
        base.Awake();

        destroyOnTransitionOff = true;
    }

    /// <summary>
    /// Returns null if the prefab is null, no HUD screen exists, or the copy has no UIInfoPanel.
    /// </summary>
    public UIInfoPanel Create(UIInfoPanel panelPrefab)
    {
        if(panelPrefab != null)
        {
            UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();
            if(hudScreen != null)
            {
                GameObject panelObject = NGUITools.AddChild(hudScreen.gameObject, panelPrefab.gameObject);
                if(panelObject != null)
                {
                    return panelObject.GetComponent<UIInfoPanel>();
                }
            }
        }
        return null;
    }
    private void LateUpdate()
    {
        if(positionUpdated == false)
        {
            positionUpdated = true;
            // Converts the cursor position, whose pixels start at the lower left, to coordinates
            // centred on the screen. It then shifts by half the frame so that the frame's
            // lower-left corner sits at cursor plus offset. With a 1920x1080 screen, the cursor at
            // (100,100) and a 200x100 frame, this gives (125,125) - (960,540) + (100,50) =
            // (-735,-365).
            Vector3 position = Input.mousePosition + MouseOffset;
            position -= (new Vector3(Screen.width, Screen.height, 0) * 0.5f);
            position += new Vector3(Frame.localSize.x, Frame.localSize.y, 0) * 0.5f;
            position -= Frame.transform.localPosition;

            if(position.y + Frame.transform.localPosition.y + (Frame.localSize.y * 0.5f) > (Screen.height * 0.5f))
            { // Outside top
                // Moves the panel below the cursor, so the frame's top edge sits MouseOffset.y
                // under it.
                position.y = Input.mousePosition.y - MouseOffset.y - (Screen.height * 0.5f) - (Frame.localSize.y * 0.5f) -
                             Frame.transform.localPosition.y;
            }
            if(position.y + Frame.transform.localPosition.y - (Frame.localSize.y * 0.5f) < -(Screen.height * 0.5f))
            { // Outside bottom
                // Raises the panel by exactly the amount its bottom edge falls below the screen.
                position.y += Mathf.Abs(position.y + Frame.transform.localPosition.y - (Frame.localSize.y * 0.5f) + (Screen.height * 0.5f));
            }
            if(position.x + Frame.transform.localPosition.x + (Frame.localSize.x * 0.5f) > (Screen.width * 0.5f))
            { // Outside right
                // Flips the panel to the left of the cursor by mirroring the offset on x.
                position.x = Input.mousePosition.x - MouseOffset.x - (Screen.width * 0.5f) - (Frame.localSize.x * 0.5f) -
                             Frame.transform.localPosition.x;
            }
            if(position.x + Frame.transform.localPosition.x - (Frame.localSize.x * 0.5f) < -(Screen.width * 0.5f))
            { // Outside left
                // Moves the panel right by exactly the amount its left edge falls past the screen.
                position.x += Mathf.Abs(position.x + Frame.transform.localPosition.x - (Frame.localSize.x * 0.5f) + (Screen.width * 0.5f));
            }

            transform.localPosition = position;
        }
    }
    #endregion
}
