// Stand-in for Unity's UNet NetworkCRC: the registry of networked behaviour scripts and their channels.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkCRC
	{
		public static bool scriptCRCCheck = true;
		public static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();

		public static void RegisterBehaviour(string name, int channel)
		{
			scripts[name] = channel;
		}
	}
}
