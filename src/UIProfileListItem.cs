/*
 * Button handlers on a profile entry pass the press, with this entry, to the choose-profile
 * screen.
 */
using UnityEngine;

public class UIProfileListItem : MonoBehaviour
{
	public UILabel NameLabel;

	public void OnProfileButtonPressed()
	{
		UIService.Instance.GetScreen<UIScreen_ChooseProfile>().OnProfileButtonPressed(this);
	}

	public void OnDeleteButtonPressed()
	{
		UIService.Instance.GetScreen<UIScreen_ChooseProfile>().OnDeleteButtonPressed(this);
	}
}
