/*
 * This keeps a reticule on the local player's current target and colours its outer and inner
 * sprites by the target's state. When the target differs from the object held by the attach
 * component, the reticule re-attaches and picks dead, hostile or neutral colours. While the target
 * stays the same, it only switches to the dead colours once the target dies. With no target it
 * hides the frame and clears the attachment, so the next target is treated as new.
 */
using System;
using UnityEngine;

public class UISelectionReticule : MonoBehaviour
{
	/// <summary>
	/// Serializable so that each colour set can be edited in the inspector.
	/// </summary>
	[Serializable]
	public struct SelectionReticuleColor
	{
		public Color HostileColor;
		public Color DeadColor;
		public Color NeutralColor;
	}

	public UIWidget Frame;

	public SelectionReticuleColor OuterColor;
	public SelectionReticuleColor InnerColor;

	public UISprite OuterSprite;
	public UISprite InnerSprite;

	private UIAttachToWorldObject cachedAttachComponent;

	private void Awake()
	{
		this.cachedAttachComponent = this.GetComponent<UIAttachToWorldObject>();
		this.Frame.alpha = 0;
	}

	private void FixedUpdate()
	{
		if (this.cachedAttachComponent != null)
		{
			Player localPlayer = PlayerService.Instance.LocalPlayer;
			if ((localPlayer != null) && (localPlayer.Controlled != null))
			{
				GameObject target = localPlayer.Controlled.Target.GetObject();
				if (target != null)
				{
					// Targets without a SelectionComponent are not attached and leave the reticule
					// as it was.
					if (target != this.cachedAttachComponent.AttachedTo.GetObject())
					{
						SelectionComponent selectionComp = target.GetComponent<SelectionComponent>();
						if (selectionComp != null)
						{
							this.Frame.alpha = 1;
							this.cachedAttachComponent.AttachedTo = localPlayer.Controlled.Target;

							// Neutral stays unless the target has a damage component: dead takes
							// precedence, and hostility is checked only for living targets that
							// have a faction.
							Color outerSpriteColor = this.OuterColor.NeutralColor;
							Color innerSpriteColor = this.InnerColor.NeutralColor;

							DamageComponent damageComp = target.GetComponent<DamageComponent>();
							if (damageComp != null)
							{
								if (damageComp.IsDead() == true)
								{
									outerSpriteColor = this.OuterColor.DeadColor;
									innerSpriteColor = this.InnerColor.DeadColor;
								}
								else
								{
									FactionComponent targetFactionComp = target.GetComponent<FactionComponent>();
									if (targetFactionComp != null)
									{
										EFactionRelationship relationship = FactionService.Instance.GetRelationship(localPlayer.FactionID, targetFactionComp.FactionID);
										if (relationship == EFactionRelationship.Hostile)
										{
											outerSpriteColor = this.OuterColor.HostileColor;
											innerSpriteColor = this.InnerColor.HostileColor;
										}
									}
								}
							}
							this.OuterSprite.color = outerSpriteColor;
							this.InnerSprite.color = innerSpriteColor;
						}
					}
					else
					{
						// For an unchanged target only death is rechecked, so a change of
						// relationship shows only after the target changes.
						DamageComponent damageComp = target.GetComponent<DamageComponent>();
						if ((damageComp != null) && damageComp.IsDead() == true)
						{
							this.OuterSprite.color = this.OuterColor.DeadColor;
							this.InnerSprite.color = this.InnerColor.DeadColor;
						}
					}
				}
				else
				{
					this.Frame.alpha = 0;
					// Clearing makes the next target compare unequal, which forces a fresh attach
					// and colour choice.
					this.cachedAttachComponent.AttachedTo.Clear();
				}
			}
		}
	}
}
