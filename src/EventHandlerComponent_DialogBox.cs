/*
 * Shows a dialog box, filled with an icon, title and description, to the local player when the
 * parent event activates this handler and that player is involved.
 */
using System;
using UnityEngine;

public class EventHandlerComponent_DialogBox : EventHandlerComponent
{
    public UIDialogBox DialogBox;

    public string IconSpriteName;
    public string Title;
    public string Description;

    protected override void OnActivated()
    {
        base.OnActivated();

        // Show the dialog box to anyone who is involved.
        if (eventComponent != null && eventComponent.IsPlayerInvolvedInEvent(PlayerService.Instance.LocalPlayer))
        {
            UIDialogBox dialogBox = CreateDialogBox();
            if (dialogBox != null)
            {
                dialogBox.TransitionOn();
            }
        }
    }

    protected virtual UIDialogBox CreateDialogBox()
    {
        // Called only after OnActivated has checked eventComponent; the dialog is created for the
        // event's object.
        UIDialogBox dialogBox = UIDialogBox.Create(DialogBox, eventComponent.gameObject);
        if (dialogBox != null)
        {
            if (dialogBox.Icon != null)
            {
                dialogBox.Icon.spriteName = IconSpriteName;
            }

            if (dialogBox.Title != null && Title != null)
            {
                // The title is shown in upper case, and a null Title leaves the prefab's text as
                // it is.
                dialogBox.Title.text = Title.ToUpper();
            }

            if (dialogBox.Description != null)
            {
                dialogBox.Description.text = Description;
            }
        }

        return dialogBox;
    }
}
