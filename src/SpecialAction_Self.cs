using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Components of this class are instant effect special actions which give game effects
/// to their authoring parent.
/// 
/// E.g. are used for boosters of engines, shield extensions, weapon boosters, etc.
/// </summary>
public class SpecialAction_Self : SpecialAction
{
	// what gameplay effects to give the parent
	public List<GameEffect> EffectPrefabs;

	public override void PopulateInfoPanel(UIInfoPanel panel)
	{
		// parent
		base.PopulateInfoPanel(panel);

		// cast to ability panel
		UIInfoPanel_Ability abilityPanel = panel as UIInfoPanel_Ability;
		if(abilityPanel != null && abilityPanel.TargetDescription != null)
		{
			// parent style
			abilityPanel.TargetDescription.text = "Self Target: automatically targets your ship.";
		}
	}

	/// <summary>
	/// This runs on every end that starts the action. The effects are skipped when the component
	/// has no GameEffectComponent.
	/// </summary>
	public override void StartAction(bool replicated)
	{
		// parent
		base.StartAction(replicated);

		// validate
		if(Component != null)
		{
			GameEffectComponent effectComp = Component.GetComponent<GameEffectComponent>();
			if(effectComp != null)
			{
				// add any effects to our component
				foreach(GameEffect prefab in EffectPrefabs)
				{
					// Each start applies every listed effect again.
					effectComp.ApplyGameEffect(prefab);
				}
			}
		}
	}

}
