/*
 * Tracks one player's standing with one city as separate per-category reputation scores, whose sum
 * becomes the faction relationship value. On the server, OnReputationEvent applies a fixed change
 * for a category, subject to a per-category cooldown and clamp, then pushes the new sum to
 * FactionService and notifies the owning city. Category scores reach clients through
 * WriteRelationshipData and ReadRelationshipData, and reach saves through SaveData and LoadData.
 * Each incoming path recomputes the faction value. The static tables are indexed by the enum's
 * integer value.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;


public class CityPlayerRelationship
{
	/// <summary>
	/// These are the clamp bounds for each category. With the current values the summed
	/// relationship runs from -400 (both negative categories at -200) to 250 (200 plus 50).
	/// </summary>
	public static FloatRange[] CategoryMaxReputations { get; private set; }
	public static float[] CategoryReputationModifications{ get; private set; }
	public static float[] CategoryReputationCooldowns{ get; private set; }
	public static string[] CategoryDisplayStrings{ get; private set; }

	public SSManagerComponent Owner { get; private set; }
	public Player Player { get; private set; }
	public int CityFaction { get; private set; }

	public float[] CategoryReputations { get; private set; }
	/// <summary>
	/// Holds the Time.time of the last accepted event in each category, compared against
	/// CategoryReputationCooldowns.
	/// </summary>
	public float[] CategoryCooldowns { get; private set; }


	public CityPlayerRelationship(SSManagerComponent owner, Player player)
	{
		if (owner == null)
		{
			LogService.LogMessage(ELogChannel.Error, "Null city passed into CityPlayerRelationship constructor.");
		}

		if (player == null)
		{
			LogService.LogMessage(ELogChannel.Error, "Null player passed into CityPlayerRelationship constructor.");
		}

		this.Owner = owner;
		this.Player = player;

		FactionComponent factionComp = Owner.GetComponent<FactionComponent>();

		this.CityFaction = factionComp.FactionID;

		this.CategoryReputations = new float[Enum.GetValues(typeof(ECityRelationshipCategory)).Length];
		this.CategoryCooldowns = new float[Enum.GetValues(typeof(ECityRelationshipCategory)).Length];

		// Starting at Single.MinValue makes the first event in each category pass the cooldown
		// test, because Time.time minus it far exceeds any cooldown.
		for (int idx = 0; idx < CategoryCooldowns.Length; ++idx)
		{
			CategoryCooldowns[idx] = Single.MinValue;
		}
	}

	static CityPlayerRelationship()
	{
		int enumCount = Enum.GetValues(typeof(ECityRelationshipCategory)).Length;

		CategoryMaxReputations = new FloatRange[enumCount];
		CategoryMaxReputations[(int)ECityRelationshipCategory.DestroyShip] = new FloatRange(0.0f, 200.0f);
		CategoryMaxReputations[(int)ECityRelationshipCategory.Trade] = new FloatRange(0.0f, 50.0f);
		CategoryMaxReputations[(int)ECityRelationshipCategory.AttackShip] = new FloatRange(-200.0f, 0.0f);
		CategoryMaxReputations[(int)ECityRelationshipCategory.LoseShip] = new FloatRange(-200.0f, 0.0f);

		CategoryReputationModifications = new float[enumCount];
		CategoryReputationModifications[(int)ECityRelationshipCategory.DestroyShip] = 10.0f;
		CategoryReputationModifications[(int)ECityRelationshipCategory.Trade] = 5.0f;
		CategoryReputationModifications[(int)ECityRelationshipCategory.AttackShip] = -5.0f;
		CategoryReputationModifications[(int)ECityRelationshipCategory.LoseShip] = -15.0f;

		CategoryReputationCooldowns = new float[enumCount];
		CategoryReputationCooldowns[(int)ECityRelationshipCategory.DestroyShip] = 0.0f;
		// Trade is the only category with a cooldown, 180 seconds. A zero cooldown disables the
		// check.
		CategoryReputationCooldowns[(int)ECityRelationshipCategory.Trade] = 3 * 60.0f;
		CategoryReputationCooldowns[(int)ECityRelationshipCategory.AttackShip] = 0.0f;
		CategoryReputationCooldowns[(int)ECityRelationshipCategory.LoseShip] = 0.0f;

		CategoryDisplayStrings = new string[enumCount];
		CategoryDisplayStrings[(int)ECityRelationshipCategory.DestroyShip] = "Came to our aid";
		CategoryDisplayStrings[(int)ECityRelationshipCategory.Trade] = "Traded with us";
		CategoryDisplayStrings[(int)ECityRelationshipCategory.AttackShip] = "Attacked our ships";
		CategoryDisplayStrings[(int)ECityRelationshipCategory.LoseShip] = "Destroyed our ships";
	}


	#region Main Methods
	/// <summary>
	/// Only the server applies events; clients take category values from the network.
	/// </summary>
	public void OnReputationEvent(ECityRelationshipCategory category)
	{
		if (NetworkService.Instance.IsServer)
		{
			int cat = (int)category;

			// Example for Trade: an event accepted at t=100 is followed by one at t=250, which is
			// ignored (150 s). One at t=281 is applied (181 s).
			if (CategoryReputationCooldowns[cat] <= 0.0f || (Time.time - CategoryCooldowns[cat]) > CategoryReputationCooldowns[cat])
			{
				CategoryCooldowns[cat] = Time.time;

				float oldRep = CategoryReputations[cat];

				CategoryReputations[cat] += CategoryReputationModifications[cat];
				// Example: DestroyShip at 195 plus 10 gives 205, clamped to 200. A further event
				// leaves it at 200, so the check below skips the update.
				CategoryReputations[cat] = Mathf.Clamp(CategoryReputations[cat],
													   CategoryMaxReputations[cat].Minimum,
													   CategoryMaxReputations[cat].Maximum);

				if (oldRep != CategoryReputations[cat])
				{
					UpdateFactionService(true);
					this.Owner.OnReputationChanged(this);
				}
			}
		}
	}

	/// <summary>
	/// Writes the sum of all category scores to FactionService. If asked to and the total moved, it
	/// shows a HUD message, but only when this relationship belongs to the local player.
	/// </summary>
	private void UpdateFactionService(bool showLocalPlayerMessage)
	{
		float oldRep = FactionService.Instance.GetRelationshipValue(this.Player.FactionID, this.CityFaction);
		float newRep = 0.0f;

		// Add up all the relationship category reputations to get the new reputation faction relationship.
		for (int idx = 0; idx < CategoryReputations.Length; ++idx)
		{
			newRep += CategoryReputations[idx];
		}

		FactionService.Instance.SetRelationship(this.Player.FactionID, CityFaction, newRep);

		if (showLocalPlayerMessage && oldRep != newRep)
		{
			if (showLocalPlayerMessage && PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer == this.Player)
			{
				UIScreen_HUD hud = UIService.Instance.GetScreen<UIScreen_HUD>();
				UIQuickMessage_Reputation message = hud.CreateQuickMessage(hud.QuickMessage_Reputation.gameObject) as UIQuickMessage_Reputation;

				if (message != null)
				{
					// The delta is taken from the summed total. For example, 20 to 30 shows "(10)"
					// in yellow, and a drop shows red.
					float deltaRep = newRep - oldRep;
					message.Label.text = Owner.StationName + " reputation (" + deltaRep + ")";

					message.Label.color = deltaRep > 0.0f ? Color.yellow : Color.red;

					if (Owner.Logo != null)
					{
						message.Icon.spriteName = Owner.Logo.Icon.spriteName;
						message.Icon.color = Owner.Logo.Icon.color;
						message.IconBackground.color = Owner.Logo.Background.color;
					}
				}
			}
		}
	}
	#endregion


	#region Network
	/// <summary>
	/// Writes one float per category in enum order, with no count. ReadRelationshipData reads as
	/// many values as its own enum has, so both ends need the same category set.
	/// </summary>
	public void WriteRelationshipData(NetOutgoingMessage msg)
	{
		for (int idx = 0; idx < CategoryReputations.Length; ++idx)
		{
			msg.Write(CategoryReputations[idx]);
		}
	}

	public void ReadRelationshipData(NetIncomingMessage msg, bool showLocalPlayerMessage)
	{
		for (int idx = 0; idx < CategoryReputations.Length; ++idx)
		{
			CategoryReputations[idx] = msg.ReadFloat();
		}

		UpdateFactionService(showLocalPlayerMessage);
	}
	#endregion

	/// <summary>
	/// Tags each value with its category in parallel lists, so LoadData maps values by enum value
	/// rather than by position. Existing lists are cleared and reused.
	/// </summary>
	public void SaveData(SaveComponentData_SSManager.PlayerReputationSaveData saveData)
	{
		if (saveData.ReputationCategories == null)
		{
			saveData.ReputationCategories = new List<ECityRelationshipCategory>();
		}
		else
		{
			saveData.ReputationCategories.Clear();
		}

		if (saveData.ReputationValues == null)
		{
			saveData.ReputationValues = new List<float>();
		}
		else
		{
			saveData.ReputationValues.Clear();
		}

		for (int idx = 0; idx < CategoryReputations.Length; ++idx)
		{
			saveData.ReputationCategories.Add((ECityRelationshipCategory)idx);
			saveData.ReputationValues.Add(CategoryReputations[idx]);
		}
	}

	/// <summary>
	/// Only categories present in the save are overwritten; the others keep their current values.
	/// The total is then recomputed without a HUD message.
	/// </summary>
	public void LoadData(SaveComponentData_SSManager.PlayerReputationSaveData saveData)
	{
		for (int idx = 0; idx < saveData.ReputationCategories.Count; ++idx)
		{
			CategoryReputations[(int)saveData.ReputationCategories[idx]] = saveData.ReputationValues[idx];
		}

		UpdateFactionService(false);
	}
}
