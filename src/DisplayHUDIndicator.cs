using UnityEngine;

public class DisplayHUDIndicator : MonoBehaviour 
{
	public UIHUDIndicator IndicatorPrefab;

	private UIHUDIndicator indicator;

	/// <summary>
	/// The indicator is removed both when this object is disabled and when it leaves view, so none
	/// outlive their source.
	/// </summary>
	private void OnDisable()
	{
		DestroyIndicator();
	}

	private void OnBecameVisible()
	{
		// At most one indicator per object. The prefab's ShouldCreateIndicator decides whether one
		// is created at all.
		if (indicator == null && IndicatorPrefab != null && IndicatorPrefab.ShouldCreateIndicator(gameObject))
		{
			// Might someday want to support other parents other than the HUD, but UIScreen is the only one that currently has a root for us to change
			GameObject indicatorGO = NGUITools.AddChild(UIService.Instance.GetScreen<UIScreen_HUD>().gameObject, IndicatorPrefab.gameObject);
			if (indicatorGO != null)
			{
				indicator = indicatorGO.GetComponent<UIHUDIndicator>();
				if (indicator != null)
				{
					indicator.SetSource(gameObject);
				}
			}
		}
	}

	private void OnBecameInvisible()
	{
		DestroyIndicator();
	}

	private void DestroyIndicator()
	{
		if (indicator != null)
		{
			GameManager.Instance.DestroyOrRecycleObject(indicator.gameObject);
			indicator = null;
		}
	}
}
