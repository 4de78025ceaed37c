// Stand-in for Unity's UNet SyncList<T>, SyncListString and SyncListStruct<T>: a list whose changes on the server go to the observers as SyncList messages (op, index, item); HandleMsg applies such a message on a client. Callback fires where the change is applied on a client, or on a host, or on a list not bound to a behaviour.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Without InitializeBehaviour, a change fires Callback at once in this stub; Unity's SyncList
	/// logs that the list is not initialized and sends nothing.
	/// </summary>
	public abstract class SyncList<T> : IList<T>
	{
		public delegate void SyncListChanged(Operation op, int itemIndex);

		public enum Operation
		{
			OP_ADD,
			OP_CLEAR,
			OP_INSERT,
			OP_REMOVE,
			OP_REMOVEAT,
			OP_SET,
			OP_DIRTY
		}

		readonly List<T> objects = new List<T>();
		NetworkBehaviour behaviour;
		int cmdHash;

		public SyncListChanged Callback { get; set; }

		public int Count { get { return objects.Count; } }
		public bool IsReadOnly { get { return false; } }

		public abstract void SerializeItem(NetworkWriter writer, T item);
		public abstract T DeserializeItem(NetworkReader reader);

		public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
		{
			behaviour = beh;
			this.cmdHash = cmdHash;
		}

		/// <summary>Adds without a message (for initial-state readers).</summary>
		public void AddInternal(T item)
		{
			objects.Add(item);
		}

		public T GetItem(int i)
		{
			return objects[i];
		}

		public void Add(T item)
		{
			objects.Add(item);
			SendMsg(Operation.OP_ADD, objects.Count - 1, item);
		}

		public void Clear()
		{
			objects.Clear();
			SendMsg(Operation.OP_CLEAR, 0, default(T));
		}

		public void Insert(int index, T item)
		{
			objects.Insert(index, item);
			SendMsg(Operation.OP_INSERT, index, item);
		}

		public bool Remove(T item)
		{
			int index = objects.IndexOf(item);
			if (index < 0)
				return false;
			objects.RemoveAt(index);
			SendMsg(Operation.OP_REMOVE, index, item);
			return true;
		}

		public void RemoveAt(int index)
		{
			objects.RemoveAt(index);
			SendMsg(Operation.OP_REMOVEAT, index, default(T));
		}

		/// <summary>Sends the item at index again.</summary>
		public void Dirty(int index)
		{
			SendMsg(Operation.OP_DIRTY, index, objects[index]);
		}

		public T this[int i]
		{
			get { return objects[i]; }
			set
			{
				bool changed = objects[i] == null ? value != null : !objects[i].Equals(value);
				objects[i] = value;
				if (changed)
					SendMsg(Operation.OP_SET, i, value);
			}
		}

		public bool Contains(T item) { return objects.Contains(item); }
		public int IndexOf(T item) { return objects.IndexOf(item); }
		public void CopyTo(T[] array, int index) { objects.CopyTo(array, index); }
		public IEnumerator<T> GetEnumerator() { return objects.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return objects.GetEnumerator(); }

		void SendMsg(Operation op, int itemIndex, T item)
		{
			if (behaviour == null)
			{
				if (Callback != null)
					Callback(op, itemIndex);
				return;
			}
			if (!behaviour.isServer)
				return;
			var writer = new NetworkWriter();
			writer.StartMessage(MsgType.SyncList);
			writer.Write(behaviour.netId);
			writer.WritePackedUInt32((uint)cmdHash);
			writer.Write((byte)op);
			writer.WritePackedUInt32((uint)itemIndex);
			SerializeItem(writer, item);
			writer.FinishMessage();
			// This stub always sends on Channels.DefaultReliable, whereas Unity sends on the
			// behaviour's own network channel.
			NetworkServer.SendWriterToReady(behaviour.gameObject, writer, Channels.DefaultReliable);
			if (behaviour.isClient && Callback != null)
				Callback(op, itemIndex);
		}

		/// <summary>Applies a SyncList message (after its netId and cmdHash) and fires Callback.</summary>
		public void HandleMsg(NetworkReader reader)
		{
			var op = (Operation)reader.ReadByte();
			int itemIndex = (int)reader.ReadPackedUInt32();
			T item = DeserializeItem(reader);
			switch (op)
			{
				case Operation.OP_ADD: objects.Add(item); break;
				case Operation.OP_CLEAR: objects.Clear(); break;
				case Operation.OP_INSERT: objects.Insert(itemIndex, item); break;
				case Operation.OP_REMOVE: objects.Remove(item); break;
				case Operation.OP_REMOVEAT: objects.RemoveAt(itemIndex); break;
				case Operation.OP_SET:
				case Operation.OP_DIRTY: objects[itemIndex] = item; break;
			}
			if (Callback != null)
				Callback(op, itemIndex);
		}
	}

	public class SyncListString : SyncList<string>
	{
		public override void SerializeItem(NetworkWriter writer, string item) { writer.Write(item); }
		public override string DeserializeItem(NetworkReader reader) { return reader.ReadString(); }

		/// <summary>Reads a whole list written by WriteInstance into syncList.</summary>
		public static void ReadReference(NetworkReader reader, SyncListString syncList)
		{
			int count = reader.ReadUInt16();
			syncList.Clear();
			for (int i = 0; i < count; i++)
				syncList.AddInternal(reader.ReadString());
		}

		public static void WriteInstance(NetworkWriter writer, SyncListString items)
		{
			writer.Write((ushort)items.Count);
			foreach (var s in items)
				writer.Write(s);
		}
	}

	public abstract class SyncListStruct<T> : SyncList<T> where T : struct
	{
	}
}
