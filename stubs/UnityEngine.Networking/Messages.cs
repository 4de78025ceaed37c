// Stand-in for Unity's UNet messages: MessageBase (fields written in declaration order, as the weaver does), NetworkMessage, MsgType ids, channels and QosType.
namespace UnityEngine.Networking
{
	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public abstract class MessageBase
	{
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
		public const short ObjectDestroy = 1;
		public const short Rpc = 2;
		public const short ObjectSpawn = 3;
		public const short Owner = 4;
		public const short Command = 5;
		public const short LocalPlayerTransform = 6;
		public const short SyncEvent = 7;
		public const short UpdateVars = 8;
		public const short SyncList = 9;
		public const short ObjectSpawnScene = 10;
		public const short NetworkInfo = 11;
		public const short SpawnFinished = 12;
		public const short ObjectHide = 13;
		public const short CRC = 14;
		public const short LocalClientAuthority = 15;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
		public const short Ready = 35;
		public const short NotReady = 36;
		public const short AddPlayer = 37;
		public const short RemovePlayer = 38;
		public const short Scene = 39;
		public const short Highest = 47;
	}

	public class Channels
	{
		public const int DefaultReliable = 0;
		public const int DefaultUnreliable = 1;
	}

	public enum QosType
	{
		Unreliable = 0,
		UnreliableFragmented = 1,
		UnreliableSequenced = 2,
		Reliable = 3,
		ReliableFragmented = 4,
		ReliableSequenced = 5,
		StateUpdate = 6,
		ReliableStateUpdate = 7,
		AllCostDelivery = 8
	}
}
