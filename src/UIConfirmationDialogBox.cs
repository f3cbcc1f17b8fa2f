using System;
using UnityEngine;

/// <summary>
/// Yes/no popup: runs OnConfirmed when confirmed, then closes either way.
/// </summary>
public class UIConfirmationDialogBox : UIPopup
{
	public UILabel Description;

	public Action OnConfirmed;

	public void OnConfirmButtonPressed()
	{
		if (this.OnConfirmed != null)
		{
			this.OnConfirmed();
		}
		TransitionOff();
	}

	public void OnCancelButtonPressed()
	{
		TransitionOff();
	}
}
