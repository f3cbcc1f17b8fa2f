/*
 * Maps named attachment points to transforms and looks them up by name. Awake indexes the Sockets
 * list and skips null or unnamed entries. A later entry with a repeated name replaces the earlier
 * one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocketComponent : GameComponent
{
	[Serializable]
	public class Socket
	{
		public string Name;
		public Transform Transform;
	}


	public List<Socket> Sockets;


	private Dictionary<string, Socket> SocketDictionary;


	#region GameComponent Methods
	protected override void Awake()
	{
		base.Awake();

		SocketDictionary = new Dictionary<string, Socket>();

		if (Sockets != null)
		{
			foreach (Socket socket in Sockets)
			{
				if (socket != null && !String.IsNullOrEmpty(socket.Name))
				{
					SocketDictionary[socket.Name] = socket;
				}
			}
		}
	}
	#endregion


	#region Main Methods
	/// <summary>
	/// On an empty name or a failed lookup it returns false and hands back this object's own
	/// transform, so callers still get a transform.
	/// </summary>
	public bool GetSocket(string name, out Transform socketTransform)
	{
		if (!String.IsNullOrEmpty(name))
		{
			socketTransform = transform;
			Socket socket = null;

			if (SocketDictionary.TryGetValue(name, out socket))
			{
				socketTransform = socket.Transform;

				return true;
			}
		}

		socketTransform = transform;

		return false;
	}
	#endregion
}
