// Stand-in for Unity's UNet attributes (SyncVar, Command, ClientRpc): markers read by reflection where Unity's build-time weaver would generate code.
using System;

namespace UnityEngine.Networking
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
		public int channel = Channels.DefaultReliable;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
		public int channel = Channels.DefaultReliable;
	}
}
