/*
 * Holds the grid that UINotification.Create puts new notifications under.
 */
using UnityEngine;

public class UINotificationFrame : MonoBehaviour
{
    #region Fields
    public UIGrid NotificationGrid;
    #endregion
}
