using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using ElriNex;
using Timers = System.Timers;

/// <summary>
/// Two-player competition against another player's recorded throws. Turns alternate, so even turn
/// numbers go to whichever account the shuffle put first.
/// </summary>
public class CompetitionGameController : GameController {
	/// <summary>
	/// Coins paid on a win, per level. Unknown level ids pay 0 and log an error.
	/// </summary>
	public int Bet {
		get {
			if (Dir.lev.levelId == "HEL")
				return 200;
			else if (Dir.lev.levelId == "LA")
				return 300;
			else if (Dir.lev.levelId == "RIO")
				return 400;
			else {
				SLog.e("CompetitionGameController::BuyIn_get - level id " + Dir.lev.levelId + " is unsupported.");
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Entry cost per level. Unknown level ids cost 0 and log an error.
	/// </summary>
	public int BuyIn {
		get {
			if (Dir.lev.levelId == "HEL")
				return 80;
			else if (Dir.lev.levelId == "LA")
				return 120;
			else if (Dir.lev.levelId == "RIO")
				return 160;
			else {
				SLog.e("CompetitionGameController::BuyIn_get - level id " + Dir.lev.levelId + " is unsupported.");
				return 0;
			}
		}
	}
	
	// number of throws each player has.
	public int throwsPerPlayer = 3;
	
	List<OurPlayerAccount> Players;		// our account and competitors account
	
	// Whether the competition result menu has been shown.
	private bool resultShown;

	// Something like a flag to track if the user has seen his ranking or not during the competition state
	private bool rankingsShown;

	// List of throws that we need to get from the stats of our oponent.
	// Should come fully loaded from the backend if we get a valid competition entry.
	public List<CompetitionThrowRecord> CompetitorsThrows { get; private set; }
	
	// Our throw list.
	public List<ThrowRecord> Throws { get; private set; }
	
	// Return our local throws list.
	public List<ThrowRecord> LocalThrows {
		get {
			List<ThrowRecord> localThrows = new List<ThrowRecord>();
			// The null check makes this return an empty list after Reset, not throw.
			for (int i = 0; Throws != null && i < Throws.Count; i++) {
				if (Throws[i].playerId == Dir.acco.PublicId)
					localThrows.Add(Throws[i]);
			}
			return localThrows;
		}
	}
	
	// Starts the competition set up in SetupCompetition.
	public override void StartGame() {
		resultShown = false;
		rankingsShown = false;
		SessionTotalScore = 0;
		PrivTurnNumber = 0;
		// Throws is null when SetupCompetition failed; the check below then falls back to practice.
		if (Throws != null)
			Throws.Clear();
		
		// Needs exactly throwsPerPlayer opponent throws. If the entry is short or broken, it falls
		// back to practice.
		if (CompetitorsThrows == null || CompetitorsThrows.Count != throwsPerPlayer) {
			SLog.e("CompetitionGameController::StartGame - competitors throws " + ElriNex.Strings.Dump(CompetitorsThrows) + " has invalid contents, can't start competition!!");
			Dir.gm.StartPractice();
			return;
		}
		
		// If there is an incentive offer, that menu is shown first and the first throw waits for
		// it.
		JavelinEquipment incentive = IncentiveOffer;
		if (incentive) {
			Dir.mm.ShowIncentiveEquipmentMenu(incentive);
		} else {
			Dir.gm.SetThrow(true);
		}
	}
	
	// returns whether the given level has any competitions available for the player to play.
	public bool IsCompetitionAvailable(string levelId) {
		if (!Dir.acco.GrandStandEnabled(levelId))
			return false;
		// Null from PickCompetition means neither list held another player's entry, and the debug
		// fallback found nothing.
		return PickCompetition(Dir.gm.GetLevel(levelId)) != null;
	}
	
	// server received competition entry that we play against.
	public OurWebScore CompetitorsEntry { get; private set; }
	
	private CompetitionState _state;
	public CompetitionState State {
		get { return _state; }
		set { _state = value; }
	}
	
	// holder of the actual turn number index.
	private int _privTurnNumber;
	
	// current turn index; turns alternate between the players.
	private int PrivTurnNumber {
		get { return _privTurnNumber; }
		set {
			if (value != _privTurnNumber)
				_privTurnNumber = value;
		}
	}
	
	public override int TurnNumber {
		get { return PrivTurnNumber; }
	}

	public override bool IsGameOn {
		get {
			if (Dir.gm.CurrentMode == GameMode.Competition && State == CompetitionState.Ongoing)
				return true;
			else
				return false;
		}
	}
	
	public override int ThrowsLeft {
		get {
			// Both players throw throwsPerPlayer times. With 3 each, 6 minus recorded throws;
			// after 4 throws, 2 are left.
			if (Dir.gm.CurrentMode == GameMode.Competition && State == CompetitionState.Ongoing)
				return 2 * throwsPerPlayer - Throws.Count;
			else
				return 0;
		}
	}
	
	public override OurPlayerAccount ActivePlayer {
		get {
			if (Players == null || Players.Count == 0)
				return null;
			
			// Alternates between the two players. With 2 players, turn 3 is Players[1].
			return Players[TurnNumber % Players.Count];
		}
	}

	public bool PlayerLeads {
		get {
			// Leads means our entry id is first in the current competition top list.
			if (State == CompetitionState.Ongoing &&
			    Dir.hsm.CurrentCompetitionTop.GetPlayerId(0) == Dir.hsm.EntryId)
				return true;
			return false;
		}
	}

	public bool PlayerWon {
		get {
			if ((State == CompetitionState.Finished || State == CompetitionState.Closed) &&
			    Dir.hsm.CurrentCompetitionTop.GetPlayerId(0) == Dir.hsm.EntryId)
				return true;
			    
			return false;
		}
	}
	
	public float ResultDiff {
		get {
			if (State == CompetitionState.None)
				return 0;
			// Missing scores count as 0, so before the competitor throws this is our best score.
			return Mathf.Abs((Dir.hsm.CurrentCompetitionTop.GetBestScore(Dir.hsm.EntryId) ?? 0)
				- (Dir.hsm.CurrentCompetitionTop.GetBestScore(CompetitorsEntry.playerId) ?? 0));
		}
	}

	public override bool IsCompetitorsTurn {
		get {
			// Still true in Finished, so the last turn can be shown as the competitor's.
			if (!State.In(CompetitionState.Ongoing, CompetitionState.Finished))
				return false;
			// Reference comparison: any Players entry that is not this exact account object counts
			// as the competitor.
			return (object) ActivePlayer != (object) Dir.acco;
		}
	}
	
	public Dictionary<string, object> GetThrowerSpec (OurWebScore competitionScore = null) {
		if (competitionScore == null)
			competitionScore = CompetitorsEntry;

		return competitionScore.PubDataGetDict<object> ("tr");
	}
	
	public List<string> GetEnabledEquipment (OurWebScore competitionScore = null) {
		if (competitionScore == null)
			competitionScore = CompetitorsEntry;
	
		return competitionScore.PubDataGetList<string> ("ee");
	}
	
	public float GetSuperSkill(OurWebScore competitionScore = null) {
		if (competitionScore == null)
			competitionScore = CompetitorsEntry;

		// .Value throws if the entry has no "ss" value.
		return competitionScore.PubDataGetFloat ("ss").Value;
	}
	
	public string GetCountryCode (OurWebScore competitionScore = null) {
		if (competitionScore == null)
			competitionScore = CompetitorsEntry;
	
		return competitionScore.PubDataGetString("cc");
	}

	// Superskill bonus is a fifth of our own session total score.
	public override float SessionSuperSkillBonus {
		// Example: a session total of 250 gives a bonus of 50.
		get { return SessionTotalScore / 5.0f; }
	}
		

	public override void AbortGame() {
		State = CompetitionState.Aborted;
		Dir.gm.ShowStartMenu();
	}
	
	// Called when the player has seen the result of the competition or
	// the competition is aborted.
	// - saves our score to the league competition list for the current level.
	// - gives the bet as reward if player wins.
	public void CloseCompetition() {
		// Read before the state closes, so an aborted competition pays no bet.
		bool won = PlayerWon;
		// Set before the null check, so the state closes even when nothing is saved.
		State = CompetitionState.Closed;
		
		if (Throws == null) {
			SLog.e("CompetitionGameController::CloseCompetition - competition throws is null!");
			return;
		}
		
		if (won) {
			// Winnings are added to SafeCoins, and the total is written back to Coins.
			Dir.acco.Coins = Dir.acco.SafeCoins + Bet;
			Dir.hsm.AddWorldWeeklyEarnings(Bet);
			Dir.am.OnAccountUpdated(Dir.acco);
			GameAnalytics.NewDesignEvent("Competition:Won");
		} else {
			GameAnalytics.NewDesignEvent("Competition:Lost");
		}
		
		if (!Dir.acco.ListsEnabled)
			return;
		
		try {
			// Saved only when our throws all completed. It becomes a future opponent for other
			// players.
			OurWebScore entry = MakeCompetitionEntry(LocalThrows);
			if (entry == null)
				return;
			
			OurHighScoreList list = Dir.hsm.LeagueCompetitionList;
			if (list != null) {
				int? time =
				list.Add(Dir.hsm.EntryId, Dir.hsm.EntryName, list.listName,
				         entry.score, Dir.gm.Now, entry.pubData);
			}
		} catch (Exception e) {
			SLog.e("CompetitionGameController::CloseCompetition - caught Exception " + e.Message +
			       " when trying to make competition entry.");
		}
	}
	
	// Feed it local throws, it fabricates a competition entry from
	// the given local throws.
	// returns null for unfinished competition throws, or incomplete throws list.
	public OurWebScore MakeCompetitionEntry(List<ThrowRecord> ourThrows) {
		float bestScore = 0;
		List<Dictionary<string, object>> dicts = new List<Dictionary<string, object>>();
			
		// Fewer than throwsPerPlayer throws means the competition was not finished, so nothing is
		// saved.
		if (ourThrows.Count < throwsPerPlayer)
			return null;
		
		for (int i = 0; i < ourThrows.Count; i++) {
			// A zero distance marks a failed throw, and that rejects the whole entry.
			if (ourThrows[i].resultDistance == 0)
				return null;
			else {
				List<float> taps = ourThrows[i].runSuccessTaps;
				if (taps == null || taps.Count == 0)
					return null;
				else if (taps[taps.Count - 1] > 12)
					return null;
			}
			
			if (ourThrows[i].resultDistance > bestScore)
				bestScore = ourThrows[i].resultDistance;
				
			dicts.Add(PackCompetitionThrowRecord(new CompetitionThrowRecord(ourThrows[i])));
		}
		
		OurWebScore entry = new OurWebScore();
		entry.playerId = Dir.hsm.EntryId;
		entry.playerName = Dir.hsm.EntryName;
		// The entry's score is the best single distance, not the sum.
		entry.score = bestScore;
		
		// Keys must match the Get* readers: cc, ss, ee, tr and ct.
		Dictionary<string, object> pubData = new Dictionary<string, object> {
			{ "cc", Dir.acco.CountryCode },
			{ "ss", Dir.acco.SuperSkill },
			{ "ee", Dir.acco.EnabledEquipment },
			{ "tr", Dir.acco.ActiveThrower },
			{ "ct", dicts },
		};
		entry.pubData = pubData;
		
		return entry;
	}
	
	// Clears all competition state.
	public void Reset() {
		// Clears the shared top list so scores from an old match don't decide the next winner.
		Dir.hsm.CurrentCompetitionTop.Clear();
		PrivTurnNumber = 0;
		Players = null;
		Throws = null;
		CompetitorsEntry = null;
		CompetitorsThrows = null;
		State = CompetitionState.None;
	}
	
	public Dictionary<string, object> PackCompetitionThrowRecord(CompetitionThrowRecord throwRecord) {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("taps", throwRecord.TapHundredths);
		// Floats are stored as hundredths in ints. 1.234 becomes 123; the cast truncates toward
		// zero.
		dict.Add("ja", (int) (throwRecord.jAngle * 100));
		dict.Add("js", (int) (throwRecord.jSpeed * 100));
		dict.Add("ae", (int) (throwRecord.aimError * 100));
		dict.Add("tp", (int) (throwRecord.throwPosition * 100));
		dict.Add("s", (int) (throwRecord.result * 100));
		// Flags are stored only when set. The reader checks for the key's presence.
		if (throwRecord.wasRageOn)
			dict.Add("r", 1);
		if (throwRecord.wasZenOn)
			dict.Add("z", 1);
		if (throwRecord.wasBunnyOn)
			dict.Add("b", 1);
		return dict;
	}
	
	public CompetitionThrowRecord UnpackCompetitionThrowRecord(Dictionary<string, object> throwData) {
		CompetitionThrowRecord throwRecord = new CompetitionThrowRecord();
		// Required keys; .Value throws if one is missing, and SetupCompetition catches that.
		throwRecord.jAngle = ElriNex.Collections.GetLong(throwData, "ja", true).Value / 100f;
		throwRecord.jSpeed = ElriNex.Collections.GetLong(throwData, "js", true).Value / 100f;
		throwRecord.aimError = ElriNex.Collections.GetLong(throwData, "ae", true).Value / 100f;
		throwRecord.throwPosition = ElriNex.Collections.GetLong(throwData, "tp", true).Value / 100f;
		throwRecord.result = ElriNex.Collections.GetLong(throwData, "s", true).Value / 100f;
		throwRecord.TapHundredths = ElriNex.Collections.GetArray<int>(throwData, "taps", true);
		if (throwData.ContainsKey("r"))
			throwRecord.wasRageOn = true;
		if (throwData.ContainsKey("z"))
			throwRecord.wasZenOn = true;
		if (throwData.ContainsKey("b"))
			throwRecord.wasBunnyOn = true;
		return throwRecord;
	}
	
	// Picks the most recent competition entry of another player for the given level.
	public OurWebScore PickCompetition(JavelinLevel level) {
		OurWebScore pick = null;
		ElriNex.HighScoreList list = Dir.hsm.GetLeagueCompetitionList(level.levelId);
		for (int i = 0; list != null && i < list.Count; i++) {
			OurWebScore entry = (OurWebScore) list.GetEntry(i);
			if (entry.playerId != Dir.hsm.EntryId) {
				// Newest performTime wins. Our own entries are skipped so we never face ourselves.
				if (pick == null || entry.performTime > pick.performTime)
					pick = entry;
			}
		}
		if (pick != null)
			return pick;
	
		// Generic list is only a fallback when the league list has no other player's entry.
		list = Dir.hsm.GetGenericCompetitionList(level.levelId);
		for (int i = 0; list != null && i < list.Count; i++) {
			OurWebScore entry = (OurWebScore) list.GetEntry(i);
			if (entry.playerId != Dir.hsm.EntryId) {
				if (pick == null || entry.performTime > pick.performTime)
					pick = entry;
			}
		}
		if (pick != null)
			return pick;
	
		// Debug only: play against your own recent throws.
		if (Dir.gm.IsDebug && Dir.gm.competeAlone)
			pick = PickAloneCompetition(level);
		if (pick != null)
			return pick;

		return null;
	}
	
	// Grab the last local throws of the requested level if they are successful
	// and return a competition entry feeded it.
	public OurWebScore PickAloneCompetition (JavelinLevel level) {
		List<ThrowRecord> throwList = new List<ThrowRecord>();
		for (int i = 0; i < Dir.gm.ThrowRecords.Count; i++) {
			// Walks from newest to oldest.
			ThrowRecord throwz = Dir.gm.ThrowRecords[Dir.gm.ThrowRecords.Count - 1 - i];
			if (throwz.levelId != level.levelId)
				continue;
			if (throwz.resultDistance <= 0)
				continue;
			// Keeps only throws by the same thrower as the newest one that matched.
			if (throwList.Count == 0 || throwz.throwerId == throwList[0].throwerId)
				throwList.Add(throwz);
			if (throwList.Count == 3)
				break;
		}

		// Did we find 3 successful, same user throws for the requested level?
		// If not, return null, so we can look at other options.
		if (throwList.Count < 3)
			return null;

		// We found our lucky throws, so neatly pack'em in a fine competition entry.
		OurWebScore throws = MakeCompetitionEntry(throwList);
		if (throws == null)
			return null;
		// Random id of 5–14 characters so the entry is not matched to our own EntryId.
		throws.playerId = Strings.RandomAlphaNum(UnityEngine.Random.Range(5, 15));
		throws.playerName = "Self " + throws.playerId;
		return throws;
	}
	
	// Given a competition entry, setup all bits and pieces that take part in a competition.
	public void SetupCompetition(OurWebScore cEntry) {
		// Reset first, so a failure leaves no half-built state from a previous match.
		Reset();

		try {
			List<object> throwList = cEntry.PubDataGetList<object>("ct");
			CompetitorsThrows = new List<CompetitionThrowRecord>();
			int cnt = 0;
			foreach (object dictObj in throwList) {
				// Extra recorded throws are ignored. Too few are caught later by StartGame.
				if (cnt >= throwsPerPlayer)
					break;
				Dictionary<string, object> dic = (Dictionary<string, object>) dictObj;
				CompetitionThrowRecord record = UnpackCompetitionThrowRecord(dic);
				CompetitorsThrows.Add(record);
				cnt ++;
			}
			
			CompetitorsEntry = cEntry;
			
			OurPlayerAccount secondPlayer = Dir.am.GetNewPlayer();
			secondPlayer.PublicId = cEntry.playerId;
			secondPlayer.PublicName = cEntry.playerName;
			secondPlayer.CountryCode = cEntry.CountryCode;
			secondPlayer.SetSuperSkillBonus(Dir.gm.Now, GetSuperSkill(cEntry), true);
			string throwerId = secondPlayer.ThrowerId (GetThrowerSpec(cEntry));
			if (!secondPlayer.OwnsThrower(throwerId))
				secondPlayer.AddOwnedThrower(Dir.gm.GetThrower(throwerId));
			secondPlayer.ActiveThrowerId = throwerId;
			List<string> equipmentList = GetEnabledEquipment(cEntry);
			foreach (string equipmentId in equipmentList) {
				JavelinEquipment equipment = Dir.gm.GetEquipment(equipmentId);
				if (equipment == null)
					continue;
				secondPlayer.AddOwnedEquipment(equipment);
				if (equipment.equipmentType != EquipmentType.Consumable)
					secondPlayer.EnableNonConsumable(equipment);
			}
			
			Players = new List<OurPlayerAccount>();
			Players.Add(Dir.acco);
			Players.Add(secondPlayer);
			// Random order decides who throws first.
			Players.Shuffle();
			
			Throws = new List<ThrowRecord>();
			// Set after all setup succeeds, so menus never see Ongoing with partial data.
			State = CompetitionState.Ongoing; // put this last so the menu show something correct.
			
			// The used opponent entry is dropped from both lists so it is not picked again.
			RemoveAvailableCompetition(cEntry);
			GameAnalytics.NewDesignEvent("Competition:Start");
		} catch (Exception e) {
			// Any bad or missing field lands here and leaves State None, so no competition starts.
			SLog.e("CompetitionGameController::SetupCompetition - setting up competition with " +
					cEntry + " caused an exception: " + e.Message + " " + e.StackTrace);
			CompetitorsThrows = null;
			CompetitorsEntry = null;
			Throws = null;
			State = CompetitionState.None;
			GameAnalytics.NewDesignEvent("Competition:StartException:" + e.Message);
		}
	}
	
	public void RemoveAvailableCompetition(OurWebScore competitorsEntry) {
		bool foundIt = false;
		string levelId = Dir.hsm.GetLevelIdFromCompScoreType(competitorsEntry.scoreType);
		if (levelId == null) {
			SLog.e("CompetitionGameController::RemoveAvailableCompetition - could not resolve level id for " +
					competitorsEntry + "! No-op.");
			return;
		}
			
		// Removes from both lists and marks each changed list for saving.
		if (Dir.hsm.GetLeagueCompetitionList(levelId) != null &&
				Dir.hsm.GetLeagueCompetitionList(levelId).RemoveEntry(competitorsEntry)) {
			Dir.hsm.GetLeagueCompetitionList(levelId).NeedsSave = true;
			foundIt = true;
		}
		if (Dir.hsm.GetGenericCompetitionList(levelId) != null &&
				Dir.hsm.GetGenericCompetitionList(levelId).RemoveEntry(competitorsEntry)) {
			Dir.hsm.GetGenericCompetitionList(levelId).NeedsSave = true;
			foundIt = true;
		}
		if (!foundIt)
			SLog.e("CompetitionGameController::RemoveAvailableCompetition - entry " +
				competitorsEntry + " apparently not found from either competition list.");
	}
	
	// Intended (call only) from menus where we are generating hiscore cards for competitor's throws.
	public int CompetitorsTurnNumber {
		get {
			if (!IsCompetitorsTurn) {
				SLog.e("CompetitionGameController::CompetitorsTurnNumber - called while it is not competitor's turn (" +
						TurnNumber + "). Returning -1");
				return -1;
			}
			
			// Turns alternate, so turn / 2 is the throw index. Turn 5 gives competitor throw 2.
			return TurnNumber / 2;
		}
	}
	
	/*--------------------------THROWS FLOW METHODS BELOW--------------------------*/
	
	// this method handles the score coming from the player or competitor,
	// updates the net value of superskill and session totals.
	public override bool HandleFinalScore() {
		bool newSuperSkillLevel = false;
		
		if (State != CompetitionState.Ongoing) {
			SLog.e("CompetitionGameController::HandleFinalScore - tried to handle competition score while State=" +
					State + ". No-op.");
			return false;
		}
		
		// Only our own scores feed SessionTotalScore and the superskill bonus.
		if (!IsCompetitorsTurn) {
			// adds up our session totals so we can calculate our final competition bonus.
			SessionTotalScore += Dir.rules.FinalScore;
		}
		// record the throw in our list so we can save and calculate the winner later.
		Throws.Add(Dir.gm.CurrentThrowRecord);
		
		// record the active player's score in the current competition top list.
		Dictionary<string, object> pubData = new Dictionary<string, object> {
			{ "cc", ActivePlayer.CountryCode },
		};
		// Adds every throw of both players. The winner is the top entry of this list.
		Dir.hsm.CurrentCompetitionTop.Add(ActivePlayer.PublicId, ActivePlayer.PublicName,
									Dir.hsm.CurrentCompetitionTop.listName, Dir.rules.FinalScore, null, pubData);
		
		// if was our final throw, trigger a superskill bonus update.
		if (ThrowsLeft <= 0) {
			State = CompetitionState.Finished;
			if (SessionSuperSkillBonus > 0) {
				Dir.acco.AddSuperSkillBonus(Dir.gm.Now, SessionSuperSkillBonus);
				newSuperSkillLevel = true;
			}
		}
			
		// handles the situation where fastforward cannot really
		// fast-forward us to the single throw menu.
		if (ThrowsLeft <= 0 || !Dir.gm.FastForward || Dir.hsm.TargetsProgressed) {
			Dir.mm.ShowThrowResultMenu();
		} else {
			ContinueGameFlow(null);
		}
		
		return newSuperSkillLevel;
	}

	public override void ContinueGameFlow(MenuController menu) {
		// Achievements show only on our own turns.
		if (Dir.achm.HasNewAchievements && !Dir.cgc.IsCompetitorsTurn) {
			Dir.mm.ShowAchievementsMenu();
		} else if (Dir.gm.ShouldAskRating()) {
			Dir.mm.ShowAskRatingMenu();
		} else if (State == CompetitionState.Finished) {
			if (!resultShown) {
				Dir.mm.ShowCompetitionResultMenu();
			} else {
				if (Dir.gm.ShouldShowInterstitial() && Dir.adm.InterstitialAvailable)
					Dir.adm.ShowInterstitial();
				// League standings show once per match, and never for players with league 0.
				if (Dir.acco.RankingLeague == 0 || rankingsShown)
					Dir.gm.ShowStartMenu();
				else {
					rankingsShown = true;
					Dir.mm.ShowLeagueStandingsMenu(LeagueStandingsMenuController.CurrentMode == LeagueStandingsMenuController.Mode.Daily ?
						LeagueStandingsMenuController.Mode.Daily : LeagueStandingsMenuController.Mode.Weekly);
				}
			}
		} else if (State == CompetitionState.Closed) {
			Dir.gm.ShowStartMenu();
		} else {
			// Returning from these pre-throw menus must not advance the turn, or the first throw
			// would be skipped.
			if (menu != null && (menu == Dir.mm.incentiveEquipmentMenu || menu == Dir.mm.superSkillInfoMenu))
			{ }	// do nothing, player sees only 'on' equipments before the first throw.
			else
				PrivTurnNumber ++;
			Dir.gm.SetThrow(true);
		}
	}

	public override string ToString() {
		return "[CompetitionManager State=" + State +
			" TurnNumber=" + TurnNumber +
			" ThrowsLeft=" + ThrowsLeft +
			" IsCompetitorsTurn=" + IsCompetitorsTurn +
			(CompetitorsThrows == null ? String.Empty : "CompetitorsThrows=" + Strings.Dump(CompetitorsThrows)) +
			(Throws == null ? String.Empty : "Throws=" + Strings.Dump(Throws)) +
			(CompetitorsEntry == null ? String.Empty : "CompetitorsEntry=" + Strings.Dump(CompetitorsEntry)) +
			(CompetitorsThrows == null ? String.Empty : "CompetitorsThrows=" + Strings.Dump(CompetitorsThrows)) +
			"]";
	}
}
