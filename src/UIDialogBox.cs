/*
 * Dialog popup placed under the HUD's dialog box table and tied to a source object by soft
 * reference. Create closes any box already showing for the same source before adding the new one,
 * and a positive Duration closes the box on its own after that many seconds.
 */
using UnityEngine;

public class UIDialogBox : UIPopup 
{
	public SoftReference<GameObject> Source;

	// UI
	public UILabel Title;
	public UILabel Description;
	public UISprite Icon;

	public float Duration = 0;

	protected override void Awake()
	{
		base.Awake();

		destroyOnTransitionOff = true;

		// Duration is read in Awake, which runs as the copy is instantiated, so it must already be
		// set on the prefab; zero or less keeps the box open until closed.
		if (Duration > 0)
		{
			Invoke("DurationComplete", Duration);
		}
	}

	private void DurationComplete()
	{
		TransitionOff();
	}

	public static UIDialogBox Create(UIDialogBox dialogBoxPrefab, GameObject source)
	{
		if (dialogBoxPrefab != null)
		{
			// Remove any existing dialog boxes from this source
			UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();
			if (hudScreen != null && hudScreen.DialogBoxTable != null)
			{
				UIDialogBox[] dialogBoxes = hudScreen.DialogBoxTable.GetComponentsInChildren<UIDialogBox>();
				foreach (UIDialogBox box in dialogBoxes)
				{
					if (box != null)
					{
						GameObject boxSource = box.Source.GetObject();
						if (boxSource == source)
						{
							box.CloseDialogBox();
						}
					}
				}

				// Create a new one
				GameObject dialogBoxGO = NGUITools.AddChild(hudScreen.DialogBoxTable.gameObject, dialogBoxPrefab.gameObject);
				if (dialogBoxGO != null)
				{
					UIDialogBox dialogBox = dialogBoxGO.GetComponent<UIDialogBox>();
					if (dialogBox != null)
					{
						dialogBox.Source = SoftReferenceService.Instance.GetSoftRef(source);
						hudScreen.DialogBoxTable.Reposition();
						return dialogBox;
					}
				}
			}
		}
		return null; 
	}

	public void CloseDialogBox()
	{
		TransitionOff();
	}
}
