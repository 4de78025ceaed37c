// Stand-in for Unity's UNet NetworkManager: starts and stops the server and the client, and turns their Connect / Disconnect / Ready / AddPlayer / Error messages into the virtual callbacks a game overrides.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public int maxConnections = 4;
		public GameObject playerPrefab;
		public List<GameObject> spawnPrefabs = new List<GameObject>();
		public bool autoCreatePlayer = true;
		public NetworkClient client;
		public bool isNetworkActive;

		public bool StartServer()
		{
			if (!NetworkServer.Listen(networkPort))
				return false;
			NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
			NetworkServer.RegisterHandler(MsgType.AddPlayer, m => OnServerAddPlayer(m.conn, (short)m.ReadMessage<IntegerMessage>().value));
			NetworkServer.RegisterHandler(MsgType.Error, m => OnServerError(m.conn, m.ReadMessage<IntegerMessage>().value));
			isNetworkActive = true;
			OnStartServer();
			return true;
		}

		public void StopServer()
		{
			if (!NetworkServer.active)
				return;
			OnStopServer();
			NetworkServer.Shutdown();
			isNetworkActive = false;
		}

		public NetworkClient StartClient()
		{
			NetTransport.manager = this;
			client = new NetworkClient();
			client.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
			client.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
			client.RegisterHandler(MsgType.Error, m => OnClientError(m.conn, m.ReadMessage<IntegerMessage>().value));
			isNetworkActive = true;
			client.Connect(networkAddress, networkPort);
			OnStartClient(client);
			return client;
		}

		public void StopClient()
		{
			OnStopClient();
			if (client != null)
			{
				client.Shutdown();
				client = null;
				NetTransport.DestroyClientObjects();
			}
			isNetworkActive = NetworkServer.active;
		}

		public virtual void OnStartServer() { }
		public virtual void OnStopServer() { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopClient() { }

		public virtual void OnServerConnect(NetworkConnection conn) { }

		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
			NetworkServer.DestroyPlayersForConnection(conn);
		}

		public virtual void OnServerReady(NetworkConnection conn)
		{
			NetworkServer.SetClientReady(conn);
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			var player = (GameObject)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}

		public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

		/// <summary>Becomes ready and, with autoCreatePlayer, asks the server for player 0.</summary>
		public virtual void OnClientConnect(NetworkConnection conn)
		{
			conn.isReady = true;
			conn.Send(MsgType.Ready, new EmptyMessage());
			if (autoCreatePlayer)
				conn.Send(MsgType.AddPlayer, new IntegerMessage { value = 0 });
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
		}

		public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
	}
}
