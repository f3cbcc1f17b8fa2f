/*
 * Extends the dialog-box handler by adding the configured name and value rows when the created
 * dialog is a stats dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventHandlerComponent_DialogBox_Stats : EventHandlerComponent_DialogBox
{
    [Serializable]
    public struct StatEntry
    {
        public string NameString;
        public string ValueString;
    }

    public List<StatEntry> Stats;

    protected override UIDialogBox CreateDialogBox()
    {
        // A prefab that is not a stats dialog is shown without rows.
        UIDialogBox dialogBox = base.CreateDialogBox();
        UIDialogBox_Stats statsDialogBox = dialogBox as UIDialogBox_Stats;
        if (statsDialogBox != null)
        {
            // Rows are added in list order, after the base has set the icon, title and
            // description.
            for (int i = 0; i < Stats.Count; i++)
            {
                statsDialogBox.AddStat(Stats[i].NameString, Stats[i].ValueString);
            }
        }

        return dialogBox;
    }
}
