// Stand-in for Unity's UNet NetworkBehaviour: the role and owner of its object (from the NetworkIdentity), SyncVar dirty bits, the serialize / observer hooks the weaver's code overrides, and sync-list message delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> syncListDelegates = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();

		NetworkIdentity identity;

		/// <summary>The object's NetworkIdentity, added when missing (Unity requires one beside every NetworkBehaviour).</summary>
		internal NetworkIdentity Identity
		{
			get
			{
				if (identity == null)
				{
					identity = GetComponent<NetworkIdentity>();
					if (identity == null)
						identity = gameObject.AddComponent<NetworkIdentity>();
				}
				return identity;
			}
		}

		public bool isServer { get { return Identity.isServer; } }
		public bool isClient { get { return Identity.isClient; } }
		public bool isLocalPlayer { get { return Identity.isLocalPlayer; } }
		public bool hasAuthority { get { return Identity.hasAuthority; } }
		public NetworkInstanceId netId { get { return Identity.netId; } }
		public short playerControllerId { get { return Identity.playerControllerId; } }
		public NetworkConnection connectionToClient { get { return Identity.connectionToClient; } }
		public NetworkConnection connectionToServer { get { return Identity.connectionToServer; } }

		protected uint syncVarDirtyBits { get; private set; }
		protected bool syncVarHookGuard { get; set; }

		public void SetDirtyBit(uint dirtyBit)
		{
			syncVarDirtyBits |= dirtyBit;
		}

		public void ClearAllDirtyBits()
		{
			syncVarDirtyBits = 0;
		}

		/// <summary>Sets a SyncVar's field and marks its dirty bit when the value changes.</summary>
		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (value == null ? fieldValue == null : value.Equals(fieldValue))
				return;
			fieldValue = value;
			SetDirtyBit(dirtyBit);
		}

		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState)
				writer.WritePackedUInt32(0);
			return false;
		}

		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState)
				reader.ReadPackedUInt32();
		}

		public virtual bool OnCheckObserver(NetworkConnection conn)
		{
			return true;
		}

		/// <summary>Fills observers and returns true to decide who observes the object; false leaves it to the default.</summary>
		public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize)
		{
			return false;
		}

		protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			syncListDelegates[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
		}

		/// <summary>Hands a sync-list message to the list registered under cmdHash on obj; false when there is none.</summary>
		internal static bool InvokeSyncList(int cmdHash, NetworkBehaviour obj, NetworkReader reader)
		{
			KeyValuePair<Type, CmdDelegate> d;
			if (!syncListDelegates.TryGetValue(cmdHash, out d) || !d.Key.IsInstanceOfType(obj))
				return false;
			d.Value(obj, reader);
			return true;
		}
	}
}
