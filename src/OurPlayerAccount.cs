/*
 * Keeps a player's game account on top of WebAccount: coins, ranking league, purchases,
 * achievements, owned equipment with purchase times, owned throwers with per-thrower skills and
 * flags, and day-keyed super-skill values, all held as keys in the inherited pubData and privData
 * dictionaries. Coins, ranking league, purchase value and each super-skill key also have an
 * AntiXiit shadow copy. Each checked read compares the stored value with its shadow and, on a
 * mismatch, calls AddXiit and resets the value. After any load (constructors, SetState,
 * CombineServerState), OnDeserialized rebuilds the shadows from the loaded data before anything
 * checks them. CombineServerState merges local and server accounts by diffing each against a
 * common baseline with GetProgress and replaying both diffs with AddProgress.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ElriNex;

public class OurPlayerAccount : WebAccount {

	/// <summary>
	/// Excluded from serialization; only CopyLocalState carries it over to another instance.
	/// </summary>
	[NonSerialized]
	public int sessionThrows;

	/// <summary>
	/// Nullable, so an unset position can be told apart from (0,0); all three positions are copied
	/// by CopyLocalState.
	/// </summary>
	public Vector2? preferredThrowButtonPos;
	public Vector2? preferredLeftFootButtonPos;
	public Vector2? preferredRightFootButtonPos;

	/// <summary>
	/// Recent positive online final scores, filled by OnFinalScore and capped at 20 entries;
	/// serialized through FullSerializer even though the field is private.
	/// </summary>
	[FullSerializer.fsProperty]Queue<float> lateOnlineResults;

    /// <summary>
    /// Number of days kept as separate dated super-skill keys; older values are folded into the
    /// 'old' keys. Xiits uses the same window when it looks back.
    /// </summary>
    public const int superSkillDetailDays = 7;

	/// <summary>
	/// Not serialized and not copied by CopyLocalState, so a copied or loaded account starts at 0.
	/// </summary>
	[NonSerialized]
	public float LastIncentiveOfferTime;

	/// <summary>
	/// Backing value for LastIncentiveFlipSSB and the moment it was set; the getter compares only
	/// the date part.
	/// </summary>
	float _lifSSB;
	DateTime _lifDate;
	
	/// <summary>
	/// Not serialized and not copied by CopyLocalState, so a copied or loaded account starts at 0.
	/// </summary>
	[NonSerialized]
	public float LastCompetitionOfferTime;
	
	float _lcfSSB;
	DateTime _lcfDate;

	/// <summary>
	/// In-memory shadow copies of the ssd-, ssb- and ssf- keys in pubData, checked by
	/// GetSafeSuperSkill. AcceptSuperSkills rebuilds them from pubData. A key present in pubData
	/// but missing here reads as 0 and is deleted.
	/// </summary>
	Dictionary<string, AntiXiitFloat> safeSSVs = new Dictionary<string, AntiXiitFloat>();

	public Dictionary<string, DateTime?> NewestFetchedLCompTimes = new Dictionary<string, DateTime?>();
	public Dictionary<string, DateTime?> NewestFetchedGCompTimes = new Dictionary<string, DateTime?>();

    /// <summary>
    /// A new account must own the first available thrower before InitLocalState runs, because the
    /// ActiveThrowerId setter ignores ids that are not owned. Setting PurchaseValue and Coins to 0
    /// also seeds their safe shadows.
    /// </summary>
    public OurPlayerAccount() {
        AddOwnedThrower(Dir.gm.availableThrowers[0]);
        InitLocalState();
        PurchaseValue = 0;
        Coins = 0;
    }
	/// <summary>
	/// Takes over the account data through base(o), copies the fields kept outside pub/priv data by
	/// hand, then runs OnDeserialized so the new instance has its own matching shadows.
	/// </summary>
	public OurPlayerAccount(OurPlayerAccount o): base(o) {
		CopyLocalState (o);
		OnDeserialized ();
    }
    /// <summary>
    /// Wraps a plain account, such as the server state in CombineServerState. OnDeserialized makes
    /// its super-skill keys and its coin, league and purchase values readable without tripping the
    /// shadow checks.
    /// </summary>
    public OurPlayerAccount(WebAccount wa) : base(wa) {
        InitLocalState();
        OnDeserialized();
    }
	/// <summary>
	/// Same as the WebAccount constructor, for a WebAccountCore such as lastSyncState.
	/// </summary>
	public OurPlayerAccount(WebAccountCore ac): base(ac) {
		InitLocalState ();
		OnDeserialized ();
	}

	public string LanguageCode { get; set; }
	public int InformedRankingLeague { get; set; }

	/// <summary>
	/// The value only counts for the current day. Reading it on a later date (by Dir.gm.Now) writes
	/// 0 through the setter, which also stamps today's date, so the reset happens once per day.
	/// </summary>
	public float LastIncentiveFlipSSB {
		// The number of Season SSB conceded from the flip during the day.
		// If player manages to triple her SSB during the day, all profits
		// will be given back.
		get {
			if (_lifDate.Date == Dir.gm.Now.Date) {
				return _lifSSB;
			}
			else {
				LastIncentiveFlipSSB = 0;
				return 0;
			}
		}
		set {
			_lifSSB = value;
			_lifDate = Dir.gm.Now;
		}
	}

	/// <summary>
	/// Same day-scoped pattern as LastIncentiveFlipSSB, with its own backing fields.
	/// </summary>
	public float LastCompetitionFlipSSB {
		// The number of Season SSB conceded from the flip during the day.
		// If player manages to 2x her competition score during the day, all profits
		// will be given back.
		get {
			if (_lcfDate.Date == Dir.gm.Now.Date) {
				return _lcfSSB;
			}
			else {
				LastCompetitionFlipSSB = 0;
				return 0;
			}
		}
		set {
			_lcfSSB = value;
			_lcfDate = Dir.gm.Now;
		}
	}
	
	/// <summary>
	/// Sums GetTotalSuperSkill over eight calendar days, today back to seven days ago. With
	/// gatherOld, the seventh-day query resolves to the 'old' keys, so the total is the seven dated
	/// days plus the old bucket. Days whose total is zero or negative are skipped.
	/// MaintainSuperSkills runs first (throttled) so aged keys are folded into 'old' before
	/// reading.
	/// </summary>
	public float SuperSkill {
		get {
			MaintainSuperSkills ();
			float s = 0;
			DateTime me = Dir.gm.Now.Date;
			DateTime cal = Dir.gm.Now.Date;
			for (int dayss = 0; dayss <= superSkillDetailDays; dayss++) {
				float dayDistance = GetTotalSuperSkill (cal, me);
				if (dayDistance > 0)
					s += dayDistance;
				cal = cal.AddDays (-1);
			}
			return s;
		}
	}

	/// <summary>
	/// One day's score is the day's distances over all levels plus the day's bonus, times the day's
	/// factor. Example: distances 40 and 60, bonus 10 and factor 1.5 give (100+10)*1.5 = 165. For
	/// an aged day the factor is 1, because GetSuperSkillFactorKey returns null for it.
	/// </summary>
	public float GetTotalSuperSkill(DateTime day, DateTime calcStart) {
		float dst = 0;

		foreach (JavelinLevel level in Dir.gm.levels) {
			dst += GetSuperSkillDistance (level, day, calcStart, true);
		}

		float bonus = GetSuperSkillBonus(day, calcStart, true);
		float factor = GetSuperSkillFactor(day, calcStart, true);

		float dayDistance = (dst + bonus) * factor;

		return dayDistance;
	}

    /// <summary>
    /// Each is true only when the stored id is set, the matching Dir manager exists, and its UserId
    /// equals that id.
    /// </summary>
    public bool LoggedInFB { get { return !string.IsNullOrEmpty(fbId) && Dir.fbm != null && Dir.fbm.UserId == fbId; } }
    public bool LoggedInGC { get { return !string.IsNullOrEmpty(gcId) && Dir.gcm != null && Dir.gcm.UserId == gcId; } }
    public bool LoggedInGPG { get { return !string.IsNullOrEmpty(gpgId) && Dir.gpgm != null && Dir.gpgm.UserId == gpgId; } }
    public bool CanInviteFriends { get { return LoggedInFB; } }

    /// <summary>
    /// Lists are only enabled when the public name passes Dir.gm.IsValidPublicName.
    /// </summary>
    public bool ListsEnabled {
        get {
            return Dir.gm.IsValidPublicName(PublicName);
        }
     }
	/// <summary>
	/// Stored in public data under 'country'.
	/// </summary>
	public string CountryCode {
		get {
			return (string) this.PubDataGetString ("country");
		}
		set {
			PubDataSet ("country", value);
		}
	}

	/// <summary>
	/// Only clients subscribe OnFinalScore; each call adds one more subscription.
	/// </summary>
	public void RegisterCallbacks() {
		if (Dir.gm.IsClient) {
			Dir.rules.FinalScoreCallbacks += OnFinalScore;
		}
    }

    /// <summary>
    /// True when any enabled equipment entry has grandStandAccessLevelId equal to levelId; a null
    /// enabled list gives false.
    /// </summary>
    public bool GrandStandEnabled(string levelId) {
        List<string> enabledEquipment = EnabledEquipment;
        for (int i = 0; enabledEquipment != null && i < enabledEquipment.Count; i++) {
            JavelinEquipment eq = Dir.gm.GetEquipment(enabledEquipment[i]);
            if (eq.grandStandAccessLevelId == levelId)
                return true;
        }
        return false;
    }

    public bool IsGrandStandEnabled {
        get {
            return GrandStandEnabled(Dir.lev.levelId);
        }
    }

    /// <summary>
    /// Reads 0 when the key is absent. The setter also updates the safe shadow, so writing through
    /// Coins keeps both in step, while a 'coins' value changed any other way shows up as a mismatch
    /// in SafeCoins.
    /// </summary>
    public int Coins { 
		get {
			int? c = this.PubDataGetInt ("coins");
			return c == null ? 0 : c.Value;
		}
		set {
			PubDataSet("coins", value);
			SafeCoins = value;
		}
	}

	[FullSerializer.fsProperty] AntiXiitInt safeCoins;
	/// <summary>
	/// Checked read of Coins. A null shadow, a shadow that differs from Coins, or a ReadValue that
	/// throws XiitException each record an AddXiit entry and set Coins to 0. Through the Coins
	/// setter, that also rewrites the shadow. After a null shadow, this reset is what lets the
	/// following ReadValue run on a non-null value.
	/// </summary>
	public int SafeCoins {
		get {
			if (safeCoins == null) {
				AddXiit("OurPlayerAccount's coins safe value " + safeCoins + " set to null.");
				Coins = 0;
			}
			try {
				if (Coins != safeCoins.ReadValue()) {
					AddXiit("OurPlayerAccount's coins value " + Coins + " or safe value " + safeCoins + " modified.");
					Coins = 0;
				}
			}
			catch (XiitException) {
				AddXiit("OurPlayerAccount's coins safe value modified, Coins value " + Coins + ".");
				Coins = 0;
			}
			return Coins;
		}
		set {
			safeCoins = value;
		}
	}

	/// <summary>
	/// Same pattern as Coins, under key 'rl'.
	/// </summary>
	public int RankingLeague {
		get {
			int? rl = this.PubDataGetInt ("rl");
			return rl == null ? 0 : rl.Value;
		}
		set {
			PubDataSet ("rl", value);
			SafeRankingLeague = value;
		}
	}

	[FullSerializer.fsProperty] AntiXiitInt _safeRankingLeague;
	/// <summary>
	/// Checked read with the same rules as SafeCoins; any failure resets the league to 0.
	/// </summary>
	public int SafeRankingLeague {
		get {
			if (_safeRankingLeague == null) {
				AddXiit("OurPlayerAccount's ranking league safe value " + _safeRankingLeague + " set to null.");
				RankingLeague = 0;
			}
			try {
				if (RankingLeague != _safeRankingLeague.ReadValue()) {
					AddXiit("OurPlayerAccount's ranking league value " + RankingLeague + " or safe value " + _safeRankingLeague + " modified.");
					RankingLeague = 0;
				}
			}
			catch (XiitException) {
				AddXiit("OurPlayerAccount's ranking league safe value modified, ranking league value " + RankingLeague + ".");
				RankingLeague = 0;
			}
			return RankingLeague;
		}
		set {
			_safeRankingLeague = value;
		}
	}

	/// <summary>
	/// True when any enabled equipment entry has forceZen, stopping at the first one. BunnyForced
	/// and RageForced do the same scan with their own flag.
	/// </summary>
	public bool ZenForced {
		get {
			List<string> es = EnabledEquipment;
			bool ret = false;
			for (int i = 0; i < es.Count; i++) {
				JavelinEquipment eq = Dir.gm.GetEquipment(es[i]);
				if (eq.forceZen) {
					ret = true;
					break;
				}
			}
			return ret;
		}
	}
	public bool BunnyForced {
		get {
			List<string> es = EnabledEquipment;
			bool ret = false;
			for (int i = 0; i < es.Count; i++) {
				JavelinEquipment eq = Dir.gm.GetEquipment(es[i]);
				if (eq.forceBunny) {
					ret = true;
					break;
				}
			}
			return ret;
		}
	} 
	public bool RageForced {
		get {
			List<string> es = EnabledEquipment;
			bool ret = false;
			for (int i = 0; i < es.Count; i++) {
				JavelinEquipment eq = Dir.gm.GetEquipment(es[i]);
				if (eq.forceRage) {
					ret = true;
					break;
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// Sum of earningAddFactor over enabled equipment, starting from 0. A consumable counts once
	/// per active purchase, because EnabledEquipment lists it that many times. Example: two active
	/// purchases of an item with 0.1 give 0.2.
	/// </summary>
	public float ExtraEarnFactor {
		get {
			float extra = 0;
			List<string> es = EnabledEquipment;
			for (int i = 0; i < es.Count; i++) {
				JavelinEquipment eq = Dir.gm.GetEquipment(es[i]);
				extra += eq.earningAddFactor;
			}
			return extra;
		}
	}

	/// <summary>
	/// Product ids under 'purs'. Every write recomputes PurchaseValue, which updates its shadow as
	/// well; a null or empty list deletes the key and gives value 0.
	/// </summary>
	List<string> Purchases {
		get { return this.PubDataGetList<string>("purs"); }
		set { 
			if (value == null || value.Count == 0) {
				PubDataDel("purs");
				PurchaseValue = 0;
			}
			this.PubDataSetList<string>("purs", value);
			PurchaseValue = CalculatePurchaseValue(value);
		}
	}

	/// <summary>
	/// Achievement ids under 'achs'; a null or empty list deletes the key. Callers build a new list
	/// and assign it rather than editing the returned one.
	/// </summary>
	public List<string> Achievements {
		get { return this.PubDataGetList<string>("achs"); }
		set {
			if (value == null || value.Count == 0) {
				PubDataDel("achs");
			}
			this.PubDataSetList<string>("achs", value);
		}
	}

    public bool HasAchievement(string achievementId) {
        return Collections.Contains(Achievements, achievementId);
    }
    /// <summary>
    /// Builds a new list and assigns it, so the list returned by the getter is never changed in
    /// place. Duplicates are not filtered here; AddProgress checks HasAchievement first.
    /// </summary>
    public void AddAchievement(string achievementId) {
		if (Achievements == null) {
			Achievements = new List<string>{ achievementId };
		} else {
			List<string> currentAchievements = new List<string>(Achievements);
			currentAchievements.Add(achievementId);
			Achievements = currentAchievements;
        }
    }

    /// <summary>
    /// Same copy-and-assign pattern; the assignment recomputes PurchaseValue. Duplicate product ids
    /// are kept.
    /// </summary>
    public void AddPurchase(string productId) {
		if (Purchases == null) {
			Purchases = new List<string>{ productId };
		} else {
			List<string> currentPurchases = new List<string>(Purchases);
			currentPurchases.Add(productId);
			Purchases = currentPurchases;
        }
    }

    /// <summary>
    /// Appends every purchase of srcAcco, keeping duplicates; does nothing when srcAcco has none.
    /// </summary>
    public void AddPurchases(OurPlayerAccount srcAcco) {
		if (srcAcco.Purchases == null || srcAcco.Purchases.Count == 0)
			return;
		if (Purchases == null) {
			Purchases = new List<string>(srcAcco.Purchases);
		} else {
			List<string> currentPurchases = new List<string>(Purchases);
			currentPurchases.AddRange(srcAcco.Purchases);
			Purchases = currentPurchases;
		}
    }

	/// <summary>
	/// Checksum of the purchase list, compared by HasPurchases with the shadowed PurchaseValue.
	/// Each entry is weighted by its position and by Dir.iap.GetCoins, so both order and content
	/// matter. Example with products worth c0 and c1 coins: base 736 + 117*2 = 970; i=0 gives
	/// (0+7)*3 + 0 = 21 per coin; i=1 is odd, so 24 per coin. Total 970 + 21*c0 + 24*c1. Null or
	/// empty gives 0.
	/// </summary>
	private int CalculatePurchaseValue(List<string> purchases) {
		if (purchases == null || purchases.Count == 0) {
			return 0;
		}
		int pv = 736 + 117 * purchases.Count;
		for (int i = 0; i < purchases.Count; i++) {
			int add = (i + 7) * 3;
			if (i % 2 == 0)
				add += i * 11;
			pv += add * Dir.iap.GetCoins (purchases[i]);
		}
		return pv;
	}

	/// <summary>
	/// Stored under 'pv'; the setter keeps SafePurchaseValue in step.
	/// </summary>
	private int PurchaseValue {
		get { 
			int? pv = this.PubDataGetInt ("pv");
			return pv == null ? 0 : pv.Value;
		}
		set {
			PubDataSetInt ("pv", value);
			SafePurchaseValue = value;
		}
	}

	/// <summary>
	/// Selects the first available thrower; the account must already own it, or the setter ignores
	/// the value.
	/// </summary>
	public void InitLocalState() {
		ActiveThrowerId = Dir.gm.availableThrowers [0].throwerId;
	}

	/// <summary>
	/// Copies fields that live outside pub/priv data so the copy constructor keeps them.
	/// ActiveThrowerId only takes o's thrower if this account owns it.
	/// </summary>
	public void CopyLocalState(OurPlayerAccount o) {
		sessionThrows = o.sessionThrows;
		ActiveThrowerId = o.ActiveThrowerId;
		preferredThrowButtonPos = o.preferredThrowButtonPos;
		preferredLeftFootButtonPos = o.preferredLeftFootButtonPos;
		preferredRightFootButtonPos = o.preferredRightFootButtonPos;
		LanguageCode = o.LanguageCode;
		InformedRankingLeague = o.InformedRankingLeague;
		NotifiedABPoints = o.NotifiedABPoints;
	}

	[FullSerializer.fsProperty] AntiXiitInt _safePurchaseValue;
	/// <summary>
	/// Checked read like SafeCoins, but a failure clears Purchases. The Purchases setter then sets
	/// PurchaseValue to 0, which rewrites this shadow.
	/// </summary>
	private int SafePurchaseValue {
		get {
			if (_safePurchaseValue == null) {
				AddXiit("OurPlayerAccount's purchase safe value set to null.");
				Purchases = null;
			}
			try {
				if (PurchaseValue != _safePurchaseValue.ReadValue()) {
					AddXiit("OurPlayerAccount's purchase value " + PurchaseValue + 
			          " does not match safe value " + _safePurchaseValue + ".");
					Purchases = null;
				}
			}
			catch (XiitException) {
				AddXiit("OurPlayerAccount's purchase safe value modified, purchase value " + PurchaseValue + ".");
				Purchases = null;
			}
			return PurchaseValue;
		}
		set {
			_safePurchaseValue = value;
		}
	}

	/// <summary>
	/// True only for a non-empty list whose recomputed checksum equals the checked PurchaseValue. A
	/// mismatch records an AddXiit entry and clears the list.
	/// </summary>
	public bool HasPurchases {
		get {
			if (Purchases == null || Purchases.Count == 0) {
				return false;
			}
			else if (SafePurchaseValue == CalculatePurchaseValue(Purchases)) {
				return true;
			}
			else { 
				AddXiit("OurPlayerAccount's list of purchases (" + 
			        Strings.Join(",", Purchases) + ") modified.");
				Purchases = null;
				return false;
			}
		}
	}

    /// <summary>
    /// Maps an equipment id to a list of UTC purchase-time strings, one per purchase. Reading it
    /// first prunes expired consumable purchases through RefreshOwnedEquipment, at most once per
    /// second.
    /// </summary>
    public Dictionary<string, List<object>> OwnedEquipment {
        get {
			RefreshOwnedEquipment();
            var strings = this.PubDataGetDict<List<object>>("OE");
            return strings;
        }
        private set {
			this.PubDataSetDict<List<object>>("OE", value);
        }
    }

	/// <summary>
	/// Kept in private data rather than public data; reads 0 when absent.
	/// </summary>
	public int ABPoints {
		get {
			int? ret = this.PrivDataGetInt ("ABPoints");
			return ret == null ? 0 : ret.Value;
		}
		set {
			this.PrivDataSetInt ("ABPoints", value);
		}
	}

	/// <summary>
	/// Local only, not stored in account data; CopyLocalState carries it over.
	/// </summary>
	public int NotifiedABPoints {
		get;
		set;
	}

	/// <summary>
	/// Ids of enabled non-consumables; EnableNonConsumable keeps at most one per equipmentType.
	/// </summary>
	private List<string> EnabledNonConsumables {
		get {
			List<string> enc = this.PubDataGetList<string>("ENC");
			return enc; 
		}
		set {
			if (value == null || value.Count == 0) {
				PubDataDel("ENC");
			}
			this.PubDataSetList<string>("ENC", value);
		}
	}

	/// <summary>
	/// Stored in private data; AddAbuseReport copies the current list before adding to it.
	/// </summary>
	private List<Dictionary<string, object>> AbuseReports {
		get {
			List<Dictionary<string, object>> ret = this.PrivDataGetList<Dictionary<string, object>>("AbuseReports");
			return ret;
		}
		set {
			if (value == null || value.Count == 0) {
				PrivDataDel("AbuseReports");
			}
			this.PrivDataSetList<Dictionary<string, object>>("AbuseReports", value);
		}
	}
	
	/// <summary>
	/// Appends a report to a copy of the existing list and writes the copy back. The report holds
	/// the reported sender and text, an optional comment, and each context message flattened as
	/// type, sender and text joined by ';'. Example: type T, sender S and text M become 'T;S;M'.
	/// </summary>
	public void AddAbuseReport(ConsoleMessage reportedMessage, List<ConsoleMessage> context, string comment) {
		List<Dictionary<string, object>> reports = new List<Dictionary<string, object>> ();
		if (AbuseReports != null) {
			reports.AddRange (AbuseReports);
		}
		
		Dictionary<string, object> oneReport = new Dictionary<string, object> ();
		
		oneReport ["account_id"] = reportedMessage.sender;
		oneReport ["message"] = reportedMessage.message;
		if (!string.IsNullOrEmpty (comment)) {
			oneReport ["comment"] = comment;
		}
		if (context != null && context.Count > 0) {
			List<string> parseableContext = new List<string> ();
			for (int i = 0; i < context.Count; i++) {
				ConsoleMessage msg = context [i];
				parseableContext.Add (msg.msgType + ";" + msg.sender + ";" + msg.message);
			}
			oneReport ["context"] = parseableContext;
		}
		reports.Add (oneReport);
		AbuseReports = reports;
	}

	/// <summary>
	/// Decides whether a sync is needed by diffing against lastSyncState. Credential changes, or no
	/// sync yet, always count. A coins difference under 100 is dropped from the diff, so small
	/// spending alone does not trigger a sync. Example: 1050 locally against 1000 on the server is
	/// ignored; 1100 against 1000 is not.
	/// </summary>
	public override bool HasChangesToServer ()
	{
		if (HasCredentialChanges () || lastSyncState == null) {
			return true;
		}
		WebAccountCoreChanges changes = lastSyncState.ChangesTo (this);
		if (changes == null)
			return false;
		// Ignore minor coin spending.
		if (changes.pubData != null && changes.pubData.ContainsKey ("coins")) {
			// Since the coin value is serialized/deserialized, it's now a float. It must be truncated here.
			float myCoins = pubData.GetFloat("coins").HasValue ? pubData.GetFloat ("coins").Value : 0;
			float serverCoins = lastSyncState.pubData.GetFloat("coins").HasValue ? lastSyncState.pubData.GetFloat ("coins").Value : 0;
			if (Mathf.Abs(myCoins - serverCoins) < 100) {
				changes.pubData.Remove ("coins");
			}
		}
		return !changes.IsEmpty ();
	}

	/// <summary>
	/// Turns on a non-consumable, replacing any enabled item of the same equipmentType, then
	/// recomputes today's super-skill factor. Consumables are refused with an error log.
	/// </summary>
	public void EnableNonConsumable(JavelinEquipment nc) {
		if (nc.equipmentType == EquipmentType.Consumable) {
			SLog.e ("OurPlayerAccount::EnableNonConsumable - a consumable " + nc + " was given as parameter!!! No-op.");
			return;
		}
		List<string> ens = EnabledNonConsumables;
		List<string> newEnc = new List<string> ();
		for (int i = 0; ens != null && i < ens.Count; i++) {
			JavelinEquipment eq = Dir.gm.GetEquipment(ens[i]);
			if (eq.equipmentType != nc.equipmentType)
				newEnc.Add(ens[i]);
		}
		newEnc.Add(nc.equipmentId);
		EnabledNonConsumables = newEnc;
		RefreshSuperSkillFactor();
	}

    /// <summary>
    /// Validity ends at the last tick of the day before the purchase date plus lastsDays. Example:
    /// bought at noon on day D with lastsDays 3 gives midnight of D+3 minus one tick, the end of
    /// D+2, so the purchase day counts as day one.
    /// </summary>
    DateTime EquipmentValidityEnd(DateTime purchaseTime, int lastsDays) {
        DateTime vTill = purchaseTime.AddDays(lastsDays).Date.AddTicks(-1);
        return vTill;
    }

    /// <summary>
    /// End of validity, based on the earliest parseable purchase time of that equipment. Returns
    /// null when the item is not owned, when lastsDays is not positive, or when no time parses;
    /// unparseable entries are logged and skipped.
    /// </summary>
    public DateTime? EquipmentValidTo(JavelinEquipment equipment) {
        var eqs = OwnedEquipment;
        if (!eqs.ContainsKey(equipment.equipmentId) || equipment.lastsDays <= 0) {
            return null;
        }
		DateTime? first = null;
		for (int i = 0; i < eqs[equipment.equipmentId].Count; i++) {
			DateTime? bought = Times.ParseUTCDateTime ((string) eqs [equipment.equipmentId][i]);
			if (bought == null) {
				SLog.e("OurPlayerAccount::EquipmentValidTo - could not parse " + 
				       i + ". purchase time " + eqs[equipment.equipmentId][i] + " for " + equipment +
				       " from " + Strings.Join(",", eqs[equipment.equipmentId]) + ".");
				continue;
			}
			if (first == null || (bought != null && first != null && bought.Value < first.Value)) {
				first = bought;
			}
		}
		if (first == null) {
			SLog.e("OurPlayerAccount::EquipmentValidTo - could not determine first purchase time for " + 
			       equipment + "!");
			return null;
		}
        return EquipmentValidityEnd(first.Value, equipment.lastsDays);
    }

    /// <summary>
    /// Records a purchase by appending Dir.gm.Now as a UTC string, applies any immediate
    /// super-skill bonus to today, and refreshes the factor. Without server time, a timed item is
    /// still added and only logged. Always returns true.
    /// </summary>
    public bool AddOwnedEquipment(JavelinEquipment equipment) {
		if (!Dir.gm.ServerTime.HasValue && equipment.lastsDays > 0) {
			SLog.e ("OurPlayerAccount::AddOwnedEquipment - Safe Server Time not available. Adding " + equipment +
			        " with local time while it is set to last " + equipment.lastsDays + " days!!!");
		}
		var eqs = OwnedEquipment;
		if (eqs == null)
			eqs = new Dictionary<string, List<object>>();
		if (!eqs.ContainsKey(equipment.equipmentId))
			eqs[equipment.equipmentId] = new List<object>();
		eqs[equipment.equipmentId].Add(Times.FormatUTCDateTime(Dir.gm.Now));
        OwnedEquipment = eqs;
		if (equipment.immediateSuperSkillAdd > 0) {
			AddSuperSkillBonus(Dir.gm.Now, equipment.immediateSuperSkillAdd);
		}
        RefreshSuperSkillFactor();
        return true;
    }

    /// <summary>
    /// True when some owned item of the same type costs more coins; consumables always give false.
    /// </summary>
    public bool HasBetterEquipment(JavelinEquipment eq) {
        if (eq.equipmentType == EquipmentType.Consumable)
            return false;
        var eqs = OwnedEquipment;
        foreach (string otherEqId in eqs.Keys) {
            var otherEq = Dir.gm.GetEquipment(otherEqId);
            if (otherEq.equipmentType == eq.equipmentType && otherEq.costCoins > eq.costCoins) {
                return true;
            }
        } 
        return false;
    }

    /// <summary>
    /// Non-consumables come from ENC. Consumables come from OwnedEquipment, one entry per purchase
    /// that is still active: always when activeSeconds is 0, otherwise while fewer than
    /// activeSeconds have passed since purchase by Dir.gm.Now. The same id can therefore appear
    /// several times. Null when nothing is owned.
    /// </summary>
    public List<string> EnabledEquipment {
        get {
            if (OwnedEquipment == null)
                return null;
            var enabled = new List<string>();
			var enc = EnabledNonConsumables;
			if (enc != null)
				enabled.AddRange(enc);
            foreach (var pair in OwnedEquipment) {
                var eq = Dir.gm.GetEquipment(pair.Key);
                if (eq.equipmentType == EquipmentType.Consumable) {
                    for (int i = 0; i < pair.Value.Count; i++) {
                        if (eq.activeSeconds == 0) {
                            enabled.Add(pair.Key);
                        }
						else {
							DateTime? bought = Times.ParseUTCDateTime((string) pair.Value[i]);
							if (bought == null) {
								SLog.e("OurPlayerAccount::EnabledEquipment - could not parse purchase time from " + 
								       pair.Value[i] + " for " + pair.Key + ".");
							}
							else if ((Dir.gm.Now - bought.Value).TotalSeconds < eq.activeSeconds) {
	                            enabled.Add(pair.Key);
	                        }
						}
					}
                }
            }
            return enabled;
        }
    }

    /// <summary>
    /// Looks for the 'PassOnline' id among enabled equipment.
    /// </summary>
    public bool HasOnlinePass {
        get {
            return EnabledEquipment != null && EnabledEquipment.Find(x => x == "PassOnline") != null;
        }
    }

    public bool OwnsThrower(string throwerId) {
        if (OwnedThrowers == null)
            return false;
        if (OwnedThrowers.ContainsKey(throwerId))
            return true;
        return false;
    }

    /// <summary>
    /// Gives a new thrower 'st' and 'sp' of 1. The dictionary is copied and reassigned before
    /// adding, so the change goes through the OwnedThrowers setter. An already owned id is logged
    /// and left untouched.
    /// </summary>
    public void AddOwnedThrower(Thrower thr) {
        if (OwnedThrowers == null)
            OwnedThrowers = new Dictionary<string, Dictionary<string, object>>();
        if (OwnedThrowers.ContainsKey(thr.throwerId)) {
            SLog.e("OurPlayerAccount::AddOwnedThrower - player " + Dir.acco + " already owns thrower " + thr.throwerId + ".");
            return;
        }
        OwnedThrowers = new Dictionary<string, Dictionary<string, object>>(OwnedThrowers);
        var trSpec = new Dictionary<string, object>();
        trSpec["id"] = thr.throwerId;
        trSpec["st"] = 1;
        trSpec["sp"] = 1;
        OwnedThrowers[thr.throwerId] = trSpec;
    }

    /// <summary>
    /// Maps a thrower id to its spec ('id', 'st', 'sp' and 0/1 flags such as 'zn' and 'zna'),
    /// stored under 'OTR'.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> OwnedThrowers { 
        get {
            return this.PubDataGetDict<Dictionary<string, object>>("OTR");
        }
        set { 
            this.PubDataSetDict<Dictionary<string, object>>("OTR", value);
        }
    }

    /// <summary>
    /// Kept outside pub data and serialized through FullSerializer; the setter accepts only owned
    /// ids.
    /// </summary>
    [FullSerializer.fsProperty] string _activeThrowerId;
    public string ActiveThrowerId {
        get {
            return _activeThrowerId;
        }
        set {
            if (!OwnedThrowers.ContainsKey(value)) {
                SLog.e("OurPlayerAccount::ActiveThrowerId_set - tried to set to " + value + ", which is not owned! No-op.");
                return;
            }
            _activeThrowerId = value;
        }
    }

    /// <summary>
    /// Indexes OwnedThrowers directly, so it throws KeyNotFoundException if the active id is not
    /// owned.
    /// </summary>
    public Dictionary<string, object> ActiveThrower {
        get {
            return OwnedThrowers[ActiveThrowerId];
        }
    }

    /// <summary>
    /// Copy-and-reassign update of one int in a thrower's spec. A decrease is logged but still
    /// written, so callers that must not lower a value compare first, as AddProgress and
    /// GetProgress do.
    /// </summary>
    private void SetThrowerInt(string throwerId, string key, int value) {
        if (!OwnedThrowers.ContainsKey(throwerId)) {
            SLog.e("OurPlayerAccount::SetThrowerInt - thrower " + throwerId + " not owned!! NO-OP.");
            return;
        }
        OwnedThrowers = new Dictionary<string, Dictionary<string, object>>(OwnedThrowers);
        var trSpec = new Dictionary<string, object>(OwnedThrowers[throwerId]);
        if (trSpec.ContainsKey(key)) {
            int old = GetThrowerInt(trSpec, key);
            if (old > value) {
                SLog.e("OurPlayerAccount::SetThrowerInt - decreasing " + key + " of " + throwerId + " from " + old + " to " + value + ".");
            }
        }
        trSpec[key] = value;
        OwnedThrowers[throwerId] = trSpec;
    }

    /// <summary>
    /// Adds one to 'st' or 'sp'; for an unowned thrower it does nothing and returns false.
    /// </summary>
    private bool IncreaseThrowerSkill(string throwerId, string key) {
        if (!OwnedThrowers.ContainsKey(throwerId)) {
            SLog.e("OurPlayerAccount::IncreaseThrowerSkill - thrower " + throwerId + " not owned!! NO-OP.");
            return false;
        }
        int old = GetThrowerInt(throwerId, key);
        SetThrowerInt(throwerId, key, old + 1);
        return true;
    }

    /// <summary>
    /// A null spec means the active thrower; a missing key reads as 0.
    /// </summary>
    private int GetThrowerInt(Dictionary<string, object> trSpec, string key) {
        if (trSpec == null)
            trSpec = ActiveThrower;
        int? val = trSpec.GetInt(key);
        if (val == null)
            return 0;
        return val.Value;
    }

    private int GetThrowerInt(string throwerId, string key) {
        if (!OwnedThrowers.ContainsKey(throwerId)) {
            SLog.e("OurPlayerAccount::GetThrowerInt - thrower " + throwerId + " not owned!! Return 0.");
            return 0;
        }
        var trSpec = OwnedThrowers[throwerId];
        return GetThrowerInt(trSpec, key);
    }

    /// <summary>
    /// Reads 'id' from the given spec, or from the active thrower when the spec is null.
    /// </summary>
    public string ThrowerId(Dictionary<string, object> trSpec = null) {
        if (trSpec == null)
            trSpec = ActiveThrower;
        return trSpec.GetString("id");
    }

    public int ThrowerStrength(Dictionary<string, object> trSpec = null) {
        return GetThrowerInt(trSpec, "st");
    }
    public void IncreaseThrowerStrength(string throwerId) {
        IncreaseThrowerSkill(throwerId, "st");
    }
    public int ThrowerSpeed(Dictionary<string, object> trSpec = null) {
        return GetThrowerInt(trSpec, "sp");
    }
    public void IncreaseThrowerSpeed(string throwerId) {
        IncreaseThrowerSkill(throwerId, "sp");
    }
    public bool ThrowerZen(Dictionary<string, object> trSpec = null) {
        return (GetThrowerInt(trSpec, "zn") == 1);
    }
    public bool ThrowerBunny(Dictionary<string, object> trSpec = null) {
        return (GetThrowerInt(trSpec, "bn") == 1);
    }
    /// <summary>
    /// Zen, bunny and rage each have an owned flag ('zn', 'bn', 'rg') and an active flag ('zna',
    /// 'bna', 'rga'). Adding sets the owned flag and then activates it. Activating or deactivating
    /// one that is not owned only logs.
    /// </summary>
    public void AddThrowerZen(string throwerId) {
        SetThrowerInt(throwerId, "zn", 1);
        ActivateThrowerZen(throwerId);
    }
    public void ActivateThrowerZen(string throwerId) {
        if (GetThrowerInt(throwerId, "zn") == 1) {
            SetThrowerInt(throwerId, "zna", 1);
        }
        else {
            SLog.e("OurPlayerAccount::ActivateThrowerZen - zen not owned for " + 
                throwerId + ", no-op.");
        }
    }
    public void DeactivateThrowerZen(string throwerId) {
        if (GetThrowerInt(throwerId, "zn") == 1) {
            SetThrowerInt(throwerId, "zna", 0);
        }
        else {
            SLog.e("OurPlayerAccount::DeactivateThrowerZen - zen not owned for " + 
                throwerId + ", no-op.");
        }
    }
    public bool ThrowerZenActive(Dictionary<string, object> trSpec = null) {
        return (GetThrowerInt(trSpec, "zna") == 1);
    }
    public void AddThrowerBunny(string throwerId) {
        SetThrowerInt(throwerId, "bn", 1);
        ActivateThrowerBunny(throwerId);
    }
    public void ActivateThrowerBunny(string throwerId) {
        if (GetThrowerInt(throwerId, "bn") == 1) {
            SetThrowerInt(throwerId, "bna", 1);
        }
        else {
            SLog.e("OurPlayerAccount::ActivateThrowerBunny - bunny not owned for " + 
                throwerId + ", no-op.");
        }
    }
    public void DeactivateThrowerBunny(string throwerId) {
        if (GetThrowerInt(throwerId, "bn") == 1) {
            SetThrowerInt(throwerId, "bna", 0);
        }
        else {
            SLog.e("OurPlayerAccount::DeactivateThrowerBimmu - bunny not owned for " + 
                throwerId + ", no-op.");
        }
    }
    public bool ThrowerBunnyActive(Dictionary<string, object> trSpec = null) {
        return (GetThrowerInt(trSpec, "bna") == 1);
    }
    public void AddThrowerRage(string throwerId) {
        SetThrowerInt(throwerId, "rg", 1);
        ActivateThrowerRage(throwerId);
    }
    public void ActivateThrowerRage(string throwerId) {
        if (GetThrowerInt(throwerId, "rg") == 1) {
            SetThrowerInt(throwerId, "rga", 1);
        }
        else {
            SLog.e("OurPlayerAccount::ActivateThrowerRage - rage not owned for " + throwerId + ", no-op.");
        }
    }
    public void DeactivateThrowerRage(string throwerId) {
        if (GetThrowerInt(throwerId, "rg") == 1) {
            SetThrowerInt(throwerId, "rga", 0);
        }
        else {
            SLog.e("OurPlayerAccount::DeactivateThrowerRage - rage not owned for " + throwerId + ", no-op.");
        }
    }
    public bool ThrowerRage(Dictionary<string, object> trSpec = null) {
        return (GetThrowerInt(trSpec, "rg") == 1);
    }
    public bool ThrowerRageActive(Dictionary<string, object> trSpec = null) {
        return (GetThrowerInt(trSpec, "rga") == 1);
    }

	/// <summary>
	/// Realtime of the last prune; 0 lets the first call run.
	/// </summary>
	float lastOERefreshTime = 0;
	/// <summary>
	/// Prunes expired consumable purchase times from 'OE'. It reads and writes the key directly
	/// because the OwnedEquipment getter calls this method. Runs at most once per second of
	/// realtime, and only when Dir.gm.ServerTime is known. Non-consumables are kept as they are.
	/// </summary>
	void RefreshOwnedEquipment() {
		if (Time.realtimeSinceStartup - lastOERefreshTime < 1)
			return;

		var eqs = this.PubDataGetDict<List<object>>("OE");
		if (eqs == null || eqs.Count == 0)
			return;
		if (Dir.gm.ServerTime == null)
			return;
		var freshDict = new Dictionary<string, List<object>>();
		foreach (var pair in eqs) {
            var eq = Dir.gm.GetEquipment(pair.Key);
            if (eq.equipmentType == EquipmentType.Consumable) {
                var purchaseTimes = pair.Value;
                for (int i = 0; i < purchaseTimes.Count; i++) {
					DateTime? bought = Times.ParseUTCDateTime((string) purchaseTimes[i]);
					if (bought == null) {
						SLog.e("OurPlayerAccount::RefreshOwnedEquipment - could not parse " + 
						       i + ". purchase time " + purchaseTimes[i] + " for " + pair.Key +
						       " from " + Strings.Dump(purchaseTimes, false) + ".");
						continue;
					}
					// A purchase time is kept while its lastsDays window, ended per
					// EquipmentValidityEnd, reaches past server time, or while fewer than
					// lastsSeconds have passed. A time inside neither window is dropped, and an id
					// left with no times disappears from the dictionary.
					if (eq.lastsDays != 0 && Dir.gm.ServerTime != null && EquipmentValidityEnd(bought.Value, eq.lastsDays) > Dir.gm.ServerTime) {
						if (!freshDict.ContainsKey(pair.Key)) {
							freshDict[pair.Key] = new List<object>();
						}
						freshDict[pair.Key].Add(purchaseTimes[i]);
					}
					if (eq.lastsSeconds != 0) {
						DateTime tNow = Dir.gm.ServerTime.Value;
						if ((tNow - bought.Value).TotalSeconds < eq.lastsSeconds) {
							if (!freshDict.ContainsKey(pair.Key)) {
								freshDict[pair.Key] = new List<object>();
							}
							freshDict[pair.Key].Add(purchaseTimes[i]);
						}
					}
				}
			}
			else {
				freshDict[pair.Key] = pair.Value;
			}
		}
		this.PubDataSetDict<List<object>>("OE", freshDict);
	}

    /// <summary>
    /// Stores the description in private data under 'XXX-' plus the current UTC time, then trims
    /// the entries.
    /// </summary>
    public void AddXiit(string description) {
		PrivDataSetString("XXX-" + Times.FormatUTCDateTime(Dir.gm.Now), description);
		MaintainXiits();
	}

	/// <summary>
	/// Deletes every 'XXX-' entry. Keys are collected first, because a Dictionary cannot be changed
	/// while it is being enumerated.
	/// </summary>
	private void RemoveXiits() {
		if (privData == null)
			return;
		List<string> keys = null;
		foreach (KeyValuePair<string, object> kv in privData) {
			if (!kv.Key.StartsWith("XXX-")) {
				continue;
			}
			if (keys == null) {
				keys = new List<string>();
			}
			keys.Add(kv.Key);
		}
		for (int i = 0; keys != null && i < keys.Count; i++) {
			PrivDataDel(keys[i]);
		}
	}

	/// <summary>
	/// Once there are more than 20 parseable 'XXX-' entries, sorts their times ascending and
	/// deletes from the eleventh on, leaving the 10 earliest. Example: 21 entries lose their 11
	/// latest. Keys that do not parse are ignored and never deleted here.
	/// </summary>
	private void MaintainXiits() {
		if (privData == null) {
			return;
		}
		List<DateTime> cheatTimes = new List<DateTime>();
		foreach (KeyValuePair<string, object> kv in privData) {
			if (!kv.Key.StartsWith("XXX-")) {
				continue;
			}
			DateTime? cheatTime = Times.ParseUTCDateTime(kv.Key.Substring(4));
			if (cheatTime == null) {
				SLog.e("OurPlayerAccount::MaintainXiits - could not parse cheat time from " + kv.Key + ", ignoring.");
				continue;
			}
			cheatTimes.Add(cheatTime.Value);
		}
		if (cheatTimes.Count > 20) {
			cheatTimes.Sort();
			for (int i = 10; i < cheatTimes.Count; i++) {
				PrivDataDel("XXX-" + Times.FormatUTCDateTime(cheatTimes[i]));
			}
		}
	}

	/// <summary>
	/// True when any parseable 'XXX-' entry is less than seven days old by Dir.gm.Now.
	/// </summary>
	public bool Xiits {
		get {
			if (privData == null) {
				return false;
			}
			foreach (KeyValuePair<string, object> kv in privData) {
				if (!kv.Key.StartsWith("XXX-")) {
					continue;
				}
				DateTime? cheatTime = Times.ParseUTCDateTime(kv.Key.Substring(4));
				if (cheatTime == null) {
					SLog.e("OurPlayerAccount::Xiits - could not parse cheat time from " + kv.Key);
					continue;
				}
				TimeSpan ts = Dir.gm.Now - cheatTime.Value;
				if (ts.TotalDays < superSkillDetailDays) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Builds the key 'ssd-&lt;levelId&gt;-&lt;short date&gt;'. With gatherOld, a day seven or more
	/// calendar days before calcStart maps to the shared 'old' key. Example: calcStart on day D and
	/// time D-7 give 'ssd-&lt;levelId&gt;-old', while D-6 keeps its date.
	/// </summary>
	private string GetSuperSkillDistanceKey(JavelinLevel level, DateTime time, DateTime calcStart, bool gatherOld) {
		int days = (calcStart.Date - time.Date).Days;
		string day = Times.FormatAsShortDate(time);
		if (gatherOld && days >= superSkillDetailDays) {
			day = "old";
		}
		return "ssd-" + level.levelId + "-" + day;
	}

	/// <summary>
	/// Same rule for bonus keys: 'ssb-&lt;date&gt;' or 'ssb-old'.
	/// </summary>
	private string GetSuperSkillBonusKey(DateTime time, DateTime calcStart, bool gatherOld) {
		int days = (calcStart.Date - time.Date).Days;
		string day = Times.FormatAsShortDate(time);
		if (gatherOld && days >= superSkillDetailDays) {
			day = "old";
		}
		return "ssb-" + day;
	}

	/// <summary>
	/// Factors have no 'old' key. An aged day returns null, which reads as factor 1 and turns
	/// writes into no-ops.
	/// </summary>
	private string GetSuperSkillFactorKey(DateTime time, DateTime calcStart, bool gatherOld) {
		int days = (calcStart.Date - time.Date).Days;
		string day = Times.FormatAsShortDate(time);
		if (gatherOld && days >= superSkillDetailDays) {
			return null;
		}
		return "ssf-" + day;
	}

	/// <summary>
	/// Writes an absolute value and its shadow; 0 deletes both, so the key reads as absent. The key
	/// is computed against Dir.gm.Now, and writes for today also refresh today's factor.
	/// </summary>
	public void SetSuperSkillDistance(JavelinLevel level, DateTime time, float distance, bool gatherOld) {
		string key = GetSuperSkillDistanceKey(level, time, Dir.gm.Now, gatherOld);
		if (distance == 0) {
			PubDataDel(key);
			safeSSVs.Remove(key);
		}
		else {
			PubDataSetFloat(key, distance);
			safeSSVs[key] = distance;
		}
		if (time.Date == Dir.gm.Now.Date) {
			RefreshSuperSkillFactor();
		}
	}

	/// <summary>
	/// Same write rules as SetSuperSkillDistance, for the day's bonus.
	/// </summary>
	public void SetSuperSkillBonus(DateTime time, float bonus, bool gatherOld) {
		string key = GetSuperSkillBonusKey(time, Dir.gm.Now, gatherOld);
		if (bonus == 0) {
			PubDataDel(key);
			safeSSVs.Remove(key);
		}
		else {
			PubDataSetFloat(key, bonus);
			safeSSVs[key] = bonus;
		}
		if (time.Date == Dir.gm.Now.Date) {
			RefreshSuperSkillFactor();
		}
	}

	/// <summary>
	/// A factor of 1 is the default, so it deletes the key instead of storing it.
	/// </summary>
	private void SetSuperSkillFactor(DateTime time, float factor, bool gatherOld) {
		string key = GetSuperSkillFactorKey(time, Dir.gm.Now, gatherOld);
		if (key == null) {
			return;
		}
		if (factor == 1) {
			PubDataDel(key);
			safeSSVs.Remove (key);
		}
		else {
			PubDataSetFloat(key, factor);
			safeSSVs[key] = factor;
		}
	}

	/// <summary>
	/// Today's factor is 1 plus the superSkillGrowthIncrease of each enabled entry, counting a
	/// consumable once per active purchase. Example: two entries of 0.25 give 1.5. No equipment
	/// gives 1, which deletes the key.
	/// </summary>
	public void RefreshSuperSkillFactor() {
		float factor = 1;
		List<string> eqs = EnabledEquipment;
		for (int i = 0; eqs != null && i < eqs.Count; i++) {
			JavelinEquipment eq = Dir.gm.GetEquipment(eqs[i]);
			factor += eq.superSkillGrowthIncrease;
		}
		SetSuperSkillFactor(Dir.gm.Now, factor, true);
	}

	/// <summary>
	/// Read-add-write. With gatherOld, an aged time adds into the 'old' key.
	/// </summary>
	public void AddSuperSkillDistance(JavelinLevel level, DateTime time, float distance) {
		SetSuperSkillDistance(level, time, 
			GetSuperSkillDistance(level, time, Dir.gm.Now, true) + distance, 
			true);
	}

	public void AddSuperSkillBonus(DateTime time, float bonus) {
		SetSuperSkillBonus(time, 
			GetSuperSkillBonus(time, Dir.gm.Now, true) + bonus, 
			true);
	}

	/// <summary>
	/// Reads through the shadow check; with gatherOld, an aged day reads the 'old' bucket.
	/// </summary>
	public float GetSuperSkillDistance(JavelinLevel level, DateTime time, DateTime calcStart, bool gatherOld) {
		string key = GetSuperSkillDistanceKey(level, time, calcStart, gatherOld);
		return GetSafeSuperSkill(key);
	}

	public float GetSuperSkillBonus(DateTime time, DateTime calcStart, bool gatherOld) {
		string key = GetSuperSkillBonusKey(time, calcStart, gatherOld);
		return GetSafeSuperSkill(key);
	}

	/// <summary>
	/// Absent keys read as 1, not 0. A present key is still shadow-checked, and a failing check
	/// returns 0.
	/// </summary>
	public float GetSuperSkillFactor(DateTime time, DateTime calcStart, bool gatherOld) {
		string key = GetSuperSkillFactorKey(time, calcStart, gatherOld);
		if (key == null) {
			return 1;
		}
		if (pubData == null || !pubData.ContainsKey(key)) {
			return 1;
		}
		return GetSafeSuperSkill(key);
	}

	/// <summary>
	/// Returns a super-skill value only if its shadow in safeSSVs exists, is not Hacked and equals
	/// the stored value. Any failure records an AddXiit entry, deletes both copies and returns 0. A
	/// missing key or a stored 0 returns 0 without the check.
	/// </summary>
	private float GetSafeSuperSkill(string storeKey) {
		if (pubData == null || !pubData.ContainsKey(storeKey)) {
			return 0;
		}
		float storeVal = PubDataGetFloat(storeKey).Value;
		if (storeVal == 0) {
			return 0;
		}
		AntiXiitFloat safeVal = safeSSVs.ContainsKey(storeKey) ? safeSSVs[storeKey] : null;
		bool wrong = false;
		if (safeVal == null) {
			AddXiit("OurPlayerAccount SSK " + storeKey + " modified to " + storeVal + ": safe value null!");
			wrong = true;
		}
		else if (safeVal.Hacked()) {
			AddXiit("OurPlayerAccount SSK " + storeKey + " modified to " + storeVal + ": safe value hacked!");
			wrong = true;
		}
		else if (safeVal.ReadUnsafe() != storeVal) {
			AddXiit("OurPlayerAccount SSK " + storeKey + " modified to " + storeVal + ": safe value mismatch!");
			wrong = true;
		}
		if (wrong) {
			PubDataDel(storeKey);
			safeSSVs.Remove(storeKey);
			return 0;
		}
		return PubDataGetFloat(storeKey).Value;
	}

    /// <summary>
    /// Accepts the current pubData values as correct by copying every ssb-, ssd- and ssf- value
    /// into safeSSVs. This must run after a load and before any GetSafeSuperSkill; otherwise every
    /// loaded key lacks a shadow and is deleted. Enumerates a copy of pubData.
    /// </summary>
    void AcceptSuperSkills() {
        if (pubData == null) {
            return;
        }
        Dictionary<string, object> all = new Dictionary<string, object>(pubData);
        foreach (KeyValuePair<string, object> kv in all) {
            bool bonus = kv.Key.StartsWith("ssb-");
            bool distance = kv.Key.StartsWith("ssd-");
            bool factor = kv.Key.StartsWith("ssf-");
            if (!bonus && !distance && !factor) {
                continue;
            }
			string key = kv.Key;
			float dst = pubData.GetFloat(key, false).Value;
			safeSSVs[key] = dst;
        }
    }

	/// <summary>
	/// Moves super-skill keys from private to public data, keeping the larger value when public
	/// data already has the key, and sets its shadow. Zero or negative private values are not
	/// moved, but every private super-skill key is deleted either way.
	/// </summary>
	void MoveSuperSkillToPubData() {
		if (privData == null)
			return;
        Dictionary<string, object> all = new Dictionary<string, object>(privData);
        foreach (KeyValuePair<string, object> kv in all) {
            bool bonus = kv.Key.StartsWith("ssb-");
            bool distance = kv.Key.StartsWith("ssd-");
            bool factor = kv.Key.StartsWith("ssf-");
            if (!bonus && !distance && !factor) {
                // Not interested.
                continue;
            }
			string key = kv.Key;
			float dst = privData.GetFloat(key, true).Value;
			float? newDst = pubData.GetFloat(key, true);
			if (dst > 0) {
				if (newDst == null || newDst.Value < dst) {
					PubDataSet(key, dst);
					safeSSVs[key] = dst;
				}
			}
			PrivDataDel(key);
        }
	}

	void MaintainSuperSkills(bool forceMaintenance = false) {
		if (pubData == null) {
            return;
		}
		// This code iterates through all data keys, checking which ones are more than 7 days
		// old. These are the ones that either get gathered together as "old" - if only one detail
		// day has passed - or they get removed altogether and their value is added to the 
		// old data ("old" key). Since this could in principle run hundreds and thousands of times,
		// it is only run in intervals of 5 seconds.
		if (lastSuperSkillMaintenanceTime != 0 && Time.realtimeSinceStartup - lastSuperSkillMaintenanceTime < 5 && !forceMaintenance)
			return;
		// The stamp is taken before the work, so a forced run also restarts the 5-second wait.
		lastSuperSkillMaintenanceTime = Time.realtimeSinceStartup;
        List<string> oldKeys = null;
        float oldValue = 0;
		Dictionary<string, float> oldDistances = null;
        Dictionary<string, object> all = new Dictionary<string, object>(pubData);
        foreach (KeyValuePair<string, object> kv in all) {
            bool bonus = kv.Key.StartsWith("ssb-");
            bool distance = kv.Key.StartsWith("ssd-");
            bool factor = kv.Key.StartsWith("ssf-");
            // Keys already ending in 'old' are not aged again.
            if (!bonus && !distance && !factor || kv.Key.EndsWith("old")) {
                continue;
            }
            string key = kv.Key;
            float val = pubData.GetFloat(key).Value;
			// Dated keys end in an eight-character yyyyMMdd date; keys that do not parse are
			// logged and left in place.
			string dayStr = key.Substring(key.Length - 8);
			DateTime day;
			bool parsed = DateTime.TryParseExact(dayStr, "yyyyMMdd", CultureInfo.InvariantCulture,
				 DateTimeStyles.AdjustToUniversal, out day);
			if (!parsed) {
				SLog.e ("OurPlayerAccount::MaintainSuperSkills - could not parse '" + dayStr + "' from " + key + " to DateTime! Ignoring.");
				continue;
			}
			DateTime now = Dir.gm.Now;
			TimeSpan span = now.Date - day;
			// Both sides are dates, so the span is a whole number of days, and a key exactly seven
			// days old is folded. Example: today D, a key of D-7 gives 7 and is folded; D-6 stays.
			if (Mathf.CeilToInt((float) span.TotalDays) >= superSkillDetailDays) {
                if (oldKeys == null) {
                    oldKeys = new List<string>();
                }
                oldKeys.Add(key);
                // An aged bonus is multiplied by its own day's factor before it joins the old
                // bucket, because the 'old' day always has factor 1. Example: a bonus of 10 on a
                // day with factor 1.5 adds 15. Factor keys are still readable here, because
                // deletion waits until after the loop.
                if (bonus) {
                    float distanceConversionFactor = GetSafeSuperSkill(key);
					float factorAtGathering = GetSuperSkillFactor(day, Dir.gm.Now, false);
                    oldValue += distanceConversionFactor * factorAtGathering;
                }
                if (distance) {
					// The level id is the text between 'ssd-' and the next hyphen.
					string levelId = key.Substring(4, key.IndexOf("-", 4) - 4);
                    if (oldDistances == null) {
                        oldDistances = new Dictionary<string, float>();
                    }
                    if (!oldDistances.ContainsKey(levelId)) {
                        oldDistances[levelId] = 0;
                    }
                    float distanceConversionFactor = GetSafeSuperSkill(key);
					float factorAtGathering = GetSuperSkillFactor(day, Dir.gm.Now, false);
                    oldDistances[levelId] += distanceConversionFactor * factorAtGathering;
                }
            }
        }
        // Aged keys, factor keys included, are deleted with their shadows before the totals are
        // added. The adds below therefore start from the current 'old' value only.
        if (oldKeys != null) {
            for (int i = 0; i < oldKeys.Count; i++) {
                PubDataDel(oldKeys[i]);
				safeSSVs.Remove(oldKeys[i]);
            }
            if (oldValue > 0) {
				// Today minus eight days is always at least seven days back, so the add lands in
				// the 'old' key.
				AddSuperSkillBonus(Dir.gm.Now.Date.AddDays(-superSkillDetailDays - 1), oldValue);
            }
            if (oldDistances != null) {
				foreach (KeyValuePair<string, float> oldPair in oldDistances) {
                    JavelinLevel level = Dir.gm.GetLevel(oldPair.Key);
                    // Distance for a level that Dir.gm.GetLevel cannot find is logged and
                    // discarded, since its key was already deleted.
                    if (level == null) {
                        SLog.e("OurPlayerAccount::MaintainSuperSkills - super skill distance " + 
                               oldPair.Value + " for non-existent level '" + 
                               oldPair.Key + "' will be lost!");
                        continue;
                    }
					AddSuperSkillDistance(level, Dir.gm.Now.Date.AddDays(-superSkillDetailDays - 1), oldPair.Value);
                }
            }
        }
    }

	/// <summary>
	/// Realtime of the last MaintainSuperSkills pass; 0 means none yet, so the first call always
	/// runs.
	/// </summary>
	float lastSuperSkillMaintenanceTime = 0;

	/// <summary>
	/// Replacing the state loads new pub and priv data, so the shadows are rebuilt afterwards.
	/// </summary>
	public override void SetState(WebAccountCore serverState) {
		base.SetState (serverState);
		OnDeserialized ();
	}

	/// <summary>
	/// Order matters. Private super-skill keys move to public data first, AcceptSuperSkills then
	/// shadows all of them, and only then does forced maintenance read them through the checks. The
	/// self-assignments reset the coin, league and purchase-value shadows to the loaded values.
	/// </summary>
	public void OnDeserialized() {
		MoveSuperSkillToPubData ();
		AcceptSuperSkills ();
		MaintainSuperSkills (true);
		Coins = Coins;
		RankingLeague = RankingLeague;
		PurchaseValue = PurchaseValue;
	}

	/// <summary>
	/// Merges server state into this account. Local, remote and last-synced copies are made first,
	/// because SetState below replaces this instance's data. The baseline newBest is the last
	/// synced state or, without one, a new player given the same start-equipment purchase times as
	/// Dir.acco, so those do not count as progress. Always returns true.
	/// </summary>
	public override bool CombineServerState (WebAccountCore serverState)
	{
		OurPlayerAccount local = new OurPlayerAccount (this);
		OurPlayerAccount remote = new OurPlayerAccount (serverState);
		OurPlayerAccount synced = null;
		bool newPlayer = String.IsNullOrEmpty (PublicId);
		if (lastSyncState != null) {
			synced = new OurPlayerAccount (lastSyncState);
		}
		OurPlayerAccount newBest = synced != null ? synced : Dir.am.GetNewPlayer();
		if (synced == null) {
			Dictionary<string, List<object>> strs = new Dictionary<string, List<object>> ();
			for (int i = 0; i < Dir.gm.startEquipment.Count; i++) {
				JavelinEquipment eq = Dir.gm.startEquipment [i];
				if (eq == null) {
					SLog.e ("OurPlayerAccount::CombineServerState - start equipment " + i + " of GameManager is null!");
				} else {
					strs [eq.equipmentId] = new List<object> (Dir.acco.OwnedEquipment [eq.equipmentId]);
				}
			}
			newBest.OwnedEquipment = strs;
			newBest.PublicId = PublicId;
			if (PublicName.StartsWith ("Guest")) {
				// It's quite possible that a player would be created on two different
				// servers and will be given same auto name (Guest1234). If player
				// has used her ability to name or rename her guest account, keep
				// that name.
				newBest.PublicName = PublicName;
			}
		}
		if (newPlayer) {
			// Using the customized web account for the first time. Synced state data
			// does not exist. Added state data would work initially, but upon second
			// game session would cause having to start over. So just set to the remote
			// state and that's it.
		} else {
			// Both sides' gains over the baseline are taken before SetState resets to the
			// baseline, then both are replayed. Example: baseline 100 coins, remote 130 and local
			// 120 give 100 + 30 + 20 = 150.
			OurPlayerAccount progressOfRemote = remote.GetProgress (newBest);
			OurPlayerAccount progressOfLocal = local.GetProgress (newBest);
			SetState (newBest);
			AddProgress (progressOfRemote);
			AddProgress (progressOfLocal);
		}
		if (String.IsNullOrEmpty (PublicId)) {
			// This instance's public id has been cleared and synchronized.
			PublicId = remote.PublicId; 
		} else if (PublicId != remote.PublicId) {
			SLog.e ("OurPlayerAccount::CombineServerState - local player's id " + PublicId + 
			        " does not equal id " + remote.PublicId + " from server. Using the one from server.");
			PublicId = remote.PublicId;
		}
		
		// If a new public name has been accepted from the server while the player
		// has acted and manually changed her public name on the client, the server
		// name prevails. This is because the server has checked the validity of the
		// public name, and the client has only named the account locally without *yet*
		// storing the changed name to the server.
		if (remote.PublicName != newBest.PublicName) {
			PublicName = remote.PublicName;
		} else if (local.PublicName != newBest.PublicName) {
			PublicName = local.PublicName;
		}
		// A local country change over the baseline wins; otherwise a remote change is taken.
		if (local.CountryCode != newBest.CountryCode) {
			CountryCode = local.CountryCode;
		} else if (remote.CountryCode != newBest.CountryCode) {
			CountryCode = remote.CountryCode;
		}
		
		// League and ABPoints are taken from the server as they are.
		RankingLeague = remote.RankingLeague;
		
		ABPoints = remote.ABPoints;

		// Credentials.
		if(local.effectiveCredentials != null)
			effectiveCredentials = local.effectiveCredentials;
		// Local effective credentials, when set, have just been taken over. For each identity, the
		// local id is kept only when it equals the server's. Otherwise the server id (and its
		// friend list, where there is one) wins, and the matching effective credential is removed.
		if(local.email == remote.email) {
			email = local.email;
		} else {
			email = remote.email;
			if(EffectiveEmailCredential != null)
				RemoveEffectiveCredential(EffectiveEmailCredential);
		}
		
		if (local.fbId == remote.fbId) {
			fbId = local.fbId;
			FBFriends = local.FBFriends;
		} else {
			fbId = remote.fbId;
			FBFriends = remote.FBFriends;
			if (EffectiveFBCredential != null)
				RemoveEffectiveCredential(EffectiveFBCredential);
		}
		
		if (local.gcId == remote.gcId) {
			gcId = local.gcId;
			GCFriends = local.GCFriends;
		} else {
			gcId = remote.gcId;
			GCFriends = remote.GCFriends;
			if (EffectiveGCCredential != null)
				RemoveEffectiveCredential(EffectiveGCCredential);
		}
		
		if (local.gpgId == remote.gpgId) {
			gpgId = local.gpgId;
		} else {
			gpgId = remote.gpgId;
			if (EffectiveGPGCredential != null)
				RemoveEffectiveCredential(EffectiveGPGCredential);
		}
		
		// Custom friends always come from the local copy.
		CustomFriends = local.CustomFriends;

		// Local 'XXX-' entries are dropped when the local side has a recent one and the server has
		// none.
		if (!remote.Xiits && local.Xiits) {
			RemoveXiits ();
		}

		// Rebuilds the shadows after all the direct writes above.
		OnDeserialized ();

		return true;
	}

	/// <summary>
	/// Returns a new account holding only what this account gained over startState (a new player by
	/// default). The result is shaped for AddProgress. Coins and bonuses are stored as differences.
	/// Distances and factors that grew are stored as full values, since AddProgress keeps the
	/// larger of those. Purchase times, throwers, achievements and purchases are stored as
	/// additions.
	/// </summary>
	public OurPlayerAccount GetProgress(OurPlayerAccount startState = null) 
	{
		if (startState == null)
			startState = Dir.am.GetNewPlayer();
		OurPlayerAccount ret = new OurPlayerAccount();
		ret.CopyIds(this);
        if (startState.PublicName != PublicName) {
		    ret.PublicName = PublicName;
        }
		// Negative when coins were spent.
		ret.Coins = Coins - startState.Coins;
		if (OwnedEquipment != null) {
			Dictionary<string, List<object>> effEqs = new Dictionary<string, List<object>>();
			foreach (KeyValuePair<string, List<object>> kvp in OwnedEquipment) {
				effEqs[kvp.Key] = new List<object>(kvp.Value);
			}
			if (startState.OwnedEquipment != null) {
				foreach (KeyValuePair<string, List<object>> kvp in startState.OwnedEquipment) {
					if (effEqs.ContainsKey(kvp.Key)) {
						// An id left with no purchase times after removing the start state's times
						// is left out.
						effEqs[kvp.Key].RemoveAll(kvp.Value);
						if (effEqs[kvp.Key].Count == 0) {
							effEqs.Remove(kvp.Key);
						}
					}
				}
			}
			ret.OwnedEquipment = effEqs;
		}
        if (OwnedThrowers != null && !Collections.SameContents(OwnedThrowers, startState.OwnedThrowers)) {
            for (int i = 0; i < Dir.gm.availableThrowers.Count; i++) {
                Thrower thr = Dir.gm.availableThrowers[i];
                if (!OwnedThrowers.ContainsKey(thr.throwerId))
                    continue;
                if (!startState.OwnedThrowers.ContainsKey(thr.throwerId)) {
                    // New thrower that should be rewarded in full.
                    ret.OwnedThrowers.Add(thr.throwerId, new Dictionary<string, object>(OwnedThrowers[thr.throwerId]));
                }
                else {
                    if (Collections.SameContents(OwnedThrowers[thr.throwerId], startState.OwnedThrowers[thr.throwerId])) {
                        continue;
                    }
                    // The result starts from a fresh thrower with 'st' and 'sp' of 1; only values
                    // that are higher or changed are written over it.
                    ret.AddOwnedThrower(thr);
                    var mod = OwnedThrowers[thr.throwerId];
                    var start = startState.OwnedThrowers[thr.throwerId];
                    if (ThrowerStrength(mod) > ThrowerStrength(start)) {
                        ret.SetThrowerInt(thr.throwerId, "st", ThrowerStrength(mod));
                    }
                    if (ThrowerSpeed(mod) > ThrowerSpeed(start)) {
                        ret.SetThrowerInt(thr.throwerId, "sp", ThrowerSpeed(mod));
                    }
                    if (ThrowerRage(mod) && !ThrowerRage(start)) {
                        ret.SetThrowerInt(thr.throwerId, "rg", 1);
                    }
                    if (ThrowerRageActive(mod) != ThrowerRageActive(start)) {
                        ret.SetThrowerInt(thr.throwerId, "rga", ThrowerRageActive(mod) ? 1 : 0);
                    }
                    if (ThrowerZen(mod) && !ThrowerZen(start)) {
                        ret.SetThrowerInt(thr.throwerId, "zn", 1);
                    }
                    if (ThrowerZenActive(mod) != ThrowerZenActive(start)) {
                        ret.SetThrowerInt(thr.throwerId, "zna", ThrowerZenActive(mod) ? 1 : 0);
                    }
                    if (ThrowerBunny(mod) && !ThrowerBunny(start)) {
                        ret.SetThrowerInt(thr.throwerId, "bn", 1);
                    }
                    if (ThrowerBunnyActive(mod) != ThrowerBunnyActive(start)) {
                        ret.SetThrowerInt(thr.throwerId, "bna", ThrowerBunnyActive(mod) ? 1 : 0);
                    }
                }
            }
        }
		DateTime me = Dir.gm.Now.Date;
		DateTime cal = Dir.gm.Now.Date;
		for (int days = 0; days <= superSkillDetailDays; days++) {
			for (int levels = 0; levels < Dir.gm.levels.Count; levels++) {
				JavelinLevel level = Dir.gm.levels[levels];
				// Distances are stored in full when they grew, matching the max merge in
				// AddProgress.
				float dif = GetSuperSkillDistance(level, cal, me, true) - 
				            startState.GetSuperSkillDistance(level, cal, me, true);
				if (dif > 0) {
					ret.SetSuperSkillDistance(level, cal, GetSuperSkillDistance(level, cal, me, true), true);
				}
			}
			// Bonus is stored only as the positive difference, because AddProgress adds it.
			// Example: 5 at start and 8 now store 3.
			float bonusDif = GetSuperSkillBonus(cal, me, true) - 
			            startState.GetSuperSkillBonus(cal, me, true);
			if (bonusDif > 0) {
				ret.SetSuperSkillBonus(cal, bonusDif, true);
			}
			float facDif = GetSuperSkillFactor(cal, me, true) - startState.GetSuperSkillFactor(cal, me, true);
			if (facDif > 0) {
				ret.SetSuperSkillFactor(cal, GetSuperSkillFactor(cal, me, true), true);
			}
			cal = cal.AddDays(-1);
		}
		// Achievements and purchases are reported as the current list minus startState's.
		if (Achievements != null && !Collections.SameContents(Achievements, startState.Achievements, false, true)) {
			List<string> diff = new List<string>(Achievements);
            diff.RemoveAll(startState.Achievements);
            ret.Achievements = diff;		
        }
		if (Purchases != null && !Collections.SameContents(Purchases, startState.Purchases, false, true)) {
			List<string> diff = new List<string>(Purchases);
            diff.RemoveAll(startState.Purchases);
            ret.Purchases = diff;		
        }
		return ret;
	}

	/// <summary>
	/// Applies a GetProgress result on top of this account. For each equipment id, the merged list
	/// keeps this account's times and adds times not yet present while the list is below
	/// maxConcurrentActive. Example: max 2, own [t1] and progress [t1, t2, t3] give [t1, t2].
	/// </summary>
	public void AddProgress(OurPlayerAccount progress) {
		Coins += progress.Coins;
        var otherEqs = progress.OwnedEquipment;
        if (otherEqs != null) {
            if (OwnedEquipment == null) {
                OwnedEquipment = otherEqs;
            }
            else {
                var myEqs = OwnedEquipment;
                var addedEqs = new Dictionary<string, List<object>>(myEqs);
                foreach (var pair in otherEqs) {
                    var eq = Dir.gm.GetEquipment(pair.Key);
                    addedEqs[pair.Key] = new List<object>();
                    if (myEqs.ContainsKey(pair.Key)) {
                        for (int i = 0; i < myEqs[pair.Key].Count; i++)
                            addedEqs[pair.Key].Add(myEqs[pair.Key][i]);
                    }
                    for (int i = 0; i < pair.Value.Count; i++) {
                        if (!addedEqs[pair.Key].Contains(pair.Value[i]) && addedEqs[pair.Key].Count < eq.maxConcurrentActive) {
                            addedEqs[pair.Key].Add(pair.Value[i]);
                        }
                    }
                }
                OwnedEquipment = addedEqs;
            }
        }
        // Throwers missing here are copied whole. For owned ones only gains apply: flags are owned
        // and activated but never cleared, and strength and speed are only raised.
        if (progress.OwnedThrowers != null) {
            foreach (var otherThrTrSpec in progress.OwnedThrowers.Values) {
                string thrId = ThrowerId(otherThrTrSpec);
                if (!OwnedThrowers.ContainsKey(thrId)) {
                    // Thrower was not owned to start with. Server counts this as progress.
                    OwnedThrowers[thrId] = new Dictionary<string, object>(otherThrTrSpec);
                }
                var serverTrSpec = otherThrTrSpec;
                var localTrSpec = OwnedThrowers[thrId];
                if (ThrowerRage(serverTrSpec) && !ThrowerRage(localTrSpec)) {
                    AddThrowerRage(thrId);
                }
                if (ThrowerRageActive(serverTrSpec) && !ThrowerRageActive(localTrSpec)) {
                    ActivateThrowerRage(thrId);
                }
                if (ThrowerZen(serverTrSpec) && !ThrowerZen(localTrSpec)) {
                    AddThrowerZen(thrId);
                }
                if (ThrowerZenActive(serverTrSpec) && !ThrowerZenActive(localTrSpec)) {
                    ActivateThrowerZen(thrId);
                }
                if (ThrowerBunny(serverTrSpec) && !ThrowerBunny(localTrSpec)) {
                    AddThrowerBunny(thrId);
                }
                if (ThrowerBunnyActive(serverTrSpec) && !ThrowerBunnyActive(localTrSpec)) {
                    ActivateThrowerBunny(thrId);
                }
                if (ThrowerStrength(serverTrSpec) > ThrowerStrength(localTrSpec)) {
                    SetThrowerInt(thrId, "st", ThrowerStrength(serverTrSpec));
                }
                if (ThrowerSpeed(serverTrSpec) > ThrowerSpeed(localTrSpec)) {
                    SetThrowerInt(thrId, "sp", ThrowerSpeed(serverTrSpec));
                }
            }
        }
		DateTime me = Dir.gm.Now.Date;
		DateTime cal = Dir.gm.Now.Date;
		// Per day, distances and factors take the larger value, while bonuses are added.
		for (int days = 0; days <= superSkillDetailDays; days++) {
			for (int levels = 0; levels < Dir.gm.levels.Count; levels++) {
				JavelinLevel level = Dir.gm.levels[levels];
				float otherDist = progress.GetSuperSkillDistance(level, cal, me, true);
				float myDist = GetSuperSkillDistance(level, cal, me, true);
				if (otherDist > myDist) {
					SetSuperSkillDistance(level, cal, otherDist, true);
				}
            }
			float otherBonus = progress.GetSuperSkillBonus(cal, me, true);
			if (otherBonus > 0) {
				AddSuperSkillBonus(cal, otherBonus);
			}
			float otherFact = progress.GetSuperSkillFactor(cal, me, true);
			float myFact = GetSuperSkillFactor(cal, me, true);
			if (otherFact > myFact) {
				SetSuperSkillFactor(cal, otherFact, true);
			}
			cal = cal.AddDays(-1);
		}
		// Achievements already held are skipped. Purchases are appended with duplicates, and each
		// one recomputes PurchaseValue.
		if (!progress.Achievements.IsNullOrEmpty()) {
			for (int i = 0; i < progress.Achievements.Count; i++) {
				if (!HasAchievement(progress.Achievements[i])) {
					AddAchievement(progress.Achievements[i]);
				}
			}
		}
		if (!progress.Purchases.IsNullOrEmpty()) {
			for (int i = 0; i < progress.Purchases.Count; i++) {
				AddPurchase(progress.Purchases[i]);
			}
		}
	}

	public void OnFinalScore() {
		// Add scores to late online result queue. This is only meaningful 
		// if network is unavailable, and is used to "hedge" for the available
		// result in case network is disconnected particularly badly.
		if (Dir.rules.FinalScore <= 0) {
			return;
		}
		if (Dir.gm.CurrentMode != GameMode.Online) {
			return;
		}
		if (Dir.gm.CurrentThrowRecord.playerId != PublicId) {
			return;
		}
		if (lateOnlineResults == null) {
			lateOnlineResults = new Queue<float>();
		}
		// Only add if the value is reasonably close to average.
		if (lateOnlineResults.Count == 0 ||
		    Dir.rules.FinalScore > 0.6f * lateOnlineResults.Average(x => x)) {
			// Example: with an average of 50 the bar is 30, so 31 is queued and 30 is not. The
			// first score is always queued.
			lateOnlineResults.Enqueue(Dir.rules.FinalScore);
		}
		// Once more than 20 scores are held, the oldest is dropped.
		if (lateOnlineResults.Count > 20) {
			lateOnlineResults.Dequeue();
		}
	}

	/// <summary>
	/// Highest queued score, or Dir.hsm.AlltimeBestResult when the queue is empty. Setting it
	/// replaces the queue with that single value.
	/// </summary>
	public float LateBestOnlineResult { 
		get {
			if (lateOnlineResults == null || lateOnlineResults.Count == 0) {
				return Dir.hsm.AlltimeBestResult;
			}
			else {
				return lateOnlineResults.Max (x => x);
			}
		}
		set {
			lateOnlineResults = new Queue<float>();
			lateOnlineResults.Enqueue(value);
		}
	}

	/// <summary>
	/// The country part is left out when CountryCode is empty.
	/// </summary>
	public override string ToString ()
	{
		return string.Format ("[OurPlayerAccount: {0}{1} Coins={2} RankingLeague={3}]",
		                      base.ToString(),
		                      string.IsNullOrEmpty (CountryCode) ? string.Empty : " CountryCode=" + CountryCode,
		                      Coins, RankingLeague);
	}
}
