/*
 * This extends UIHUDFrame with a row of interaction buttons for the target of the local player's
 * controller. When the target changes, its interactions are bound to buttons in InteractionGrid,
 * reusing existing buttons and adding prefab instances as needed, and leftover buttons are unbound
 * and hidden. Each physics step, every button's interaction is re-evaluated against the local
 * player, and only enabled ones are shown. The bar sprite is visible only while at least one
 * button is shown.
 */
using UnityEngine;

public class UITargetFrame : UIHUDFrame
{

	public GameObject InteractionButtonPrefab;
	public UISprite InteractionBarSprite;
	public UIGrid InteractionGrid;

	private InteractionComponent cachedInteractionComp;

	/// <summary>
	/// The target comes from the ControllerComponent on the controlled object, and the result is
	/// null when any link in that chain is missing.
	/// </summary>
	protected override GameObject GetTarget()
	{
		if ((PlayerService.Instance.LocalPlayer != null) &&
			(PlayerService.Instance.LocalPlayer.Controlled != null) &&
			(PlayerService.Instance.LocalPlayer.Controlled.gameObject))
		{
			ControllerComponent controller = PlayerService.Instance.LocalPlayer.Controlled.gameObject.GetComponent<ControllerComponent>();
			if (controller != null)
			{
				return controller.Target.GetObject();
			}
		}
		return null;
	}

	protected override void OnTargetChanged()
	{
		// The base runs first, and the inherited cachedTarget is read below.
		base.OnTargetChanged();

		if (this.InteractionBarSprite != null)
		{
			// The bar is shown here, then set again at the end according to whether any
			// interaction is enabled.
			this.InteractionBarSprite.gameObject.SetActive(true);
			// Hidden buttons are found too, so ones hidden for a previous target are reused.
			UIInteractionButton[] interactionButtons = this.InteractionGrid.GetComponentsInChildren<UIInteractionButton>(true);

			bool atLeastOneActiveInteraction = false;

			this.cachedInteractionComp = this.cachedTarget.GetComponent<InteractionComponent>();
			if (this.cachedInteractionComp != null)
			{
				if ((this.InteractionGrid != null) && (this.InteractionButtonPrefab != null))
				{
					// i counts non-null interactions and indexes the existing buttons. With 2
					// existing buttons and 3 interactions, the third interaction gets a new prefab
					// instance added to the grid.
					int i = 0;
					foreach (Interaction interaction in this.cachedInteractionComp.GetInteractions())
					{
						if (interaction != null)
						{
							GameObject interactionUIBtn = null;
							if (i >= interactionButtons.Length)
							{
								interactionUIBtn = NGUITools.AddChild(this.InteractionGrid.gameObject, this.InteractionButtonPrefab);
								this.InteractionGrid.AddChild(interactionUIBtn.transform);
							}
							else
							{
								interactionUIBtn = interactionButtons[i].gameObject;
							}

							if (interactionUIBtn != null)
							{
								UIInteractionButton interactionBtn = interactionUIBtn.GetComponent<UIInteractionButton>();
								if (interactionBtn != null)
								{
									// The binding is kept even when the button is hidden, so
									// FixedUpdate can show it once the interaction becomes
									// enabled.
									interactionBtn.SetInteraction(interaction);
									if (interaction.IsEnabled(PlayerService.Instance.LocalPlayer) == true)
									{
										atLeastOneActiveInteraction = true;
										interactionUIBtn.SetActive(true);
									}
									else
									{
										interactionUIBtn.SetActive(false);
									}
								}
							}

							i++;
						}
					}

					// Buttons left over from a previous target drop its interactions and hide.
					for (; i < interactionButtons.Length; i++)
					{
						interactionButtons[i].SetInteraction(null);
						interactionButtons[i].gameObject.SetActive(false);
					}
				}
			}
			else if (interactionButtons != null)
			{
				// Remove all the buttons
				for (int i = interactionButtons.Length - 1; i >= 0; i--)
				{
					// Without an InteractionComponent the buttons are destroyed or recycled rather
					// than hidden, so a later target builds new ones.
					GameManager.Instance.DestroyOrRecycleObject(interactionButtons[i].gameObject);
				}
			}

			if (atLeastOneActiveInteraction)
			{
				this.InteractionBarSprite.gameObject.SetActive(true);
			}
			else
			{
				this.InteractionBarSprite.gameObject.SetActive(false);
			}
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		bool atLeastOneActiveInteraction = false;

		// Visibility is rechecked every step, hidden buttons included, since an interaction can
		// become enabled or disabled at any time.
		UIInteractionButton[] interactionButtons = this.InteractionGrid.GetComponentsInChildren<UIInteractionButton>(true);
		if (interactionButtons != null)
		{
			foreach (UIInteractionButton interactionButton in interactionButtons)
			{
				// Buttons with no interaction bound stay hidden.
				if ((interactionButton.Interaction != null) &&
					(interactionButton.Interaction.IsEnabled(PlayerService.Instance.LocalPlayer) == true))
				{
					interactionButton.gameObject.SetActive(true);
					atLeastOneActiveInteraction = true;
				}
				else
				{
					interactionButton.gameObject.SetActive(false);
				}
			}
		}
		if (this.InteractionBarSprite != null)
		{
			if (atLeastOneActiveInteraction)
			{
				this.InteractionBarSprite.gameObject.SetActive(true);
			}
			else
			{
				this.InteractionBarSprite.gameObject.SetActive(false);
			}
		}
	}
}
