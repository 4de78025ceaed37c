using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gstoolkit : MonoBehaviour {
	/// <summary>
	/// Callback delegate for a server save request.
	/// </summary>
	public delegate void Callback(OperationResult operationResult);

    /// <summary>
    /// Ends at once without calling the callback, so nothing is saved and callers get no result.
    /// </summary>
    public IEnumerator SaveGameState(string playerId, int slotNumber, GameState state, Callback callback)  {
		yield break;
    }

    public IEnumerator LoadGameState(string playerId, int slotNumber, Callback callback) {
		yield break;
    }

    /// <summary>
    /// Always returns null; callers must handle that.
    /// </summary>
    public GameStateDiff GetRemoteDifferences(GameState oldState, GameState newState) {
		return null;
	}

	/// <summary>
	/// Error values for server operations.
	/// </summary>
	public enum Error {
		/// <summary>
		/// Possible failure kinds for a save or load operation.
		/// </summary>
		Conflict, NetworkError, ServerError, ExceedMaxSize, Other
	}

	/// <summary>
	/// Class contains the result of a requested operation's outcome.
	/// </summary>
	public class OperationResult {
		private Error error;
		private GameState remoteGameState;

		public Error Error { get { return error; } }
		public GameState RemoteGameState { get { return remoteGameState; } }
	}

	/// <summary>
	/// Class represents a game state snapshot.
	/// </summary>
	public class GameState {
	}

	/// <summary>
	/// Represents changes in a game state.
	/// </summary>
	public class GameStateDiff {
	}

}
