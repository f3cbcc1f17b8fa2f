using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game HUD: short-lived quick messages, the notification frame, the dialog box table, the
/// radar, one ability button per HUD ability of the ship the local player controls, and a marker
/// where the local player last ordered the ship to go.
/// </summary>
public class UIScreen_HUD : UIScreen
{
	// Quick message prefabs: plain text, with an item icon, and with a city logo.
	public UIQuickMessage QuickMessage;
	public UIQuickMessage_Inventory QuickMessage_Inventory;
	public UIQuickMessage_Reputation QuickMessage_Reputation;
	public UITable QuickMessageTable;
	public float QuickMessageDuration = 3.0f;

	public UINotificationFrame NotificationFrame;
	public UITable DialogBoxTable;
	public UIRadar Radar;

	public UIGrid AbilityGrid;
	public UIAbilityButton AbilityButtonPrefab;

	// A world-space marker, shown for MoveToIndicatorDuration seconds at each ordered position.
	public GameObject MoveToIndicatorPrefab;
	public float MoveToIndicatorDuration = 1.0f;

	private List<UIQuickMessage> quickMessages = new List<UIQuickMessage>();
	private List<float> quickMessageExpiryTimes = new List<float>();
	private PlayerControllerComponent cachedControlled;
	private GameObject moveToIndicator;
	private float moveToIndicatorHideTime;

	/// <summary>
	/// Clones a quick message prefab into the message table, where it stays for
	/// QuickMessageDuration seconds. The caller fills in the text.
	/// </summary>
	public UIQuickMessage CreateQuickMessage(GameObject quickMessagePrefab)
	{
		UIQuickMessage message = NGUITools.AddChild(this.QuickMessageTable.gameObject, quickMessagePrefab).GetComponent<UIQuickMessage>();
		this.quickMessages.Add(message);
		this.quickMessageExpiryTimes.Add(Time.time + this.QuickMessageDuration);
		this.QuickMessageTable.Reposition();
		return message;
	}

	/// <summary>
	/// Reuses one marker, moved to each new position and shown again.
	/// </summary>
	public void OnLocalPlayerMoveToPosition(Vector3 position)
	{
		if (this.moveToIndicator == null)
		{
			this.moveToIndicator = GameManager.Instance.InstantiateGameObject(this.MoveToIndicatorPrefab, position, Quaternion.identity, false);
		}
		this.moveToIndicator.transform.position = position;
		this.moveToIndicator.SetActive(true);
		this.moveToIndicatorHideTime = Time.time + this.MoveToIndicatorDuration;
	}

	private void FixedUpdate()
	{
		while (this.quickMessages.Count > 0 && Time.time >= this.quickMessageExpiryTimes[0])
		{
			// The message may already be gone with its parent.
			if (this.quickMessages[0] != null)
			{
				this.quickMessages[0].gameObject.SetActive(false);
				GameManager.Instance.DestroyOrRecycleObject(this.quickMessages[0].gameObject);
			}
			this.quickMessages.RemoveAt(0);
			this.quickMessageExpiryTimes.RemoveAt(0);
			this.QuickMessageTable.Reposition();
		}

		if (this.moveToIndicator != null && this.moveToIndicator.activeSelf && Time.time >= this.moveToIndicatorHideTime)
		{
			this.moveToIndicator.SetActive(false);
		}

		UpdateAbilityButtons();
	}

	/// <summary>
	/// The buttons are rebuilt whenever the local player controls a different ship (spawn,
	/// respawn, a new ship), in the order of its HUD abilities, which the hotkeys follow too.
	/// </summary>
	private void UpdateAbilityButtons()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		PlayerControllerComponent controlled = (localPlayer != null) ? localPlayer.Controlled : null;
		if (controlled == this.cachedControlled)
		{
			return;
		}
		this.cachedControlled = controlled;

		ClearGrid(this.AbilityGrid);

		SpecialActionComponent specialActions = (controlled != null) ? controlled.GetComponent<SpecialActionComponent>() : null;
		if (specialActions != null)
		{
			foreach (SpecialAction action in specialActions.GetHUDSpecialActions())
			{
				GameObject buttonGO = NGUITools.AddChild(this.AbilityGrid.gameObject, this.AbilityButtonPrefab.gameObject);
				buttonGO.GetComponent<UIAbilityButton>().SetAbility(action);
			}
		}
		this.AbilityGrid.Reposition();
	}
}
