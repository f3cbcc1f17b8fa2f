using UnityEngine;

/// <summary>
/// Target frame button for one interaction of the target: icon, name and keyboard shortcut; a
/// click asks to start the interaction.
/// </summary>
public class UIInteractionButton : MonoBehaviour
{
	public UISprite Icon;
	public UILabel NameLabel;
	public UILabel KeyLabel;

	public Interaction Interaction { get; private set; }

	public void SetInteraction(Interaction interaction)
	{
		this.Interaction = interaction;
		if (interaction != null)
		{
			if (this.Icon != null)
			{
				this.Icon.spriteName = interaction.IconAtlasSpriteName;
			}
			if (this.NameLabel != null)
			{
				this.NameLabel.text = interaction.DisplayName;
			}
			if (this.KeyLabel != null)
			{
				this.KeyLabel.text = interaction.KeyboardShortcut.ToString();
			}
		}
	}

	private void OnClick()
	{
		if (this.enabled && this.Interaction != null && this.Interaction.Component != null)
		{
			this.Interaction.Component.TryStartInteraction(this.Interaction);
		}
	}
}
