/*
 * Keeps the game's highscore lists in one cache keyed by list name. It records finished throws and
 * coin earnings into those lists and runs a background loop that fetches, saves and uploads them.
 * Most list names combine the level id with the day, week, country or league, so each getter finds
 * or creates the list for the current period. The current level and account values come through
 * Dir. Start launches a coroutine that repeats fetch, save and send once an account session
 * exists. Throw targets are prefab instances built from list entries, and their getters drop any
 * target whose list is no longer current.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using System.Collections;
using System.Collections.Generic;
using System;

public class HighscoresManager : Singleton<HighscoresManager>
{
    /// <summary>
    /// Name parts for positive league numbers. GetLeagueName cycles through subs fastest, then
    /// groups, then counts a division once both are exhausted, so both arrays must be non-empty for
    /// its modulo math.
    /// </summary>
    public string[] proLeagueGroups;
    public string[] proLeagueSubs;

    /// <summary>
    /// Name parts for negative league numbers, indexed the same way as the pro arrays.
    /// </summary>
    public string[] newLeagueGroups;
    public string[] newLeagueSubs;

    /// <summary>
    /// Prefabs instantiated by SetTarget. Each prefab's personal flag and targetType decide whether
    /// a target appears and which entry of its list it shows.
    /// </summary>
    public ThrowTarget countryDailyTopTargetPrefab;
    public ThrowTarget friendAlltimeTopTargetPrefab;
    public ThrowTarget friendDailyTopTargetPrefab;
    public ThrowTarget leagueLevelTopTargetPrefab;
    public ThrowTarget personalAlltimeTopTargetPrefab;
    public ThrowTarget personalDailyTopTargetPrefab;
    public ThrowTarget worldDailyTopTargetPrefab;
    public ThrowTarget competitionTargetPrefab;

    /// <summary>
    /// Live target instances. The public properties below clear these references when their list
    /// stops being the current one.
    /// </summary>
    private ThrowTarget _countryDailyTopTarget;
    private ThrowTarget _friendAlltimeTopTarget;
    private ThrowTarget _friendDailyTopTarget;
    private ThrowTarget _leagueLevelTopTarget;
    private ThrowTarget _personalAlltimeTopTarget;
    private ThrowTarget _personalDailyTopTarget;
    private ThrowTarget _worldDailyTopTarget;
    private ThrowTarget _competitionTarget;

    public bool sendScoresInDebugMode = true;

    /// <summary>
    /// Invoked when the server answers a fetch or a write with ObsoleteClient.
    /// </summary>
    public Action ObsoleteClientCallbacks;
    /// <summary>
    /// Set only in SendHighscores after an account or address ban reply. Once true, every later
    /// send pass returns early, and nothing in this class clears it.
    /// </summary>
    public bool BannedFromLists { get; private set; }

    private ScoresFetchRequest activeFetchRequest;
    private ScoresWriteRequest activeWriteRequest;

    /// <summary>
    /// Lists keyed by list name. Because most names embed the day or week, a new period produces a
    /// new key and a fresh list. Old keys stay in the dictionary, since this class only adds or
    /// replaces entries.
    /// </summary>
    public Dictionary<string, OurHighScoreList> topCache = new Dictionary<string, OurHighScoreList>();

    /// <summary>
    /// Zero means no league. Positive numbers map to pro names and negative ones to start-group
    /// names, both counted from 1.
    /// </summary>
    public string GetLeagueName(int leagueNumber)
    {
        if (leagueNumber == 0)
        {
            return "No League";
        }
        else if (leagueNumber > 0)
        {
            // Shifts to a zero-based index. Example with 3 groups and 4 subs: league 14 becomes
            // 13, giving division 13/12 = 1, group (13/4)%3 = 0 and sub 13%4 = 1, so the name
            // starts with the translated division label and 1.
            leagueNumber = leagueNumber - 1;

            var subGroup = leagueNumber / (proLeagueGroups.Length * proLeagueSubs.Length);
            var group = (leagueNumber / proLeagueSubs.Length) % proLeagueGroups.Length;
            var subleague = leagueNumber % proLeagueSubs.Length;

            // Division 0 is the first full cycle of group and sub names and gets no prefix.
            var subGroupString = subGroup == 0 ? string.Empty : OurTools.Translate("League_Division") + " " + subGroup + " ";

            var proLeagueGroupString = OurTools.Translate("League_ProGroup_" + proLeagueGroups[group]);
            var proLeagueSubString = OurTools.Translate("League_ProSubGroup_" + proLeagueSubs[subleague]);

            return subGroupString + proLeagueGroupString + " " + proLeagueSubString + " " + OurTools.Translate("League");
        }
        else
        {
            // Negates and shifts, so -1 becomes index 0. With 2 groups and 3 subs, -5 gives 4:
            // division 4/6 = 0, group (4/3)%2 = 1 and sub 4%3 = 1.
            leagueNumber = (leagueNumber * -1) - 1;

            var subGroup = leagueNumber / (newLeagueGroups.Length * newLeagueSubs.Length);
            var group = (leagueNumber / newLeagueSubs.Length) % newLeagueGroups.Length;
            var subleague = leagueNumber % newLeagueSubs.Length;

            var newLeagueGroupString = OurTools.Translate("League_NewGroup_" + newLeagueGroups[group]);
            var newLeagueSubString = OurTools.Translate("League_NewSubGroup_" + newLeagueSubs[subleague]);

            // Here the division number is appended at the end rather than prefixed, and it is
            // again omitted for division 0.
            var subGroupString = subGroup == 0 ? string.Empty : " " + subGroup;

            return OurTools.Translate("Start Group") + " " + newLeagueGroupString + " " + newLeagueSubString + subGroupString;
        }
    }

    /// <summary>
    /// Matches by reference against the lists for the current level and period. A list from an
    /// earlier day or another level falls through to the logged default.
    /// </summary>
    public string GetTopName(OurHighScoreList top)
    {
        if (top == LeagueLevelTop)
        {
            return OurTools.Translate("Rankings_Todays Entries") + " - " + Dir.lev.LevelName;
        }
        else if (top == FriendDailyTop)
        {
            return OurTools.Translate("Result_Daily Friend Top") + " - " + Dir.lev.LevelName;
        }
        else if (top == FriendAlltimeTop)
        {
            return OurTools.Translate("Result_Friends Top") + " - " + Dir.lev.LevelName;
        }
        else if (top == CountryDailyTop)
        {
            return OurTools.Translate("Result_Daily Country Top") + " - " + Dir.lev.LevelName;
        }
        else if (top == WorldDailyTop)
        {
            return OurTools.Translate("Result_Daily World Top") + " - " + Dir.lev.LevelName;
        }
        else if (top == CurrentCompetitionTop)
        {
            return OurTools.Translate("Result_Competition Stats") + " - " + Dir.lev.LevelName;
        }
        else if (top == WorldWeeklyEarnersTop)
        {
            return OurTools.Translate("Result_Weekly World Top Earners");
        }
        // An unmatched list falls back to its raw name after logging.
        SLog.e("HighscoresManager::GetTopName - not implemented for " + top.fileName + " / " + top.listName);
        return top.listName;
    }

    /// <summary>
    /// Reads the player's best entry in that level's friends daily list. A result of 0 stands for
    /// no entry, and UpdateLeagueCompositeTops treats 0 as no result today.
    /// </summary>
    public float GetTodaysBestResult(string levelId)
    {
        var te = GetFriendDailyTop(levelId).GetBestScore(EntryId);
        return te == null ? 0 : te.Value;
    }
    public float TodaysBestResult { get { return GetTodaysBestResult(Dir.lev.levelId); } }

    public float GetAlltimeBestResult(string levelId)
    {
        var bestScore = GetFriendAlltimeTop(levelId).GetBestScore(EntryId);
        return bestScore == null ? 0 : bestScore.Value;
    }
    public float AlltimeBestResult { get { return GetAlltimeBestResult(Dir.lev.levelId); } }

    /// <summary>
    /// Highest friends all-time best across every level. Returns null when any of those lists still
    /// needs a server sync, so a partly loaded state is not reported as the record.
    /// </summary>
    public float? PlayersLongestThrow
    {
        get
        {
            float best = 0;

            for (int i = 0; i < Dir.gm.levels.Count; i++)
			{
                var friendAlltimeTop = GetFriendAlltimeTop(Dir.gm.levels[i].levelId);
                if (friendAlltimeTop.NeedsServerSync)
                {
                    // A single unsynced level makes the whole answer unknown.
                    return null;
                }
                var bestScore = friendAlltimeTop.GetBestScore(EntryId);
                if (bestScore == null)
                {
                    continue;
                }
                if (bestScore.Value > best)
                {
                    best = bestScore.Value;
                }
            }

            return best;
        }
    }

    /// <summary>
    /// Returns the stored instance only while its list is the current one. After a level or day
    /// change the reference is cleared here and the property reports null.
    /// </summary>
    public ThrowTarget CountryDailyTopTarget
    {
        get
        {
            if (_countryDailyTopTarget == null || _countryDailyTopTarget.TargetHighScoreList != CountryDailyTop)
            {
                _countryDailyTopTarget = null;
            }
            return _countryDailyTopTarget;
        }
        private set
        {
            _countryDailyTopTarget = value;
        }
    }

    public ThrowTarget FriendAlltimeTopTarget
    {
        get
        {
            if (_friendAlltimeTopTarget == null || _friendAlltimeTopTarget.TargetHighScoreList != FriendAlltimeTop)
            {
                _friendAlltimeTopTarget = null;
            }
            return _friendAlltimeTopTarget;
        }
        private set
        {
            _friendAlltimeTopTarget = value;
        }
    }

    public ThrowTarget FriendDailyTopTarget
    {
        get
        {
            if (_friendDailyTopTarget == null || _friendDailyTopTarget.TargetHighScoreList != FriendDailyTop)
            {
                _friendDailyTopTarget = null;
            }
            return _friendDailyTopTarget;
        }
        private set
        {
            _friendDailyTopTarget = value;
        }
    }

    public ThrowTarget LeagueLevelTopTarget
    {
        get
        {
            if (_leagueLevelTopTarget == null || _leagueLevelTopTarget.TargetHighScoreList != LeagueLevelTop)
            {
                _leagueLevelTopTarget = null;
            }
            return _leagueLevelTopTarget;
        }
        private set
        {
            _leagueLevelTopTarget = value;
        }
    }

    /// <summary>
    /// Has no validity check: this target is created once and reused, and
    /// UpdatePersonalAlltimeTopTarget resets its list and entry.
    /// </summary>
    public ThrowTarget PersonalAlltimeTopTarget
    {
        get
        {
            return _personalAlltimeTopTarget;
        }
        private set
        {
            _personalAlltimeTopTarget = value;
        }
    }

    /// <summary>
    /// Validated against the friends daily list, the same list UpdatePersonalDailyTopTarget builds
    /// it from.
    /// </summary>
    public ThrowTarget PersonalDailyTopTarget
    {
        get
        {
            if (_personalDailyTopTarget == null || _personalDailyTopTarget.TargetHighScoreList != FriendDailyTop)
            {
                _personalDailyTopTarget = null;
            }
            return _personalDailyTopTarget;
        }
        private set
        {
            _personalDailyTopTarget = value;
        }
    }

    public ThrowTarget WorldDailyTopTarget
    {
        get
        {
            if (_worldDailyTopTarget == null || _worldDailyTopTarget.TargetHighScoreList != WorldDailyTop)
            {
                _worldDailyTopTarget = null;
            }
            return _worldDailyTopTarget;
        }
        private set
        {
            _worldDailyTopTarget = value;
        }
    }

    /// <summary>
    /// Valid only in Competition mode against the competition list, or in Online mode against the
    /// online list. In any other mode the reference is cleared.
    /// </summary>
    public ThrowTarget CompetitionTarget
    {
        get
        {
            if (_competitionTarget != null)
            {
                if (Dir.gm.CurrentMode == GameMode.Competition)
                {
                    if (_competitionTarget.TargetHighScoreList != CurrentCompetitionTop)
                    {
                        _competitionTarget = null;
                    }
                }
                else if (Dir.gm.CurrentMode == GameMode.Online)
                {
                    if (_competitionTarget.TargetHighScoreList != CurrentOnlineTop)
                    {
                        _competitionTarget = null;
                    }
                }
                else
                {
                    _competitionTarget = null;
                }
            }
            return _competitionTarget;
        }
        private set
        {
            _competitionTarget = value;
        }
    }

    /// <summary>
    /// Builds a new list on each read through the validated getters, so stale targets are left out.
    /// TargetsProgressed and TargetsImproved iterate this list.
    /// </summary>
    public List<ThrowTarget> ThrowTargets
    {
        get
        {
            List<ThrowTarget> throwTargets = new List<ThrowTarget>();
            if (CountryDailyTopTarget != null)
            {
                throwTargets.Add(CountryDailyTopTarget);
            }
            if (FriendAlltimeTopTarget != null)
            {
                throwTargets.Add(FriendAlltimeTopTarget);
            }
            if (FriendDailyTopTarget != null)
            {
                throwTargets.Add(FriendDailyTopTarget);
            }
            if (LeagueLevelTopTarget != null)
            {
                throwTargets.Add(LeagueLevelTopTarget);
            }
            if (PersonalAlltimeTopTarget != null)
            {
                throwTargets.Add(PersonalAlltimeTopTarget);
            }
            if (PersonalDailyTopTarget != null)
            {
                throwTargets.Add(PersonalDailyTopTarget);
            }
            if (WorldDailyTopTarget != null)
            {
                throwTargets.Add(WorldDailyTopTarget);
            }
            if (CompetitionTarget != null)
            {
                throwTargets.Add(CompetitionTarget);
            }
            return throwTargets;
        }
    }

    /// <summary>
    /// Passes through the server clock kept by WebScores. IsServerTimeValid decides whether
    /// UpdateHighscoreLists queues a time-only request.
    /// </summary>
    public DateTime? ServerTime { get { return WebScores.Instance.CurrentTime; } }
    public bool IsServerTimeValid { get { return WebScores.Instance.IsServerTimeValid; } }

    /// <summary>
    /// Player id used for all own entries. Before the account has a public id it is the literal
    /// LOCAL, which OnPlayerLoggedIn later rewrites to the real id.
    /// </summary>
    public string EntryId
    {
        get
        {
            return string.IsNullOrEmpty(Dir.acco.PublicId) ? "LOCAL" : Dir.acco.PublicId;
        }
    }
    public string EntryName
    {
        get
        {
            return Dir.acco.PublicName;
        }
    }

    /// <summary>
    /// The sync loop starts with the component and keeps running until WebScores reports an
    /// obsolete client.
    /// </summary>
    void Start()
    {
        StartCoroutine(ManageHighscoreLists());
    }

    #region General

    #region world daily

    /// <summary>
    /// Changes with the day. For level lev1 on day-of-year 45, the name is lev1_WD2_ followed by
    /// the year, then d45.
    /// </summary>
    public string GetWorldDailyTopName(string levelId)
    {
        return levelId + "_WD2_" + Dir.gm.Now.Year + "d" + ElriNex.Times.GetDayOfYear(Dir.gm.Now);
    }
    public string WorldDailyTopName { get { return GetWorldDailyTopName(Dir.lev.levelId); } }

    /// <summary>
    /// Each Get...Top method follows one pattern: build the period name, create and cache a list
    /// under it on first request, then return the cached list. Repeated calls within a period
    /// therefore share one instance.
    /// </summary>
    public OurHighScoreList GetWorldDailyTop(string levelId)
    {
        var named = GetWorldDailyTopName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList, 200);
            // The file name is the same for every day's list of this level, unlike the list name.
            newScoreList.fileName = levelId + "_WD.txt";
            newScoreList.sendScores = true;
            topCache[named] = newScoreList;

        }
        return topCache[named];
    }
    public OurHighScoreList WorldDailyTop { get { return GetWorldDailyTop(Dir.lev.levelId); } }

    #endregion

    #region country daily

    
    /// <summary>
    /// Includes the account country code, so a country change mid-day yields a different list.
    /// </summary>
    public string GetCountryDailyTopName(string levelId)
    {
        return levelId + "_CD2_" + Dir.acco.CountryCode + "_" + Dir.gm.Now.Year + "d" + ElriNex.Times.GetDayOfYear(Dir.gm.Now);
    }

    public string CountryDailyTopName { get { return GetCountryDailyTopName(Dir.lev.levelId); } }

    public OurHighScoreList GetCountryDailyTop(string levelId)
    {
        var named = GetCountryDailyTopName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList, 100);
            newScoreList.fileName = levelId + "_CD.txt";
            newScoreList.sendScores = true;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList CountryDailyTop { get { return GetCountryDailyTop(Dir.lev.levelId); } }

    #endregion

    #region friend alltime

    /// <summary>
    /// Has no date part, giving one list per level for all time.
    /// </summary>
    public string GetFriendAlltimeTopName(string levelId)
    {
        return levelId + "_alltime2";
    }
    public string FriendAlltimeTopName { get { return GetFriendAlltimeTopName(Dir.lev.levelId); } }

    public OurHighScoreList GetFriendAlltimeTop(string levelId)
    {
        var named = GetFriendAlltimeTopName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.fileName = levelId + "_alltime.txt";
            newScoreList.sendScores = true;
            // isFriendList restricts the fetch filter to friends and self, and the fetch handler
            // passes changed friend sets into the list.
            newScoreList.isFriendList = true;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList FriendAlltimeTop { get { return GetFriendAlltimeTop(Dir.lev.levelId); } }

    #endregion

    #region friend daily

    public string GetFriendDailyTopName(string levelId)
    {
        // Same date scheme as world daily, with a different tag.
        return levelId + "_PB2_" + Dir.gm.Now.Year + "d" + ElriNex.Times.GetDayOfYear(Dir.gm.Now);
    }

    public string FriendDailyTopName { get { return GetFriendDailyTopName(Dir.lev.levelId); } }

    public OurHighScoreList GetFriendDailyTop(string levelId)
    {
        var named = GetFriendDailyTopName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.fileName = levelId + "_FDT.txt";
            newScoreList.sendScores = true;
            newScoreList.isFriendList = true;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }

    public OurHighScoreList FriendDailyTop { get { return GetFriendDailyTop(Dir.lev.levelId); } }

    #endregion

    #region online

    /// <summary>
    /// Uses a fixed name, so one list lasts as long as the cache. sendScores is false, and the list
    /// is not in RelevantTops, so the sync loop neither fetches nor sends it.
    /// </summary>
    public string CurrentOnlineTopName { get { return "ONL"; } }
    public OurHighScoreList CurrentOnlineTop
    {
        get
        {
            if (!topCache.ContainsKey(CurrentOnlineTopName))
            {
                var newScoreList = new OurHighScoreList(CurrentOnlineTopName, HighScoreListType.RankingList);
                newScoreList.sendScores = false;
                topCache[CurrentOnlineTopName] = newScoreList;
            }
            return topCache[CurrentOnlineTopName];
        }
    }

    #endregion

    #region competition

    public string CurrentCompetitionTopName { get { return "COMP"; } }

    public OurHighScoreList CurrentCompetitionTop
    {
        get
        {
            if (!topCache.ContainsKey(CurrentCompetitionTopName))
            {
                var newScoreList = new OurHighScoreList(CurrentCompetitionTopName, HighScoreListType.HighScoresList);
                newScoreList.sendScores = false;
                topCache[CurrentCompetitionTopName] = newScoreList;
            }
            return topCache[CurrentCompetitionTopName];
        }
    }

    /// <summary>
    /// Returns null when the account has no league. Otherwise the name combines level, year, week
    /// number and league number.
    /// </summary>
    public string GetLeagueCompetitionListName(string levelId)
    {
        var leagueNo = Dir.acco.RankingLeague;
        if (leagueNo == 0)
        {
            return null;
        }

        return "LCOMP_" + levelId + "_" + Dir.gm.Now.Year + "w" + ElriNex.Times.GetWeekNumber(Dir.gm.Now) + "_" + leagueNo;
    }

    /// <summary>
    /// Returns null for league 0 before touching the cache, so callers must null-check the result,
    /// as RelevantTops and SendHighscores do.
    /// </summary>
    public OurHighScoreList GetLeagueCompetitionList(string levelId)
    {
        var leagueNo = Dir.acco.RankingLeague;
        if (leagueNo == 0)
        {
            return null;
        }

        var named = GetLeagueCompetitionListName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.sendScores = true;

            newScoreList.fileName = levelId + "_LCOMP.txt";

            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList LeagueCompetitionList { get { return GetLeagueCompetitionList(Dir.lev.levelId); } }

    public string GetGenericCompetitionListName(string levelId)
    {

        // Competition name is different to league one, because the server keeps them separate anyway
        return "COMP_" + levelId;
    }

    /// <summary>
    /// Gathers competition entries from all leagues and weeks of a level. The broad fetch in
    /// UpdateHighscoreLists asks for every LCOMP_ name of the level, and HandleScoresFetchRoutine
    /// files uncached LCOMP_ scores here.
    /// </summary>
    public OurHighScoreList GetGenericCompetitionList(string levelId)
    {
        var named = GetGenericCompetitionListName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.sendScores = true;

            newScoreList.fileName = levelId + "_COMP.txt";

            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList GenericCompetitionList { get { return GetGenericCompetitionList(Dir.lev.levelId); } }
    #endregion

    #region league level

    public string GetLeagueLevelTopName(string levelId)
    {
        var leagueNo = Dir.acco.RankingLeague;
        if (leagueNo == 0)
        {
            return null;
        }

        // Puts the date first, then the level, then the league.
        return "LLT2_" + Dir.gm.Now.Year + "d" + ElriNex.Times.GetDayOfYear(Dir.gm.Now) + "_" + levelId + "_" + leagueNo;
    }

    public OurHighScoreList GetLeagueLevelTop(string levelId)
    {

        var leagueNo = Dir.acco.RankingLeague;
        if (leagueNo == 0)
        {
            return null;
        }

        var named = GetLeagueLevelTopName(levelId);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.fileName = levelId + "_LT.txt";
            newScoreList.sendScores = true;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList LeagueLevelTop { get { return GetLeagueLevelTop(Dir.lev.levelId); } }

    #endregion 

    #region world weekly top earner

    /// <summary>
    /// The only list with minSendImprove and visibleScores set. Its visibleScores of 100 becomes
    /// its fetch limit.
    /// </summary>
    public OurHighScoreList GetWorldWeeklyEarnersTop()
    {
        var named = GetWorldWeeklyEarnersTopName();
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.fileName = "WWE.txt";
            newScoreList.sendScores = true;
            newScoreList.minSendImprove = 200;
            newScoreList.visibleScores = 100;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList WorldWeeklyEarnersTop { get { return GetWorldWeeklyEarnersTop(); } }

    #endregion

    #region league daily tops

    public string GetLeagueDailyTopName(int leagueNum)
    {
        if (leagueNum == 0)
        {
            return null;
        }
        // One list per league and day across all levels. UpdateLeagueCompositeTops fills it with
        // the day's summed level bests.
        return "LDT2_" + Dir.gm.Now.Year + "d" + ElriNex.Times.GetDayOfYear(Dir.gm.Now) + "_" + leagueNum;
    }

    public OurHighScoreList GetLeagueDailyTop()
    {
        var leagueNo = Dir.acco.RankingLeague;
        if (leagueNo == 0)
        {
            return null;
        }

        var named = GetLeagueDailyTopName(leagueNo);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.fileName = "LDT.txt";
            newScoreList.sendScores = true;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }
    public OurHighScoreList LeagueDailyTop { get { return GetLeagueDailyTop(); } }

    #endregion

    #region league weekly tops

    public string GetLeagueWeeklyTopName(int leagueNum)
    {

        if (leagueNum == 0)
        {
            return null;
        }
        // Weekly counterpart, with an LWT prefix and no separator before the year.
        return "LWT" + Dir.gm.Now.Year + "w" + ElriNex.Times.GetWeekNumber(Dir.gm.Now) + "_" + leagueNum;
    }

    /// <summary>
    /// Tied to neither a level nor a league.
    /// </summary>
    public string GetWorldWeeklyEarnersTopName()
    {
        return "WWE" + Dir.gm.Now.Year + "w" + ElriNex.Times.GetWeekNumber(Dir.gm.Now);
    }

    public OurHighScoreList GetLeagueWeeklyTop()
    {
        var leagueNo = Dir.acco.RankingLeague;
        if (leagueNo == 0)
        {
            return null;
        }

        var named = GetLeagueWeeklyTopName(leagueNo);
        if (!topCache.ContainsKey(named))
        {
            var newScoreList = new OurHighScoreList(named, HighScoreListType.RankingList);
            newScoreList.fileName = "LWT.txt";
            newScoreList.sendScores = true;
            topCache[named] = newScoreList;
        }
        return topCache[named];
    }

    public OurHighScoreList LeagueWeeklyTop { get { return GetLeagueWeeklyTop(); } }

    #endregion

    /// <summary>
    /// Names of every list worth keeping for the current period and account. OnListLoaded uses them
    /// to reject lists saved for older days, weeks or leagues. The weekly earners name is added
    /// once per level, which only repeats it.
    /// </summary>
    private List<string> RelevantTopNames
    {
        get
        {
            var relevantTopNames = new List<string>();

            for (int i = 0; i < Dir.gm.levels.Count; i++)
            {
                var levelId = Dir.gm.levels[i].levelId;
                relevantTopNames.Add(GetWorldDailyTopName(levelId));
                relevantTopNames.Add(GetCountryDailyTopName(levelId));
                relevantTopNames.Add(GetFriendDailyTopName(levelId));
                relevantTopNames.Add(GetFriendAlltimeTopName(levelId));
                relevantTopNames.Add(GetGenericCompetitionListName(levelId));
                relevantTopNames.Add(GetWorldWeeklyEarnersTopName());

                if (GetLeagueLevelTopName(levelId) != null)
                {
                    relevantTopNames.Add(GetLeagueLevelTopName(levelId));
                }
                if (GetLeagueCompetitionListName(levelId) != null)
                {
                    relevantTopNames.Add(GetLeagueCompetitionListName(levelId));
                }
            }

            if (Dir.acco.RankingLeague != 0)
            {
                relevantTopNames.Add(GetLeagueDailyTopName(Dir.acco.RankingLeague));
            }
            if (Dir.acco.RankingLeague != 0)
            {
                relevantTopNames.Add(GetLeagueWeeklyTopName(Dir.acco.RankingLeague));
            }

            return relevantTopNames;
        }
    }

    /// <summary>
    /// Reading this creates every relevant list in topCache as a side effect, because it goes
    /// through the Get... methods. It adds the weekly earners list once, after the per-level and
    /// league lists.
    /// </summary>
    public List<OurHighScoreList> RelevantTops
    {
        get
        {
            var relevantTops = new List<OurHighScoreList>();

            for (int i = 0; i < Dir.gm.levels.Count; i++)
            {
                var levelId = Dir.gm.levels[i].levelId;
                relevantTops.Add(GetWorldDailyTop(levelId));
                relevantTops.Add(GetCountryDailyTop(levelId));
                relevantTops.Add(GetFriendDailyTop(levelId));
                relevantTops.Add(GetFriendAlltimeTop(levelId));
                relevantTops.Add(GetGenericCompetitionList(levelId));

                if (GetLeagueLevelTop(levelId) != null)
                {
                    relevantTops.Add(GetLeagueLevelTop(levelId));
                }
                if (GetLeagueCompetitionList(levelId) != null)
                {
                    relevantTops.Add(GetLeagueCompetitionList(levelId));
                }
            }
            if (GetLeagueDailyTop() != null)
            {
                relevantTops.Add(GetLeagueDailyTop());
            }
            if (GetLeagueWeeklyTop() != null)
            {
                relevantTops.Add(GetLeagueWeeklyTop());
            }
            relevantTops.Add(GetWorldWeeklyEarnersTop());

            return relevantTops;
        }
    }

    /// <summary>
    /// Distance lists of the current level only: the lists HandleScore records a finished throw
    /// into.
    /// </summary>
    public List<OurHighScoreList> LevelThrowTops
    {
        get
        {
            var levelThrowTops = new List<OurHighScoreList>();

            // The competition distance lists are intentionally left out here:
            levelThrowTops.Add(WorldDailyTop);
            levelThrowTops.Add(CountryDailyTop);
            levelThrowTops.Add(FriendDailyTop);
            levelThrowTops.Add(FriendAlltimeTop);

            // Special case depends on league
            if (GetLeagueLevelTop(Dir.lev.levelId) != null)
            {
                levelThrowTops.Add(GetLeagueLevelTop(Dir.lev.levelId));
            }
            return levelThrowTops;
        }
    }

    /// <summary>
    /// Accepts a loaded list only if its name belongs to the current period and account, replacing
    /// any list already cached under that name.
    /// </summary>
    public void OnListLoaded(OurHighScoreList list)
    {
        if (RelevantTopNames.Contains(list.listName))
        {
            topCache[list.listName] = list;
        }
    }

    #region API METHODS (send and get)

    /// <summary>
    /// Hooks the four account events. The handlers rewrite player identity in every cached list or
    /// mark it as unsynced.
    /// </summary>
    public void RegisterCallbacks()
    {
        Dir.am.LoginCallbacks += OnPlayerLoggedIn;
        Dir.am.AccountUpdatedCallbacks += OnPlayerUpdated;
        Dir.am.AccountCombinedCallbacks += OnPlayerCombined;
        Dir.am.AccountSwitchedCallbacks += OnPlayerSwitched;
    }

    /// <summary>
    /// Applies only to the player's own account: entries stored under LOCAL before login take the
    /// new public id and name.
    /// </summary>
    private void OnPlayerLoggedIn(WebAccount account)
    {
        if (account == Dir.acco && topCache.Count > 0)
        {
            foreach (var lh in topCache.Values)
            {
                lh.ChangePlayerIdentity("LOCAL", account.PublicId, account.PublicName);
            }
        }
    }

    public void OnPlayerUpdated(OurPlayerAccount acco)
    {
        if (acco != Dir.acco)
        {
            return;
        }
        // Runs when there is no last sync state or the public name differs from it. Own entries
        // are renamed in place without changing the id.
        if (Dir.acco.lastSyncState == null || Dir.acco.PublicName != Dir.acco.lastSyncState.PublicName)
        {
            foreach (var lh in topCache.Values)
            {
                lh.ChangePlayerIdentity(EntryId, EntryId, Dir.acco.PublicName);
            }
        }
    }

    /// <summary>
    /// Moves entries from the old id to the new account, and clears serverSyncTime so each list
    /// counts as never synced.
    /// </summary>
    public void OnPlayerCombined(OurPlayerAccount oldAcco, OurPlayerAccount newAcco)
    {
        foreach (var lh in topCache.Values)
        {
            lh.ChangePlayerIdentity(oldAcco.PublicId, newAcco.PublicId, newAcco.PublicName);
            lh.serverSyncTime = null;
        }
    }

    /// <summary>
    /// Entries are kept, but every list loses its sync time.
    /// </summary>
    public void OnPlayerSwitched(OurPlayerAccount oldAcco, OurPlayerAccount newAcco)
    {
        foreach (var lh in topCache.Values)
        {
            lh.serverSyncTime = null;
        }
    }

    #endregion

    #region FETCH HIGHSCORE LISTS
    /// <summary>
    /// A pure lookup: unlike the Get...Top methods it never creates a list, and it returns null for
    /// unknown names.
    /// </summary>
    public OurHighScoreList GetHighscoreList(string listName)
    {
        if (!topCache.ContainsKey(listName))
        {
            return null;
        }
        return topCache[listName];
    }
    #endregion

    // Will be true if any list was improved with this score
    public bool HandleScore()
    {
        // A final score of 0 records nothing and reports no improvement.
        if (Dir.rules.FinalScore == 0)
        {
            return false;
        }

        bool retVal = false;

        // Extra data stored with each entry: the country code, plus an XXX flag when the account's
        // Xiits is set.
        var entryStartData = new Dictionary<string, object>() { { "cc", Dir.acco.CountryCode } };
        if (Dir.acco.Xiits)
        {
            entryStartData.Add("XXX", true);
        }

        var throwTops = LevelThrowTops;

        for (int i = 0; i < throwTops.Count; i++)
        {
            var list = throwTops[i];
			// A non-null result from Add counts as an improvement of that list.
			if (list.Add(EntryId, EntryName, list.listName, Dir.rules.FinalScore, Dir.gm.Now, entryStartData) != null)
			{
				retVal = true;
			}
        }

        // Must run after the loop, because the league totals read today's best from the friends
        // daily list that was just updated.
        UpdateLeagueCompositeTops(entryStartData);

        // PlayersLongestThrow already includes this throw through the friends all-time list.
        // Equality means this throw is the record across all levels, which triggers the social
        // achievements send.
        if (PlayersLongestThrow != null)
        {
            if (Dir.rules.FinalScore == PlayersLongestThrow.Value)
            {
                Dir.sm.SendSocialAchievements(Dir.acco);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Keeps a running weekly total, with the list's best entry holding the sum so far. Example: a
    /// stored 300 plus 50 coins adds an entry of 350. Non-positive amounts are ignored.
    /// </summary>
    public void AddWorldWeeklyEarnings(int coins)
    {
        if (coins <= 0)
        {
            return;
        }

        var entryStartData = new Dictionary<string, object>() { { "cc", Dir.acco.CountryCode } };
        if (Dir.acco.Xiits)
        {
            entryStartData.Add("XXX", true);
        }

        float newWeeklyTotal = coins + (WorldWeeklyEarnersTop.GetBestScore(EntryId) != null ? WorldWeeklyEarnersTop.GetBestScore(EntryId).Value : 0f);

        WorldWeeklyEarnersTop.Add(EntryId, EntryName, WorldWeeklyEarnersTop.listName, newWeeklyTotal, Dir.gm.Now, entryStartData);
    }

    /// <summary>
    /// Recomputes the league daily and weekly entries from scratch. Nothing happens when the
    /// account has no league.
    /// </summary>
    private void UpdateLeagueCompositeTops(Dictionary<string, object> entryStartData)
    {
        if (Dir.acco.RankingLeague == 0)
        {
            return;
        }
        // Here's where we update league composite tops
        // Copy data from input dictionary to new dictionary for modification
        var dailyEntryData = new Dictionary<string, object>(entryStartData);

        // The daily total is the sum of today's best on each level, skipping levels without a
        // result, and each best is also stored as s_ plus the level id. Example: bests of 40 and
        // 55 on two levels give 95.
        float totalScore = 0;
        for (int i = 0; i < Dir.gm.levels.Count; i++)
        {
            var level = Dir.gm.levels[i];

            float todaysLevelBest = GetTodaysBestResult(level.levelId);

            if (todaysLevelBest == 0)
            {
                continue;
            }

            totalScore += todaysLevelBest;
            dailyEntryData.Add("s_" + level.levelId, todaysLevelBest);
        }

        var leagueDailyTop = LeagueDailyTop;

        leagueDailyTop.Add(EntryId, EntryName, leagueDailyTop.listName, totalScore, Dir.gm.Now, dailyEntryData);

        // From here on, this variable holds the weekly list.
        leagueDailyTop = LeagueWeeklyTop;

        // Copy data from input dictionary to new dictionary for modification
        entryStartData = new Dictionary<string, object>(entryStartData);

        // Get current best for THIS week
        var bestForWeekSoFar = (OurWebScore)leagueDailyTop.GetBestEntry(EntryId);
        // Collects one value per weekday for the top-three sum below.
        var entryDailyValues = new List<float>();

        // Copies each earlier weekday value from the existing weekly entry, skipping today's slot,
        // which is written next.
        for (int i = 0; bestForWeekSoFar != null && i < 7; i++)
        {
            float? prevDailyBest = bestForWeekSoFar.PubDataGetFloat("s_" + i);

            if (prevDailyBest != null && i != Times.GetDayOfWeek(Dir.gm.Now))
            {
                entryStartData.Add("s_" + i, prevDailyBest.Value);
                entryDailyValues.Add(prevDailyBest.Value);
                continue;
            }
        }

        // Today's slot takes the current league daily best, so running this again on the same day
        // replaces today's value instead of adding to it.
        entryStartData.Add("s_" + Times.GetDayOfWeek(Dir.gm.Now), LeagueDailyTop.GetBestScore(EntryId));
        entryDailyValues.Add(LeagueDailyTop.GetBestScore(EntryId).Value);

        // Sorted descending, the three highest days make the weekly score. Example: days of 80,
        // 50, 70 and 30 give 80 + 70 + 50 = 200. With fewer than three days, all of them are
        // summed.
        entryDailyValues.Sort();
        entryDailyValues.Reverse();

        float bestForWeek = 0;
        for (int i = 0; i < 3 && i < entryDailyValues.Count; i++)
        {
            bestForWeek += entryDailyValues[i];
        }

        // The old weekly entry is removed before the recomputed one is added, so the player keeps
        // a single weekly entry.
        leagueDailyTop.RemoveEntry(bestForWeekSoFar);
        leagueDailyTop.Add(EntryId, EntryName, leagueDailyTop.listName, bestForWeek, Dir.gm.Now, entryStartData);
    }

    /// <summary>
    /// Ranks one weekday among the player's stored weekly day values, where 0 means no other day
    /// scored higher. Returns -1 when the weekly list, the entry or that day's value is missing.
    /// Example: s_0 = 40, s_2 = 90, s_4 = 60 and dayOfWeek 4 give rank 1.
    /// </summary>
    public int GetWeeklyRank(int dayOfWeek)
    {
        if (LeagueWeeklyTop == null || LeagueWeeklyTop.GetBestEntry(EntryId) == null)
        {
            return -1;
        }

        var bestForWeekSoFar = LeagueWeeklyTop.GetBestEntry(EntryId);

        var myScore = bestForWeekSoFar.PubDataGetFloat("s_" + dayOfWeek);

        if (myScore == null)
        {
            return -1;
        }

        var rank = 0;
        for (int i = 0; i < 7; i++)
        {
            var otherDayScore = bestForWeekSoFar.PubDataGetFloat("s_" + i);

            // Missing days and the day itself are not compared, and ties do not raise the rank.
            if (otherDayScore == null || i == dayOfWeek)
            {
                continue;
            }
            if (otherDayScore != null && myScore != null && otherDayScore.Value > myScore.Value)
            {
                rank ++;
            }
        }
        return rank;
    }

    #endregion

    #region targets

    /// <summary>
    /// Each update rebuilds its target from the current list and requires at least one entry.
    /// SetTarget destroys the old instance first.
    /// </summary>
    private void UpdateCountryDailyTopTarget()
    {
        SetTarget(countryDailyTopTargetPrefab, ref _countryDailyTopTarget, CountryDailyTop, 1);
    }
    private void UpdateFriendAlltimeTopTarget()
    {
        SetTarget(friendAlltimeTopTargetPrefab, ref _friendAlltimeTopTarget, FriendAlltimeTop, 1);
    }
    private void UpdateFriendDailyTopTarget()
    {
        SetTarget(friendDailyTopTargetPrefab, ref _friendDailyTopTarget, FriendDailyTop, 1);
    }
    private void UpdateLeagueLevelTopTarget()
    {
        SetTarget(leagueLevelTopTargetPrefab, ref _leagueLevelTopTarget, LeagueLevelTop, 1);
    }
    /// <summary>
    /// Competition mode uses the competition list, and Online mode uses the online list only while
    /// the online game is playing. Otherwise any existing target object is destroyed, and the
    /// getter then drops the reference.
    /// </summary>
    private void UpdateCompetitionTopTarget()
    {
        if (Dir.gm.CurrentMode == GameMode.Competition)
        {
            SetTarget(competitionTargetPrefab, ref _competitionTarget, CurrentCompetitionTop, 1);
        }
        else if (Dir.gm.CurrentMode == GameMode.Online && Dir.ogc.CurrentState == OnlineGameState.Playing)
        {
            SetTarget(competitionTargetPrefab, ref _competitionTarget, CurrentOnlineTop, 1);
        }
        else if (_competitionTarget != null)
        {
            Destroy(_competitionTarget.gameObject);
        }
    }
    /// <summary>
    /// This target is not taken from a list entry. It is created once, then given a fresh entry
    /// holding the player's id, name and all-time best, and pointed at the friends all-time list.
    /// </summary>
    private void UpdatePersonalAlltimeTopTarget()
    {
        if (_personalAlltimeTopTarget == null)
        {
            _personalAlltimeTopTarget = Instantiate(personalAlltimeTopTargetPrefab);
            _personalAlltimeTopTarget.name = personalAlltimeTopTargetPrefab.name;
        }
        OurWebScore te = new OurWebScore();
        te.playerId = EntryId;
        te.playerName = EntryName;
        te.score = AlltimeBestResult;
        _personalAlltimeTopTarget.Entry = te;
        _personalAlltimeTopTarget.TargetHighScoreList = FriendAlltimeTop;
    }
    private void UpdatePersonalDailyTopTarget()
    {
        SetTarget(personalDailyTopTargetPrefab, ref _personalDailyTopTarget, FriendDailyTop, 1);
    }
    private void UpdateWorldDailyTopTarget()
    {
        SetTarget(worldDailyTopTargetPrefab, ref _worldDailyTopTarget, WorldDailyTop, 1);
    }
    /// <summary>
    /// Refreshes all eight targets in one pass.
    /// </summary>
    public void UpdateTargetTopEntries()
    {
        UpdateCountryDailyTopTarget();
        UpdateFriendAlltimeTopTarget();
        UpdateFriendDailyTopTarget();
        UpdateLeagueLevelTopTarget();
        UpdatePersonalAlltimeTopTarget();
        UpdatePersonalDailyTopTarget();
        UpdateWorldDailyTopTarget();
        UpdateCompetitionTopTarget();
    }

    #endregion

    #region Download and Upload lists

    /// <summary>
    /// Runs until WebScores reports an obsolete client. Each round waits for an account with an
    /// active session, then fetches, saves and sends in that order, finishing each step before the
    /// next, and then pauses 5 seconds.
    /// </summary>
    IEnumerator ManageHighscoreLists()
    {
        while (!WebScores.Instance.IsObsoleteClient)
        {
            while (Dir.acco == null || Dir.acco.ActiveSession == null)
            {
                yield return new WaitForSeconds(0.1f);
            }
            // Because this waits for the whole fetch coroutine, its 20 or 60 second pause after a
            // request also delays save and send.
            yield return StartCoroutine(UpdateHighscoreLists());
            yield return StartCoroutine(SaveHighscoreLists());
            yield return StartCoroutine(SendHighscores());
            yield return new WaitForSeconds(5.0f);
        }
    }

    IEnumerator UpdateHighscoreLists()
    {
        if (Dir.acco == null || Dir.acco.ActiveSession == null)
        {
            yield break;
        }

        var requestFilters = new List<WebScoresFilter>();
        // Reading RelevantTops creates any missing list for the current period, so a new day's
        // lists are fetched in the next round.
        var relevantLists = RelevantTops;

        foreach (var list in relevantLists)
        {
            // Only lists that still need a server sync are requested.
            if (!list.NeedsServerSync)
            {
                continue;
            }

            // Always fetch these separately
            if (list.listName.StartsWith("COMP") || list.listName.StartsWith("LCOMP"))
            {
                continue;
            }

            var filter = new WebScoresFilter();
            filter.scoreTypes = new List<string>() { list.listName };
            // Limit priority: visibleScores when positive, else MaxEntries when positive, else
            // 500. Example: the weekly earners list asks for 100.
            if (list.visibleScores > 0)
            {
                filter.limit = list.visibleScores;
            }
            else
            {
                filter.limit = list.MaxEntries > 0 ? list.MaxEntries : 500;
            }
            filter.orderby = WebScoresFilter.OrderbyField.Score;
            filter.ordering = WebScoresFilter.Ordering.Descending;

            // Friend lists restrict results to the account's friends and the player.
            if (list.isFriendList)
            {
                filter.playerIds = Dir.acco.FriendsAndSelf;
            }

            requestFilters.Add(filter);

            // Yields once per queued filter, so building the request spans several frames.
            yield return true;
        }

        for (int i = 0; i < Dir.gm.levels.Count; i++)
        {
            var lev = Dir.gm.levels[i];
            // Competition lists are fetched only for levels where the account's GrandStandEnabled
            // returns true.
            if (!Dir.acco.GrandStandEnabled(lev.levelId))
            {
                continue;
            }

            var glist = GetGenericCompetitionList(lev.levelId);
            var llist = GetLeagueCompetitionList(lev.levelId);

            // League competition request: the exact list name, newest perform times first, five
            // scores at a time.
            if (llist != null && llist.NeedsServerSync)
            {
                // Go specific
                var lfilter = new WebScoresFilter();
                lfilter.scoreTypes = new List<string>() { GetLeagueCompetitionListName(lev.levelId) };
                lfilter.orderby = WebScoresFilter.OrderbyField.PerformTime;
                lfilter.ordering = WebScoresFilter.Ordering.Descending;

                // Makes the fetch incremental: only scores performed at least one tick after the
                // newest one already fetched for this level. HandleScoresFetchRoutine records that
                // time.
                if (Dir.acco.NewestFetchedLCompTimes.ContainsKey(lev.levelId))
                {
                    lfilter.minPTime = Dir.acco.NewestFetchedLCompTimes[lev.levelId].Value.AddTicks(1);
                }

                lfilter.limit = 5;

                requestFilters.Add(lfilter);
            }

            // Generic competition request: a LIKE pattern over every LCOMP_ name of the level,
            // with its own newest-time marker, so scores from all leagues and weeks feed the
            // generic list.
            if (glist.NeedsServerSync)
            {
                // Go broad
                var gfilter = new WebScoresFilter();
                gfilter.scoreTypesLike = new List<string>() { "LCOMP_" + lev.levelId + "_%" };
                gfilter.orderby = WebScoresFilter.OrderbyField.PerformTime;
                gfilter.ordering = WebScoresFilter.Ordering.Descending;

                if (Dir.acco.NewestFetchedGCompTimes.ContainsKey(lev.levelId))
                {
                    gfilter.minPTime = Dir.acco.NewestFetchedGCompTimes[lev.levelId].Value.AddTicks(1);
                }

                gfilter.limit = 5;

                requestFilters.Add(gfilter);
            }
        }

        // Get server time if necessary and not already doing so
        if (!IsServerTimeValid && requestFilters.Count == 0)
        {
            // This placeholder filter is queued only when no real filter is.
            // HandleScoresFetchRoutine skips its name when marking lists as synced.
            var getTimeFilter = new WebScoresFilter();
            getTimeFilter.AddScoreTypeConstraint("GETTING_SERVERTIME_ONLY");
            getTimeFilter.limit = 1;
            requestFilters.Add(getTimeFilter);
        }

        if (requestFilters.Count == 0)
        {
            yield break;
        }

        // Holds the request until the game reports a good time for background work, checking every
        // 0.05 seconds.
        while (!Dir.gm.GoodTimeForBackgroundWork)
        {
            yield return new WaitForSeconds(0.05f);
        }

        // ScoresFetchCallback applies the results on its own coroutine. This coroutine only
        // watches the result to choose a pause.
        var request = WebScores.Instance.GetScores(requestFilters, ScoresFetchCallback);

        while (request.Result == WebApiRequest.RequestResult.Pending)
        {
            yield return true;
        }

        switch (request.Result)
        {
            // A 20 second pause after success and a 60 second pause after any failure space out
            // the rounds.
            case WebApiRequest.RequestResult.Ok:
                {
                    yield return new WaitForSeconds(20.0f);
                    break;
                }
            case WebApiRequest.RequestResult.RequestError:
                {
                    yield return new WaitForSeconds(60.0f);
                    break;
                }
            case WebApiRequest.RequestResult.ServerError:
                {
                    switch (request.ServerError)
                    {
                        // Invokes the obsolete callbacks and ends without a pause. The outer loop
                        // stops at its next check of IsObsoleteClient.
                        case WebApiRequest.ServerErrorCode.ObsoleteClient:
                            {
                                if (ObsoleteClientCallbacks != null)
                                {
                                    ObsoleteClientCallbacks();
                                }
                                yield break; // Errors here are fatal to the request manager
                            }
                        default:
                            {
                                yield return new WaitForSeconds(60.0f);
                                break;
                            }
                    }
                    break;
                }
            default:
                {
                    yield return new WaitForSeconds(60.0f);
                    break;
                }
        }

        yield break;
    }

    /// <summary>
    /// Writes all tops through Dir.save only when at least one relevant list needs saving, and only
    /// after waiting for a good time for background work.
    /// </summary>
    IEnumerator SaveHighscoreLists()
    {
        var saveNeeded = false;
        foreach (var list in RelevantTops)
        {
            if (list.NeedsSave)
            {
                saveNeeded = true;
            }
        }
        if (!saveNeeded)
        {
            yield break;
        }

        while (!Dir.gm.GoodTimeForBackgroundWork)
        {
            yield return new WaitForSeconds(0.25f);
        }
        Dir.save.SaveTops();
    }

    IEnumerator SendHighscores()
    {
        // No upload happens without an active session, when lists are disabled on the account, or
        // after a ban reply.
        if (Dir.acco == null || Dir.acco.ActiveSession == null || !Dir.acco.ListsEnabled || BannedFromLists)
        {
            yield break;
        }

        List<WebScore> sendScores = null;
        var sendLists = RelevantTops;

        foreach (var list in sendLists)
        {
            // Queues the player's best entry from each synced list whose ShouldSendNow is true.
            // Lists still waiting for a server sync are not sent.
            if (!list.NeedsServerSync && list.ShouldSendNow)
            {
                if (sendScores == null)
                {
                    sendScores = new List<WebScore>();
                }
                // The entry's name is refreshed to the current EntryName before sending.
                // LastSentScore is set when the entry is queued, before the server answers.
                var s = list.GetBestEntry(EntryId);
                s.playerName = EntryName;
                sendScores.Add(s);
                list.LastSentScore = s.score;
            }
            yield return true;
        }
        if (sendScores == null)
        {
            yield break;
        }

        while (!Dir.gm.GoodTimeForBackgroundWork)
        {
            yield return new WaitForSeconds(0.25f);
        }
        // One overwrite call carries all queued scores under the account session. A null request
        // skips the result handling.
        var writeRequest = WebScores.Instance.OverwriteScores(Dir.acco.session.SessionId, sendScores);
        if (writeRequest != null)
        {
            while (writeRequest.Result == WebApiRequest.RequestResult.Pending)
            {
                yield return true;
            }
            switch (writeRequest.Result)
            {
                case WebApiRequest.RequestResult.Ok:
                    {
                        // We do this because we know we've just updated all our score lists anyway
                        // (this is because we just sent everything)

                        for (int i = 0; i < Dir.gm.levels.Count; i++)
                        {
                            // After a successful upload, the player's own competition entries are
                            // removed locally from each level's generic and league lists. The
                            // league list is null when the account has no league.
                            var gcl = GetGenericCompetitionList(Dir.gm.levels[i].levelId);
                            var lcl = GetLeagueCompetitionList(Dir.gm.levels[i].levelId);
                            gcl.RemoveEntries(EntryId);
                            if (lcl != null)
                            {
                                lcl.RemoveEntries(EntryId);
                            }
                        }
                        break;
                    }
                case WebApiRequest.RequestResult.RequestError:
                    {
                        yield return new WaitForSeconds(60.0f);
                        break;
                    }
                case WebApiRequest.RequestResult.ServerError:
                    {
                        switch (writeRequest.ServerError)
                        {
                            // Unlike the fetch path, this case invokes the callbacks and lets the
                            // coroutine finish normally.
                            case WebApiRequest.ServerErrorCode.ObsoleteClient:
                                {
                                    if (ObsoleteClientCallbacks != null)
                                    {
                                        ObsoleteClientCallbacks();
                                    }
                                    break;
                                }
                            // Either ban reply sets BannedFromLists, which stops every later send.
                            case WebApiRequest.ServerErrorCode.AccountBanned:
                            case WebApiRequest.ServerErrorCode.ClientAddressBanned:
                                {
                                    BannedFromLists = true;
                                    yield return new WaitForSeconds(60.0f);
                                    break;
                                }
                            default:
                                {
                                    yield return new WaitForSeconds(60.0f);
                                    break;
                                }
                        }
                        break;
                    }
                default:
                    {
                        yield return new WaitForSeconds(60.0f);
                        break;
                    }
            }
        }
        yield break;
    }

    /// <summary>
    /// Checks for the _alltime2 suffix, then returns the text before the first underscore. Example:
    /// lev1_alltime2 gives lev1. A null or differently ending name is logged and gives null.
    /// </summary>
    public string GetLevelIdFromAlltimeScoreType(string scoreType)
    {
        if (scoreType == null || !scoreType.EndsWith("_alltime2"))
        {
            SLog.e("HighscoresManager::GetLevelIdFromAlltimeScoreType - invalid scoreType '" + scoreType + "', does not end with '_alltime'");
            return null;
        }
        var nextUnderscorePos = scoreType.IndexOf('_');

        var levelId = scoreType.Substring(0, nextUnderscorePos);

        return levelId;
    }

    /// <summary>
    /// Takes the segment between the first and second underscore, and accepts it only if
    /// Dir.gm.GetLevel finds a level for it.
    /// </summary>
    public string GetLevelIdFromCompScoreType(string scoreType)
    {
        // Starts out: LCOMP_catapult_20144w42

        if (scoreType == null || !scoreType.StartsWith("LCOMP_"))
        {
            SLog.e("HighscoresManager::GetLevelIdFromCompScoreType - invalid scoreType '" + scoreType + "', does not start with 'LCOMP_'");
            return null;
        }
        // Example: LCOMP_lev1_% gives restPart lev1_% and afterLidEnd 4, so the level id is lev1.
        // A missing second underscore or an empty id returns null.
        var beforeLidStart = scoreType.IndexOf('_');
        var restPart = scoreType.Substring(beforeLidStart + 1);
        var afterLidEnd = restPart.IndexOf('_');

        if (afterLidEnd <= 0)
        {
            SLog.e("HighscoresManager::GetLevelIdFromCompScoreType - could not handle scoreType '" + scoreType + "'. Vars: beforeLidStart=" + beforeLidStart + ", afterLidEnd=" + afterLidEnd + ", restPart=" + restPart + ".");
            return null;
        }

        var levelId = restPart.Substring(0, afterLidEnd);

        var jl = Dir.gm.GetLevel(levelId);
        if (jl == null)
        {
            SLog.e("HighscoresManager::GetLevelIdFromCompScoreType - could not handle scoreType '" + scoreType + "'. Parsed levelId=" + levelId + " but level not found. Vars: beforeLidStart=" + beforeLidStart + ", restPart=" + restPart + ", afterLidEnd=" + afterLidEnd + ".");
            return null;
        }

        return levelId;
    }

    /// <summary>
    /// Callback passed to WebScores.GetScores. It hands the result to a coroutine so the work can
    /// wait for a good moment.
    /// </summary>
    void ScoresFetchCallback(WebScoresRequest req)
    {
        StartCoroutine(HandleScoresFetchRoutine(req));
    }

    IEnumerator HandleScoresFetchRoutine(WebScoresRequest req)
    {
        var request = (ScoresFetchRequest)req;
        // A failed request changes nothing here. The fetch coroutine has already chosen the retry
        // pause.
        if (request.Result == WebApiRequest.RequestResult.Ok)
        {
            while (!Dir.gm.GoodTimeForBackgroundWork)
            {
                yield return new WaitForSeconds(0.05f);
            }
            // The first pass marks every requested cached list as synced now and due for saving,
            // even if no scores came back for it.
            foreach (var filter in request.Filters)
            {
                if (filter.scoreTypes != null)
                {
                    foreach (var scoreType in filter.scoreTypes)
                    {
                        if (scoreType == "GETTING_SERVERTIME_ONLY")
                        {

                        }
                        else
                        {
                            // Names with no cached list are ignored in this pass.
                            var list = topCache.ContainsKey(scoreType) ? topCache[scoreType] : null;

                            if (list != null)
                            {
                                list.serverSyncTime = Dir.gm.Now;
                                list.NeedsSave = true;

                                // A friend list whose stored friend ids differ from the ids just
                                // queried takes the new set and is notified.
                                if (list.isFriendList && !Collections.SameContents(list.friends, filter.playerIds))
                                {
                                    list.friends = filter.playerIds;
                                    list.OnFriendsUpdated();
                                }
                            }
                        }
                    }
                }
                if (filter.scoreTypesLike != null)
                {
                    foreach (var scoreTypeLike in filter.scoreTypesLike)
                    {
                        // A LIKE pattern marks the generic competition list of the parsed level as
                        // synced.
                        if (scoreTypeLike.StartsWith("LCOMP_"))
                        {
                            var levelId = GetLevelIdFromCompScoreType(scoreTypeLike);

                            if (levelId == null)
                            {
                                SLog.e("HighscoresManager::HandleScoresFetchRoutine - could not handle scoreTypeLike '" + scoreTypeLike + "'. Generic competition list's server sync time update not working!");
                            }
                            else
                            {
                                var list = GetGenericCompetitionList(levelId);

                                if (list != null)
                                {
                                    list.serverSyncTime = Dir.gm.Now;
                                    list.NeedsSave = true;
                                }
                            }
                        }
                    }
                }
            }
            if (request.Scores == null)
            {
                yield break;
            }
            // The second pass files each returned score into the cached list with exactly the same
            // name.
            foreach (var score in request.Scores)
            {
                var newScore = new OurWebScore(score);
                var list = topCache.ContainsKey(newScore.scoreType) ? topCache[newScore.scoreType] : null;
                var levelId = newScore.scoreType.StartsWith("LCOMP_") ? GetLevelIdFromCompScoreType(newScore.scoreType) : null;

                // An LCOMP_ score with no cached list goes to that level's generic competition
                // list; the broad fetch returns such scores from other leagues and weeks.
                if (list == null && newScore.scoreType.StartsWith("LCOMP_") && levelId != null)
                {
                    // Null list on competition score - probably never user sync'd competition from this level
                    list = GetGenericCompetitionList(levelId);
                }

                if (list != null)
                {
                    list.Add(newScore);

                    // Competition scores advance the per-level newest perform time, which the next
                    // fetch uses as its lower bound. The list name picks the marker: a score filed
                    // into the cached league list moves the league marker, and one filed into the
                    // generic list moves the generic marker.
                    if (list.listName.StartsWith("LCOMP") || list.listName.StartsWith("COMP"))
                    {
                        if (newScore.performTime == null)
                        {
                            SLog.e("HighscoresManager::HandleScoresFetchRoutine - perform time for competition score " + newScore + " is null!");
                        }
                        else
                        {
                            if (list.listName.StartsWith("LCOMP"))
                            {
                                if (!Dir.acco.NewestFetchedLCompTimes.ContainsKey(levelId) ||
                                    (newScore.performTime != null && newScore.performTime.Value > Dir.acco.NewestFetchedLCompTimes[levelId].Value))
                                {
                                    Dir.acco.NewestFetchedLCompTimes[levelId] = newScore.performTime;
                                }
                            }
                            else if (list.listName.StartsWith("COMP"))
                            {
                                if (!Dir.acco.NewestFetchedGCompTimes.ContainsKey(levelId) ||
                                    (newScore.performTime != null && newScore.performTime.Value > Dir.acco.NewestFetchedGCompTimes[levelId].Value))
                                {
                                    Dir.acco.NewestFetchedGCompTimes[levelId] = newScore.performTime;
                                }
                            }
                        }
                    }
                }
                else
                {
                    SLog.e("HighscoresManager::HandleScoresFetchRoutine - no list found for score " + newScore + ", can't add to list.");
                }
            }
        }
        yield break;
    }

    #endregion

    #region enforce same targets

    /// <summary>
    /// Replaces a target. Any existing instance is destroyed first, so every early return leaves
    /// the target null.
    /// </summary>
    private void SetTarget(ThrowTarget targetPrefab, ref ThrowTarget target, OurHighScoreList top, int minTopEntries)
    {
        if (target != null)
        {
            Destroy(target.gameObject);
            target = null;
        }

        // Personal targets appear only when the active player is the account player.
        if (targetPrefab.personal)
        {
            if (Dir.gc == null || Dir.gc.ActivePlayer != Dir.acco)
            {
                return;
            }
        }

        // No target is made for a missing list, for a list shorter than minTopEntries, or for a
        // list that sends scores but has never synced. The never-synced case is skipped when the
        // target shows the player's own entry.
        if (top == null || (top.sendScores && top.serverSyncTime == null && targetPrefab.targetType != ThrowTarget.TargetType.Own) || top.Count < minTopEntries)
        {
            return;
        }

        var bestIndex = top.GetBestIndex(EntryId);
        var best = (OurWebScore)top.GetBestEntry(EntryId);

        OurWebScore entry = null;

        // Own shows the player's best; Next shows the entry just above it, or the last entry when
        // the player is not on the list; Best shows the top entry. Example: a best at index 3
        // targets index 2, while at index 0 there is nothing above.
        if (targetPrefab.targetType == ThrowTarget.TargetType.Own)
        {
            entry = best;
        }
        else if (targetPrefab.targetType == ThrowTarget.TargetType.Next || targetPrefab.targetType == ThrowTarget.TargetType.NextOwn)
        {
            if (bestIndex == null)
            {
                entry = (OurWebScore)top.GetEntry(top.Count - 1);
            }
            else if (bestIndex != null && bestIndex.Value > 0)
            {
                entry = (OurWebScore)top.GetEntry(bestIndex.Value - 1);
            }
        }
        else if (targetPrefab.targetType == ThrowTarget.TargetType.Best)
        {
            entry = (OurWebScore)top.GetEntry(0);
        }

        // NextOwn falls back to the player's own best when nothing is above it, as when the player
        // is already first.
        if (targetPrefab.targetType == ThrowTarget.TargetType.NextOwn && entry == null)
        {
            entry = best;
        }

        if (entry == null)
        {
            return;
        }

        // The new instance keeps the prefab name, holds the chosen entry and its list, and becomes
        // a child of this manager's object.
        target = Instantiate(targetPrefab);
        target.name = targetPrefab.name;
        target.Entry = entry;
        target.TargetHighScoreList = top;
        target.transform.parent = transform;
    }

    /// <summary>
    /// True when any currently valid target reports Progressed. TargetsImproved does the same check
    /// with Improved.
    /// </summary>
    public bool TargetsProgressed
    {
        get
        {
            var thwt = ThrowTargets;
            for (int i = 0; i < thwt.Count; i++)
            {
                if (thwt[i].Progressed)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool TargetsImproved
    {
        get
        {
            var thwt = ThrowTargets;
            for (int i = 0; i < thwt.Count; i++)
            {
                if (thwt[i].Improved)
                {
                    return true;
                }
            }
            return false;
        }
    }

    #endregion
}
