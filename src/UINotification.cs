/*
 * A HUD notification tied to a game object. Create copies a prefab into the HUD notification grid
 * and records the source and frame. FixedUpdate closes the notification once the source object is
 * gone. A left click toggles the notification's popup and closes all other popups first, so at
 * most one is open. A right click dismisses the notification.
 */
using UnityEngine;

public class UINotification : UIPopup
{
    #region Fields
    public UISprite IconSprite;
    public UILabel Title;
    public UILabel Description;
    public UIPopup Popup;
    public AudioClip RightClickSound;
    [HideInInspector]
    public UINotificationFrame Frame;
    [HideInInspector]
    protected SoftReference<GameObject> source;
    #endregion

    #region Functions
    /// <summary>
    /// Returns null, adding nothing, if the prefab is null or the HUD, its notification frame or
    /// grid is missing.
    /// </summary>
    public static UINotification Create(UINotification notification, GameObject source)
    {
        UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();
        if(notification != null && hudScreen != null && hudScreen.NotificationFrame != null &&
           hudScreen.NotificationFrame.NotificationGrid != null)
        {
            GameObject noticeObject = NGUITools.AddChild(hudScreen.NotificationFrame.NotificationGrid.gameObject, notification.gameObject);
            if(noticeObject != null)
            {
                // The copy is also registered with the grid so it is included in the grid's
                // layout.
                hudScreen.NotificationFrame.NotificationGrid.AddChild(noticeObject.transform);
                UINotification noticeComponent = noticeObject.GetComponent<UINotification>();
                if(noticeComponent != null)
                {
                    // Create is what sets source and Frame. FixedUpdate and CloseNotification rely
                    // on both.
                    noticeComponent.source = SoftReferenceService.Instance.GetSoftRef(source);
                    noticeComponent.Frame = hudScreen.NotificationFrame;
                    return noticeComponent;
                }
            }
        }
        return null;
    }
    protected override void Awake()
    {
        base.Awake();

        // The notification is destroyed once it transitions off.
        destroyOnTransitionOff = true;

        if(Popup != null)
        {
            // The popup starts hidden so the first left click opens it.
            Popup.gameObject.SetActive(false);
        }
    }
    private void FixedUpdate()
    {
        // Checked every physics step. When the referenced object no longer exists, the
        // notification removes itself.
        GameObject _source = source.GetObject();
        if(_source == null)
        {
            CloseNotification();
        }
    }
    private void OnClick()
    {
        if(enabled)
        {
            // -2 is the right mouse button
            if(UICamera.currentTouchID == -2)
            {
                if(RightClickSound != null)
                {
                    NGUITools.PlaySound(RightClickSound);
                }

                CloseNotification();
            }
            else if(Popup != null)
            {
                if(Popup.gameObject.activeSelf == false)
                {
                    UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();
                    if(hudScreen != null && hudScreen.NotificationFrame != null && hudScreen.NotificationFrame.NotificationGrid != null)
                    {
                        // Every notification in the grid closes its popup, including this one,
                        // before this popup opens.
                        foreach(UINotification notification in hudScreen.NotificationFrame.NotificationGrid.GetComponentsInChildren<UINotification>())
                        {
                            notification.ClosePopup();
                        }
                    }
                    Popup.TransitionOn();
                }
                else
                {
                    Popup.TransitionOff();
                }
            }
        }
    }
    public void ClosePopup()
    {
        if(Popup != null && Popup.gameObject.activeSelf == true)
        {
            Popup.TransitionOff();
        }
    }
    /// <summary>
    /// Transitions the notification off, takes it out of the grid layout, and closes its popup.
    /// </summary>
    public void CloseNotification()
    {
        TransitionOff();

        Frame.NotificationGrid.RemoveChild(gameObject.transform);

        if(Popup != null)
        {
            Popup.TransitionOff();
        }
    }
    #endregion
}
