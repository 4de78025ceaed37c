// Stand-in for Unity's UNet NetworkClient: the client list, its connection and message handlers. Connect opens a TCP connection in the background (NetTransport); its messages reach InvokeHandler on the frame loop.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		public static List<NetworkClient> allClients = new List<NetworkClient>();
		public static bool active { get; private set; }

		static NetworkClient()
		{
			Engine.OnReset += () =>
			{
				allClients.Clear();
				active = false;
			};
		}

		readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

		public NetworkConnection connection { get; set; }
		public string serverIp { get; private set; }
		public int serverPort { get; private set; }

		public bool isConnected { get { return connection != null && connection.isConnected; } }

		public NetworkClient()
		{
			allClients.Add(this);
			active = true;
		}

		public virtual void Connect(string serverIp, int serverPort)
		{
			this.serverIp = serverIp;
			this.serverPort = serverPort;
			NetTransport.Connect(this, serverIp, serverPort);
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			handlers[msgType] = handler;
		}

		/// <summary>Runs the handler registered for netMsg.msgType; false when there is none.</summary>
		public bool InvokeHandler(NetworkMessage netMsg)
		{
			NetworkMessageDelegate h;
			if (!handlers.TryGetValue(netMsg.msgType, out h))
				return false;
			h(netMsg);
			return true;
		}

		public bool Send(short msgType, MessageBase msg)
		{
			return SendByChannel(msgType, msg, Channels.DefaultReliable);
		}

		public bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			return isConnected && connection.SendByChannel(msgType, msg, channelId);
		}

		public void Disconnect()
		{
			if (connection != null)
				connection.Disconnect();
		}

		public void Shutdown()
		{
			Disconnect();
			allClients.Remove(this);
			active = allClients.Count > 0;
		}
	}
}
