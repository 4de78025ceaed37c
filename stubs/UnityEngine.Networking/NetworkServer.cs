// Stand-in for Unity's UNet NetworkServer: the server's state, connections, message handlers and spawned objects (ids, players, observers). Listen opens a TCP listener on 127.0.0.1 (NetTransport), which adds connections through AddConnection and hands their messages to InvokeHandler.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		static readonly List<NetworkConnection> connections_ = new List<NetworkConnection>();
		static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		static uint lastNetId;

		static NetworkServer()
		{
			Engine.OnReset += Shutdown;
		}

		public static bool active { get; private set; }
		public static bool localClientActive { get; private set; }
		public static int listenPort { get; private set; }
		public static ReadOnlyCollection<NetworkConnection> connections { get { return connections_.AsReadOnly(); } }
		public static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

		public static bool Listen(int serverPort)
		{
			if (!NetTransport.Listen(serverPort))
				return false;
			listenPort = serverPort;
			active = true;
			return true;
		}

		public static void Shutdown()
		{
			NetTransport.StopListening();
			foreach (var conn in connections_.ToArray())
				conn.Disconnect();
			connections_.Clear();
			objects.Clear();
			handlers.Clear();
			active = false;
			localClientActive = false;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			handlers[msgType] = handler;
		}

		public static void UnregisterHandler(short msgType)
		{
			handlers.Remove(msgType);
		}

		public static void AddConnection(NetworkConnection conn)
		{
			if (!connections_.Contains(conn))
				connections_.Add(conn);
		}

		public static void RemoveConnection(NetworkConnection conn)
		{
			connections_.Remove(conn);
			foreach (var id in new List<NetworkIdentity>(conn.visList))
			{
				id.RemoveObserver(conn, 0);
				id.RebuildObservers(false);
			}
		}

		/// <summary>Runs the handler registered for netMsg.msgType; false when there is none.</summary>
		public static bool InvokeHandler(NetworkMessage netMsg)
		{
			NetworkMessageDelegate h;
			if (!handlers.TryGetValue(netMsg.msgType, out h))
				return false;
			h(netMsg);
			return true;
		}

		/// <summary>Gives obj a network id on the server and works out its observers.</summary>
		public static void Spawn(GameObject obj)
		{
			var id = obj.GetComponent<NetworkIdentity>();
			if (id == null)
				id = obj.AddComponent<NetworkIdentity>();
			if (id.netId.IsEmpty())
				id.netId = new NetworkInstanceId(++lastNetId);
			id.isServer = true;
			objects[id.netId] = id;
			// What was set before the spawn goes in the spawn message, not in a later update.
			foreach (var b in id.NetworkBehaviours)
			{
				b.OnSerialize(new NetworkWriter(), false);
				b.ClearAllDirtyBits();
			}
			id.RebuildObservers(true);
		}

		public static void Destroy(GameObject obj)
		{
			var id = obj.GetComponent<NetworkIdentity>();
			if (id != null)
			{
				objects.Remove(id.netId);
				id.ClearObservers();
				if (id.connectionToClient != null)
					id.connectionToClient.players.Remove(id);
			}
			Object.Destroy(obj);
		}

		/// <summary>Makes player the object of conn's player playerControllerId and spawns it.</summary>
		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			var id = player.GetComponent<NetworkIdentity>();
			if (id == null)
				id = player.AddComponent<NetworkIdentity>();
			id.connectionToClient = conn;
			id.playerControllerId = playerControllerId;
			conn.players.Add(id);
			Spawn(player);
			return true;
		}

		/// <summary>Marks conn ready and lets it observe the spawned objects that accept it.</summary>
		public static void SetClientReady(NetworkConnection conn)
		{
			conn.isReady = true;
			foreach (var id in new List<NetworkIdentity>(objects.Values))
				if (id != null && id.OnCheckObserver(conn))
					id.AddObserver(conn);
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (var id in conn.players.ToArray())
				if (id != null)
					Destroy(id.gameObject);
			conn.players.Clear();
		}

		/// <summary>Sends a finished message to the ready observers of contextObj.</summary>
		public static void SendWriterToReady(GameObject contextObj, NetworkWriter writer, int channelId)
		{
			var id = contextObj.GetComponent<NetworkIdentity>();
			if (id == null)
				return;
			foreach (var conn in id.observers)
				if (conn.isReady)
					conn.SendWriter(writer, channelId);
		}
	}
}
