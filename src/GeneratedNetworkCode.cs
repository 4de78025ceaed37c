/*
 * Writes and reads the synced network types field by field. Each reader must take the fields in
 * exactly the order its writer wrote them, or every later field is read from the wrong bytes.
 * Half-precision values travel as their raw 16 bits. Struct sync lists go as a count followed by
 * their items, and the items are serialized by the list itself.
 */
using UnityEngine.Networking;
using ElriNex;

namespace Unity
{
	/// <summary>
	/// The readers and writers that Unity's network build step makes from the game's own types, as
	/// NetworkCompetitionState and NetworkRoom call them: fields in declaration order.
	/// </summary>
	public static class GeneratedNetworkCode
	{
		/// <summary>
		/// A SmallVector2 takes 4 bytes: the raw bits of x, then of y.
		/// </summary>
		static void Write(NetworkWriter writer, SmallVector2 value)
		{
			writer.Write(value.x.bits);
			writer.Write(value.y.bits);
		}

		static SmallVector2 ReadSmallVector2(NetworkReader reader)
		{
			return new SmallVector2 { x = new SmallFloat { bits = reader.ReadUInt16() }, y = new SmallFloat { bits = reader.ReadUInt16() } };
		}

		public static void _WriteTurnState_None(NetworkWriter writer, TurnState value)
		{
			// The turn number is packed, so small values take fewer bytes than a full Int32.
			writer.WritePackedUInt32((uint)value.turnNum);
			writer.Write(value.elapsedTime);
			// Enums travel as Int32 and are cast back on reading, so their numeric values must
			// match on both ends.
			writer.Write((int)value.throwPhase);
			writer.Write(value.simulatingPlayer);
			writer.Write((int)value.throwType);
		}

		public static TurnState _ReadTurnState_None(NetworkReader reader)
		{
			TurnState value = new TurnState();
			value.turnNum = (int)reader.ReadPackedUInt32();
			value.elapsedTime = reader.ReadSingle();
			value.throwPhase = (ThrowPhase)reader.ReadInt32();
			value.simulatingPlayer = reader.ReadString();
			value.throwType = (ThrowType)reader.ReadInt32();
			return value;
		}

		public static void _WriteNetThrowerState_None(NetworkWriter writer, NetThrowerState value)
		{
			// A NetThrowerState takes 10 bytes: 2 for the time and 4 for each of the two vectors.
			writer.Write(value.elapsedTime.bits);
			Write(writer, value.position);
			Write(writer, value.velocity);
		}

		public static NetThrowerState _ReadNetThrowerState_None(NetworkReader reader)
		{
			NetThrowerState value = new NetThrowerState();
			value.elapsedTime = new SmallFloat { bits = reader.ReadUInt16() };
			value.position = ReadSmallVector2(reader);
			value.velocity = ReadSmallVector2(reader);
			return value;
		}

		public static void _WriteNetThrowState_None(NetworkWriter writer, NetThrowState value)
		{
			// Here everything goes at full precision: 4 + 8 + 8 + 8 + 4 = 32 bytes per throw
			// state.
			writer.Write(value.elapsedTime);
			writer.Write(value.position);
			writer.Write(value.javelinPosition);
			writer.Write(value.velocity);
			writer.Write(value.aimError);
		}

		public static NetThrowState _ReadNetThrowState_None(NetworkReader reader)
		{
			NetThrowState value = new NetThrowState();
			value.elapsedTime = reader.ReadSingle();
			value.position = reader.ReadVector2();
			value.javelinPosition = reader.ReadVector2();
			value.velocity = reader.ReadVector2();
			value.aimError = reader.ReadSingle();
			return value;
		}

		public static void _WriteStructSyncListThrowResults_None(NetworkWriter writer, SyncListThrowResults value)
		{
			WriteList(writer, value);
		}

		public static void _ReadStructSyncListThrowResults_None(NetworkReader reader, SyncListThrowResults value)
		{
			ReadList(reader, value);
		}

		public static void _WriteStructSyncListConsoleMessage_None(NetworkWriter writer, SyncListConsoleMessage value)
		{
			WriteList(writer, value);
		}

		public static void _ReadStructSyncListConsoleMessage_None(NetworkReader reader, SyncListConsoleMessage value)
		{
			ReadList(reader, value);
		}

		static void WriteList<T>(NetworkWriter writer, SyncListStruct<T> list) where T : struct
		{
			// The count goes first as a 16-bit value, followed by each item in index order.
			writer.Write((ushort)list.Count);
			for(int i = 0; i < list.Count; i++)
				list.SerializeItem(writer, list.GetItem(i));
		}

		// The whole list is replaced without change callbacks, as Unity's generated reader does.
		static void ReadList<T>(NetworkReader reader, SyncListStruct<T> list) where T : struct
		{
			// The old contents are cleared before the items are added, so the list mirrors the
			// sender's list exactly.
			ushort count = reader.ReadUInt16();
			list.Clear();
			for(int i = 0; i < count; i++)
				list.AddInternal(list.DeserializeItem(reader));
		}
	}
}
