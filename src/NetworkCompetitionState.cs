/*
 * Holds one competition's replicated state (level, players, turn and throw phases, thrower and
 * throw snapshots, results and console messages) and replays remote throws locally. Incoming turn,
 * thrower and throw updates pass through the On...Changed hooks, which file them into a per-turn
 * ThrowSimuInfo created on first use. ApplyPlaythingStates later reads that record at a delayed
 * simulation time to drive the local thrower and javelin. The simulating client pushes its own
 * thrower through SendPlaythingStates, limited by time and distance. OnSerialize and OnDeserialize
 * encode fields under dirty-bit flags 1 to 256, and observers are limited to active players who
 * have not left.
 */
using System;
using UnityEngine;
using Unity;
using System.Text;
using UnityEngine.Networking;
using System.Collections.Generic;
using ElriNex;

public partial class NetworkCompetitionState : NetworkBehaviour {
	
	public delegate void NetworkCompetitionCallback(NetworkCompetitionState ncs);
	/// <summary>
	/// Raised on clients from Start, after the initial state has been replayed, with the new
	/// instance.
	/// </summary>
	public static NetworkCompetitionCallback NetworkCompetitionCreatedCallbacks;
	/// <summary>
	/// Raised from OnConsoleMessagesChanged whenever the consoleMessages list changes.
	/// </summary>
	public NetworkCompetitionCallback ConsoleMessagesChangedCallbacks;

	//These need to stay synced?
	[SyncVar] public string levelId;
	public SyncListString players = new SyncListString();
	[SyncVar] public bool isStarted = false;
	[SyncVar] public bool isFriendCompetition = false;
	[SyncVar (hook = "OnTurnStateChanged")] public TurnState turnState = new TurnState();
	[SyncVar (hook = "OnThrowerStateChanged")] public NetThrowerState throwerState = new NetThrowerState();
	public float throwStartTime = 0f; //Local only: Client time when the throw started or when the client saw the runEvent from the server.
	[SyncVar (hook = "OnThrowStateChanged")] public NetThrowState throwState = new NetThrowState();
	public SyncListThrowResults throwResults = new SyncListThrowResults();
	public SyncListConsoleMessage consoleMessages = new SyncListConsoleMessage();

	public string srvCompetitionId;
	public float srvLastUpdateTime;
	public bool srvCompetitionFinished;
	public int srvBuyIn;
	public List<JavelinController> srvJavelins;

	/// <summary>
	/// Realtime of the last thrower update sent; SendPlaythingStates uses it to hold sends to one
	/// per 0.1 s.
	/// </summary>
	public float cliLastSendTime;
	/// <summary>
	/// These counters only throttle debug logging, and OnTurnStateChanged resets all three on each
	/// turn update.
	/// </summary>
	private int cliThrowerUpdateRecvCounter;
	private int cliThrowerUpdateSendCounter;
	private int cliThrowerUpdateSendSkips;

    public string TurnActivePlayer {
        get {
			// Players take turns in list order, wrapping around: with 3 players, turn 5 maps to
			// players[2]. The result is null before the first turn (a negative number) or when
			// there are no players.
			if (turnState.turnNum < 0 || players.Count == 0) return null;
			return players[turnState.turnNum % players.Count];
		}
	}

	public string NextActivePlayer {
		get { 
			// Uses the same mapping one turn ahead, so turn -1 maps to players[0].
			if (turnState.turnNum + 1  < 0 || players.Count == 0) return null;
			return players[(turnState.turnNum + 1) % players.Count]; 
		}
	}

	public float ThrowTimeLeft {
		get {
			ThrowSimuInfo info = GetSimuInfo(Dir.ogc.TurnNumber);
			// Counts down 12 s from when this client first created the current throw's info, with
			// 9 s extra on turn 0. An info created 5 s ago on turn 0 leaves 12 - 5 + 9 = 16 s. The
			// result goes negative once the time runs out.
			float timeLeft = 12f - (Time.realtimeSinceStartup - info.creationTime);
			if (Dir.ogc.TurnNumber == 0) timeLeft += 9f;
			return timeLeft;
		}
	}

	//For console printing purposes
	public string FormattedPlayers {
        get {
            // Returns the names joined by commas, or an empty string when there are none.
            if (players == null || players.Count == 0) return string.Empty; ;
            string delimiter = ",";
			var builder = new StringBuilder();
			for (int i = 0; i < players.Count; i++) {
				string str = players[i];
				if (i > 0) builder.Append(delimiter);
				builder.Append(str);
			}
            return builder.ToString();
        }
	}

	//For console printing purposes
	public string FormattedResults {
		get {
			// Joins each result's ToString with commas, or returns an empty string when there are
			// no results.
			if (throwResults == null || throwResults.Count == 0) return string.Empty; ;
			string delimiter = ",";
			var builder = new StringBuilder ();
			for (int i = 0; i < throwResults.Count; i++) {
				string str = throwResults[i].ToString();
				if (i > 0) builder.Append (delimiter);
				builder.Append(str);
			}
			return builder.ToString();
		}
	}

	public string GetSimulatingPlayer(int throwNumber) {
		// Creates the throw's info, and so starts its ThrowTimeLeft clock, if this throw has not
		// been seen yet.
		return GetSimuInfo(throwNumber).simulatingPlayer;
	}

	//beware! when a user leaves and then rejoins, they will be added to `players` 
	//at the last position, not the first one. this is intentional.
	public bool HasLeft(int playerNum) {
		// Out-of-range indexes are logged and reported as not left.
		if (players == null || playerNum < 0 || playerNum > players.Count - 1) {
			SLog.e("NetworkCompetitionState::HasLeft - we have only " + (players == null ? "NULL" : players.Count.ToString()) + " players, asking about " + playerNum + "!");
			return false;
		}
		// A player counts as left when their entry begins with LEFT:.
		return players[playerNum].StartsWith("LEFT:");
	}

	/// <summary>
	/// Client-side per-throw records keyed by throw number; the hooks fill them and the apply
	/// methods read them.
	/// </summary>
	private Dictionary<int,ThrowSimuInfo> _cliThrowSimuInfos = new Dictionary<int, ThrowSimuInfo>();
	private ThrowSimuInfo GetSimuInfo(int throwNumber) {
		// Each record is created lazily and stamped with realtime at creation, which is the moment
		// ThrowTimeLeft measures from.
		if (!_cliThrowSimuInfos.ContainsKey(throwNumber)) {
			_cliThrowSimuInfos[throwNumber] = new ThrowSimuInfo ();
            _cliThrowSimuInfos[throwNumber].creationTime = Time.realtimeSinceStartup;
		}
		return _cliThrowSimuInfos[throwNumber];
	}

	void Start() {

		// Kept alive across scene loads.
		DontDestroyOnLoad(gameObject);
		// The list callbacks are attached here, after Awake has bound the lists to this instance.
		throwResults.Callback = OnThrowResultsChanged;
		players.Callback = OnPlayersChanged;
		consoleMessages.Callback = OnConsoleMessagesChanged;

		// An existing ServerController singleton marks the server or host; only clients replay
		// state.
		if (ElriNex.Singleton<ServerController>.Exists) {
			//This is the server (dedicated or local host)
		} else {
			//This is a client
			if (turnState.throwPhase != ThrowPhase.Ready) {
				//I don't know why, but if I don't do this, OnTurnStateChanged gets fired BEFORE the call object initializes 
				//with the recieved state.
				OnTurnStateChanged(turnState);
			}
			// A non-zero elapsed time means the initial snapshot already held a throw, and the
			// initial read does not file it into the per-turn info.
			if (throwState.elapsedTime != 0f) OnThrowStateChanged(throwState);
			// Listeners see the object only after the replays above, so its per-turn info is
			// already filled.
			if (NetworkCompetitionCreatedCallbacks != null) NetworkCompetitionCreatedCallbacks(this);
		}
	}

	public void OnDestroy() {
	}
	
	void OnThrowerStateChanged(NetThrowerState value) {

		// Logs on the 1st, 11th, 21st and so on of these updates since the last turn change.
		if (cliThrowerUpdateRecvCounter++ % 10 == 0) SLog.d("OnThrowerStateChanged(n" + cliThrowerUpdateRecvCounter + ")  t=" + value.elapsedTime + " pos=" + value.position + " vel=" + value.velocity + " oPos=" + throwerState.position);
		var tsi = GetSimuInfo(turnState.turnNum);

		tsi.throwerStates.Add(value);
		// The list is kept sorted by elapsed time so ApplyThrowerState's scan can stop at the
		// first later state. The comparer scales to milliseconds and truncates, so states less
		// than 1 ms apart compare as equal.
		tsi.throwerStates.Sort((x,y) => { return (int)(1000f*((float)x.elapsedTime - (float)y.elapsedTime)); });

		// Stores the value through the setter, which on a host also keeps this hook from running
		// twice.
		NetworkthrowerState = value;
	}

	void OnThrowStateChanged(NetThrowState value) {
		var tsi = GetSimuInfo(turnState.turnNum);
		// Keeps the throw snapshot in the turn's info, which is where ApplyThrow reads it.
		tsi.throwState = value;
		NetworkthrowState = value;
	}

	void OnConsoleMessagesChanged(SyncListConsoleMessage.Operation operation, int i) {
		// Every list change is forwarded to listeners, whatever its operation or index.
		if (ConsoleMessagesChangedCallbacks != null) ConsoleMessagesChangedCallbacks(this);
	}

	public void ApplyPlaythingStates() {
        // Reads the info for the turn the local game shows, which may differ from the synced turn.
        ThrowSimuInfo tsi = GetSimuInfo(Dir.ogc.TurnNumber);
        // Replays behind the local clock by the delay chosen in OnTurnStateChanged, shifted by the
        // sender offset: with a delay of 1.2 and an offset of -0.8, a local elapsed time of 3.0
        // gives a simuTime of 1.0.
        float simuTime = Dir.rules.ElapsedThrowSimulationTime - tsi.simuSyncDelay + tsi.toSenderTime; 
		// Run and aim starts fire once the replay clock passes the times the server reported; a
		// time of zero means it has not been received yet.
		if (Dir.rules.Phase == ThrowPhase.Ready && tsi.runStartTime != 0f && simuTime > tsi.runStartTime) Dir.thrower.StartRunning(Dir.thrower.JavelinStartAngle(tsi.runStartTime));
		if (Dir.rules.Phase == ThrowPhase.Running && tsi.aimStartTime != 0f && simuTime > tsi.aimStartTime) Dir.thrower.StartAiming();
		// The thrower's position is interpolated only while the thrower is under player control,
		// not while starting or after release.
		if (!Dir.rules.Phase.In(ThrowPhase.Starting, ThrowPhase.Thrown, ThrowPhase.Landed)) ApplyThrowerState(simuTime);
		// The throw applies once the replay reaches the synced throw time. This check reads the
		// synced throwState, while ApplyThrow reads the turn's copy.
		if (!Dir.rules.Phase.In(ThrowPhase.Thrown, ThrowPhase.Landed) && throwState.elapsedTime > 0f && simuTime >= throwState.elapsedTime) ApplyThrow(simuTime);

		// Switches the game's throw mode to match the turn; at most one mode is set per call,
		// checked in this order.
		if (tsi.throwType == ThrowType.Rage && !Dir.gm.IsRageThrow()) Dir.gm.SetRageThrow();
		else if (tsi.throwType == ThrowType.Bunny && !Dir.gm.IsBunnyThrow()) Dir.gm.SetBunnyThrow();
		else if (tsi.throwType == ThrowType.Zen && !Dir.gm.IsZenThrow()) Dir.gm.SetZenThrow();
    }

	public void ApplyLatestPlaythingStates() {
        // Skips the replay delay and snaps to the latest received event time of the synced turn.
        ThrowSimuInfo tsi = GetSimuInfo(turnState.turnNum);
		if (!Dir.rules.Phase.In(ThrowPhase.Starting, ThrowPhase.Thrown, ThrowPhase.Landed)) ApplyThrowerState(tsi.LatestReceivedEventTime);
		if (!Dir.rules.Phase.In(ThrowPhase.Thrown, ThrowPhase.Landed) && tsi.throwState.elapsedTime != 0f) ApplyThrow(tsi.LatestReceivedEventTime);
	}

	void ApplyThrowerState(float simulationTime) {

        // Relies on throwerStates being sorted by elapsed time, as OnThrowerStateChanged keeps it.
        ThrowSimuInfo tsi = GetSimuInfo(Dir.ogc.TurnNumber);

		//Find our time region
		NetThrowerState rsBefore = new NetThrowerState { elapsedTime = 0f, position = new SmallVector2(), velocity = new SmallVector2()};
		NetThrowerState rsAfter = rsBefore;

		bool found = false; bool foundNext = false;
		// Finds the last state before simulationTime and the first state at or after it; the break
		// leaves rsBefore as the latest earlier one.
		for (int i = 0; i < tsi.throwerStates.Count; i++) {
			var rs = tsi.throwerStates[i];
			if (rs.elapsedTime < simulationTime) {
			     rsBefore = rs; found = true;}

			if (rs.elapsedTime >= simulationTime) {
				 rsAfter = rs; foundNext = true;
				break;}
		}


		// Nothing has been received for this throw yet, so the thrower is left where it is.
		if (!found && !foundNext) return;
		// Only a later state exists. A state at time zero is snapped to; otherwise the thrower
		// moves from the run start line. A first state at 0.5 s with simulationTime 0.25 puts the
		// thrower halfway, at half that state's velocity.
		if (!found) {
			if (rsAfter.elapsedTime == 0f) {
				Dir.thrower.Position = rsAfter.position;
				Dir.thrower.Rigid.velocity = rsAfter.velocity;
			}
			else {
				Vector2 from = Dir.lev.RunStartLine.transform.position;
				float progress = simulationTime / rsAfter.elapsedTime;
				Dir.thrower.Position = Vector2.Lerp (from, rsAfter.position, progress);
				Dir.thrower.Rigid.velocity = Vector2.Lerp (Vector2.zero, rsAfter.velocity, progress);
			}
		}
		else if (!foundNext) {
			// Past the last state: once the throw snapshot is known, the thrower moves toward the
			// throw position across the gap and keeps the last velocity.
			if (throwState.elapsedTime != 0f) {
				float progress = (simulationTime - rsBefore.elapsedTime) / (throwState.elapsedTime - rsBefore.elapsedTime);

				Dir.thrower.Position = Vector2.Lerp(rsBefore.position, throwState.position, progress);
				Dir.thrower.Rigid.velocity = rsBefore.velocity;
			}
			else {
				Dir.thrower.Position = rsBefore.position;
				Dir.thrower.Rigid.velocity = Vector2.zero;
				//If the following states were to come late (lag or packet drop) the player might go on - but
				//the fact that he would jump back and then back again on receiving the next state seemed to lag a tick more.
			}
		}
		else {
			// Between two states, position and velocity are both blended: states at 1.0 s and 1.2
			// s with simulationTime 1.1 give progress 0.5.
			float progress = (simulationTime - rsBefore.elapsedTime) / (rsAfter.elapsedTime - rsBefore.elapsedTime);
			Dir.thrower.Position = Vector2.Lerp(rsBefore.position, rsAfter.position, progress);
			Dir.thrower.Rigid.velocity = Vector2.Lerp(rsBefore.velocity, rsAfter.velocity, progress);
		}
	}

	void ApplyThrow(float simulationTime) {
        ThrowSimuInfo tsi = GetSimuInfo(Dir.ogc.TurnNumber);
		// A zero elapsed time marks a throw snapshot not yet received for this turn, which is
		// logged and skipped.
		if (tsi.throwState.elapsedTime == 0f) {
			SLog.e("NetworkCompetitionState::ApplyThrow - ThrowSimuInfo for throw " + Dir.ogc.TurnNumber + " does not contain throw state!! NO-OP.");
			return;
		}
		// The thrower and javelin are placed at the recorded release positions before the throw,
		// so the javelin starts from where the sender released it.
		Dir.thrower.Position = tsi.throwState.position;
		Dir.javelin.Position = tsi.throwState.javelinPosition;
		Dir.thrower.ThrowJavelin(tsi.throwState.velocity, tsi.throwState.aimError);
	}

	public void SendPlaythingStates(bool forceSend) {

		//Otherwise flew over channels and flood network.
		if (Time.realtimeSinceStartup - cliLastSendTime < 0.1f && !forceSend) return;
		
        // Thrower updates stop once the javelin is released.
        if (Dir.rules.Phase != ThrowPhase.Thrown && Dir.rules.Phase != ThrowPhase.Landed) SendThrowerState();
    }

	/// <summary>
	/// The last thrower state this client sent; SendThrowerState compares the current position
	/// against it.
	/// </summary>
	public NetThrowerState cliLastSentThrowerState = new NetThrowerState();
    void SendThrowerState() {
		//Hack - ignore z axis problems
 		float sqrDist;
		Vector2 dist = Dir.thrower.Position - (Vector2)cliLastSentThrowerState.position;
		sqrDist = dist.sqrMagnitude;
		// The threshold 0.001 is a squared distance, so moves of under about 0.032 units are not
		// sent.
		if (sqrDist > 0.001f) {
			//ONLY SEND IF WE CHANGE MORE THAN A CERTAIN AMOUNT!!!
			if (cliThrowerUpdateSendCounter++ % 10 == 0) SLog.d("SendThrowerStates(" + cliThrowerUpdateSendCounter + " / " + cliThrowerUpdateSendSkips + ") - sending t=" + Dir.rules.ElapsedThrowSimulationTime + " p=" + Dir.thrower.Position + " v=" + Dir.thrower.Rigid.velocity);
			Dir.lnp.SendThrowerState();
            // The sent values are recorded so the next comparison and the 0.1 s throttle both
            // measure from this send.
            cliLastSentThrowerState.elapsedTime = Dir.rules.ElapsedThrowSimulationTime;
			cliLastSentThrowerState.position = Dir.thrower.Position;
			cliLastSentThrowerState.velocity = Dir.thrower.Rigid.velocity;
            cliLastSendTime = Time.realtimeSinceStartup;
			cliThrowerUpdateSendSkips = 0;
		}
		else if (cliThrowerUpdateSendSkips++ % 100 == 0) SLog.d("SendThrowerStates(" + cliThrowerUpdateSendCounter + " / " + cliThrowerUpdateSendSkips + ") -  - SKIPPING t=" + Dir.rules.ElapsedThrowSimulationTime + " p=" + Dir.thrower.Position + " v=" + Dir.thrower.Rigid.velocity);
	}

	void OnTurnStateChanged(TurnState value) {
		float remoteTime = value.elapsedTime;
		// localTime is this client's elapsed simulation time only while it shows the synced turn.
		// turnState still holds the previous value at this point.
		float localTime = Dir.ogc.TurnNumber == turnState.turnNum ? Dir.rules.ElapsedThrowSimulationTime : 0f;
		float roundtripDif = localTime - remoteTime;
		SLog.d("[NCS] OnTurnStateChanged  tn= " + value.turnNum + "; tph=" + value.throwPhase + "; srv=" + remoteTime + "; lcl=" + localTime + "; dif=" + roundtripDif);
		//Reset the update counters
		cliThrowerUpdateSendCounter = 0;
		cliThrowerUpdateSendSkips = 0;
		cliThrowerUpdateRecvCounter = 0;

		var tsi = GetSimuInfo(value.turnNum);

		// The throw type and simulating player are copied for any turn number, including turns not
		// yet shown.
		if (value.throwType != tsi.throwType) {
			SLog.d("NCS - setting ThrowType for Info " + value.turnNum + " to " + value.throwType);
			tsi.throwType = value.throwType;
		}

		if (value.simulatingPlayer != tsi.simulatingPlayer) {
			SLog.d("NCS - setting SimulatingPlayer for Info " + value.turnNum + " to " + value.simulatingPlayer);
			tsi.simulatingPlayer = value.simulatingPlayer;
		}

		// Run and aim times are taken only when the update is for the current synced turn and
		// changes its phase, so a repeated phase does not reset them.
		if (value.turnNum != turnState.turnNum) {
			//State for a future or missed turn, nothing to sync here.
        }
		else if (value.throwPhase != turnState.throwPhase) {
			//Only sync run start/aim start on a new phase.
			if (value.throwPhase == ThrowPhase.Running) {
				tsi.runStartTime = value.elapsedTime;
				float targetTime = remoteTime;
				//If we are within 0.5 and 2.5 of our 2 seconds, set them to that. Local time!
				while (targetTime < localTime + 0.5f || targetTime > localTime + 2.5f) 
					targetTime += targetTime < localTime + 0.5f ? 2f : -2f;
                tsi.simuSyncDelay = targetTime - localTime;
                tsi.toSenderTime = remoteTime - localTime;
			}
			else if (value.throwPhase == ThrowPhase.Aiming) tsi.aimStartTime = value.elapsedTime;
		}

		// The new state is stored last, so the comparisons above see the previous turn state.
		NetworkturnState = value;
	}

	#region Managing Observers
	public override bool OnCheckObserver(NetworkConnection newObserver) {
		// No connection is admitted through this per-connection check; observers come only from
		// OnRebuildObservers.
		return false;
	}
	
	//This is called on the server when a new client requests all objects be sent, or when a client disconnects.
	public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initial) {
        // Observers are the client connections of listed players who have not left and whom the
        // server controller reports as active. Returning true marks the set as built here.
        for (int i = 0; i < players.Count; i++) {
            string usr = players[i];
            if (HasLeft(i)) continue;
            JavelinNetworkPlayer jnp = Dir.sc.GetActivePlayer(usr);
            if (jnp == null) continue;
            observers.Add(jnp.connectionToClient);
        }
        return true;
    }
    #endregion

    public override string ToString() {
		// The players section is omitted when the list is empty.
		return "[NCS  T=" + turnState.turnNum + " P=" + turnState.throwPhase + " actPlr=" + TurnActivePlayer + " simPlr=" + turnState.simulatingPlayer + (players.Count > 0 ? " plrs=" + FormattedPlayers : string.Empty) + " ThrowResults=" + FormattedResults + "]";
	}

    #region Unet generated code block
    /* UNET codegen */ 
	void UNetVersion()
	{
	}
		
		
	
    /* UNET codegen */ 
    public string NetworklevelId
	{
		get { return levelId; }
		// Stores the value and sets dirty bit 2, which OnSerialize maps to levelId; bits 4 and 8
		// below do the same for isStarted and isFriendCompetition.
		[param: System.Runtime.InteropServices.InAttribute()] set { SetSyncVar<string>(value, ref levelId, 2u); }
	}
	
		
		
        
		
		
	
    /* UNET codegen */ 
    public bool NetworkisStarted
	{
		get { return isStarted; }
		[param: System.Runtime.InteropServices.InAttribute()] set { SetSyncVar<bool>(value, ref isStarted, 4u); }
	}
	
		
		
    /* UNET codegen */ 
    public bool NetworkisFriendCompetition
	{
		get { return isFriendCompetition; }
		[param: System.Runtime.InteropServices.InAttribute()] set { SetSyncVar<bool>(value, ref isFriendCompetition, 8u); }
	}
	
		
		
	
    /* UNET codegen */ 
    public TurnState NetworkturnState
	{
		get { return turnState; }
		[param: System.Runtime.InteropServices.InAttribute()]
		set {
			TurnState v = value;
			uint d = 16u;
			// On a host the local client does not go through deserialization, so the hook runs
			// here. The guard stops the hook's own call back into this setter from running the
			// hook a second time.
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnTurnStateChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar<TurnState>(v, ref turnState, d);
		}
	}

	
    /* UNET codegen */ 
    public NetThrowerState NetworkthrowerState
	{
		get { return throwerState; }
		[param: System.Runtime.InteropServices.InAttribute()]
		set {
			NetThrowerState v = value;
			uint d = 32u;
			// Follows the same host hook pattern as NetworkturnState, using dirty bit 32.
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnThrowerStateChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar<NetThrowerState>(v, ref throwerState, d);
		}
	}

	
    /* UNET codegen */ 
    public NetThrowState NetworkthrowState
	{
		get { return throwState; }
		[param: System.Runtime.InteropServices.InAttribute()]
		set {
			NetThrowState v = value;
			uint d = 64u;
			// Follows the same host hook pattern, using dirty bit 64.
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnThrowStateChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar<NetThrowState>(v, ref throwState, d);
		}
	}

		
    /* UNET codegen */ 
    protected static void InvokeSyncListplayers(NetworkBehaviour obj, NetworkReader reader) {
		// Sync list messages are handled only on clients; anywhere else they are logged and
		// dropped.
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList players called on server.");
			return;
		}
		((NetworkCompetitionState)obj).players.HandleMsg(reader);
	}

	
    /* UNET codegen */ 
    protected static void InvokeSyncListthrowResults(NetworkBehaviour obj, NetworkReader reader) {
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList throwResults called on server.");
			return;
		}
		((NetworkCompetitionState)obj).throwResults.HandleMsg(reader);
	}

		
    /* UNET codegen */ 
    protected static void InvokeSyncListconsoleMessages(NetworkBehaviour obj, NetworkReader reader) {
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList consoleMessages called on server.");
			return;
		}
		((NetworkCompetitionState)obj).consoleMessages.HandleMsg(reader);
	}

		
	
	/// <summary>
	/// These keys pair each sync list with its registered message handler. The static constructor
	/// sets them and Awake passes them to InitializeBehaviour.
	/// </summary>
	static int kListplayers;
	static int kListthrowResults;
	static int kListconsoleMessages;
	
	/* UNET codegen */ 
	static NetworkCompetitionState() {
		// Each list's key is registered with its handler before any instance exists.
		kListplayers = 1249114096;
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NetworkCompetitionState), kListplayers, new NetworkBehaviour.CmdDelegate(InvokeSyncListplayers));
			
		
		kListthrowResults = 890683058;
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NetworkCompetitionState), kListthrowResults, new NetworkBehaviour.CmdDelegate(InvokeSyncListthrowResults));
			
		
		kListconsoleMessages = 376380417;
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NetworkCompetitionState), kListconsoleMessages, new NetworkBehaviour.CmdDelegate(InvokeSyncListconsoleMessages));
			
		
		NetworkCRC.RegisterBehaviour("NetworkCompetitionState", 0);
	}
		
	
	/* UNET codegen */ 
	void Awake() {
		// Binds each list to this instance under the same key so incoming messages for that list
		// reach it; Awake runs before Start, where the callbacks are attached.
		players.InitializeBehaviour(this, kListplayers);
		throwResults.InitializeBehaviour(this, kListthrowResults);
		consoleMessages.InitializeBehaviour(this, kListconsoleMessages);
	}

		
	/* UNET codegen */ 
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		// A full write sends every field in a fixed order, and OnDeserialize reads them back in
		// the same order.
		if (forceAll)
		{
			SyncListString.WriteInstance(writer, players);
			writer.Write(levelId);
			writer.Write(isStarted);
			writer.Write(isFriendCompetition);
            Unity.GeneratedNetworkCode._WriteTurnState_None(writer, turnState);
			Unity.GeneratedNetworkCode._WriteNetThrowerState_None(writer, throwerState);
			Unity.GeneratedNetworkCode._WriteNetThrowState_None(writer, throwState);
			Unity.GeneratedNetworkCode._WriteStructSyncListThrowResults_None(writer, throwResults);
			Unity.GeneratedNetworkCode._WriteStructSyncListConsoleMessage_None(writer, consoleMessages);
			return true;
		}
		// Otherwise the dirty mask is written once, before the first dirty field, followed by each
		// dirty field in bit order from 1 to 256.
		bool flag = false;
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			SyncListString.WriteInstance(writer, players);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write(levelId);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write(isStarted);
		}
		if ((base.syncVarDirtyBits & 8u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write(isFriendCompetition);
		}
		if ((base.syncVarDirtyBits & 16u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
            Unity.GeneratedNetworkCode._WriteTurnState_None(writer, turnState);
		}
		if ((base.syncVarDirtyBits & 32u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			Unity.GeneratedNetworkCode._WriteNetThrowerState_None(writer, throwerState);
		}
		if ((base.syncVarDirtyBits & 64u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			Unity.GeneratedNetworkCode._WriteNetThrowState_None(writer, throwState);
		}
		if ((base.syncVarDirtyBits & 128u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			Unity.GeneratedNetworkCode._WriteStructSyncListThrowResults_None(writer, throwResults);
		}
		if ((base.syncVarDirtyBits & 256u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			Unity.GeneratedNetworkCode._WriteStructSyncListConsoleMessage_None(writer, consoleMessages);
		}
		// When nothing is dirty, only the mask is written and the method returns false.
		if (!flag)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return flag;
	}

	
	/* UNET codegen */ 
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		if (initialState)
		{
			// The initial state is assigned to the fields directly without running the hooks,
			// which is why Start replays them.
			SyncListString.ReadReference(reader, players);
			levelId = reader.ReadString();
			isStarted = reader.ReadBoolean();
			isFriendCompetition = reader.ReadBoolean();
            turnState = Unity.GeneratedNetworkCode._ReadTurnState_None(reader);
			throwerState = Unity.GeneratedNetworkCode._ReadNetThrowerState_None(reader);
			throwState = Unity.GeneratedNetworkCode._ReadNetThrowState_None(reader);
			Unity.GeneratedNetworkCode._ReadStructSyncListThrowResults_None(reader, throwResults);
			Unity.GeneratedNetworkCode._ReadStructSyncListConsoleMessage_None(reader, consoleMessages);
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			SyncListString.ReadReference(reader, players);
		}
		if ((num & 2) != 0)
		{
			levelId = reader.ReadString();
		}
		if ((num & 4) != 0)
		{
			isStarted = reader.ReadBoolean();
		}
		if ((num & 8) != 0)
		{
			isFriendCompetition = reader.ReadBoolean();
		}
		if ((num & 16) != 0)
		{
            // The three state fields go through their hooks, which file them into per-turn info
            // and then store them. turnState comes first, so thrower and throw states in the same
            // update land in the new turn.
            OnTurnStateChanged(Unity.GeneratedNetworkCode._ReadTurnState_None(reader));
		}
		if ((num & 32) != 0)
		{
			OnThrowerStateChanged(Unity.GeneratedNetworkCode._ReadNetThrowerState_None(reader));
		}
		if ((num & 64) != 0)
		{
			OnThrowStateChanged(Unity.GeneratedNetworkCode._ReadNetThrowState_None(reader));
		}
		if ((num & 128) != 0)
		{
			Unity.GeneratedNetworkCode._ReadStructSyncListThrowResults_None(reader, throwResults);
		}
		if ((num & 256) != 0)
		{
			Unity.GeneratedNetworkCode._ReadStructSyncListConsoleMessage_None(reader, consoleMessages);
		}
	}
	
#endregion
}
