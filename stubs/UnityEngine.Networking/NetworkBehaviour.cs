// Stand-in for Unity's UNet NetworkBehaviour: the role and owner of its object (from the NetworkIdentity), SyncVar dirty bits, the serialize / observer hooks (by default what the weaver writes for [SyncVar] fields, found by reflection), and sync-list message delegates.
using System;
using System.Collections.Generic;
using System.Reflection;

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

		static readonly Dictionary<Type, FieldInfo[]> syncVars = new Dictionary<Type, FieldInfo[]>();
		object[] syncVarsSent;

		static FieldInfo[] SyncVars(Type type)
		{
			FieldInfo[] fs;
			if (!syncVars.TryGetValue(type, out fs))
				syncVars[type] = fs = Array.FindAll(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), f => f.IsDefined(typeof(SyncVarAttribute), false));
			return fs;
		}

		/// <summary>
		/// What the weaver writes for a class's [SyncVar] fields: all of them for the initial state, else a mask of those changed
		/// since the last call and their values.
		/// </summary>
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			FieldInfo[] fs = SyncVars(GetType());
			if (initialState)
			{
				foreach (var f in fs)
					writer.WriteValue(f.GetValue(this), f.FieldType);
				return fs.Length > 0;
			}
			if (syncVarsSent == null)
				syncVarsSent = new object[fs.Length];
			uint mask = 0;
			for (int i = 0; i < fs.Length; i++)
				if (!Equals(fs[i].GetValue(this), syncVarsSent[i]))
					mask |= 1u << i;
			writer.WritePackedUInt32(mask);
			for (int i = 0; i < fs.Length; i++)
				if ((mask & (1u << i)) != 0)
				{
					syncVarsSent[i] = fs[i].GetValue(this);
					writer.WriteValue(syncVarsSent[i], fs[i].FieldType);
				}
			return mask != 0;
		}

		/// <summary>Reads what OnSerialize wrote; a changed value goes through its hook, which sets the field.</summary>
		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			FieldInfo[] fs = SyncVars(GetType());
			uint mask = initialState ? uint.MaxValue : reader.ReadPackedUInt32();
			for (int i = 0; i < fs.Length; i++)
			{
				if ((mask & (1u << i)) == 0)
					continue;
				object v = reader.ReadValue(fs[i].FieldType);
				string hook = fs[i].GetCustomAttribute<SyncVarAttribute>().hook;
				MethodInfo m = initialState || hook == null ? null : Engine.FindMethod(GetType(), hook, 1);
				if (m != null)
					m.Invoke(this, new[] { v });
				else
					fs[i].SetValue(this, v);
			}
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
