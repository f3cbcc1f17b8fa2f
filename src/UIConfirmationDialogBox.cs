using UnityEngine;

/// <summary>
/// Yes/no popup whose prefab UIService holds; nothing opens it yet.
/// </summary>
public class UIConfirmationDialogBox : UIPopup
{
}
