using UnityEngine;

public abstract class UIDisplayInfoPanel : MonoBehaviour
{
	public UIInfoPanel PanelPrefab;

	private UIInfoPanel panelInstance;

	/// <summary>
	/// Creates at most one panel per hover. When the hover ends, the panel is transitioned off and
	/// forgotten.
	/// </summary>
	public void OnHover(bool isOver)
	{
		if (isOver && panelInstance == null)
		{
			panelInstance = CreatePanel();
			if (panelInstance != null)
			{
				panelInstance.TransitionOn();
			}
		}
		else if (!isOver && panelInstance != null)
		{
			panelInstance.TransitionOff();
			panelInstance = null;
		}
	}
	
	//Clear the info panel in case the user clicks on this button or OnHover was not (properly) triggered
	private void OnPress(bool isDown)
	{
		if (panelInstance != null)
		{
			panelInstance.TransitionOff();
			panelInstance = null;
		}
	}

	private void OnDisable()
	{
		if (panelInstance != null)
		{
			panelInstance.TransitionOff();
			panelInstance = null;
		}
	}

	virtual protected UIInfoPanel CreatePanel()
	{
		if (PanelPrefab != null)
		{
			// The prefab is both the receiver and the argument of Create.
			return PanelPrefab.Create(PanelPrefab);
		}
		return null;
	}
}
