using UnityEngine.Networking;

/// <summary>
/// The client's side of the server's result and player lists.
/// </summary>
public partial class NetworkCompetitionState
{
	// The server adds one result per turn, in turn order, so a result's index is its turn.
	void OnThrowResultsChanged(SyncList<ThrowResultState>.Operation operation, int index)
	{
		if (operation == SyncList<ThrowResultState>.Operation.OP_ADD && Dir.ncs == this)
			Dir.ogc.OnServerSentScore(index, throwResults[index].result);
	}

	// A player who leaves keeps his slot, renamed "LEFT:<id>".
	void OnPlayersChanged(SyncList<string>.Operation operation, int index)
	{
		if (operation == SyncList<string>.Operation.OP_SET && Dir.ncs == this && HasLeft(index))
			Dir.ogc.SetPlayerLeft(index);
	}
}
