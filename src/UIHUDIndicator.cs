using UnityEngine;

public class UIHUDIndicator : MonoBehaviour
{
	// Hud indicators are composed of a prefab that asks the game QUESTIONS. The answers to these questions determine if an indicator should be created.
	// This is by design, to allow new question / answer sets that can determine visibility via game information
	virtual public bool ShouldCreateIndicator(GameObject source)
	{
		return true;
	}

	// Common set up for an indicator
	virtual public void SetSource(GameObject source)
	{
		UIAttachToWorldObject attachScript = GetComponent<UIAttachToWorldObject>();
		if (attachScript != null)
		{
			attachScript.AttachedTo = SoftReferenceService.Instance.GetSoftRef(source);
		}
	}
}
