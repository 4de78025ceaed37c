/*
 * Runs the authoritative game server. Start reads the startup parameters and starts networking,
 * and each connected player is tracked by public id and by connection id, so that joins, drops and
 * reconnects can be matched to one another. Players either queue by buy-in for group games, which
 * MatchMakingRoutine forms every five seconds once enough are waiting, or gather in a friend room
 * whose organizer starts the game. StartGame spawns a competition and starts the ManageCompetition
 * and ManageTurn coroutines. Client requests then move each turn through Starting, Running, Aiming
 * and Thrown or Overstepped, and AddThrowResult records each result and begins the next turn until
 * every player slot has three results. A separate coroutine keeps a web object describing this
 * server registered with an account session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using ElriNex;

public class ServerController : Singleton<ServerController> {

	// === VARS ===
		// GameObjects / prefabs
	public NetworkCompetitionState competitionPrefab;
	public NetworkRoom roomPrefab;

		// Settings 
	public int maxConnections = 500;
	/// <summary>
	/// Seconds a turn may stay before the throw before ManageTurn scores it 0; the first turn gets
	/// 10 seconds more. A turn still unresolved after this limit plus another maxThrowWaitTime is
	/// settled by the server itself.
	/// </summary>
	public float maxThrowWaitTime = 16.5f;
	/// <summary>
	/// MatchMakingRoutine requires goodPoolSize connected waiting players while the longest wait is
	/// at most okWaitTime seconds. The requirement slides linearly down to minPoolSize as the
	/// longest wait reaches longWaitTime.
	/// </summary>
	private int minPoolSize = 3;
	private int goodPoolSize = 14;
	/// <summary>
	/// Limits on a single group competition: a qualifying pool is split into games of up to
	/// maxMatchSize players for as long as at least minMatchSize remain.
	/// </summary>
	private int minMatchSize = 3;
	private int maxMatchSize = 7;
	private int okWaitTime = 20;
	private int longWaitTime = 40;

		// Operation
	private int networkPort = 25100;
	private string networkAddress;
	private bool devServer;
	/// <summary>
	/// A player counts as connected exactly while present here; most checks below treat an id that
	/// is missing from this map as dropped. connToPlayer is kept in step so that a raw connection
	/// can be mapped back to its player.
	/// </summary>
	private Dictionary<string, JavelinNetworkPlayer> pidToPlayer = new Dictionary<string, JavelinNetworkPlayer>();
	private Dictionary<int, JavelinNetworkPlayer> connToPlayer = new Dictionary<int, JavelinNetworkPlayer>();
	/// <summary>
	/// Time at which a player in a competition dropped. Their turns are forfeited once this is more
	/// than 5 seconds old. Entries are cleared on re-registration and when the competition closes.
	/// </summary>
	private Dictionary<string, float> dropTimes = new Dictionary<string, float>();
	/// <summary>
	/// Counted by ActiveConnections alongside the registered players.
	/// </summary>
	private Dictionary<NetworkConnection, float> initializingConnections = new Dictionary<NetworkConnection, float>();
	/// <summary>
	/// Per buy-in list of waiting player ids in join order. Ids leave it through
	/// RemovePlayerFromWaitingLists or when matchmaking puts them into a game.
	/// </summary>
	public Dictionary<int, List<string>> groupGamePlayers = new Dictionary<int, List<string>>(); // Buy-In -> Players
	private List<NetworkCompetitionState> competitions = new List<NetworkCompetitionState>();
	/// <summary>
	/// Keyed by the organizer's public id, which CreateFriendRoom also uses as the room id.
	/// </summary>
	private Dictionary<string, NetworkRoom> friendRooms = new Dictionary<string, NetworkRoom>();

	/// <summary>
	/// Includes connections that are still initializing and not yet registered as players.
	/// </summary>
	public int ActiveConnections {
		get { return pidToPlayer.Count + initializingConnections.Count; }
	}

	public int ActivePlayers {
		get { return pidToPlayer.Count; }
	}

	/// <summary>
	/// Returns null for an id that is not registered, whether that player dropped or never joined.
	/// </summary>
	public JavelinNetworkPlayer GetActivePlayer(string playerId) {
		if (pidToPlayer.ContainsKey(playerId)) {
			return pidToPlayer[playerId];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Parses the named startup parameter into target. A value that is not an integer is logged and
	/// the game manager is asked to quit the application.
	/// </summary>
	private void ReadIntParam(string paramName, ref int target) {
		string strVal = Dir.gm.ReadStartupParamValue(paramName);
		int intVal = 0;
		bool success = int.TryParse(strVal, out intVal);
		if (!success) {
			SLog.e("ServerController::ReadIntParam - could not parse int from parameter '" + paramName + "' value '" + strVal + "'. Quitting application.");
			Dir.gm.QuitApplication();
		}
		
		target = intVal;
	}

	// === INTERFACE ===
	void Start() {

		Application.targetFrameRate = 30;

		// Each room created from now on runs OnRoomCreated, which rebuilds its observer set.
		NetworkRoom.RoomCreatedCallbacks = OnRoomCreated;
		// === DATA/CONFIG LOADING ===
		if (!Dir.save.LoadServerConf()) {
			// no existing config, create data from scratch
			Dir.acco = Dir.am.GetNewPlayer();
			// With no stored configuration the server gets a new account whose name is made unique
			// with a GUID. UpdateServerInfoRoutine later creates credentials for it if it has
			// none.
			Dir.acco.PublicName = "Server " + System.Guid.NewGuid().ToString();
		}
		

		// === READ STARTUP PARAMS ===
		if (Dir.gm.HasStartupParam("netaddress")) {
			// netaddress is required because it serves as the listen address and is also published
			// as NetAddress in the server info object; without it the application quits.
			networkAddress = Dir.gm.ReadStartupParamValue("netaddress");
			Dir.nm.networkAddress = this.networkAddress;
		} else {
			SLog.e("ServerController::Start - netaddress parameter not given. Quitting.");
			Dir.gm.QuitApplication();
		}
		
		// Each optional parameter overrides its default only when present. A present but
		// non-integer value quits the application through ReadIntParam.
		if (Dir.gm.HasStartupParam("netport")) {
			ReadIntParam("netport", ref networkPort);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("minpoolsize")) {
			ReadIntParam("minpoolsize", ref minPoolSize);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("goodpoolsize")) {
			ReadIntParam("goodpoolsize", ref goodPoolSize);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("minmatchsize")) {
			ReadIntParam("minmatchsize", ref minMatchSize);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("maxmatchsize")) {
			ReadIntParam("maxmatchsize", ref maxMatchSize);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("maxconnections")) {
			ReadIntParam("maxconnections", ref maxConnections);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("okwaittime")) {
			ReadIntParam("okwaittime", ref okWaitTime);
		} else {
			// leave at default.
		}
		if (Dir.gm.HasStartupParam("longwaittime")) {
			ReadIntParam("longwaittime", ref longWaitTime);
		} else {
			// leave at default.
		}
		// The parameter's presence alone sets devServer, which UpdateServerInfoRoutine reports as
		// DevServer.
		if (Dir.gm.HasStartupParam("devel")) {
			this.devServer = true; // the param value doesn't represent a valid bool..
		} else {
			// leave at default.
		}



		// === SET UP NETWORKING ===
		Dir.nm.networkPort = this.networkPort;
		// The network manager and Unity's Network setting both receive the same connection limit.
		Dir.nm.maxConnections = this.maxConnections;
		Network.maxConnections = this.maxConnections;
		
		// Called last, so that the port and connection limit read above are already applied.
		Dir.nm.StartServer();
	}
	
	void OnRoomCreated(NetworkRoom room) {
		room.RebuildObservers();
	}
	
	
	/// <summary>
	/// Registers a player who has finished connecting and decides how the session continues. The
	/// checks run in order: empty public id, incompatible version, then an existing entry for the
	/// same id. On a reconnect that entry is evicted; a fresh login with the same id is rejected. A
	/// reconnecting player still listed in a competition is reattached and returns GameContinues;
	/// otherwise the result is Success.
	/// </summary>
	public PlayerInitResult AddPlayer(JavelinNetworkPlayer player, string gameVersion, bool isReconnecting) {
		if (String.IsNullOrEmpty(player.info.publicId)) {
			SLog.e("ServerController::AddPlayer - tried to add player whose publicId is null or empty, name: '" + player.info.publicName + "'. IGNORED.");
			return PlayerInitResult.InvalidPlayerInfo;
		}
		if (!Dir.gm.IsVersionCompatible(gameVersion)) {
			return PlayerInitResult.IncompatibleVersion;
		}
		if (pidToPlayer.ContainsKey(player.info.publicId)) {
			if (isReconnecting) {
				JavelinNetworkPlayer oldPlayer = pidToPlayer[player.info.publicId];
				SLog.e("ServerController::AddPlayer - player '" + player.info.publicId + "' reconnects while old connection " + oldPlayer.connectionToClient + " is still present. Removing player for old connection.");
				// This runs the full drop handling for the old connection, removing it from both
				// maps and recording a drop time. The new registration below then replaces it
				// cleanly.
				RemovePlayerForConnection(oldPlayer.connectionToClient);
			} else {
				SLog.e("ServerController::AddPlayer - player '" + player.info.publicId + "' already present!");
				return PlayerInitResult.RejectDuplicateLogin;
			}
		}
		
		pidToPlayer[player.info.publicId] = player;
		connToPlayer[player.connectionToClient.connectionId] = player;
		
		// The player is registered again, so any drop-based turn forfeit no longer applies to
		// them.
		dropTimes.Remove(player.info.publicId);
		
		for (int i=0; i<competitions.Count; i++) {
			NetworkCompetitionState comp = competitions[i];
			if (comp == null) {
				continue;
			}
			// Ids of players who left carry a "LEFT:" prefix, so only seats the player still holds
			// match here.
			if (comp.players.Contains(player.info.publicId)) {
				if (isReconnecting) {
					int playerIndex = comp.players.IndexOf(player.info.publicId);
					player.srvCompetition = comp;
					// srvJavelins is index-aligned with players, so the re-resolved javelin goes
					// into the reconnecting player's own slot.
					comp.srvJavelins[playerIndex] = ResolveJavelin(player);
					// Turn state is always replaced with a modified copy assigned through
					// NetworkturnState, as every turn-state change in this class does. A player
					// returning during their own Starting or Running phase takes simulation rights
					// back so they can continue the throw.
					if (player.info.publicId == comp.TurnActivePlayer &&
					    (comp.turnState.throwPhase == ThrowPhase.Starting || comp.turnState.throwPhase == ThrowPhase.Running)) {
						// if the player reconnects while turn starting / running is active, allocate rights.
						TurnState newTS = new TurnState(comp.turnState);
						newTS.simulatingPlayer = player.info.publicId;
						comp.NetworkturnState = newTS;
					} else if (String.IsNullOrEmpty(comp.turnState.simulatingPlayer) &&
					    comp.turnState.throwPhase != ThrowPhase.Starting && comp.turnState.throwPhase != ThrowPhase.Running && comp.turnState.throwPhase != ThrowPhase.Aiming) {
						// give simulation rights to the reconnected competitor if nobody is simulating
						TurnState newTS = new TurnState(comp.turnState);
						newTS.simulatingPlayer = player.info.publicId;
						comp.NetworkturnState = newTS;
					}
							
					// Rebuilds the observers so the new connection starts receiving the
					// competition object.
					RefreshVisibility(player.srvCompetition);
					ConsoleMessage msg = new ConsoleMessage() { msgType=ConsoleMessageType.Reconnected, serverTime=Time.realtimeSinceStartup, sender="server", message=player.info.publicName};
					comp.consoleMessages.Add(msg);
					return PlayerInitResult.GameContinues;
				} else {
					// A fresh login, not a reconnect, gives up the old seat. The "LEFT:" prefix
					// removes it from CountPlayers, and its later turns are scored 0 by
					// InitNextTurn.
					int playerIndex = comp.players.IndexOf(player.info.publicId);
					if (playerIndex >= 0) {
						comp.players[playerIndex] = "LEFT:" + player.info.publicId;
					}
				}
			}
		}
		
		return PlayerInitResult.Success;
	}
	
	/// <summary>
	/// Clears the drop times of every listed id, removes the competition from the list that
	/// CalculatePlayerCounts reads, and destroys the networked object on all clients.
	/// </summary>
	void CloseCompetition(NetworkCompetitionState comp) {
		if (comp == null) {
			SLog.e("ServerController::CloseCompetition - ATTEMPTED TO CLOSE NULL COMPETITION!! NO-OP.");
			return;
		}
		foreach (string playerId in comp.players) {
			dropTimes.Remove(playerId);
		}
		competitions.Remove(comp);
		
		NetworkServer.Destroy(comp.gameObject);
	}
	
	
	/// <summary>
	/// Connected members are told the reason before the mapping is removed and the room object is
	/// destroyed. Disconnected members get no notice.
	/// </summary>
	void CloseFriendRoom(string organizerId, FriendRoomCloseReason reason) {
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::CloseFriendRoom - " + organizerId + " does not have a room!");
			return;
		}
		
		NetworkRoom room = friendRooms[organizerId];
		for (int i=0; i<room.players.Count; i++) {
			JavelinNetworkPlayer player = pidToPlayer.ContainsKey(room.players[i]) ? pidToPlayer[room.players[i]] : null;
			if (player != null) {
				player.ServerNotifyFriendRoomClose(organizerId, reason);
			} else {
				// player disconnected and will have to test the room via query
			}
		}
		friendRooms.Remove(organizerId);
		NetworkServer.Destroy(room.gameObject);
	}
	
	/// <summary>
	/// Grace period for a competition in which nobody is connected. It polls every 0.33 seconds for
	/// 60 seconds and stops as soon as any listed id is registered again. Only if nobody returns is
	/// the competition closed.
	/// </summary>
	IEnumerator CloseDroppedCompetition(NetworkCompetitionState comp) {
		float closingStartTime = Time.realtimeSinceStartup;
		float waitTime = 60f;
		while (Time.realtimeSinceStartup - closingStartTime < waitTime) {
			for (int i=0; i<comp.players.Count; i++) {
				string playerId = comp.players[i];
				if (pidToPlayer.ContainsKey(playerId)) {
					yield break;
				}
			}
			yield return new WaitForSeconds(0.33f);
		}
		
		CloseCompetition(comp);
	}
	
	/// <summary>
	/// Same grace period as CloseDroppedCompetition, but only the organizer's return keeps the room
	/// open.
	/// </summary>
	IEnumerator CloseDroppedFriendRoom(string organizerId) {
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::CloseDroppedFriendRoom - " + organizerId + " does not have a room!");
			yield break;
		}
		NetworkRoom room = friendRooms[organizerId];
		
		float closingStartTime = Time.realtimeSinceStartup;
		float waitTime = 60f;
		while (Time.realtimeSinceStartup - closingStartTime < waitTime) {
			if (pidToPlayer.ContainsKey(organizerId)) {
				yield break;
			}
			yield return new WaitForSeconds(0.33f);
		}
		
		CloseFriendRoom(organizerId, FriendRoomCloseReason.OrganizerDropped);
	}
	
	// Friend Room
	public void HandleLeaveRequest(JavelinNetworkPlayer player) {
		NetworkCompetitionState comp = player.srvCompetition;
		RemovePlayerFromWaitingLists(player.info.publicId);
		if (comp == null) {
			// nothing to do
		} else {
			int playerIndex = comp.players.IndexOf(player.info.publicId);
			if (playerIndex >= 0) {
				comp.players[playerIndex] = "LEFT:" + player.info.publicId;
			} else {
				SLog.e("ServerController::HandleLeaveRequest - player " + player + " was in " + comp + " but not in the players list!"); 
			}
			
			// CountPlayers still counts dropped but unmarked players, so a competition whose other
			// members are only disconnected stays open here.
			if (CountPlayers(comp) == 0) {
				CloseCompetition(comp);
			} else {
				ConsoleMessage cmsg;
				cmsg = new ConsoleMessage() { msgType=ConsoleMessageType.LeaveCompetition, serverTime=Time.realtimeSinceStartup, sender="server", message=player.info.publicName};
				comp.consoleMessages.Add(cmsg);
				RefreshVisibility(comp);
			}
			
			player.srvCompetition = null;
		}
		
		// check if the leaving player is an organizer (waiting for his friend game)
		if (friendRooms.ContainsKey(player.info.publicId)) {
			CloseFriendRoom(player.info.publicId, FriendRoomCloseReason.OrganizerLeft);
		}
	
	}
	
	// Friend Mode
	public void CreateFriendRoom(JavelinNetworkPlayer player, int buyIn) {
		// The organizer's public id doubles as room id and map key, and the organizer is the
		// room's first member. ManageFriendRoom then watches whether the organizer stays
		// connected.
		NetworkRoom room = Instantiate(roomPrefab, Vector3.zero, Quaternion.identity) as NetworkRoom;
		room.srvRoomId = player.info.publicId;
		room.Config = new Dictionary<string, object>() {{ "buyIn",buyIn }};
		friendRooms[player.info.publicId] = room;
		room.players.Add(player.info.publicId);
		NetworkServer.Spawn(room.gameObject);
		
		StartCoroutine(ManageFriendRoom(player.info.publicId));
	}
	
	
	public void AddPlayerToFriendGame(JavelinNetworkPlayer player, string organizerId) {
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::AddPlayerToFriendGame - player " + player + " tries to join game of " + organizerId + ", but that game is not present.");
			return;
		}
		NetworkRoom room = friendRooms[organizerId];
		room.players.Add(player.info.publicId);
		// The joiner is appended and the observers are rebuilt so the joiner's client starts
		// receiving the room object.
		room.RebuildObservers();
	}
	
	/// <summary>
	/// Counts listed ids that are currently registered, whereas CountPlayers counts ids not marked
	/// as left, connected or not. Example: a connected, b marked "LEFT:" and c dropped gives 1 here
	/// and 2 from CountPlayers.
	/// </summary>
	public int CountActivePlayers(NetworkCompetitionState comp) {
		int n=0;
		for (int i=0; i<comp.players.Count; i++) {
			if (pidToPlayer.ContainsKey(comp.players[i])) { 
				n++;
			}
		}
		return n;
	}
	
	public int CountPlayers(NetworkCompetitionState comp) {
		int n=0;
		for (int i=0; i<comp.players.Count; i++) {
			if (!comp.players[i].StartsWith("LEFT:")) {
				n++;
			}
		}
		return n;
	}
	
	/// <summary>
	/// Handles a disconnect; unknown connections are ignored. The player leaves both maps and every
	/// waiting list but keeps their competition seat. A drop time is recorded so their turns can be
	/// forfeited after 5 seconds, and a Dropped message goes to their competition and/or the friend
	/// room they were waiting in.
	/// </summary>
	public void RemovePlayerForConnection(NetworkConnection connection) {
		int connId = connection.connectionId;
		if (!connToPlayer.ContainsKey(connId)) {
			return;
		}
		JavelinNetworkPlayer player = connToPlayer[connId];
		NetworkCompetitionState comp = player.srvCompetition;
		string waitingFriendGameOf = player.srvWaitingFriendGame;
		
		pidToPlayer.Remove(player.info.publicId);
		connToPlayer.Remove(connId);

		RemovePlayerFromWaitingLists(player.info.publicId);		
		if (waitingFriendGameOf == null && comp == null) {
			return;
		}
		
		ConsoleMessage droppedMsg = new ConsoleMessage() { msgType=ConsoleMessageType.Dropped, serverTime=Time.realtimeSinceStartup, sender="server", message=player.info.publicName};
		if (comp != null) {
			dropTimes[player.info.publicId] = Time.realtimeSinceStartup;
			comp.consoleMessages.Add(droppedMsg);
			
			// simulating player has dropped while thrown, declare new simulation player
			if (comp.turnState.simulatingPlayer == player.info.publicId && comp.turnState.throwPhase == ThrowPhase.Thrown) {
				// Only the Thrown phase is handed over here. In the earlier phases the dropped
				// thrower's turn is timed out by ManageTurn instead.
				AllocateSimulatingPlayer(comp);
			}
		}
		
		if (!String.IsNullOrEmpty(waitingFriendGameOf)) {
			if (!friendRooms.ContainsKey(waitingFriendGameOf)) {
				SLog.e("ServerController::RemovePlayerForConnection - player " + player + " is supposedly in waiting room of "
				       + waitingFriendGameOf + ", but no such room exists.");
				return;
			}
			NetworkRoom friendRoom = friendRooms[waitingFriendGameOf];
			friendRoom.consoleMessages.Add(droppedMsg);	
		}
	}
	
	
	// for a leaving player
	private void RemovePlayerFromWaitingLists(string playerId) {
		// Removes the id from every friend room and every buy-in queue, so a player listed in
		// several places leaves all of them. The organizer key of a room is not affected.
		foreach (KeyValuePair<string, NetworkRoom> kvp in friendRooms) {
			string organizer = kvp.Key;
			NetworkRoom room = kvp.Value;
			if (room == null) {
				SLog.e("ServerController::RemovePlayerFromWaitingLists - organizer " + organizer + " still in friendRooms mapping but room value is null.");
			} else {
				if (room.players.Remove(playerId)) {
					friendRooms[organizer].players.Remove(playerId);
				}
			}
		}
		
		foreach (KeyValuePair<int,List<string>> kvp in groupGamePlayers) {
			List<string> waitingPlayers = kvp.Value;
			waitingPlayers.Remove(playerId);
		}
	}
	
	// Group Game Mode
	public void AddWaitingPlayer(JavelinNetworkPlayer player, int buyIn) {
		// The queue for a buy-in is created on first use. The wait start time feeds
		// MatchMakingRoutine's wait ramp, and each connected queued player is then told the new
		// queue length.
		if (!groupGamePlayers.ContainsKey(buyIn)) {
			groupGamePlayers[buyIn] = new List<string>();
		}
		
		groupGamePlayers[buyIn].Add(player.info.publicId);
		player.srvWaitStartTime = Time.realtimeSinceStartup;
		List<string> players = groupGamePlayers[buyIn];
		for (int i=0; i<players.Count; i++) {
			string playerId = players[i];
			if (!pidToPlayer.ContainsKey(playerId)) {
				continue;
			}
			
			JavelinNetworkPlayer p = pidToPlayer[playerId];
			p.ServerNotifyWaitingCount(players.Count);
		}
	}
	
	
	public void StartFriendGame(JavelinNetworkPlayer organizer, string levelId, int buyIn) {
		if (!friendRooms.ContainsKey(organizer.info.publicId)) {
			// the game start request is resent until the room close is received, so this normally happens.
			// We don't want to start another game however, so quit
			return;
		}
		// The competition is built from the room's member list before the room closes, so members
		// receive GameStarts only after their competition exists.
		NetworkRoom friendRoom = friendRooms[organizer.info.publicId];
		
		StartGame(friendRoom.players, levelId, buyIn);
		
		CloseFriendRoom(organizer.info.publicId, FriendRoomCloseReason.GameStarts);
	}
	
	
	/// <summary>
	/// Creates a competition for the given ids. The first turn is set up directly rather than
	/// through InitNextTurn: players[0] receives simulation rights if connected, otherwise nobody
	/// does. The object is spawned only after its initial state is set, and observers are rebuilt
	/// afterwards.
	/// </summary>
	public void StartGame(IList<string> players, string levelId, int buyIn) {
		NetworkCompetitionState comp = Instantiate(competitionPrefab, Vector3.zero, Quaternion.identity) as NetworkCompetitionState;
		// A local timestamp to the second plus five random alphanumerics, so games started in the
		// same second still get distinct ids.
		comp.srvCompetitionId = DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Strings.RandomAlphaNum(5);
		comp.NetworklevelId = levelId;
		comp.srvBuyIn = buyIn;
		comp.srvJavelins = new List<JavelinController>();
		
		for (int i=0; i<players.Count; i++) {
			string playerId = players[i];
			
			comp.players.Add(playerId);
			// Adding null first keeps srvJavelins index-aligned with players even when a player is
			// not connected.
			comp.srvJavelins.Add(null);
			if (pidToPlayer.ContainsKey(playerId)) {
				JavelinNetworkPlayer p = pidToPlayer[playerId];
				p.srvCompetition = comp;
				comp.srvJavelins[i] = ResolveJavelin(p);
			}
		}
		
		competitions.Add(comp);
		StartCoroutine(ManageCompetition(comp));

		comp.NetworkturnState = new TurnState() {
			turnNum=0, elapsedTime=0f, throwPhase=ThrowPhase.Starting, simulatingPlayer=pidToPlayer.ContainsKey(comp.players[0])? comp.players[0] : String.Empty,
			throwType=ThrowType.Normal
		};
		comp.NetworkthrowState = new NetThrowState() {
			elapsedTime=0f, position=Vector2.zero, javelinPosition=Vector2.zero, velocity=Vector2.zero, aimError=0f
		};

		StartCoroutine(ManageTurn(comp));
		
		string[] playerNames = new string[players.Count];
		for (int i=0; i<players.Count; i++) {
			// Disconnected players appear as "Unknown" in the start message.
			playerNames[i] = pidToPlayer.ContainsKey(players[i]) ? pidToPlayer[players[i]].info.publicName : "Unknown";
		}
		ConsoleMessage consoleMessage = new ConsoleMessage() { msgType=ConsoleMessageType.StartGame, serverTime=Time.realtimeSinceStartup, sender="server", message=Strings.Join(",", playerNames)};
		comp.consoleMessages.Add(consoleMessage);
		
		NetworkServer.Spawn(comp.gameObject);
		RefreshVisibility(comp);
	}

	/// <summary>
	/// Splits enabledEquipment on commas and returns the prefab of the first entry whose type is
	/// Javelin. Returns null when there is no equipment list or no javelin entry.
	/// </summary>
	private JavelinController ResolveJavelin(JavelinNetworkPlayer p) {
		if (p == null || p.info.enabledEquipment == null) {
			return null;
		}
		string[] equIds = Strings.Split(p.info.enabledEquipment, new string[] {","});
		for (int i=0; i<equIds.Length; i++) {
			JavelinEquipment eq = Dir.gm.GetEquipment(equIds[i]);
			if (eq.equipmentType == EquipmentType.Javelin) {
				return eq.javelinPrefab;
			}
		}
		SLog.e("ServerController::StartGame - enabled equipment " + p.info.enabledEquipment + " of " + p + " doesn't contain javelin!!");
		return null;
	}

	/// <summary>
	/// The turn number equals the number of results so far, and the active player cycles through
	/// players by index. Example: 3 players and 4 results make turn 4 belong to players[1]. A
	/// "LEFT:" player's turn is scored 0 at once, and AddThrowResult calls back here for the
	/// following turn.
	/// </summary>
	private void InitNextTurn(NetworkCompetitionState comp) {
		int turnNum = comp.throwResults.Count;
		int nPlayers = comp.players.Count;
		
		string nextActivePlayer =  comp.players[turnNum % nPlayers];
		if (nextActivePlayer.StartsWith("LEFT:")) {
			AddThrowResult(comp, 0f);
			return;
		}
		JavelinNetworkPlayer ap = pidToPlayer.ContainsKey(nextActivePlayer)? pidToPlayer[nextActivePlayer] : null;
		// A dropped player is skipped with 0 only once the drop is more than 5 seconds old. Until
		// then the turn starts with no simulating player, and ManageTurn forfeits it when the drop
		// ages past 5 seconds.
		if (ap == null) {
			if (dropTimes.ContainsKey(nextActivePlayer)) {
				float dropTimeElapsed = Time.realtimeSinceStartup - dropTimes[nextActivePlayer];
				if (dropTimeElapsed > 5f) {
					AddThrowResult(comp, 0f);
					return;
				}
			} else {
				SLog.e("ServerController::InitNextTurn - player " + nextActivePlayer + " of " + comp + " dropped but drop time not recorded!!!");
			}
		
		}
		
		comp.NetworkturnState = new TurnState () {
			turnNum=turnNum, elapsedTime=0f, throwPhase=ThrowPhase.Starting, simulatingPlayer=ap == null? string.Empty : nextActivePlayer
		};
			
		comp.NetworkthrowState = new NetThrowState() {
			elapsedTime=0f, position=Vector2.zero, javelinPosition=Vector2.zero, velocity=Vector2.zero, aimError=0f
		};

		StartCoroutine(ManageTurn(comp));
	}
	
	
	
	/// <summary>
	/// Runs once per second until the competition object is gone. It closes the competition when
	/// every id is marked "LEFT:", and starts one delayed close while nobody is connected. That
	/// flag resets when someone returns, so a later full drop starts a new delayed close. It also
	/// prunes console messages older than 30 seconds.
	/// </summary>
	IEnumerator ManageCompetition(NetworkCompetitionState comp) {
		bool delayedClosing = false;
		while (comp != null) {
			int countPlayers = CountPlayers(comp);
			int activePlayers = CountActivePlayers(comp);
			if (countPlayers == 0) {
				CloseCompetition(comp);
				yield break;
			}
			if (activePlayers == 0) {
				if (!delayedClosing) {
					StartCoroutine(CloseDroppedCompetition(comp));
					delayedClosing = true;
				}
			} else {
				delayedClosing = false;
			}
			List<ConsoleMessage> remMessages = null;
			foreach (ConsoleMessage msg in comp.consoleMessages) {
				if (Time.realtimeSinceStartup - msg.serverTime > 30f) {
					if (remMessages == null) {
						remMessages = new List<ConsoleMessage>();
					}
					remMessages.Add(msg);
				}
			}
			if (remMessages != null) {
				comp.consoleMessages.RemoveAll(remMessages);
			}
			yield return new WaitForSeconds(1f);
		}
		yield break;
	}
	
	IEnumerator ManageFriendRoom(string organizerId) {
		// delayed closing: Every time someone quits, we have to check if it's the organizer - if he doesn't join the room,
		// tear it down after a while 
		bool delayedClosing = false;
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::ManageFriendRoom - room for " + organizerId + " not found! Breaking.");
			yield break;
		}
		// Same loop as ManageCompetition, except that only the organizer's presence matters and
		// the room is never closed for being empty.
		NetworkRoom room = friendRooms[organizerId];
		SLog.e("ServerController::ManageFriendRoom - starting management for room " + room + " of " + organizerId + ".");
		while (room != null) {
			
			if (!pidToPlayer.ContainsKey(organizerId)) {
				if (!delayedClosing) {
					StartCoroutine(CloseDroppedFriendRoom(organizerId));
					delayedClosing = true;
				}
			} else {
				delayedClosing = false;
			}
			
			List<ConsoleMessage> remMessages = null;
			foreach (ConsoleMessage msg in room.consoleMessages) {
				if (Time.realtimeSinceStartup - msg.serverTime > 30f) {
					if (remMessages == null) {
						remMessages = new List<ConsoleMessage>();
					}
					remMessages.Add(msg);
				}
			}
			if (remMessages != null) {
				room.consoleMessages.RemoveAll(remMessages);
			}
			yield return new WaitForSeconds(1f);
		}
		yield break;
	}
	
	/// <summary>
	/// Watches one turn, polling every 0.2 seconds until the turn number changes or the competition
	/// finishes. Before the throw, the turn scores 0 on timeout, when the active player has left,
	/// or when they have been dropped for over 5 seconds. Past the hard limit, a Thrown javelin is
	/// resolved by the server and anything else scores 0.
	/// </summary>
	IEnumerator ManageTurn(NetworkCompetitionState comp) {
		int startTurnNumber = comp.turnState.turnNum;
		// With the default 16.5 seconds, turn 0 allows 26.5 seconds before the throw and later
		// turns 16.5. The hard limit below is therefore 43 and 33 seconds respectively.
		float turnWaitTime = startTurnNumber == 0 ? this.maxThrowWaitTime+10f : this.maxThrowWaitTime;
		comp.throwStartTime = Time.realtimeSinceStartup;
		while (startTurnNumber == comp.turnState.turnNum && !comp.srvCompetitionFinished) {
			
			if (comp.turnState.throwPhase.In(ThrowPhase.Starting, ThrowPhase.Running, ThrowPhase.Aiming, ThrowPhase.Overstepped)) {
				if (Time.realtimeSinceStartup - comp.throwStartTime > turnWaitTime) {
					// AddThrowResult starts the next turn along with its own ManageTurn, so this
					// one must stop.
					AddThrowResult(comp, 0f);
					yield break;
				}
				// If the active player dropped, terminate this turn after some time
				if (!pidToPlayer.ContainsKey(comp.TurnActivePlayer)) {
					if (comp.TurnActivePlayer.StartsWith("LEFT:")) {
						AddThrowResult(comp, 0f);
						yield break;
					}
					if (dropTimes.ContainsKey(comp.TurnActivePlayer)) {
						float droppedTime = Time.realtimeSinceStartup - dropTimes[comp.TurnActivePlayer];
						if (droppedTime > 5f) {
							AddThrowResult(comp, 0f);
							yield break;
						}
					} else {
						SLog.et("ServerController::ManageTurn", "Active Player " + comp.TurnActivePlayer + " dropped but no recorded droptime!!", 1f);
					}
				}
			}
			
			if (Time.realtimeSinceStartup - comp.throwStartTime > turnWaitTime + maxThrowWaitTime) {
				if (comp.turnState.throwPhase == ThrowPhase.Thrown) {
					// The thrower's slot is the turn number modulo the player count, the same
					// index AddThrowResult records as playerNum.
					JavelinController srvJav = comp.srvJavelins[startTurnNumber % comp.players.Count];
					JavelinLevel srvLevel = Dir.gm.GetLevel(comp.levelId);
					NetThrowState nts = comp.throwState;
					if (srvJav == null || srvLevel == null || nts.elapsedTime == 0f) {
						AddThrowResult(comp, 0f);
						yield break;
					}
					// Flight time in milliseconds from the last reported release state. Position
					// and velocity at that time give the javelin's landing point, and the tip lies
					// the tip's local x further along the flight direction.
					int flyMS = JavelinController.ResolveTrajectoryMillis(nts.javelinPosition, nts.velocity, nts.aimError,
						srvJav.edf, srvJav.ecf, srvJav.tip.localPosition.x, 0);
					
					// resolve according to throw angle
					Vector2 landJavelinPos = JavelinController.CalculatePosition(nts.javelinPosition, nts.velocity, nts.aimError, srvJav.edf, srvJav.ecf, ((float)flyMS)/1000f);
					Vector2 landJavelinVel = JavelinController.CalculateVelocity(nts.velocity, nts.aimError, srvJav.edf, srvJav.ecf, ((float)flyMS)/1000f);
					Vector2 landTipPos = landJavelinPos + landJavelinVel.normalized * srvJav.tip.localPosition.x;
					
					// Distance past throwLineX, floored at 0. Example: a tip landing at x 42.3
					// with throwLineX 10 scores 32.3.
					float resultDistance = Mathf.Max(0f, landTipPos.x - srvLevel.throwLineX);
					
					AddThrowResult(comp, resultDistance);
				} else {
					AddThrowResult(comp, 0f);
				}
				
				yield break;
			}
			
			// If the simulator has sent nothing for over 10 seconds during Thrown, rights go to
			// the first connected listed player. Resetting the timestamp spaces further attempts
			// 10 seconds apart.
			if (comp.turnState.throwPhase == ThrowPhase.Thrown && Time.realtimeSinceStartup - comp.srvLastUpdateTime > 10f && !String.IsNullOrEmpty(comp.turnState.simulatingPlayer)) {
				AllocateSimulatingPlayer(comp);
				comp.srvLastUpdateTime = Time.realtimeSinceStartup;
			}
			
			yield return new WaitForSeconds(0.2f);
		}
		
	}
	
	/// <summary>
	/// Recomputes which connections observe the competition, after a join, leave or reconnect.
	/// </summary>
	private void RefreshVisibility(NetworkCompetitionState comp) {
		comp.gameObject.GetComponent<NetworkIdentity>().RebuildObservers(false);
	}
	
	/// <summary>
	/// Picks the first registered id in players order, or clears the rights when none is
	/// registered. The turn state is rewritten only when the holder actually changes.
	/// </summary>
	public void AllocateSimulatingPlayer(NetworkCompetitionState comp) {
		string newSimulator = null;
		string oldSimulator = comp.turnState.simulatingPlayer;
		for (int i=0; i<comp.players.Count; i++) {
			string playerId = comp.players[i];
			if (!pidToPlayer.ContainsKey(playerId)) {
				continue;
			}
			newSimulator = playerId;
			break;
		}
		if (newSimulator == null) {
			TurnState newTS = new TurnState(comp.turnState);
			newTS.simulatingPlayer = String.Empty;
			comp.NetworkturnState = newTS;
		} else if (newSimulator != oldSimulator ) {
			TurnState newTS = new TurnState(comp.turnState);
			newTS.simulatingPlayer = newSimulator;
			comp.NetworkturnState = newTS;
		} else {
			// Ignore - was still the same
		}
	}
	
	
	public void StartServerOperations() {
		
		// Both loops run indefinitely once started.
		StartCoroutine(UpdateServerInfoRoutine());
		StartCoroutine(MatchMakingRoutine());
	}

	/// <summary>
	/// Sent to connected room members by CloseFriendRoom.
	/// </summary>
	public enum FriendRoomCloseReason {
		GameStarts,
		OrganizerDropped,
		OrganizerLeft
	}

	/// <summary>
	/// Every 5 seconds, for each buy-in: collects the connected queued players, derives the
	/// required pool size from the longest wait, and, if that size is met, sorts the pool and
	/// splits it into games. Players left over stay queued. The sort direction alternates per
	/// buy-in each time a pool qualifies.
	/// </summary>
	public IEnumerator MatchMakingRoutine() {
		Dictionary<int, int> skipMatchNum = new Dictionary<int, int>();
		while (true) {
			foreach (KeyValuePair<int, List<string>> kvp in groupGamePlayers) {
				int buyIn = kvp.Key;
				List<string> waitingPlayerIds = kvp.Value;
				List<JavelinNetworkPlayer> waitingPlayers = new List<JavelinNetworkPlayer>();
				float longestWait = 0f;
				for (int j=0; j<waitingPlayerIds.Count; j++) {
					if (pidToPlayer.ContainsKey(waitingPlayerIds[j])) {
						JavelinNetworkPlayer player = pidToPlayer[waitingPlayerIds[j]];
						if (String.IsNullOrEmpty(player.info.publicId)) {
							continue;
						}
						waitingPlayers.Add(player);
						longestWait = Mathf.Max(longestWait, Time.realtimeSinceStartup - player.srvWaitStartTime);
					}
				}
				// Defaults 20 and 40 seconds with pool sizes 14 and 3: a longest wait of 30
				// seconds gives ratio 0.5 and Lerp 8.5, which RoundToInt makes 8. Waits up to 20
				// seconds require 14 players; waits of 40 seconds or more require 3.
				float lengthRatio = Mathf.Clamp01((longestWait - this.okWaitTime) / (this.longWaitTime-this.okWaitTime));
				float minWaitPoolSize = Mathf.Lerp(this.goodPoolSize, this.minPoolSize, lengthRatio);
				
				if (waitingPlayers.Count < Mathf.RoundToInt(minWaitPoolSize)) {
					continue;
				}
				
				// duplicate players will not matter for us, since they are always resolved by public id.
				int matchNum = skipMatchNum.ContainsKey(buyIn) ? skipMatchNum[buyIn] : 0;
				// Ascending order on even rounds and descending on odd rounds. Games are taken
				// from the front, so the leftovers alternate between the highest and lowest
				// lateBestResult. Differences under 0.001 compare equal after scaling and
				// truncation.
				if (matchNum%2==0) {
					waitingPlayers.Sort(delegate (JavelinNetworkPlayer x, JavelinNetworkPlayer y) {
						return (int)(1000f * (x.info.lateBestResult - y.info.lateBestResult));
					});
				} else {
					waitingPlayers.Sort(delegate(JavelinNetworkPlayer x, JavelinNetworkPlayer y) {
						return (int)(1000f * (y.info.lateBestResult - x.info.lateBestResult));
					});
				}
				// Example with the defaults: 17 players form games of 7, 7 and 3; with 16 players,
				// two games of 7 leave 2 queued.
				while (waitingPlayers.Count >= this.minMatchSize) {
					List<string> compsPlayers = new List<string>();
					int compMatchSize = Mathf.Min(this.maxMatchSize, waitingPlayers.Count);
					for (int j=0; j<compMatchSize; j++) {
						compsPlayers.Add(waitingPlayers[0].info.publicId);
						groupGamePlayers[buyIn].Remove(waitingPlayers[0].info.publicId);
						waitingPlayers.RemoveAt(0);
					}
					StartGame(compsPlayers, Dir.gm.levels.RandomSelect().levelId, buyIn);

				}
				skipMatchNum[buyIn] = matchNum+1;
			}
			yield return new WaitForSeconds(5f);
		}
	}
	
	/// <summary>
	/// Keeps a web object advertising this server. It rebuilds the info when there is none or its
	/// sync state is invalid. It then ensures a session: logging in again when there is none or
	/// under 300 seconds remain, or creating an account with a randomized key credential when there
	/// are no credentials. Finally it creates the object and refreshes it while the session has
	/// more than 300 seconds left.
	/// </summary>
	public IEnumerator UpdateServerInfoRoutine() {
		ServerWebObject ourInfo = null;
		while (true) {
			
			if (ourInfo == null || ourInfo.lastSyncState == null || !ourInfo.lastSyncState.IsValid()) {
				ourInfo = new ServerWebObject();
				ourInfo.NetAddress = Dir.nm.networkAddress;
				ourInfo.Port = this.networkPort;
				ourInfo.GameVersion = Dir.gm.GameVersion;
				ourInfo.MaxConnections = Dir.nm.maxConnections;
				ourInfo.ActiveConnections = ActiveConnections;
				ourInfo.AcceptingConnections = true;
				ourInfo.ValidTo = DateTime.Now.AddMinutes(3);
				if (this.devServer) {
					ourInfo.DevServer = true;
				} else {
					ourInfo.DevServer = false;
				}
			}
			
			// == Establish session ==
			if (Dir.acco.HasEffectiveCredentials() && (Dir.acco.ActiveSession == null || (Dir.acco.ActiveSession.ValidTo - DateTime.Now).TotalSeconds < 300)) {
				// reacquire session
				LoginRequest loginRequest = WebAccounts.Instance.Login(Dir.acco, Dir.acco.effectiveCredentials[0]);
				while (loginRequest.Result == WebApiRequest.RequestResult.Pending) {
					yield return new WaitForSeconds(0.25f);
				}
				// Dropping the rejected credential means a later pass uses another one or, if none
				// are left, creates a new account.
				if (loginRequest.Result == WebApiRequest.RequestResult.ServerError && loginRequest.ServerError == WebApiRequest.ServerErrorCode.InvalidCredentials) {
					Dir.acco.RemoveEffectiveCredential(loginRequest.Cred);
				} else if (loginRequest.Result == WebApiRequest.RequestResult.Ok) {
					Dir.acco.session = loginRequest.Session;
					Dir.save.SaveServerConf();
				}
			} else if (!Dir.acco.HasEffectiveCredentials()) {
				// create new credential
				Dir.acco.PublicId = null;
				AccountCreateRequest createRequest = WebAccounts.Instance.CreateAccount(Dir.acco, SecretKeyCredential.Randomized);
				while (createRequest.Result == WebApiRequest.RequestResult.Pending) {
					yield return new WaitForSeconds(0.25f);
				}
				
				if (createRequest.Result == WebApiRequest.RequestResult.Ok) {
					Dir.acco.AddEffectiveCredential(createRequest.Cred);
					Dir.acco.session = createRequest.Session;
					Dir.save.SaveServerConf();	// save changes
				} else if (createRequest.Result == WebApiRequest.RequestResult.RequestError) {
					continue;
				} else {
					SLog.e("ServerController::UpdateServerInfoRoutine - account create request result " + createRequest.Result + ".");
					SLog.e("ServerController::UpdateServerInfoRoutine - server error: " + createRequest.ServerError + ", request error: " + createRequest.RequestErrorMessage + ".");
					SLog.e("ServerController::UpdateServerInfoRoutine - Sleeping extra 60sec right now..");
					yield return new WaitForSeconds(60);
				}
			}
			
			// Without a session nothing can be published, so the routine waits a minute before
			// trying again.
			if (Dir.acco.ActiveSession == null) {
				yield return new WaitForSeconds(60);
				continue;
			}
			
			// Clearing PublicId and the sync state makes each attempt a new creation. After a
			// success it waits 60 seconds, and the loop ends once the info reports a valid sync
			// state.
			while (Dir.acco.ActiveSession != null && (!ourInfo.IsValid() || ourInfo.lastSyncState == null)) {
				ourInfo.PublicId = null;
				ourInfo.lastSyncState = null;
				ourInfo.ValidTo = DateTime.Now.AddMinutes(3);
				ourInfo.PlayerCounts = CalculatePlayerCounts();
				
				WebObjectCreateRequest objectCreateRequest = WebObjects.Instance.CreateObject(ourInfo, Dir.acco.session);
				while (objectCreateRequest.Result == WebApiRequest.RequestResult.Pending) {
					yield return new WaitForSeconds(0.25f);
				}
					
				if (objectCreateRequest.Result != WebApiRequest.RequestResult.Ok) {
					if (objectCreateRequest.Result == WebApiRequest.RequestResult.RequestError) {
						yield return new WaitForSeconds(60); // try again
					} else {
						SLog.e("ServerController::UpdateServerInfoRoutine - object create request result " + objectCreateRequest.Result + ".");
						SLog.e("ServerController::UpdateServerInfoRoutine - server error: " + objectCreateRequest.ServerError + ", request error: " + objectCreateRequest.RequestErrorMessage + ".");
						SLog.e("ServerController::UpdateServerInfoRoutine - waiting 120 sec and trying again.");
						yield return new WaitForSeconds(120);
					}
				} else {
					yield return new WaitForSeconds(60);
				}
				
			}
			// A TargetNotFound reply leaves this loop so the outer pass can check the session and
			// info state again.
			while (Dir.acco.ActiveSession != null &&
			       (Dir.acco.ActiveSession.ValidTo - DateTime.Now).TotalSeconds > 300 &&
			       ourInfo.lastSyncState.IsValid()) {
				ourInfo.ActiveConnections = ActiveConnections;
				ourInfo.ValidTo = DateTime.Now.AddMinutes(3);
				ourInfo.PlayerCounts = CalculatePlayerCounts();
				WebObjectUpdateRequest objectUpdateRequest = WebObjects.Instance.UpdateObject(ourInfo, Dir.acco.session);
				while (objectUpdateRequest.Result == WebApiRequest.RequestResult.Pending) {
					yield return new WaitForSeconds(0.25f);
				}
					
				if (objectUpdateRequest.Result != WebApiRequest.RequestResult.Ok) {
					if (objectUpdateRequest.Result == WebApiRequest.RequestResult.RequestError) {
						yield return new WaitForSeconds(30); // try again soon
						continue;
					} else if (objectUpdateRequest.Result == WebApiRequest.RequestResult.ServerError && 
							objectUpdateRequest.ServerError == WebApiRequest.ServerErrorCode.TargetNotFound) {
						break;
					} else {
						SLog.e("ServerController::UpdateServerInfoRoutine - object update request result " + objectUpdateRequest.Result + ".");
						SLog.e("ServerController::UpdateServerInfoRoutine - server error: " + objectUpdateRequest.ServerError + ", request error: " + objectUpdateRequest.RequestErrorMessage + ".");
						SLog.e("ServerController::UpdateServerInfoRoutine - waiting 60 sec and trying again.");
						yield return new WaitForSeconds(60);
						continue;
					}
				}
				
				// Example: 400 seconds of session left gives min(100, 60), so 60 seconds; 330
				// seconds left gives 30. At 300 seconds or less there is no wait, the loop ends,
				// and the outer pass logs in again.
				float sessionValid = (float) (Dir.acco.session.ValidTo - DateTime.Now).TotalSeconds;
				float waitTime = Mathf.Min(sessionValid - 300f, 60f);
				if (waitTime > 0) {
					yield return new WaitForSeconds(waitTime); // go again - five minutes before server info becomes invalid
				}
			}
			
		}
	}
	
	/// <summary>
	/// Keys are buy-ins as strings. Each value is the number of queued ids plus every listed id,
	/// marked "LEFT:" or not, in competitions with that buy-in. Example: 4 queued and one 7-player
	/// game at buy-in 100 give "100" → 11.
	/// </summary>
	private Dictionary<string, int> CalculatePlayerCounts() {
		Dictionary<string, int> matchCount = new Dictionary<string,int>();
		foreach (KeyValuePair<int,List<string>> groupKvp in groupGamePlayers) {
			int buyIn = groupKvp.Key;
			List<string> groupPlayers = groupKvp.Value;
			int groupCount = groupPlayers == null? 0 : groupPlayers.Count;
			matchCount[buyIn.ToString()] = groupCount;
		}
		for (int i=0; i<competitions.Count; i++) {
			NetworkCompetitionState comp = competitions[i];
			int buyIn = comp.srvBuyIn;
			string buyInKey = buyIn.ToString();
			matchCount[buyInKey] = matchCount.ContainsKey(buyInKey) ? matchCount[buyInKey] + comp.players.Count : comp.players.Count;
		}
		return matchCount;
	}
	
	
	// === INPUT HANDLING ===
	// Generic - returns false if the client request doesn't apply to the player's current competition state
	private bool CheckChangeRequestBasics(JavelinNetworkPlayer player, NetworkCompetitionState comp, int turnNumber) {
		// A reconnected player who has not regained simulation rights cannot drive the turn, and
		// requests for an earlier turn are dropped silently.
		if (comp == null) {
			return false;
		}
		if (comp.turnState.turnNum != turnNumber) {
			return false;
		}
		if (comp.turnState.simulatingPlayer != player.info.publicId) {
			return false;
		}
		if (comp.srvCompetitionFinished) {
			return false;
		}
		return true;
	}

	
	public void HandleChatMessage(JavelinNetworkPlayer player, string message) {
		if (player.srvCompetition == null) {
			SLog.e("ServerController::HandleChatMessage - " + player + " tries to chat but is currently not in any competition");
			return;
		}
		
		// The sender is recorded as the public id, whereas server messages carry the player's name
		// as their message.
		ConsoleMessage consoleMessage = new ConsoleMessage() { msgType=ConsoleMessageType.Chat, serverTime=Time.realtimeSinceStartup, sender=player.info.publicId, message=message};
		player.srvCompetition.consoleMessages.Add(consoleMessage);
		
	}


	/// <summary>
	/// The distance reported by the simulating client becomes the turn's result. AddThrowResult
	/// then starts the next turn or finishes the game.
	/// </summary>
	public void HandleTurnFinishRequest(JavelinNetworkPlayer player, int turnNumber, float resultDistance) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		
		AddThrowResult(comp, resultDistance);
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}

	public void HandleRunStartRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed, float javelinAngle) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// Starting → Running is the only accepted transition for this request.
		if (comp.turnState.throwPhase != ThrowPhase.Starting) {
			return;
		}
		comp.NetworkturnState = new TurnState(comp.turnState) { elapsedTime=elapsed, throwPhase=ThrowPhase.Running, };
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}

	public void HandleAimStartRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// Running → Aiming only.
		if (comp.turnState.throwPhase != ThrowPhase.Running) {
			return;
		}

		comp.NetworkturnState = new TurnState(comp.turnState) { elapsedTime=elapsed, throwPhase=ThrowPhase.Aiming };
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}

	public void HandleThrowRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed, Vector2 pos, Vector2 javelinPos, Vector2 throwVel, float aimErr) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// The release state stored here is what ManageTurn uses to compute the distance itself if
		// no finish request arrives.
		if (!comp.turnState.throwPhase.In(ThrowPhase.Running, ThrowPhase.Aiming)) {
			return;
		}
		
		// we don't check further, because we can't check in this instance where flight distance could be resolved, 
		// so if this throw is not OK, do not accept it silently and wait until we receive the turn finish.
		
		comp.NetworkturnState = new TurnState(comp.turnState) { elapsedTime=elapsed, throwPhase=ThrowPhase.Thrown };
		comp.NetworkthrowState = new NetThrowState() { elapsedTime=elapsed, position=pos, javelinPosition=javelinPos, velocity=throwVel, aimError=aimErr};
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleOversteppedRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!this.CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// Overstepped counts as a pre-throw phase in ManageTurn, so the turn scores 0 when it
		// times out unless a finish request arrives first.
		if (!comp.turnState.throwPhase.In(ThrowPhase.Running, ThrowPhase.Aiming)) {
			return;
		}
		comp.NetworkturnState = new TurnState(comp.turnState) { elapsedTime=elapsed, throwPhase=ThrowPhase.Overstepped };
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleSpecialThrowRequest(JavelinNetworkPlayer player, int turnNumber, ThrowType throwType) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!this.CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// The throw type can be changed only before the run starts.
		if (!comp.turnState.throwPhase.In(ThrowPhase.Starting)) {
			return;
		}
		comp.NetworkturnState = new TurnState(comp.turnState) { throwType=throwType };
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}

	
	/// <summary>
	/// playerNum is the result index modulo the player count. Example: with 3 players, results 0 to
	/// 8 belong to players 0, 1, 2, 0, 1, 2, 0, 1, 2. The ninth result (9 = 3 × 3) sets
	/// srvCompetitionFinished instead of starting another turn.
	/// </summary>
	private void AddThrowResult(NetworkCompetitionState comp, float resultDistance) {
		ThrowResultState trs = new ThrowResultState() {
			playerNum= (byte) (comp.throwResults.Count%comp.players.Count),
			result=resultDistance
		};
		comp.throwResults.Add(trs);
		if (comp.throwResults.Count < comp.players.Count*3) {
			InitNextTurn(comp);
		} else {
			comp.srvCompetitionFinished = true;
		}
		
	}
	

	

	/// <summary>
	/// Copies the simulating player's continuous thrower position and velocity into the synced
	/// thrower state, ignoring unknown connections and players without simulation rights. Each
	/// accepted message refreshes srvLastUpdateTime, which holds off ManageTurn's 10-second
	/// reassignment during Thrown.
	/// </summary>
	public void ThrowerStateMessageHandler(NetworkMessage netMsg) {
		if (!connToPlayer.ContainsKey(netMsg.conn.connectionId)) {
			return;
		}
		
		ThrowerStateMessage msg = netMsg.ReadMessage<ThrowerStateMessage>();
		JavelinNetworkPlayer player = connToPlayer.ContainsKey(netMsg.conn.connectionId)? connToPlayer[netMsg.conn.connectionId] : null;
		if (player == null) {
			return;
		}
		
		NetworkCompetitionState comp = player.srvCompetition;
		if (comp == null || comp.turnState.simulatingPlayer != player.info.publicId) {
			return;
		}
		
		comp.NetworkthrowerState = new NetThrowerState() { elapsedTime=msg.elapsedTime, position=msg.position, velocity=msg.velocity};
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
		
	}
}
