// Stand-in for Unity's UNet NetworkIdentity and NetworkInstanceId: a networked object's id, its role (server, client, local player, authority), its owner connection and the connections that observe it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
	public struct NetworkInstanceId
	{
		public NetworkInstanceId(uint value)
		{
			Value = value;
		}

		public uint Value { get; private set; }

		public bool IsEmpty() { return Value == 0; }

		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.Value == b.Value; }
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.Value != b.Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId && ((NetworkInstanceId)obj).Value == Value; }
		public override int GetHashCode() { return (int)Value; }
		public override string ToString() { return Value.ToString(); }
	}

	public sealed class NetworkIdentity : MonoBehaviour
	{
		List<NetworkConnection> observers_ = new List<NetworkConnection>();

		public NetworkInstanceId netId { get; internal set; }
		public bool isServer { get; internal set; }
		public bool isClient { get; internal set; }
		public bool isLocalPlayer { get; internal set; }
		public bool hasAuthority { get; internal set; }
		public short playerControllerId { get; internal set; } = -1;
		public NetworkConnection connectionToClient { get; internal set; }
		public NetworkConnection connectionToServer { get; internal set; }

		public ReadOnlyCollection<NetworkConnection> observers { get { return observers_.AsReadOnly(); } }

		internal NetworkBehaviour[] NetworkBehaviours { get { return GetComponents<NetworkBehaviour>(); } }

		internal bool OnCheckObserver(NetworkConnection conn)
		{
			foreach (var b in NetworkBehaviours)
				if (!b.OnCheckObserver(conn))
					return false;
			return true;
		}

		internal void AddObserver(NetworkConnection conn)
		{
			if (conn == null || observers_.Contains(conn))
				return;
			observers_.Add(conn);
			conn.visList.Add(this);
			NetTransport.SendSpawn(this, conn);
		}

		internal void RemoveObserver(NetworkConnection conn, short message)
		{
			if (!observers_.Remove(conn))
				return;
			conn.visList.Remove(this);
			if (message != 0)
				NetTransport.SendDestroy(this, conn, message);
		}

		internal void ClearObservers()
		{
			foreach (var conn in observers_.ToArray())
				RemoveObserver(conn, NetTransport.ObjectDestroy);
		}

		/// <summary>
		/// On the server: asks the behaviours (OnRebuildObservers) which connections observe this object.
		/// When none of them decides, the ready connections that pass OnCheckObserver are added on the
		/// initial build and the set is kept otherwise.
		/// </summary>
		public void RebuildObservers(bool initialize)
		{
			if (!isServer)
				return;
			var set = new HashSet<NetworkConnection>();
			bool result = false;
			foreach (var b in NetworkBehaviours)
				result |= b.OnRebuildObservers(set, initialize);
			if (!result)
			{
				if (initialize)
					foreach (var conn in NetworkServer.connections)
						if (conn != null && conn.isReady && OnCheckObserver(conn))
							AddObserver(conn);
				return;
			}
			foreach (var conn in observers_.ToArray())
				if (!set.Contains(conn))
					RemoveObserver(conn, NetTransport.ObjectHide);
			foreach (var conn in set)
				if (conn != null && conn.isReady)
					AddObserver(conn);
		}
	}
}
