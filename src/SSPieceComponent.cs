/*
 * Represents one module of a space station. Awake gathers child attach points (reset to detached)
 * and shuttle bays, and turns off position replication. PostInit enables the building effects and
 * hooks the death event. The piece keeps neighbour pieces as soft references and keeps its station
 * manager, which it notifies when it dies or is recycled. Network initialization sends the
 * station's ID with a station-relative offset and rotation, and a receiving piece then places
 * itself and joins that station. The piece also fills a build-item info panel with cost, workforce
 * and damage stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using UnityEngine;

public class SSPieceComponent : GameComponent, IDisplayInfoPanel
{
	/// <summary>
	/// SetSpaceStation assigns this, and Recycle clears it after notifying the station.
	/// </summary>
	public SSManagerComponent SpaceStation { get; private set; }
	public List<ShuttleBayComponent> ShuttleBays { get; private set; }
	
	public int BuildCost;
	public int WorkerCost;
	public int Workers;
	public string SpriteName;
	public string DisplayName;
	public string DisplayDescription;
	public GameObject PreviewMesh;
	public List<GameObject> BuildingEffects;
	
	private List<SSAttachPoint> attachPoints;
	/// <summary>
	/// Keying by Unity instance ID stores each piece at most once. GetObject can later return null,
	/// and GetNeighbours skips those entries.
	/// </summary>
	private Dictionary<int, SoftReference<SSPieceComponent>> neighbours; 	// instance id -> soft reference to component
	
	#region GameComponent Functions
	protected override void Awake()
	{
		base.Awake();
		
		neighbours = new Dictionary<int, SoftReference<SSPieceComponent>>();
		attachPoints = new List<SSAttachPoint>();
		
		foreach (var attachPoint in GetComponentsInChildren<SSAttachPoint>())
		{
			attachPoints.Add(attachPoint);
			attachPoint.SetAttached(false);
		}

		ShuttleBays = new List<ShuttleBayComponent>();
		foreach (var bay in GetComponentsInChildren<ShuttleBayComponent>())
		{
			ShuttleBays.Add(bay);
		}
		
		var netComp = GetComponent<NetworkComponent>();
		if (netComp != null)
		{
			// Placement is sent once as a station-relative offset in the initialization data,
			// rather than through position replication.
			netComp.DisablePositionReplication = true;
		}
	}
	
	protected override void PostInit()
	{
		base.PostInit();
		
		foreach (var fx in BuildingEffects)
		{
			fx.SetActive(true);
		}
		
		// Subscribe to get notified when this piece dies
		DamageComponent damageComp = GetComponent<DamageComponent>();
		if (damageComp != null)
		{
			damageComp.OnDeath += OnDeath;
			
			// A piece that is already dead at this point runs the same teardown as one that dies
			// later, with spawnedDead set to true.
			if (damageComp.IsDead())
			{
				OnDeath(damageComp, true);
			}
		}
	}
	
	public override void Recycle()
	{
		base.Recycle();
		
		if (SpaceStation != null)
		{
			// The manager is told before the reference is dropped, so it can forget this piece.
			SpaceStation.OnPieceRecycled(this);
			SpaceStation = null;
		}
		
		neighbours.Clear();
		
		if (rigidbody != null)
		{
			// This undoes the non-kinematic state that OnDeath sets, so a reused pooled piece
			// starts static.
			rigidbody.isKinematic = true;
		}
		
		foreach (var attachPoint in attachPoints)
		{
			attachPoint.SetAttached(false);
		}
	}
	#endregion
	
	#region SSPieceComponent Functions
	public void SetSpaceStation(SSManagerComponent station)
	{
		SpaceStation = station;
	}
	
	public void AddNeighbour(SSPieceComponent piece)
	{
		// Null pieces and pieces that are already neighbours are ignored.
		if (piece != null && !neighbours.ContainsKey(piece.GetInstanceID()))
		{
			neighbours.Add(piece.GetInstanceID(), SoftReferenceService.Instance.GetSoftRef<SSPieceComponent>(piece));
		}
	}
	
	public void RemoveNeighbour(SSPieceComponent piece)
	{
		if (piece != null && neighbours.ContainsKey(piece.GetInstanceID()))
		{
			neighbours.Remove(piece.GetInstanceID());
		}
	}
	
	public void ClearNeighbours()
	{
		neighbours.Clear();
	}
	
	public IEnumerable<SSPieceComponent> GetNeighbours()
	{
		// The iterator is lazy and runs when the caller enumerates it. Adding or removing
		// neighbours during that enumeration makes the Dictionary throw.
		foreach (var pieceRef in neighbours.Values)
		{
			SSPieceComponent piece = pieceRef.GetObject();
			if (piece != null)
			{
				yield return piece;
			}
		}
	}
	
	public IEnumerable<SSAttachPoint> GetAttachPoints()
	{
		foreach (var attachPoint in attachPoints)
		{
			yield return attachPoint;
		}
	}
	#endregion
	
	#region Events
		/** Called by subscribers DamageComponent damage/death events. */
	private void OnDeath(DamageComponent damageComp, bool spawnedDead)
	{
		// Unparent ourselves (if a group of pieces is destroyed this is what makes them disconnect from each other)
		transform.parent = null; 
		
		// Enable/disable local things (no need to do it on the object itself since we account for the rigidbody check)
		if (rigidbody != null)
		{
			// The detached piece is handed over to physics.
			rigidbody.isKinematic = false;
		}
		
		// Notify station manager
		if (SpaceStation != null)
		{
			// The manager is notified before the neighbours are cleared.
			SpaceStation.OnPieceDied(this);
		}
		
		// Clear neighbours
		neighbours.Clear();
		
		foreach (var fx in BuildingEffects)
		{
			fx.SetActive(false);
		}
	}
	#endregion
	
	#region IDisplayInfoPanel Functions
	public virtual void PopulateInfoPanel(UIInfoPanel panel)
	{
		// Default implementation
		UIInfoPanel_BuildItem myPanel = panel as UIInfoPanel_BuildItem;
		// Only build-item panels are filled. A local player is required because the cost lines
		// compare against that player's credits and workforce.
		if (myPanel != null && PlayerService.Instance.LocalPlayer != null)
		{
			// Sprite
			if (myPanel.Icon != null)
			{
				myPanel.Icon.spriteName = SpriteName;
			}
			
			// Title
			if (myPanel.Title != null && DisplayName != null)
			{
				myPanel.Title.text = DisplayName.ToUpper();
			}
			
			// Description
			if (myPanel.Description != null)
			{
				myPanel.Description.text = DisplayDescription;
			}

			// Cost
			if (BuildCost > 0)
			{
				if (PlayerService.Instance.LocalPlayer.CurrentCredits < BuildCost) // Can't afford
				{
					// For example, BuildCost 500 with 320 credits shows "500" plus " (need 180
					// more)". N0 adds group separators, such as 1,500.
					myPanel.AddStat("Cost", BuildCost.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.Credits, " (need " + (BuildCost - PlayerService.Instance.LocalPlayer.CurrentCredits).ToString("N0") + " more)");
				}
				else
				{
					myPanel.AddStat("Cost", BuildCost.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.Credits);
				}
			}
			
			// Workforce Cost
			if (WorkerCost > 0)
			{
				// For example, UsedWorkforce 8 + WorkerCost 3 > TotalWorkforce 10, so the line
				// adds " (need 1 more)". Without a station, the plain line is shown.
				if (PlayerService.Instance.LocalPlayer.SpaceStation != null && PlayerService.Instance.LocalPlayer.SpaceStation.UsedWorkforce + WorkerCost > PlayerService.Instance.LocalPlayer.SpaceStation.TotalWorkforce)
				{
					myPanel.AddStat("Workforce Required", WorkerCost.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.WorkforceDecrease, " (need " + (PlayerService.Instance.LocalPlayer.SpaceStation.UsedWorkforce + WorkerCost - PlayerService.Instance.LocalPlayer.SpaceStation.TotalWorkforce).ToString("N0") + " more)");
				}
				else
				{
					myPanel.AddStat("Workforce Required", WorkerCost.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.WorkforceDecrease);
				}
			}
			
			// Workforce Count (worker housing)
			if (Workers > 0)
			{
				myPanel.AddStat("Workforce Increase", Workers.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.WorkforceIncrease);
			}

			// Damage Stats (hull, armor, shields)
			var damageComp = GetComponent<DamageComponent>();
			if (damageComp != null)
			{
				// Each damage stat is listed only if its starting value is positive.
				if (damageComp.StartingHull > 0.0f)
				{
					myPanel.AddStat("Hull", damageComp.StartingHull.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
				}
				
				if (damageComp.StartingArmor > 0.0f)
				{
					myPanel.AddStat("Armor", damageComp.StartingArmor.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
				}
				
				if (damageComp.StartingShields > 0.0f)
				{
					myPanel.AddStat("Shields", damageComp.StartingShields.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
				}
			}
		}
	}
	#endregion
	
	#region Network Serialization
		// Send space station network ID, piece position and rotation offset from SS
	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		if (SpaceStation != null)
		{
			NetworkComponent netSS = SpaceStation.GetComponent<NetworkComponent>();
			if (netSS != null)
			{
				msg.Write(netSS.NetworkID);
			}
			else
			{
				msg.Write(0);
			}
				
				// transform data
			var deltaPos = transform.position - SpaceStation.transform.position;
			msg.Write(deltaPos.x);
			msg.Write(deltaPos.y);
			msg.Write(deltaPos.z);
			msg.Write(gameObject.transform.localRotation.eulerAngles.x);
			msg.Write(gameObject.transform.localRotation.eulerAngles.y);
			msg.Write(gameObject.transform.localRotation.eulerAngles.z);
		}
		else
		{
			// Without a station, only a 0 ID is written and no transform values follow. The reader
			// reads the six floats only when the ID lookup returns an object.
			msg.Write(0);
		}
	} // WriteNetworkInitializationData
	
	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		uint ssNetworkID = msg.ReadUInt32();
		
			// Read network ID, find space station, attach ourselves
		NetworkComponent netComp = NetworkService.Instance.GetNetworkObject(ssNetworkID);
		if (netComp != null)
		{
				// move object to correct position and rotation (relative to the station)
			transform.position = netComp.transform.position + new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			transform.localRotation = Quaternion.Euler(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
			
			SSManagerComponent spaceStation = netComp.GetComponent<SSManagerComponent>();
			if (spaceStation != null)
			{
				spaceStation.AddPiece(this);
			}
			else
			{
				LogService.LogMessage(ELogChannel.Error, "SpaceStationPieceComponent received invalid space station network ID " + ssNetworkID + " in initialization data.");
			}
		}
		else
		{
			LogService.LogMessage(ELogChannel.Error, "SpaceStationPieceComponent received invalid space station network ID " + ssNetworkID + " in initialization data.");
		}
	} // ReadNetworkInitializationData
	#endregion
} // class SSPieceComponent
