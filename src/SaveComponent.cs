/*
 * Captures a game object's prefab, name, transform and per-component save data into a
 * SaveGameObject, and restores components from it. Awake maps every GameComponent on the object by
 * its TypeIDService ID. SaveObject asks each component for its data and tags the data with that
 * ID. LoadObject hands each stored entry back to the component with the matching ID. The component
 * registers with the world save at PostInit and unregisters at Recycle.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


#region SaveComponent Classes
public class SaveGameObject
{
	public int PrefabID;
	public string ObjectName;
	public List<SaveComponentData> SaveComponentDataList;
	public Vector3 Position;
	public Vector3 RotationEuler;


	public SaveGameObject()
	{
		SaveComponentDataList = new List<SaveComponentData>();
	}
}

/// <summary>
/// XmlInclude lets XmlSerializer write and read these subclasses through the base-typed
/// SaveComponentDataList.
/// </summary>
[XmlInclude(typeof(SaveComponentData_AsteroidBelt))]
[XmlInclude(typeof(SaveComponentData_Damage))]
[XmlInclude(typeof(SaveComponentData_Faction))]
[XmlInclude(typeof(SaveComponentData_Inventory))]
[XmlInclude(typeof(SaveComponentData_Market))]
[XmlInclude(typeof(SaveComponentData_Nebula))]
[XmlInclude(typeof(SaveComponentData_SSManager))]
public abstract class SaveComponentData
{
	/// <summary>
	/// SaveObject sets this to the owning component's type ID, and LoadObject uses it to find the
	/// component to restore.
	/// </summary>
	public int ComponentTypeID;
}

public class SaveComponentData_Market : SaveComponentData
{
	public List<MarketItemSaveData> PriceData;
}

public class SaveComponentData_AsteroidBelt : SaveComponentData
{
	public float Radius;
}

public class SaveComponentData_Damage : SaveComponentData
{
	public float Hull;
	public float Shields;
}

public class SaveComponentData_Nebula : SaveComponentData
{
	public float Radius;
}

public class SaveComponentData_Inventory : SaveComponentData
{
	public List<InventoryItemSaveData> InventoryData;
}

public class SaveComponentData_Faction : SaveComponentData
{
	public string Faction;
}

public class SaveComponentData_SSManager : SaveComponentData
{
	public class SSPieceSaveData
	{
		public int PrefabID;
		public Vector3 Position;
		public Vector3 RotationEuler;
		public float Hull;
		public float Shields;
	}

	/// <summary>
	/// Categories and values are parallel lists: the value at an index belongs to the category at
	/// the same index.
	/// </summary>
	public class PlayerReputationSaveData
	{
		public string PlayerGuid;
		public List<ECityRelationshipCategory> ReputationCategories;
		public List<float> ReputationValues;
	}

	public string StationName;
	public int LogoID;
	public string OwnerPlayerGuid;
	public List<SSPieceSaveData> StationPieces;
	public List<PlayerReputationSaveData> PlayerReputations;
	public string Faction;
}
#endregion


public class SaveComponent : GameComponent
{
	#region GameComponent Methods
	public SaveGameObject SaveGameObject;

	private Dictionary<int, GameComponent> cachedGameComponents;


	protected override void Awake()
	{
		base.Awake();

		cachedGameComponents = new Dictionary<int, GameComponent>();

		GameComponent[] gameComponents = gameObject.GetComponents<GameComponent>();

		foreach (GameComponent gameComponent in gameComponents)
		{
			// Dictionary.Add throws on a repeated key, so an object cannot carry two components
			// with the same type ID.
			cachedGameComponents.Add(TypeIDService.Instance.GetIDFromType(gameComponent.GetType()), gameComponent);
		}
	}

	protected override void PostInit()
	{
		base.PostInit();

		if (GameWorldService.Instance.WorldSave != null)
		{
			GameWorldService.Instance.WorldSave.OnSaveObjectSpawned(this);
		}
	}

	public override void Recycle()
	{
		base.Recycle();

		if (GameWorldService.Instance.WorldSave != null)
		{
			GameWorldService.Instance.WorldSave.OnSaveObjectDestroyed(this);
		}
	}
	#endregion


	#region SaveComponent Methods
	public void SaveObject()
	{
		// Name and prefab ID are filled only when the record is first created. Later saves reuse
		// them and refresh only the transform and component data.
		if (SaveGameObject == null)
		{
			SaveGameObject = new SaveGameObject();
			SaveGameObject.ObjectName = gameObject.name;
			SaveGameObject.PrefabID = PrefabRegistryService.Instance.GetPrefabID(gameObject);
		}
		else if (SaveGameObject.SaveComponentDataList == null)
		{
			SaveGameObject.SaveComponentDataList = new List<SaveComponentData>();
		}
		else
		{
			SaveGameObject.SaveComponentDataList.Clear();
		}

		SaveGameObject.Position = gameObject.transform.position;
		// Rotation is stored as Euler angles and rebuilt with Quaternion.Euler on load.
		SaveGameObject.RotationEuler = gameObject.transform.rotation.eulerAngles;

		foreach (KeyValuePair<int, GameComponent> kvp in cachedGameComponents)
		{
			kvp.Value.SaveData();

			// Components that leave SaveComponentData null after SaveData are left out of the
			// record.
			if (kvp.Value.SaveComponentData != null)
			{
				kvp.Value.SaveComponentData.ComponentTypeID = kvp.Key;
				SaveGameObject.SaveComponentDataList.Add(kvp.Value.SaveComponentData);
			}
		}
	}

	public void LoadObject()
	{
		if (SaveGameObject != null)
		{
			gameObject.transform.position = SaveGameObject.Position;
			gameObject.transform.rotation = Quaternion.Euler(SaveGameObject.RotationEuler);

			if (SaveGameObject.SaveComponentDataList != null)
			{
				foreach (SaveComponentData componentData in SaveGameObject.SaveComponentDataList)
				{
					// Entries whose ID matches no component on this object are logged and skipped,
					// and the rest still load.
					if (cachedGameComponents.ContainsKey(componentData.ComponentTypeID))
					{
						GameComponent gameComp = cachedGameComponents[componentData.ComponentTypeID];
						gameComp.SaveComponentData = componentData;
						gameComp.LoadData();
					}
					else
					{
						LogService.LogMessage(ELogChannel.Error, "Save game component with ID " + componentData.ComponentTypeID + " not found on object " + gameObject.name);
					}
				}
			}
		}
		else
		{
			LogService.LogMessage(ELogChannel.Error, "Save component on object " + gameObject.name + " attempting to load from a null save game object.");
		}
	}
	#endregion
}
