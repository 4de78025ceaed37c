// Stand-in for Unity's legacy UnityEngine.Network (pre-UNet networking): its connection limit; there are no legacy connections, so Disconnect has nothing to close.
namespace UnityEngine
{
	public static class Network
	{
		public static int maxConnections { get; set; }

		public static void Disconnect(int timeout = 200)
		{
			Debug.Log("Network::Disconnect - no legacy network connections are open.");
		}
	}
}
