// Stand-in for Unity's UNet UnityEngine.Networking.NetworkWriter / NetworkReader: UNet's little-endian binary format (packed uints, ushort-length UTF-8 strings, message headers) over a MemoryStream.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		static readonly UTF8Encoding encoding = new UTF8Encoding(false);
		readonly MemoryStream stream = new MemoryStream();
		readonly BinaryWriter w;

		public NetworkWriter()
		{
			w = new BinaryWriter(stream, encoding);
		}

		public byte[] ToArray() { return stream.ToArray(); }

		public void Write(byte value) { w.Write(value); }
		public void Write(sbyte value) { w.Write(value); }
		public void Write(short value) { w.Write(value); }
		public void Write(ushort value) { w.Write(value); }
		public void Write(int value) { w.Write(value); }
		public void Write(uint value) { w.Write(value); }
		public void Write(long value) { w.Write(value); }
		public void Write(ulong value) { w.Write(value); }
		public void Write(float value) { w.Write(value); }
		public void Write(double value) { w.Write(value); }
		public void Write(bool value) { w.Write(value); }

		/// <summary>A ushort byte count and the UTF-8 bytes; null is written as "".</summary>
		public void Write(string value)
		{
			byte[] b = value == null ? new byte[0] : encoding.GetBytes(value);
			// UNet's writer throws for a string of 32768 or more bytes. This stub checks no
			// length, so this cast keeps only the low 16 bits of a longer byte count.
			w.Write((ushort)b.Length);
			w.Write(b);
		}

		public void Write(Vector2 value) { Write(value.x); Write(value.y); }
		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
		public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
		public void Write(MessageBase msg) { msg.Serialize(this); }

		/// <summary>1 to 5 bytes, smaller values shorter.</summary>
		public void WritePackedUInt32(uint value)
		{
			if (value <= 240)
				w.Write((byte)value);
			else if (value <= 2287)
			{
				w.Write((byte)((value - 240) / 256 + 241));
				w.Write((byte)((value - 240) % 256));
			}
			else if (value <= 67823)
			{
				w.Write((byte)249);
				w.Write((byte)((value - 2288) / 256));
				w.Write((byte)((value - 2288) % 256));
			}
			else if (value <= 16777215)
			{
				w.Write((byte)250);
				w.Write((byte)(value & 0xFF));
				w.Write((byte)((value >> 8) & 0xFF));
				w.Write((byte)((value >> 16) & 0xFF));
			}
			else
			{
				w.Write((byte)251);
				w.Write(value);
			}
		}

		/// <summary>Starts a message: a ushort size (filled by FinishMessage) and the message type.</summary>
		public void StartMessage(short msgType)
		{
			stream.SetLength(0);
			w.Write((ushort)0);
			w.Write(msgType);
		}

		public void FinishMessage()
		{
			long end = stream.Position;
			stream.Position = 0;
			w.Write((ushort)(end - 4));
			stream.Position = end;
		}

		/// <summary>Writes a value of any type the weaver would handle: primitives, enums, strings, engine value types, and other types field by field.</summary>
		internal void WriteValue(object value, Type type)
		{
			if (type.IsEnum)
				type = Enum.GetUnderlyingType(type);
			if (type == typeof(byte)) Write((byte)value);
			else if (type == typeof(sbyte)) Write((sbyte)value);
			else if (type == typeof(short)) Write((short)value);
			else if (type == typeof(ushort)) Write((ushort)value);
			else if (type == typeof(int)) Write(Convert.ToInt32(value));
			else if (type == typeof(uint)) Write((uint)value);
			else if (type == typeof(long)) Write((long)value);
			else if (type == typeof(ulong)) Write((ulong)value);
			else if (type == typeof(float)) Write((float)value);
			else if (type == typeof(double)) Write((double)value);
			else if (type == typeof(bool)) Write((bool)value);
			else if (type == typeof(string)) Write((string)value);
			else if (type == typeof(Vector2)) Write((Vector2)value);
			else if (type == typeof(Vector3)) Write((Vector3)value);
			else if (type == typeof(Quaternion)) Write((Quaternion)value);
			else if (type == typeof(Color)) Write((Color)value);
			else if (type == typeof(NetworkInstanceId)) Write((NetworkInstanceId)value);
			else
			{
				if (!type.IsValueType)
				{
					Write(value != null);
					if (value == null)
						return;
				}
				foreach (var f in SerializedFields(type))
					WriteValue(f.GetValue(value), f.FieldType);
			}
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			var flags = BindingFlags.Instance | BindingFlags.Public | (type.IsValueType ? BindingFlags.NonPublic : 0);
			return Array.FindAll(type.GetFields(flags), f => !f.IsNotSerialized);
		}
	}

	public class NetworkReader
	{
		static readonly UTF8Encoding encoding = new UTF8Encoding(false);
		readonly MemoryStream stream;
		readonly BinaryReader r;

		public NetworkReader(byte[] buffer)
		{
			stream = new MemoryStream(buffer, false);
			r = new BinaryReader(stream, encoding);
		}

		public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

		public byte ReadByte() { return r.ReadByte(); }
		public sbyte ReadSByte() { return r.ReadSByte(); }
		public short ReadInt16() { return r.ReadInt16(); }
		public ushort ReadUInt16() { return r.ReadUInt16(); }
		public int ReadInt32() { return r.ReadInt32(); }
		public uint ReadUInt32() { return r.ReadUInt32(); }
		public long ReadInt64() { return r.ReadInt64(); }
		public ulong ReadUInt64() { return r.ReadUInt64(); }
		public float ReadSingle() { return r.ReadSingle(); }
		public double ReadDouble() { return r.ReadDouble(); }
		public bool ReadBoolean() { return r.ReadBoolean(); }

		public string ReadString()
		{
			// UNet's reader throws when this count is 32768 or more. This stub reads any ushort
			// count.
			int n = r.ReadUInt16();
			return n == 0 ? string.Empty : encoding.GetString(r.ReadBytes(n));
		}

		public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }
		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public Color ReadColor() { return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

		public uint ReadPackedUInt32()
		{
			byte a0 = ReadByte();
			if (a0 < 241)
				return a0;
			byte a1 = ReadByte();
			if (a0 <= 248)
				return (uint)(240 + 256 * (a0 - 241) + a1);
			byte a2 = ReadByte();
			if (a0 == 249)
				return (uint)(2288 + 256 * a1 + a2);
			byte a3 = ReadByte();
			if (a0 == 250)
				return a1 + ((uint)a2 << 8) + ((uint)a3 << 16);
			return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)ReadByte() << 24);
		}

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			var msg = new TMsg();
			msg.Deserialize(this);
			return msg;
		}

		/// <summary>Reads back what NetworkWriter.WriteValue wrote for type.</summary>
		internal object ReadValue(Type type)
		{
			Type t = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
			object v;
			if (t == typeof(byte)) v = ReadByte();
			else if (t == typeof(sbyte)) v = ReadSByte();
			else if (t == typeof(short)) v = ReadInt16();
			else if (t == typeof(ushort)) v = ReadUInt16();
			else if (t == typeof(int)) v = ReadInt32();
			else if (t == typeof(uint)) v = ReadUInt32();
			else if (t == typeof(long)) v = ReadInt64();
			else if (t == typeof(ulong)) v = ReadUInt64();
			else if (t == typeof(float)) v = ReadSingle();
			else if (t == typeof(double)) v = ReadDouble();
			else if (t == typeof(bool)) v = ReadBoolean();
			else if (t == typeof(string)) v = ReadString();
			else if (t == typeof(Vector2)) v = ReadVector2();
			else if (t == typeof(Vector3)) v = ReadVector3();
			else if (t == typeof(Quaternion)) v = ReadQuaternion();
			else if (t == typeof(Color)) v = ReadColor();
			else if (t == typeof(NetworkInstanceId)) v = ReadNetworkId();
			else
			{
				if (!t.IsValueType && !ReadBoolean())
					return null;
				v = Activator.CreateInstance(t);
				foreach (var f in NetworkWriter.SerializedFields(t))
					f.SetValue(v, ReadValue(f.FieldType));
				return v;
			}
			return type.IsEnum ? Enum.ToObject(type, v) : v;
		}
	}
}
