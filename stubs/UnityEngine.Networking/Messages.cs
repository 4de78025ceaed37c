// Stand-in for Unity's UNet messages: MessageBase (fields written in declaration order, as the weaver does), NetworkMessage, MsgType ids and channels.
namespace UnityEngine.Networking
{
	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public abstract class MessageBase
	{
		/// <summary>
		/// Unity's own base method writes nothing and relies on weaver-made overrides. Here a
		/// subclass without its own override still has its fields written, found by reflection at
		/// run time.
		/// </summary>
		public virtual void Serialize(NetworkWriter writer)
		{
			foreach (var f in NetworkWriter.SerializedFields(GetType()))
				writer.WriteValue(f.GetValue(this), f.FieldType);
		}

		public virtual void Deserialize(NetworkReader reader)
		{
			foreach (var f in NetworkWriter.SerializedFields(GetType()))
				f.SetValue(this, reader.ReadValue(f.FieldType));
		}
	}

	public class EmptyMessage : MessageBase
	{
		public override void Serialize(NetworkWriter writer) { }
		public override void Deserialize(NetworkReader reader) { }
	}

	public class IntegerMessage : MessageBase
	{
		public int value;
	}

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
		public int channelId;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			return reader.ReadMessage<TMsg>();
		}
	}

	public class MsgType
	{
		public const short SyncList = 9;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
		public const short Ready = 35;
		public const short AddPlayer = 37;
	}

	public class Channels
	{
		public const int DefaultReliable = 0;
		public const int DefaultUnreliable = 1;
	}
}
