// Stand-in for Unity's UNet UnityEngine.Networking.Match (the relay matchmaker): the namespace exists; there is no matchmaker service.
namespace UnityEngine.Networking.Match
{
	public class MatchInfo { }
}
