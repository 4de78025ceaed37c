/*
 * Runs the client side of an online match: it debits a buy-in, connects to a server or to a
 * friend's address, then tracks turns and scores until the game ends, refunding the bet if the
 * player aborts before play. A public entry method (EnterWaitState, CreateFriendGame or
 * JoinFriendGame) sets BuyIn, RefundableBet and CurrentState before starting ConnectRoutine,
 * because ConnectRoutine and OnNetworkPlayerInitialized both branch on that state. Server scores
 * arrive through OnServerSentScore and are added to finalResults and the online top list, and
 * _turnNumber then advances, so ActivePlayer and ThrowsLeft are derived from those two values.
 * MaintainServerListRoutine refreshes the server list in the background for SelectBestServer.
 * Network and rule events reach the handlers only after RegisterCallbacks has been called.
 */
using UnityEngine;
using UnityEngine.Networking;
using GameAnalyticsSDK;
using ElriNex;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class OnlineGameController : GameController
{
	public delegate bool GameFinishedHandler(float resultDistance);
	public GameFinishedHandler gameFinishedHandlers;
	public delegate bool TurnFinishedHandler(float resultDistance);
	public TurnFinishedHandler turnFinishedHandlers;
	public WebObjects objectsApiPrefab;
	/// <summary>
	/// ContinueGameFlow uses these two flags to step through the finished-game menus; InitGame
	/// clears both when a new game starts without reconnecting. topsShown also decides whether a
	/// Finished game still needs its connection.
	/// </summary>
	private bool resultsShown;
	private bool topsShown;
	/// <summary>
	/// Filled by MaintainServerListRoutine and read by SelectBestServer; ConnectRoutine removes the
	/// entry it uses.
	/// </summary>
	private List<ServerWebObject> servers;
	/// <summary>
	/// Real time of the last successful server fetch. A value of 0 means no fetch has happened, so
	/// the first fetch does not wait out the 30 second interval.
	/// </summary>
	private float serversRefreshTime;
	/// <summary>
	/// Only OnServerAbuseNotify changes this count here.
	/// </summary>
	private int _pendingAbuseNotifys;
	private OnlineGameState _currentState;
	/// <summary>
	/// Set when the connection drops in a state that needs one. ReconnectRoutine keeps retrying
	/// while this is set; InitGame, AbortGame and OnNetworkPlayerInitialized clear it.
	/// </summary>
	private bool _reconnecting;
	/// <summary>
	/// Counts turns across all players, so the active player is _turnNumber % Players.Count;
	/// EndGame sets it to -1.
	/// </summary>
	private int _turnNumber;
	/// <summary>
	/// Stops a second MaintainServerListRoutine from running beside the first.
	/// </summary>
	private bool serverListMaintenanceStarted;
	public int PendingAbuseNotifys
	{
		get { return _pendingAbuseNotifys; }
		private set { _pendingAbuseNotifys = value; }
	}
	/// <summary>
	/// Assigned by OnRoomCreated; PlayerCount reads its player list while a friend room is open.
	/// </summary>
	public NetworkRoom CurrentRoom {
		get;
		private set;
	}
	public OnlineGameState CurrentState {
		get {return _currentState;}
		private set {
			if (_currentState != value) {
				_currentState = value;
			}
		}
	}
	/// <summary>
	/// Set when a game ends or is aborted with no usable server. MaintainServerListRoutine consumes
	/// it to skip its 30 second wait once a session exists.
	/// </summary>
	public bool ForceServerListRefresh {
		get;
		private set;
	}
	public int WaitingPlayerCount {
		get;
		private set;
	}
	public OnlineGameWebObject TargetFriendGame {
		get;
		private set;
	}
	/// <summary>
	/// The stake for the current game, stored as an int in an AntiXiitInt; it is also sent to the
	/// server and published for friend rooms.
	/// </summary>
	public AntiXiitInt BuyIn {
		get;
		private set;
	}
	/// <summary>
	/// The amount actually debited on entry, or 0 when the caller asked for no debit; AbortGame
	/// credits it back.
	/// </summary>
	public AntiXiitInt RefundableBet {
		get;
		private set;
	}
	public int PlayerCount {
		get {
			// Friend-room states count the room's players and live or finished games count
			// Players, so everything else yields 0, and TotalBuyIns and Prize shrink to bonus-only
			// values.
			if ((CurrentState.In(new OnlineGameState[] {OnlineGameState.CreatingFriendGame, OnlineGameState.JoiningFriendGame}))
				&& CurrentRoom != null) {
				return CurrentRoom.players.Count;
			}
			if ((CurrentState.In(new OnlineGameState[] {OnlineGameState.Playing, OnlineGameState.Finished}))
				&& Dir.ncs != null) {
				return Players.Count;
			}
			return 0;
		}
	}
#region Revenue and odds
	public int StarterGameBuyIn { get { return 100; } }
	public int ProGameBuyIn { get { return 1000; } }
	public int MasterGameBuyIn { get { return 10000; } }
	/// <summary>
	/// The int casts truncate. For example, 4 players with BuyIn 1000 gives TotalBuyIns 4000 and
	/// BonusPrize 80, so rank 0 gets 3200+80=3280, rank 1 gets 800+80=880 and any other rank gets
	/// 80.
	/// </summary>
	public int TotalBuyIns { get { return PlayerCount * (int)this.BuyIn; } }
	public int BonusPrize { get { return (Players == null) ? 0 : (20 * Players.Count); }  }
	public int Prize(int rank) { return rank == 0 ? (int)(this.TotalBuyIns * 0.8f) + this.BonusPrize : rank == 1 ? (int)(this.TotalBuyIns * 0.2f) + this.BonusPrize : this.BonusPrize; }
#endregion
	/// <summary>
	/// Runs the full SelectBestServer filter on each read, so the answer follows the latest fetched
	/// list.
	/// </summary>
	public bool ServersAvailable {
		get { return SelectBestServer() != null; }
	}
	public bool Connecting {
		get;
		private set;
	}
	public bool Reconnecting {
		get {return _reconnecting;}
		private set {
			if (value != (_reconnecting)) {
				_reconnecting = value;
			}
		}
	}
	/// <summary>
	/// Set in ContinueGameFlow when no throws remain.
	/// </summary>
	public bool GameFinished {
		get;
		private set;
	}
	public void OnServerAbuseNotify() {
		PendingAbuseNotifys++;
	}
#region Throw simulation
	/// <summary>
	/// Stores scaled game time (Time.time) rather than real time.
	/// </summary>
	private void OnThrowPhaseChanged() {
		ThrowPhaseChangeTime = Time.time;
	}
	public float maxThrowWaitTime = 10;
	public float ThrowPhaseChangeTime {get; private set;}
#endregion
	public int GameStartCount {get; private set;}
	public List<OurPlayerAccount> Players {get; private set;}
	public List<OurPlayerAccount> LeftPlayers {get; private set;}
	/// <summary>
	/// In a matched-game wait the local account throws alone. Otherwise turns rotate: with 3
	/// players, TurnNumber 7 gives index 1, the second player.
	/// </summary>
	public override OurPlayerAccount ActivePlayer {
		get {
			if (CurrentState == OnlineGameState.WaitingMatchedGame)
				return  Dir.acco;
			else if (Players == null || Players.Count == 0)
				return null;

			return GetPlayer(TurnNumber % Players.Count);
		}
	}
	public int ActivePlayerNum {
		get {
			if (CurrentState == OnlineGameState.WaitingMatchedGame)
				return 0;
			else if (Players == null || Players.Count == 0)
				return -1;

			return TurnNumber % Players.Count;
		}
	}
	/// <summary>
	/// During a matched-game wait this returns a random 10..99 (the int Range excludes 100), so it
	/// is never 0 and ContinueGameFlow never ends that phase. Otherwise each player gets three
	/// throws: 3 players after 5 results leaves 9-5=4.
	/// </summary>
	public override int ThrowsLeft {
		get {
			if (this.CurrentState == OnlineGameState.WaitingMatchedGame)
				return UnityEngine.Random.Range(10, 100);

			if (Players == null || Players.Count == 0)
				return 0;

			return Players.Count * 3 - CompletedTurns;
		}
	}
	public OurPlayerAccount NextPlayer {
		// Returns null once no throws remain and wraps to index 0 after the last player.
		get{return ThrowsLeft == 0 ? null : GetPlayer((TurnNumber+1)%Players.Count);}
	}
	public OurPlayerAccount PrevPlayer {
		get{return TurnNumber == 0 ? null : GetPlayer((TurnNumber-1)%Players.Count);}
	}
	/// <summary>
	/// SessionTotalScore only grows for the local player's throws in HandleServerSentScoreRoutine.
	/// </summary>
	public override float SessionSuperSkillBonus { get { return SessionTotalScore/2f; } }
	/// <summary>
	/// Because this counts recorded results, ThrowsLeft drops as soon as a score is added, before
	/// _turnNumber moves on.
	/// </summary>
	public int CompletedTurns {
		get{return finalResults.Count;}
	}
	private List<float> finalResults = new List<float>();
	public override int TurnNumber {
		get{return _turnNumber;}
	}
	public override bool IsGameOn {get{
		return  Dir.gm.CurrentMode == GameMode.Online && (CurrentState == OnlineGameState.Playing || CurrentState == OnlineGameState.WaitingMatchedGame);
	}}
	/// <summary>
	/// False during a matched-game wait, because ActivePlayer is then the local account.
	/// </summary>
	public override bool IsCompetitorsTurn {
		get {return Players != null && Players.Count != 0 && ActivePlayer != null && ActivePlayer != Dir.acco;}
	}
	/// <summary>
	/// A name that fails IsValidPublicName sends the player to the profile menu instead of online
	/// play.
	/// </summary>
	public override void StartGame() {
		if (Dir.gm.IsValidPublicName(Dir.acco.PublicName))
			ShowOnlineStartMenu();
		else
			Dir.mm.ShowProfileMenu();
	}
		
	/// <summary>
	/// Returns to the Menu state and drops any server session; the disconnect uses
	/// DelayedDisconnect with argument 1, not an immediate Disconnect.
	/// </summary>
	private void ShowOnlineStartMenu() {
		CurrentState = OnlineGameState.Menu;
		
		if (Dir.lnp != null)
			Dir.lnp.LeaveServer();
		
		if (Dir.nm.client != null)
			Dir.nm.DelayedDisconnect(1);
		
		// Pending ABPoints above the notified count show the abuse notice before the start menu.
		if (Dir.acco.ABPoints > Dir.acco.NotifiedABPoints)
			Dir.mm.ShowAbuseNotifyMenu();
		else {
			Dir.acco.NotifiedABPoints = Mathf.Min(Dir.acco.NotifiedABPoints, Dir.acco.ABPoints); // In case someone copied an already notified file.
			Dir.mm.ShowOnlineStartMenu();
		}
	}
	/// <summary>
	/// Only a matched-game wait reacts to a final score here, and the method returns false in every
	/// state.
	/// </summary>
	public override bool HandleFinalScore() {
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			StartCoroutine(HandleWaitingScoreRoutine(Dir.rules.FinalScore));
		return false;
	}
#region legacy flow.cs

	/// <summary>
	/// Each call moves one step once no throws remain: achievements (not on a competitor's turn),
	/// the rating prompt, the finished menu, then the weekly tops (leaving the server), and last an
	/// optional interstitial and the start menu. Callers invoke it again as menus close.
	/// </summary>
	public override void ContinueGameFlow(MenuController menu) {
		if (ThrowsLeft <= 0)
		{
			GameFinished = true;
			CurrentState = OnlineGameState.Finished;
			if (!ServersAvailable)
				ForceServerListRefresh = true;
			
			if (Dir.achm.HasNewAchievements && !IsCompetitorsTurn)
				Dir.mm.ShowAchievementsMenu();
			else if (Dir.gm.ShouldAskRating())
				Dir.mm.ShowAskRatingMenu();
			else if (resultsShown && (bool)menu == Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu))
				Dir.mm.ShowOnlineGameFinishedMenu();
			else if (!resultsShown)
			{
				Dir.mm.ShowOnlineGameFinishedMenu();
				resultsShown = true;
			}
			else if (!topsShown)
			{
				Dir.mm.ShowTopsMenu(TopsMenuController.Mode.WeeklyWorldEarners);
				topsShown = true;
				if (Dir.lnp != null)
				    Dir.lnp.LeaveServer();
			}
			else {
				if (Dir.gm.ShouldShowInterstitial() && Dir.adm.InterstitialAvailable)
					Dir.adm.ShowInterstitial();
				ShowOnlineStartMenu();
			}
		}
		else if (!Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu))
			Dir.mm.DisableMenus();
	}
#endregion
	/// <summary>
	/// A Finished game needs its connection only until the tops menu is shown, which is also when
	/// the server is left.
	/// </summary>
	public bool RequiresConnection(OnlineGameState state) {
		if (state == OnlineGameState.CreatingFriendGame
		  || state == OnlineGameState.JoiningFriendGame
		  || state == OnlineGameState.WaitingMatchedGame
		  || state == OnlineGameState.Playing
		  || (state == OnlineGameState.Finished && !topsShown)
		)
			return true;
		else
			return false;
	}
	/// <summary>
	/// The server list is kept up to date from the start, so ServersAvailable and ConnectRoutine
	/// have data ready.
	/// </summary>
	void Start() {
		StartCoroutine(MaintainServerListRoutine());
	}
	/// <summary>
	/// These are += subscriptions, so each extra call adds another invocation of every handler.
	/// </summary>
	public void RegisterCallbacks() {
		NetworkCompetitionState.NetworkCompetitionCreatedCallbacks += OnNetworkCompetitionCreated;
		NetworkRoom.RoomCreatedCallbacks += OnRoomCreated;
		JavelinNetworkPlayer.PlayerCreatedCallbacks += OnNetworkPlayerCreated;
		Dir.nm.ClientConnectHandlers += OnConnect;
		Dir.nm.ClientDisconnectHandlers += OnDisconnect;
		Dir.rules.RunStartCallbacks += OnRunStarted;
		Dir.rules.AimStartCallbacks += OnAimStarted;
		Dir.rules.ThrownCallbacks += OnThrown;
		Dir.rules.OversteppedCallbacks += OnOverstepped;
		Dir.gm.RageAchievedCallbacks += OnLocalRage;
		Dir.gm.BunnyAchievedCallbacks += OnLocalBunny;
		Dir.gm.ZenAchievedCallbacks += OnLocalZen;
	}
	private void OnRoomCreated(NetworkRoom room) {
		CurrentRoom = room;
		// Only the organizer advertises the room; joiners just record it.
		if (CurrentState == OnlineGameState.CreatingFriendGame)
			StartCoroutine(MaintainGameInfoRoutine());
	}
	private void OnNetworkPlayerCreated(JavelinNetworkPlayer np) {
		// The local account's own network player is ignored; the account already holds its data.
		if (np.info.publicId == Dir.acco.PublicId) {
			return;
		}
		if (Players != null) {
			OurPlayerAccount peer = Players.Find(x => x.PublicId == np.info.publicId);
			if (peer != null) {
				// Local and remote player object for us can exist simultaneously (race condition) - don't update if we already have a real peer record
				if (peer != Dir.acco)
					SetPlayerInfo(peer, np);
			}
		}
		// Subscribes even when no peer matched yet, so later info changes still update Players and
		// the top list.
		np.InfoChangedCallbacks += OnPlayerInfoChanged;
	}
	private void OnPlayerInfoChanged(JavelinNetworkPlayer np) {
		if (np.info.publicId == Dir.acco.PublicId){
			return;
		}
		if (Players != null) {
			OurPlayerAccount peer = Players.Find(x => x.PublicId == np.info.publicId);
			if (peer != null) {
                // Local and remote player object for us can exist simultaneously (race condition) - don't update if we already have a real peer record
                if (peer != Dir.acco)
                {
                    SetPlayerInfo(peer, np);
                }
            }
			
			// For online playing, cache country codes and throwers
			for (int i = 0; i < Dir.hsm.CurrentOnlineTop.Count; ++i) {
				OurWebScore score = (OurWebScore)Dir.hsm.CurrentOnlineTop.GetEntry(i);
				if (score.playerId != np.info.publicId)
					continue;
				
				score.playerName = np.info.publicName;
				score.PubDataSet("throwerId", np.info.activeThrowerId);
				score.PubDataSet("cc", np.info.countryCode);
			}
		}
	}
	/// <summary>
	/// The debit uses SafeCoins and RefundableBet records it for AbortGame. The state must be set
	/// before ConnectRoutine starts, because that coroutine and OnNetworkPlayerInitialized branch
	/// on it.
	/// </summary>
	public void EnterWaitState(int buyIn, bool debitBuyIn) {
		BuyIn = buyIn;
		if (debitBuyIn) {
			Dir.acco.Coins = Dir.acco.SafeCoins - buyIn;
			RefundableBet = buyIn;
		}
		else
			RefundableBet = 0;
		CurrentState = OnlineGameState.WaitingMatchedGame;
		// Existing comment covers this reset.
		WaitingPlayerCount = 0; // Purge player count if we were waiting previously
		Dir.gm.SetThrow(false);
		Dir.mm.ShowConnectingMenu();
		StartCoroutine(ConnectRoutine());
	}
	/// <summary>
	/// Same debit rules as EnterWaitState; OnRoomCreated and OnNetworkPlayerInitialized act on the
	/// CreatingFriendGame state.
	/// </summary>
	public void CreateFriendGame(int buyIn, bool debitBuyIn) {
		BuyIn = buyIn;
		CurrentState = OnlineGameState.CreatingFriendGame;
		if (debitBuyIn) {
			Dir.acco.Coins = Dir.acco.SafeCoins - buyIn;
			RefundableBet = buyIn;
		}
		else
			RefundableBet = 0;
		Dir.mm.ShowConnectingMenu();
		StartCoroutine(ConnectRoutine());
	}
	/// <summary>
	/// The target game supplies the buy-in, and ConnectRoutine uses its address and port instead of
	/// choosing a server.
	/// </summary>
	public void JoinFriendGame(OnlineGameWebObject game, bool debitBuyIn) {
		TargetFriendGame = game;
		BuyIn = game.BuyIn;
		if (debitBuyIn) {
			Dir.acco.Coins = Dir.acco.SafeCoins - game.BuyIn;
			RefundableBet = game.BuyIn;
		}
		else
			RefundableBet = 0;
		CurrentState = OnlineGameState.JoiningFriendGame;
		Dir.mm.ShowConnectingMenu();
		StartCoroutine(ConnectRoutine());
	}
	/// <summary>
	/// The buy-in goes to the server as a plain int from ReadUnsafe, or 0 when BuyIn is null.
	/// </summary>
	public void StartFriendGame() {
		if (CurrentState != OnlineGameState.CreatingFriendGame) {
			SLog.e("OnlineGameController::StartFriendGame - called in state " + CurrentState + ". No-op.");
		}
		int intBuyIn = 0;
		if (BuyIn == null) {
			SLog.e("OnlineGameController::StartFriendGame - starting friend game while BuyIn is null!");
		} else {
			intBuyIn = BuyIn.ReadUnsafe();
		}
		Dir.lnp.StartFriendGame(intBuyIn);
	}
	/// <summary>
	/// Records the player in LeftPlayers, which IsLeftPlayer checks by reference.
	/// </summary>
	public void SetPlayerLeft(int playerIndex) {
		if (Players == null) {
			SLog.e("OnlineGameController::SetPlayerLeft - trying to set player " + playerIndex + " left while Players is null");
		} else if (playerIndex < 0 || playerIndex >= Players.Count) {
			SLog.e("OnlineGameController::SetPlayerLeft - trying to set player " + playerIndex + " left while we have " + Players.Count + " players");
		}
		if (LeftPlayers == null)
			LeftPlayers = new List<OurPlayerAccount>();
		LeftPlayers.Add(Players[playerIndex]);
	}
	public void OnLoginRejected(PlayerInitResult result) {
		Dir.mm.ShowLoginRejectedMenu();
	}
#region Competition events
	private void OnNetworkCompetitionCreated(NetworkCompetitionState ncs) {
		int initPlayerCount = 0;
		if (ncs != null && ncs.players != null)
			initPlayerCount = ncs.players.Count;
		// The design event name carries the state the competition began in, and its value is the
		// starting player count.
		GameAnalytics.NewDesignEvent("OnlineGame:Start:" + CurrentState, initPlayerCount);
		StartCoroutine(NetworkCompetitionHandlerRoutine(ncs));
	}
	/// <summary>
	/// Copies network info onto a remote peer's account and adds its active thrower if missing.
	/// enabledEquipment is a comma-separated id list: "a,b" adds both items, skips unknown ids with
	/// a log, and enables non-consumables.
	/// </summary>
	private void SetPlayerInfo(OurPlayerAccount peer, JavelinNetworkPlayer np) {
		if (peer == Dir.acco) {
			SLog.e("OnlineGameController::SetPlayerInfo - called on local acco " + Dir.acco + ". NOT DOING ANYTHING!");
			return;
		}
		peer.PublicName = np.info.publicName;
		peer.CountryCode = np.info.countryCode;
		peer.SetSuperSkillBonus(Dir.gm.Now, np.info.superSkill, true);
		peer.LateBestOnlineResult = np.info.lateBestResult;
		if (peer.OwnedThrowers == null || !peer.OwnedThrowers.ContainsKey(np.info.activeThrowerId))
			peer.AddOwnedThrower(Dir.gm.GetThrower(np.info.activeThrowerId));
		peer.ActiveThrowerId = np.info.activeThrowerId;
		string[] tokens = Strings.Split(np.info.enabledEquipment, new string[] {","});
		foreach (string t in tokens) {
			JavelinEquipment eq = Dir.gm.GetEquipment(t);
			if (eq == null) {
				SLog.e("OnlineGameController::OnNetworkCompetitionCreated - peer '" + np + "' has unknown equipmentId '" + t + "' in list: " + np.info.enabledEquipment + ".");
				continue;
			}
			
			peer.AddOwnedEquipment(eq);
			if (eq.equipmentType != EquipmentType.Consumable) {
				peer.EnableNonConsumable(eq);
			}
		}
	}

	/// <summary>
	/// Returns null rather than throwing for an empty list or an index outside 0..Count-1,
	/// including -1.
	/// </summary>
	public OurPlayerAccount GetPlayer(int index) {
		if (Players == null || Players.Count == 0)
			return null;

		if (index < 0 || index > Players.Count-1)
			return null;

		return Players[index];
	}

	public bool IsLeftPlayer(OurPlayerAccount player) {
		return LeftPlayers != null && LeftPlayers.Contains(player);
	}
	
	/// <summary>
	/// This handler and the three below forward a local throw event only in online mode, outside a
	/// matched-game wait, with Dir.ncs set, and when the local PublicId is
	/// turnState.simulatingPlayer. That way only one client reports each throw.
	/// </summary>
	private void OnRunStarted() {
		if (Dir.gm.CurrentMode != GameMode.Online)
			return;
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			return; // Not simulating yet preliminarily.
		if (Dir.ncs == null)
			return; // We're not in-play in a match (or the server is not running...).
		
		if (Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId){
			Dir.lnp.SendStartRun(TurnNumber, Dir.rules.ElapsedThrowSimulationTime, Dir.javelin.Angle);
		}
	}
	private void OnAimStarted() {
		if (Dir.gm.CurrentMode != GameMode.Online)
			return;
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			return; // Not simulating yet preliminarily.
		if (Dir.ncs == null)
			return; // We're not in-play in a match (or the server is not running...).
		
		if (Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
			Dir.lnp.SendStartAim(TurnNumber, Dir.rules.ElapsedThrowSimulationTime);
		}
	}
	private void OnThrown() {
		if (Dir.gm.CurrentMode != GameMode.Online)
			return;
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			return; // Not simulating yet preliminarily.
		if (Dir.ncs == null)
			return; // We're not in-play in a match (or the server is not running...).
		
		if (Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
			Dir.lnp.SendThrown(TurnNumber, Dir.rules.ElapsedThrowSimulationTime, Dir.thrower.Position, Dir.javelin.Position, Dir.javelin.ThrowVelocity, Dir.javelin.ThrowAimError);
		}
	}
	private void OnOverstepped() {
		if (Dir.gm.CurrentMode != GameMode.Online)
			return;
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			return; // Not simulating yet preliminarily.
		if (Dir.ncs == null)
			return; // We're not in-play in a match (or the server is not running...).
		
		if (Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
			Dir.lnp.SendOverstepped(TurnNumber, Dir.rules.ElapsedThrowSimulationTime);
		}
	}
	/// <summary>
	/// Uses the same guards as the throw event handlers; the three wrappers below are subscribed in
	/// RegisterCallbacks.
	/// </summary>
	public void OnLocalSpecialThrow(ThrowType throwType) {
		if (Dir.gm.CurrentMode != GameMode.Online)
			return;
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			return; // Not simulating preliminarily.
		if (Dir.ncs == null)
			return; // We're not in-play in a match (or the server is not running...).
		
		if (Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
			Dir.lnp.SendSpecialThrow(TurnNumber, throwType);
		}
	}
	public void OnLocalRage() { OnLocalSpecialThrow(ThrowType.Rage); }
	public void OnLocalBunny() { OnLocalSpecialThrow(ThrowType.Bunny); }
	public void OnLocalZen() { OnLocalSpecialThrow(ThrowType.Zen); }
	
#endregion
#region Players
	/// <summary>
	/// In a matched-game wait, a fresh connection starts the solo game. A reconnection only clears
	/// Reconnecting, so the practice throws already under way continue.
	/// </summary>
	public void OnNetworkPlayerInitialized() {
		if (CurrentState == OnlineGameState.WaitingMatchedGame) {
			Dir.lnp.StartWaiting((int)BuyIn);
			Dir.mm.DisableMenus();
			if (!Reconnecting) {
				InitGame();
			} else
				Reconnecting = false;
		}
		else if (CurrentState == OnlineGameState.CreatingFriendGame) {
			Dir.lnp.CreateFriendGame((int)BuyIn);
			Dir.mm.ShowFriendGameWaitingMenu();
		}
		else if (CurrentState == OnlineGameState.JoiningFriendGame) {
			Dir.lnp.JoinFriendGame(TargetFriendGame.OrganizerId);
			Dir.mm.ShowFriendGameWaitingMenu();
		}
	}
#endregion
	/// <summary>
	/// Copies earlier s_t1/s_t2 scores from the player's best entry and writes this score into the
	/// next free slot. If the entry holds s_t1, throwNum becomes 2 and the score goes under s_t2.
	/// The existing entry's pubData is then replaced with this dictionary, and the slot number is
	/// returned.
	/// </summary>
	private int AddThrowScoreToEntryData(float score, Dictionary<string, object> entryData) {
		OurHighScoreList onlTop = Dir.hsm.CurrentOnlineTop;
		WebScore exist = onlTop.GetBestEntry(ActivePlayer.PublicId);
		int throwNum = 1;
		
		if (exist != null && exist.pubData != null) {
			if (exist.pubData.ContainsKey("s_t1")) {
				entryData["s_t1"] = exist.pubData["s_t1"];
				throwNum++;
			}
			if (exist.pubData.ContainsKey("s_t2")) {
				entryData["s_t2"] = exist.pubData["s_t2"];
				throwNum++;
			}
			if (exist.pubData.ContainsKey("s_t3"))
				SLog.e("OnlineGameController::AddThrowScoreToEntryData - ERROR: throw3 score already exists.");
		}
		
		string key = "s_t" + throwNum;
		entryData[key] = score;
		if (exist != null) // Update the newly attached entry in the high score list.
			exist.pubData = entryData;
		return throwNum;
	}
	/// <summary>
	/// Rebuilds results from the server list by replaying turns from 0. Each result belongs to the
	/// player at the current TurnNumber, and the turn advances only while throws remain. For
	/// example, 2 players with 3 results gives players 0, 1, 0 and leaves _turnNumber at 3. A
	/// skipped result does not advance the turn.
	/// </summary>
	public void SetThrowResults(SyncListThrowResults throwResults) {
		finalResults.Clear();
		Dir.hsm.CurrentOnlineTop.Clear();
		_turnNumber = 0;
		
		foreach (ThrowResultState trs in throwResults) {
			if (trs.playerNum >= Players.Count) {
				SLog.e("OnlineGameController::SetThrowResults - FATAL: result for player " + trs.playerNum + " whereas we have only " + Players.Count + " players! Skipping, galaxies WILL explode!");
				continue;
			}
			finalResults.Add(trs.result);
			Dictionary<string, object> entryData = new Dictionary<string, object> { // These are guaranteed to be up to date
				{"cc", ActivePlayer.CountryCode},
				{"throwerId", ActivePlayer.ActiveThrowerId}
			};
			OurHighScoreList onlTop = Dir.hsm.CurrentOnlineTop;
			AddThrowScoreToEntryData(trs.result, entryData);
			onlTop.Add(ActivePlayer.PublicId, ActivePlayer.PublicName, onlTop.listName, trs.result, null, entryData);
			if (ThrowsLeft > 0)
				_turnNumber++;
		}
	}
#region Throw execution
	/// <summary>
	/// Both branches stop the current throw. Only live play starts a ManageThrowRoutine, bound to
	/// the turn current at this moment.
	/// </summary>
	public void InitThrow() {
		if (ActivePlayer == null)
			return;
		
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			Dir.gm.SetThrow(false);
		else {
			Dir.gm.SetThrow(false);
			StartCoroutine(ManageThrowRoutine(TurnNumber));
		}
	}
	/// <summary>
	/// Runs once per frame until the turn advances or play stops. A non-simulating client mirrors
	/// the network states. The simulating client sends states when the server's turn matches, and
	/// sends the final score once (resultSent) after Landed or Overstepped has held for more than 1
	/// second of real time.
	/// </summary>
	public IEnumerator ManageThrowRoutine(int turnNumber) {
		float turnStartTime = Time.realtimeSinceStartup;
		bool resultSent = false;
		float lastLogTime = 0;
		
		while (turnNumber == TurnNumber && CurrentState == OnlineGameState.Playing) {
			string simulatingPlayer = Dir.ncs == null ? null : Dir.ncs.GetSimulatingPlayer(turnNumber);
			if (Dir.ncs == null) {
				// Network competition ended.
			} else if (simulatingPlayer != Dir.acco.PublicId){
				Dir.ncs.ApplyPlaythingStates(); // I'm a slave. Mirror whatever the master says.
			} else if (simulatingPlayer == Dir.acco.PublicId && Dir.ncs.turnState.turnNum == TurnNumber) {
				// Local player is in charge
				if (Time.realtimeSinceStartup - lastLogTime > 1)
					lastLogTime = Time.realtimeSinceStartup;
				Dir.ncs.SendPlaythingStates(false);
				
				// For live play
				if (Dir.rules.Phase == ThrowPhase.Landed && !resultSent && Time.realtimeSinceStartup - Dir.rules.PhaseSetRealTime > 1f) {
					resultSent = true;
					Dir.lnp.SendFinishTurn(turnNumber, Dir.rules.FinalScore);
				} else if (Dir.rules.Phase == ThrowPhase.Overstepped && !resultSent && Time.realtimeSinceStartup - Dir.rules.PhaseSetRealTime > 1f) {
					resultSent = true;
					Dir.lnp.SendFinishTurn(turnNumber, Dir.rules.FinalScore);
				}
			}
			yield return true;
		}
	}
	public void OnServerSentScore(int turnNum, float score) {
		StartCoroutine(HandleServerSentScoreRoutine(turnNum, score));
	}
	/// <summary>
	/// Waits until the local turn reaches turnNum and drops the score if the turn has moved past
	/// it.
	/// </summary>
	private IEnumerator HandleServerSentScoreRoutine(int turnNum, float score) {
		while (TurnNumber < turnNum && CurrentState == OnlineGameState.Playing)
			yield return true;
		if (TurnNumber != turnNum) {
			SLog.e("OnlineGameController::HandleServerSentScoreRoutine - local turn " + TurnNumber + "!=" + turnNum + " whose score " + score + " we are handling. ABORTING. Galaxies will explode.");
			yield break;
		}
		
		float waitStart = Time.realtimeSinceStartup;
		// Gives the throw time to settle before recording it: 0.5 s after landing or overstepping,
		// at most 2.75 s overall, or until the phase resets.
		while (CurrentState == OnlineGameState.Playing && Dir.rules.Phase != ThrowPhase.Reset) {
			float waited = Time.realtimeSinceStartup - waitStart;
			if (Dir.rules.Phase == ThrowPhase.Overstepped && Dir.rules.TimeSinceOverstepped > .5f)
				break;
			else if (Dir.rules.Phase == ThrowPhase.Landed && Dir.rules.TimeSinceJavelinLanded > .5f)
				break;
			else if (waited > 2.75f)
				break;
			yield return true;
		}

		if (CurrentState != OnlineGameState.Playing)
			yield break;
		if (!IsCompetitorsTurn)
			SessionTotalScore += score;
		// After this Add, ThrowsLeft already counts the new result, so the last score of the game
		// makes it 0 and ContinueGameFlow ends the game.
		finalResults.Add(score);
		Dictionary<string, object> entryData = new Dictionary<string, object> { // These are guaranteed to be up to date
			{"cc", ActivePlayer.CountryCode},
			{"throwerId", ActivePlayer.ActiveThrowerId}
		};
		
		OurHighScoreList list = Dir.hsm.CurrentOnlineTop;
		int playerThrowNum = AddThrowScoreToEntryData(score, entryData);
		list.Add(ActivePlayer.PublicId, ActivePlayer.PublicName, list.listName, score, Dir.gm.Now, entryData);
		// Standings appear only when this score equals the top list's first score with at least
		// two entries, more throws remain, chat is closed, the next thrower is not local and the
		// report-abuse menu is not open.
		if (ThrowsLeft > 0 && list.Count >= 2 && list.GetScore(0) == score && !Dir.hud.chatInputField.gameObject.activeInHierarchy && NextPlayer != Dir.acco && !Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu))
			Dir.mm.ShowOnlineStandingsMenu();
		else
			ContinueGameFlow(null);

		// Advancing the turn makes the previous ManageThrowRoutine exit, and InitThrow starts a
		// new one for the next turn.
		if (ThrowsLeft > 0) {
			_turnNumber++;
			InitThrow();
		}
	}
	/// <summary>
	/// Shows the result menu on every fifth practice throw (TurnNumber 4, 9, 14 …) or when
	/// TargetsProgressed, then advances the turn.
	/// </summary>
	private IEnumerator HandleWaitingScoreRoutine(float score) {
		if (TurnNumber % 5 == 4 || Dir.hsm.TargetsProgressed)
			Dir.mm.ShowThrowResultMenu();
		_turnNumber++;
		InitThrow();
		yield break;
	}
	public void OnServerSentWaitingCount(int waitingCount) {
		WaitingPlayerCount = waitingCount;
	}
    /// <summary>
    /// Accepts closes for the local player's own room or for the targeted friend room, and logs and
    /// ignores any other.
    /// </summary>
    public void OnServerSentFriendRoomClosed(string organizerId, ServerController.FriendRoomCloseReason reason) {
		if (organizerId == Dir.acco.PublicId) {
			// Handle signal from our own game
		} else if (TargetFriendGame == null || TargetFriendGame.OrganizerId != organizerId) {
			SLog.e("OnlineGameController::OnServerSentFriendRoomClosed - received room close for " + organizerId + " with reason " + reason + " while our target game is " + TargetFriendGame + ". NO-OP.");
			return;
		}
		if (reason == ServerController.FriendRoomCloseReason.GameStarts) {
			// Nothing to do when the game started
		} else if (reason == ServerController.FriendRoomCloseReason.OrganizerDropped) {
			Dir.mm.ShowFriendRoomDroppedMenu();
			// Leaving the connected states before Disconnect makes OnDisconnect's
			// RequiresConnection check fail, so no reconnect starts.
			CurrentState = OnlineGameState.Menu;
			Dir.nm.Disconnect();
		} else if (reason == ServerController.FriendRoomCloseReason.OrganizerLeft) {
			Dir.mm.ShowFriendRoomOrganizerLeftMenu();
			CurrentState = OnlineGameState.Menu;
			Dir.nm.Disconnect();
		} else {
			SLog.e("OnlineGameController::OnServerSentFriendRoomClosed - no proper handling for reason " + reason + "!!!");
		}
	}
	/// <summary>
	/// A matched-game wait starts a one-player list holding the local account at turn 0. In live
	/// play, Dir.ncs must be set, and a simulating local player whose turn is past Reset has the
	/// latest states applied again.
	/// </summary>
	public void InitGame() {
		if (CurrentState == OnlineGameState.WaitingMatchedGame) {
			Players = new List<OurPlayerAccount> { Dir.acco };
			_turnNumber = 0;
		}
		InitThrow();
		
		if (CurrentState != OnlineGameState.WaitingMatchedGame &&
			Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId &&
			Dir.ncs.turnState.throwPhase != ThrowPhase.Reset) {
			Dir.ncs.ApplyLatestPlaythingStates();
		}
		
		if (CurrentState == OnlineGameState.WaitingMatchedGame)
			Dir.mm.DisableMenus();
		else if (Reconnecting)
			Dir.mm.DisableMenus();
		else {
			resultsShown = false;
			topsShown = false;
			Dir.mm.ShowOnlineGameStartsMenu();
			Dir.am.OnAccountUpdated(Dir.acco);
		}
		Reconnecting = false;
	}
	private void EndGame() {
		// With -1, TurnNumber % Players.Count is negative, so ActivePlayer returns null through
		// GetPlayer.
		_turnNumber = -1;
	}
	void OnDestroy() {
	}
	/// <summary>
	/// Refunds only in the pre-game states where a bet could still be pending. If
	/// RefundableBet.Hacked(null) is true, AddXiit is called instead of crediting coins.
	/// </summary>
	public override void AbortGame() {
		if (CurrentState.In(OnlineGameState.JoiningFriendGame, OnlineGameState.WaitingMatchedGame, OnlineGameState.CreatingFriendGame)) {
			if (RefundableBet.ReadUnsafe() != 0) {
				if (RefundableBet.Hacked(null)) {
					Dir.acco.AddXiit("Hacked refundable bet in online gaming state " + CurrentState + ".");
				} else {
					Dir.acco.Coins = Dir.acco.SafeCoins + RefundableBet.ReadUnsafe();
				}
			}
		}
		if (!ServersAvailable)
			ForceServerListRefresh = true;
		ShowOnlineStartMenu();
		Reconnecting = false;
	}

	/// <summary>
	/// Setting None before Disconnect keeps OnDisconnect from starting a reconnect.
	/// </summary>
	public void EndOnlinePlaying() {
		if (Dir.nm.client != null) {
			CurrentState = OnlineGameState.None;
			Dir.nm.Disconnect();
		}
		Dir.gm.ShowStartMenu();
	}
#endregion
#region Universal server information
	private IEnumerator MaintainServerListRoutine() {
		string routineId = Strings.RandomAlphaNum(3);
		if (serverListMaintenanceStarted)
			yield break;
		serverListMaintenanceStarted = true;

		// Runs until Dir.gm.ObsoleteClient becomes true.
		while (!Dir.gm.ObsoleteClient) {
			// Waits while there is no session, while the last refresh is under 30 s old, outside
			// online mode, or during play, matched waiting or joining; ForceServerListRefresh cuts
			// this wait short once a session exists.
			while (
				Dir.acco.ActiveSession == null
				|| (serversRefreshTime != 0 && Time.realtimeSinceStartup - serversRefreshTime < 30)
				|| (Dir.gm.CurrentMode != GameMode.Online)
				|| CurrentState.In(new OnlineGameState[] {OnlineGameState.Playing,
					OnlineGameState.WaitingMatchedGame, OnlineGameState.JoiningFriendGame})
			) {
				if (ForceServerListRefresh && Dir.acco.ActiveSession != null) {
					ForceServerListRefresh = false;
					break;
				}
				yield return new WaitForSeconds(.5f);
			}
			
			// Fetch servers
			WebObjectFilter filter = new WebObjectFilter();
			filter.objectTypes = new List<string> {ServerWebObject.ObjectType};
			WebObjectFetchRequest request = WebObjects.Instance.FetchObjects(filter, Dir.acco.ActiveSession, null, null);

			while (request.Result == WebObjectFetchRequest.RequestResult.Pending)
				yield return new WaitForSeconds(.1f);
			
			// A failed fetch keeps the old list and waits 60 s before retrying.
			if (request.Result != WebObjectFetchRequest.RequestResult.Ok) {
				SLog.e("OnlineGameController::MaintainServerListRoutine - result: " + request.Result + ", server error: " + request.ServerError + ", request error: " + request.RequestErrorMessage + ". Sleeping 60 sec.");
				yield return new WaitForSeconds(60);
			} else {
				// A success replaces the whole list, so servers that have gone away are dropped.
				servers = new List<ServerWebObject>();
				if (request.Objects != null)
					foreach (WebObject obj in request.Objects)
						servers.Add(new ServerWebObject(obj));
				serversRefreshTime = Time.realtimeSinceStartup;
			}
		}
	}
	/// <summary>
	/// Skips servers that are closed, full, version-incompatible or of the wrong kind (debug builds
	/// use dev servers unless forceOnlineProduction is set). Among the rest, fewest connections
	/// wins: A at 5 and B at 3 picks B, and a tie goes to the newer ServerUpdateTime.
	/// </summary>
	public ServerWebObject SelectBestServer() {
		if (servers == null)
			return null;
		ServerWebObject cand = null;
		foreach (ServerWebObject server in servers) {
			if (!server.AcceptingConnections || server.ActiveConnections >= server.MaxConnections)
				continue;
			if (!Dir.gm.IsVersionCompatible(server.GameVersion))
				continue;
			if (Dir.gm.IsDebug && !Dir.gm.forceOnlineProduction) {
				if (!server.DevServer)
					continue;
			} else {
				if (server.DevServer)
					continue;
			}
			if (cand == null)
				cand = server;
			else if (server.ActiveConnections < cand.ActiveConnections)
				cand = server;
			else if (server.ActiveConnections == cand.ActiveConnections && server.ServerUpdateTime > cand.ServerUpdateTime)
				cand = server;
		}
		return cand;
	}
	private IEnumerator ConnectRoutine() {
		Connecting = true;
		// A friend join connects straight to the organizer's address.
		if (CurrentState == OnlineGameState.JoiningFriendGame) {
			Dir.nm.networkAddress = TargetFriendGame.NetAddress;
			Dir.nm.networkPort = TargetFriendGame.Port;
		} else {
			ServerWebObject selectedServer = SelectBestServer();
			// Polls every second for a usable server; leaving online mode resets the state to None
			// and stops.
			while (selectedServer == null && Dir.gm.CurrentMode == GameMode.Online) {
				yield return new WaitForSeconds(1);
				selectedServer = SelectBestServer();
			}
			if (Dir.gm.CurrentMode != GameMode.Online) {
				CurrentState = OnlineGameState.None;
				yield break;
			}
			// Removing the chosen server means the next attempt picks a different one until the
			// list refreshes.
			servers.Remove(selectedServer);
			Dir.nm.networkAddress = selectedServer.NetAddress;
			Dir.nm.networkPort = selectedServer.Port;
		}
		Dir.nm.StartClient();
	}
	public void OnConnect(NetworkConnection conn) {
		Connecting = false;
	}
	/// <summary>
	/// A disconnect only triggers reconnection in states that need the connection.
	/// </summary>
	public void OnDisconnect(NetworkConnection conn) {
		if (RequiresConnection(CurrentState)) {
			Reconnecting = true;
			Dir.mm.ShowReconnectingMenu();
			StartCoroutine(ReconnectRoutine());
		}
	}
	private IEnumerator ReconnectRoutine() {
		// Each pass waits while still connected, then disconnects, pauses 0.5 s and starts a new
		// client, giving it 20 s before trying again. The loop ends once Reconnecting is cleared
		// or the state no longer needs a connection.
		while (Dir.gm.CurrentMode == GameMode.Online && RequiresConnection(CurrentState) && Reconnecting) {
			while (Dir.nm.client != null && Dir.nm.client.isConnected && Reconnecting)
				yield return new WaitForSeconds(.1f);
			if (!Reconnecting || Dir.gm.CurrentMode != GameMode.Online)
				break;
			
			Dir.nm.Disconnect();
			yield return new WaitForSeconds(.5f);
			if (!Reconnecting || Dir.gm.CurrentMode != GameMode.Online)
				continue;
			
			Dir.nm.StartClient();
			yield return new WaitForSeconds(20);
		}
		yield break;
	}
#endregion
	/// <summary>
	/// Publishes the friend room while the organizer waits. ValidTo is set 2 minutes ahead and
	/// refreshed about every 60 s, so the listing expires if updates stop.
	/// </summary>
	private IEnumerator MaintainGameInfoRoutine() {
		OnlineGameWebObject gameInfo = new OnlineGameWebObject();
		bool recordCreated = false;
		float lastRecordUpdateTime = 0;

		while (CurrentState == OnlineGameState.CreatingFriendGame) {
			// This wait also ends as soon as the state leaves CreatingFriendGame, so cleanup is
			// not delayed by the 60 s interval.
			while (Dir.acco.ActiveSession == null
				|| (lastRecordUpdateTime != 0 && Time.realtimeSinceStartup - lastRecordUpdateTime < 60 && CurrentState == OnlineGameState.CreatingFriendGame)
			)
				yield return new WaitForSeconds(1);
			if (CurrentState != OnlineGameState.CreatingFriendGame)
				break;

			gameInfo.OrganizerId = Dir.acco.PublicId;
			gameInfo.OrganizerName = Dir.acco.PublicName;
			gameInfo.OrganizerCountry = Dir.acco.CountryCode;
			gameInfo.NetAddress = Dir.nm.networkAddress;
			gameInfo.Port = Dir.nm.networkPort;
			gameInfo.BuyIn = (int)BuyIn;
			gameInfo.ValidTo = DateTime.Now.AddMinutes(2);

			WebObjectRequest req = null;
			// The first request creates the record; later ones update it.
			if (!recordCreated) {
				req = WebObjects.Instance.CreateObject(gameInfo, Dir.acco.ActiveSession, null, null);
			} else {
				req = WebObjects.Instance.UpdateObject(gameInfo, Dir.acco.ActiveSession, null, null);
			}
			while (req.Result == WebObjectRequest.RequestResult.Pending)
				yield return new WaitForSeconds(.1f);

			if (req.Result == WebObjectRequest.RequestResult.Ok) {
				if (!recordCreated)
					recordCreated = true;
				lastRecordUpdateTime = Time.realtimeSinceStartup;
				yield return new WaitForSeconds(1);
            } else if (req.Result == WebObjectRequest.RequestResult.RequestError) {
				yield return new WaitForSeconds(30);
			} else if (req.Result == WebObjectRequest.RequestResult.ServerError && req.ServerError == WebObjectRequest.ServerErrorCode.TargetNotFound) {
				recordCreated = false;
				gameInfo.PublicId = null;
				yield return new WaitForSeconds(1);
			} else {
				SLog.e("OnlineGameController::MaintainGameInfoRoutine - request result " + req.Result + ", server error " + req.ServerError + ". Sleeping a bit and retrying.");
				yield return new WaitForSeconds(60);
			}
		}
		
		// Tidyup
		while (recordCreated) {
			while (Dir.acco.ActiveSession == null) {
				yield return new WaitForSeconds(1);
			}
			
			gameInfo.ValidTo = DateTime.Now.AddSeconds(3);
			
			WebObjectRequest req = WebObjects.Instance.UpdateObject(gameInfo, Dir.acco.ActiveSession, null, null);
			while (req.Result == WebObjectRequest.RequestResult.Pending)
				yield return new WaitForSeconds(.1f);

			if (req.Result == WebObjectRequest.RequestResult.Ok) {
				yield break;
			} else if (req.Result == WebObjectRequest.RequestResult.RequestError) {
				yield return new WaitForSeconds(10);
			} else if (req.Result == WebObjectRequest.RequestResult.ServerError && req.ServerError == WebObjectRequest.ServerErrorCode.TargetNotFound) {
				yield break; // Assumed deleted
			} else {
				SLog.e("OnlineGameController::MaintainGameInfoRoutine - request result " + req.Result + ", server error " + req.ServerError + ". Sleeping a bit and retrying.");
				yield return new WaitForSeconds(60);
			}
		}
	}

	/// <summary>
	/// Shows the player count only when Players exists, along with the turn number.
	/// </summary>
	public override string ToString() {
		return "[OnlineGameController" + (Players != null ? " Players=" + Players.Count : string.Empty) + " TurnNumber=" + TurnNumber + "]";
	}
}
