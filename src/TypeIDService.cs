using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using System;

// A list of every type that exists in this assembly, keyed by an ID
[AddComponentMenu("Scripts/Core/Services/TypeIDService")]
public class TypeIDService : GameService
{
	#region Singleton Variable
	public static TypeIDService Instance { get; private set; }
	#endregion

	private Dictionary<int, Type>					typesByID;
	private Dictionary<Type, int>					IDsbyType;

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		typesByID			= new Dictionary<int, Type>();
		IDsbyType			= new Dictionary<Type, int>();

		// Iterate through all types that exist in this assembly
		Assembly classAssembly = Assembly.GetAssembly(this.GetType());
		Type[] types = classAssembly.GetTypes();
		// Keys are the hash of the type's full name. Two types whose hashes collide make Add
		// throw, which stops Init partway through.
		foreach (Type type in types)
		{
			int hash = type.ToString().GetHashCode();
			typesByID.Add(hash, type);
			IDsbyType.Add(type, hash);
		}
	}

	/// <summary>
	/// Returns 0 for types outside this assembly. 0 is not guaranteed to be free of collisions with
	/// a real ID.
	/// </summary>
	public int GetIDFromType(Type type)
	{
		if (IDsbyType.ContainsKey(type))
		{
			return IDsbyType[type];
		}
		return 0;
	}

	public Type GetTypeFromID(int id)
	{
		if (typesByID.ContainsKey(id))
		{
			return typesByID[id];
		}
		return null;
	}
}
