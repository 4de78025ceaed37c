/*
 * Networked player object that lives on both the server and the clients. On a client, the local
 * instance sends its account details once through CmdInitPlayer. Its public wrapper methods
 * forward client actions as Commands, and each Command passes this player to Dir.sc on the server.
 * The server replies through ClientRpcs, which return early on every copy except the owning
 * client's. Each instance started on a client joins the static cliPeers list, which Local and
 * FindPlayer scan, and is removed in OnDestroy when no ServerController exists.
 */
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class JavelinNetworkPlayer : NetworkBehaviour
{
	public delegate void NetworkPlayerCallback(JavelinNetworkPlayer player);
	/// <summary>
	/// Fired once for each instance created on a client, after it has been added to cliPeers.
	/// </summary>
	public static NetworkPlayerCallback PlayerCreatedCallbacks;
	/// <summary>
	/// Invoked from OnInfoChanged whenever the synced info arrives, so listeners can read the new
	/// value through the player.
	/// </summary>
	public NetworkPlayerCallback InfoChangedCallbacks;

	/// <summary>
	/// Returns the first peer whose isLocalPlayer is set. Returns null while cliPeers is still null
	/// or when no peer is local.
	/// </summary>
	public static JavelinNetworkPlayer Local {
		get {
			for (int i = 0; cliPeers != null && i < cliPeers.Count; i++) {
				if (cliPeers[i].isLocalPlayer) {
					return cliPeers[i];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Linear search on info.publicId that returns the first match or null. cliPeers is filled only
	/// in the client branch of Start, so a process that takes the server branch gets null.
	/// </summary>
	public static JavelinNetworkPlayer FindPlayer(string publicId) {
		if (cliPeers == null) {
			return null;
		}

		foreach (var player in cliPeers) {
			if (player.info.publicId == publicId) {
				return player;
			}
		}

		return null;
	}


	#region Networking initialization and common code

	// Fires on both the server and the clients - when the player is created.
	void Start() {
		// guard against destruction errors
		DontDestroyOnLoad(gameObject);

		// To make it easier to get our network player on the client. This whole component is a hacky and awkward piece of code.
		if (Dir.gm.IsClient) {
			// Only the owning client sends its account info. Its NetworkClient is taken as the
			// first entry in allClients and kept for SendThrowerState.
			if (isLocalPlayer) {
				client = NetworkClient.allClients[0];

				// The flag is true only in Online mode while the online controller reports a
				// reconnect.
				bool reconnecting = (Dir.gm.CurrentMode == GameMode.Online && Dir.ogc.Reconnecting);
				CmdInitPlayer(new NetworkPlayerInfo {
					publicId = Dir.acco.PublicId,
					publicName = Dir.acco.PublicName,
					countryCode = Dir.acco.CountryCode,
					superSkill = Dir.acco.SuperSkill,
					lateBestResult = Dir.acco.LateBestOnlineResult,
					activeThrowerId = Dir.acco.ActiveThrowerId,
					enabledEquipment = ElriNex.Strings.Join(",", Dir.acco.EnabledEquipment, null, false),
				}, Dir.gm.GameVersion, reconnecting);
			}

			// The list is created lazily. Remote players' copies are added too, not just the local
			// one.
			if (cliPeers == null) {
				cliPeers = new List<JavelinNetworkPlayer>();
			}
			cliPeers.Add(this);
			if (PlayerCreatedCallbacks != null) {
				PlayerCreatedCallbacks(this);
			}

		} else {
			// On the server, each player instance starts with an empty list of simulated
			// competitions.
			srvSimulatedCompetitions = new List<NetworkCompetitionState>();
		}
	}

	/// <summary>
	/// With a hook set, the SyncVar is not assigned automatically on clients, so info must be
	/// stored here before the callbacks read it.
	/// </summary>
	void OnInfoChanged(NetworkPlayerInfo value) {
		info = value;
		if (InfoChangedCallbacks != null) {
			InfoChangedCallbacks(this);
		}
	}

	#region SyncVars
	[SyncVar(hook = "OnInfoChanged")]
	public NetworkPlayerInfo info;
	#endregion SyncVars
	#endregion Networking initialization and common code

	#region Client functions

	/// <summary>
	/// The flag makes repeated calls send a single leave Command.
	/// </summary>
	public void LeaveServer() {
		if (cliLeavingServer) {
			return;
		}

		CmdPlayerLeaveServer();
		cliLeavingServer = true;
	}

	// matchmaking messages
	public static List<JavelinNetworkPlayer> cliPeers;

	public NetworkClient client;
	bool cliLeavingServer;

	public void StartWaiting(int buyIn) {
		CmdPlayerStartWaiting(buyIn);
	}

	public void CreateFriendGame(int buyIn) {
		CmdPlayerCreateFriendGame(buyIn);
	}

	public void JoinFriendGame(string organizerId) {
		CmdPlayerJoinFriendGame(organizerId);
	}

	/// <summary>
	/// The level id is read from the client's current Dir.lev when the call is made, and the server
	/// receives it as sent.
	/// </summary>
	public void StartFriendGame(int buyIn) {
		string levelId = Dir.lev.levelId;
		CmdPlayerStartFriendGame(levelId, buyIn);
	}

	#region Player control messages
	public void SendStartRun(int turnNumber, float elapsedTime, float javelinAngle) {
		CmdStartRun(turnNumber, elapsedTime, javelinAngle);
	}

	public void SendStartAim(int turnNumber, float elapsedTime) {
		CmdStartAim(turnNumber, elapsedTime);
	}

	public void SendThrown(int turnNumber, float elapsedTime, Vector2 position, Vector2 javelinPosition, Vector2 velocity, float aimError) {
		CmdThrow(turnNumber, elapsedTime, position, javelinPosition, velocity, aimError);
	}

	public void SendOverstepped(int turnNumber, float elapsedTime) {
		CmdOverstepped(turnNumber, elapsedTime);
	}

	public void SendSpecialThrow(int turnNumber, ThrowType throwType) {
		CmdSpecialThrow(turnNumber, throwType);
	}

	public void SendFinishTurn(int turnNumber, float finalResult) {
		CmdFinishTurn(turnNumber, finalResult);
	}
	#endregion Player control messages

	public void ServerNotifyFriendRoomClose(string organizerId, ServerController.FriendRoomCloseReason reason) {
		RpcFriendRoomClosed(organizerId, reason);
	}

	public void ServerNotifyWaitingCount(int waitingCount) {
		RpcWaitingCount(waitingCount);
	}

	#region Server messages
	/// <summary>
	/// ClientRpcs run on this player's copy on every client, so each handler first checks
	/// isLocalPlayer and acts only for its owner.
	/// </summary>
	[ClientRpc]
	void RpcDisconnect() {
		if (!isLocalPlayer) {
			return;
		}

		Dir.nm.Disconnect();
	}

	[ClientRpc]
	void RpcDisconnectRejected(PlayerInitResult result) {
		if (!isLocalPlayer) {
			return;
		}

		SLog.e("JavelinNetworkPlayer::RpcDisconnectRejected - server rejected us, result: " + result + ". Disconnecting.");
		Dir.nm.Disconnect();
		Dir.ogc.OnLoginRejected(result);
	}

	[ClientRpc]
	void RpcPlayerInitialized() {
		if (!isLocalPlayer) {
			return;
		}

		Dir.ogc.OnNetworkPlayerInitialized();
	}

	[ClientRpc]
	void RpcGameContinues() {
		if (!isLocalPlayer) {
			return;
		}
	}

	[ClientRpc]
	void RpcFriendRoomClosed(string organizerId, ServerController.FriendRoomCloseReason reason) {
		if (!isLocalPlayer) {
			return;
		}

		Dir.ogc.OnServerSentFriendRoomClosed(organizerId, reason);
	}

	[ClientRpc]
	void RpcWaitingCount(int waitingCount) {
		if (!isLocalPlayer) {
			return;
		}

		Dir.ogc.OnServerSentWaitingCount(waitingCount);
	}
	#endregion Server messages

	/// <summary>
	/// Sends the thrower's position and velocity straight through the stored client on the
	/// unreliable channel instead of using a Command. The client field is set only for the local
	/// player in Start, so this must be called on Local.
	/// </summary>
	public void SendThrowerState() {
		ThrowerStateMessage p = new ThrowerStateMessage();
		p.elapsedTime = Dir.rules.ElapsedThrowSimulationTime;
		p.position = Dir.thrower.Position;
		p.velocity = Dir.thrower.Rigid.velocity;		
		client.SendByChannel(MyMsgType.ThrowerState, p, Channels.DefaultUnreliable);
	}

	public void SendChatMessage(string message) {
		CmdHandleChatMessage(message);
	}
	#endregion Client functions

	#region Server functions, commands and RPCs

	/// <summary>
	/// Assigns info first so that AddPlayer sees it and the SyncVar reaches clients. A Success
	/// result gets RpcPlayerInitialized, GameContinues gets RpcGameContinues, and any other result
	/// is passed to RpcDisconnectRejected.
	/// </summary>
	[Command]
	void CmdInitPlayer(NetworkPlayerInfo info, string gameVersion, bool isReconnecting) {
		this.info = info;
		PlayerInitResult result = Dir.sc.AddPlayer(this, gameVersion, isReconnecting);
		if (result == PlayerInitResult.Success) {
			RpcPlayerInitialized();
		} else {
			if (result == PlayerInitResult.GameContinues) {
				RpcGameContinues();
			} else {
				RpcDisconnectRejected(result);
			}
		}
	}

	[Command]
	void CmdPlayerStartWaiting(int buyIn) {
		Dir.sc.AddWaitingPlayer(this, buyIn);
	}

	[Command]
	void CmdPlayerCreateFriendGame(int buyIn) {
		Dir.sc.CreateFriendRoom(this, buyIn);
	}

	[Command]
	void CmdPlayerJoinFriendGame(string organizerId) {
		Dir.sc.AddPlayerToFriendGame(this, organizerId);
	}

	[Command]
	void CmdPlayerStartFriendGame(string levelId, int buyIn) {
		Dir.sc.StartFriendGame(this, levelId, buyIn);
	}

	/// <summary>
	/// The server processes the leave before telling the client to disconnect.
	/// </summary>
	[Command]
	void CmdPlayerLeaveServer() {
		Dir.sc.HandleLeaveRequest(this);
		RpcDisconnect();
	}
	#endregion Server functions, commands and RPCs

	#region Server player control

	/// <summary>
	/// Each turn Command passes this player and the client's turn number and elapsed time to the
	/// server controller unchanged.
	/// </summary>
	[Command]
	void CmdStartRun(int turnNumber, float elapsedTime, float javelinAngle) {
		Dir.sc.HandleRunStartRequest(this, turnNumber, elapsedTime, javelinAngle);
	}

	[Command]
	void CmdStartAim(int turnNumber, float elapsedTime) {
		Dir.sc.HandleAimStartRequest(this, turnNumber, elapsedTime);
	}

	[Command]
	void CmdThrow(int turnNumber, float elapsedTime, Vector2 position, Vector2 javelinPosition, Vector2 throwVelocity, float aimError) {
		Dir.sc.HandleThrowRequest(this, turnNumber, elapsedTime, position, javelinPosition, throwVelocity, aimError);
	}

	[Command]
	void CmdOverstepped(int turnNumber, float elapsedTime) {
		Dir.sc.HandleOversteppedRequest(this, turnNumber, elapsedTime);
	}

	[Command]
	void CmdSpecialThrow(int turnNumber, ThrowType throwType) {
		Dir.sc.HandleSpecialThrowRequest(this, turnNumber, throwType);
	}

	[Command]
	void CmdFinishTurn(int turnNumber, float finalResult) {
		Dir.sc.HandleTurnFinishRequest(this, turnNumber, finalResult);
	}
	#endregion Server player control

	[Command]
	void CmdHandleChatMessage(string message) {
		Dir.sc.HandleChatMessage(this, message);
	}

	#region Server state
	/// <summary>
	/// Server-side bookkeeping kept on each player. srvCompetition is also printed by ToString.
	/// </summary>
	public NetworkCompetitionState srvCompetition;
	public string srvWaitingFriendGame;
	public List<NetworkCompetitionState> srvSimulatedCompetitions;
	public float srvWaitStartTime;
	#endregion Server state

	/// <summary>
	/// When a ServerController exists the removal is skipped. Otherwise the instance leaves
	/// cliPeers so that Local and FindPlayer stop returning it.
	/// </summary>
	void OnDestroy() {
		if (ServerController.Exists) {
			// not destroying due to disconnect from gameplay, probably due to stopping the server
			return;
		}

		if (cliPeers != null) {
			cliPeers.Remove(this);
		}
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// srvCompetition is included only when a ServerController exists, and connectionId only when
	/// connectionToClient is set.
	/// </summary>
	public override string ToString () {
		return string.Format("[JavelinNetworkPlayer info=" + info +
			(ServerController.Exists ? (" srvCompetition=" + srvCompetition) : string.Empty) +
			(connectionToClient != null ? " connectionId=" + connectionToClient.connectionId : string.Empty) +
			"]");
	}
}
