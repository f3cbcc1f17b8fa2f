/*
 * Fills an icon info panel with an event notification's icon, title and description.
 */
using UnityEngine;

public class UIPopulateInfoPanel_EventNotification : MonoBehaviour, IDisplayInfoPanel
{
    #region Fields
    private EventHandlerComponent_Notification cachedNotification;
    #endregion

    #region Functions
    /*/ Unity Functions /*/
    private void Awake()
    {
        // The notification component is looked up once, on this same object.
        cachedNotification = GetComponent<EventHandlerComponent_Notification>();
    }
    /*/ Public Interface /*/
    public void PopulateInfoPanel(UIInfoPanel panel)
    {
        // Only UIInfoPanel_Basic_Icon panels, including subclasses, are filled. Other panel types
        // are ignored.
        UIInfoPanel_Basic_Icon noticePanel = panel as UIInfoPanel_Basic_Icon;
        if(noticePanel != null && cachedNotification != null)
        {
            noticePanel.Icon.spriteName = cachedNotification.IconSpriteName;
            noticePanel.Title.text = cachedNotification.Title;
            noticePanel.Description.text = cachedNotification.Description;
        }
    }
    #endregion
}
