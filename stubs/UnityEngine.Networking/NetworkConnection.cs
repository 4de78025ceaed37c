// Stand-in for Unity's UNet NetworkConnection: one peer's connection, its readiness, its players, the objects it observes and message sending. This base has no transport: SendBytes reports failure; the TCP connection (NetTransport) overrides it.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int hostId = -1;
		public int connectionId = -1;
		public string address;
		public bool isReady;
		public bool isConnected;

		internal readonly List<NetworkIdentity> players = new List<NetworkIdentity>();
		internal readonly HashSet<NetworkIdentity> visList = new HashSet<NetworkIdentity>();

		public NetworkConnection() { }

		public NetworkConnection(int connectionId, string address)
		{
			this.connectionId = connectionId;
			this.address = address;
			isConnected = true;
		}

		/// <summary>Sends raw message bytes on a channel; true when they were sent.</summary>
		public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			return false;
		}

		public bool SendWriter(NetworkWriter writer, int channelId)
		{
			byte[] b = writer.ToArray();
			return SendBytes(b, b.Length, channelId);
		}

		public bool Send(short msgType, MessageBase msg)
		{
			return SendByChannel(msgType, msg, Channels.DefaultReliable);
		}

		public bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			var writer = new NetworkWriter();
			writer.StartMessage(msgType);
			msg.Serialize(writer);
			writer.FinishMessage();
			return SendWriter(writer, channelId);
		}

		public virtual void Disconnect()
		{
			isReady = false;
			isConnected = false;
		}

		public override string ToString()
		{
			return string.Format("hostId: {0} connectionId: {1} isReady: {2}", hostId, connectionId, isReady);
		}
	}
}
