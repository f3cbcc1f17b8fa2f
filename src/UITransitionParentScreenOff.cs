/*
 * On click, this deactivates the nearest parent UIScreen through UIService by its type.
 */
using UnityEngine;

public class UITransitionParentScreenOff : MonoBehaviour
{
	private void OnClick()
	{
		// Click messages can still reach a disabled component, so the enabled flag is checked
		// here.
		if (this.enabled == true)
		{
			UIScreen parentScreen = this.GetComponentInParent<UIScreen>();
			if (parentScreen != null)
			{
				UIService.Instance.DeactivateScreen(parentScreen.GetType());
			}
		}
	}
}
