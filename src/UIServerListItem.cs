/*
 * Button handlers on a server entry pass the press, with this entry, to the choose-server screen.
 */
using UnityEngine;

public class UIServerListItem : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel AddressLabel;

	public void OnServerButtonPressed()
	{
		UIService.Instance.GetScreen<UIScreen_ChooseServer>().OnServerButtonPressed(this);
	}

	public void OnDeleteButtonPressed()
	{
		UIService.Instance.GetScreen<UIScreen_ChooseServer>().OnDeleteButtonPressed(this);
	}
}
