using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The client's side of a competition the server started.
/// </summary>
public partial class OnlineGameController
{
	// Makes the players from the competition's list, loads its level (OnLevelWasLoaded then calls
	// InitGame), takes over the results so far after a reconnect, and ends the game when the server
	// removes the competition.
	private IEnumerator NetworkCompetitionHandlerRoutine(NetworkCompetitionState ncs)
	{
		Dir.ncs = ncs;
		GameStartCount++;
		GameFinished = false;
		SessionTotalScore = 0;
		finalResults.Clear();
		Dir.hsm.CurrentOnlineTop.Clear();
		_turnNumber = 0;
		Players = new List<OurPlayerAccount>();
		LeftPlayers = null;
		for (int i = 0; i < ncs.players.Count; i++) {
			string id = ncs.HasLeft(i) ? ncs.players[i].Substring(5) : ncs.players[i];
			OurPlayerAccount peer = Dir.acco;
			if (id != Dir.acco.PublicId) {
				peer = Dir.am.GetNewPlayer();
				peer.PublicId = id;
				JavelinNetworkPlayer np = JavelinNetworkPlayer.FindPlayer(id);
				if (np != null)
					SetPlayerInfo(peer, np);
			}
			Players.Add(peer);
			if (ncs.HasLeft(i))
				SetPlayerLeft(i);
		}
		if (Reconnecting)
			SetThrowResults(ncs.throwResults);
		CurrentState = OnlineGameState.Playing;
		Dir.gm.SetLevel(ncs.levelId);

		while (ncs != null)
			yield return true;
		if (Dir.ncs == null)
			EndGame();
	}
}
