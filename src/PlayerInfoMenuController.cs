/*
 * Shows another player's profile, looked up by the static AccountId: name, flag, league, a per-day
 * SuperSkill breakdown and per-level best scores. ActivateWindow hides the content and starts
 * FetchAccountInfoRoutine, which retries the account fetch and then calls ShowPlayerInfo.
 * ShowPlayerInfo starts FetchExtendedInfoRoutine, which fetches the league and level scores and
 * finishes in ShowExtendedInfo. The loading text is moved between containers so it sits below the
 * basic info while the scores load. Escape or Continue pops this menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using TMPro;
using UnityEngine.UI;

public class PlayerInfoMenuController : MenuController 
{	
    public TextMeshProUGUI headingText;
    public Image flagVisu;
    public GameObject scrollableContentContainer;
    public GameObject loadingTextContainer;
    public GameObject playerInfoContainer;
    public GameObject superSkillCalculationContainer;
    public GameObject recordsContainer;
    public SuperSkillCalculationRowController calculationRowPrefab;
    public GameObject leagueInfoContainer;
    public TextMeshProUGUI leagueNameText;
    public TextMeshProUGUI leagueNumberText;
    public TextMeshProUGUI leagueAchievementText;
    public TextMeshProUGUI[] levelTopScores;
    public GameObject olderTotalRow;
    public TextMeshProUGUI olderTotalText;
    public GameObject superSkillRow;
    public TextMeshProUGUI superSkillText;

    /// <summary>
    /// The SuperSkill total from before the seven listed days, shown in the older-total row.
    /// </summary>
    float oldSuperskill;

    List<SuperSkillCalculationRowController> calculationRows = new List<SuperSkillCalculationRowController>();
    
    private static string _accountId;
    /// <summary>
    /// Must be set before the window activates, because the fetch routine reads it when it starts.
    /// </summary>
    public static string AccountId {
        get { return _accountId; }
        set { _accountId = value; }
    }

    private IEnumerator FetchAccountInfoRoutine ()
    {
        WebAccountFilter af = new WebAccountFilter ();
        af.aids = new List<string>(){ AccountId };
        AccountsFetchRequest areq = null;
        int failures = 0;
        // On RequestError, the routine waits 10, 20, 30, ... seconds ((failures + 1) * 10) before
        // sending again. ServerError or any other result ends the coroutine and leaves the loading
        // text showing.
        while (areq == null || areq.Result != WebApiRequest.RequestResult.Ok) {
            int retryDelay = (failures + 1) * 10;
            // No request is sent until an active session exists; the session is checked again
            // every second.
            if (areq == null) {
                if (Dir.acco.ActiveSession != null) {
                    areq = WebAccounts.Instance.FetchAccounts (Dir.acco.ActiveSession, new List<WebAccountFilter> (){ af }, true, null, null);
                }
                else {
                    yield return new WaitForSeconds (1f);
                }
            } else if (areq.Result == WebApiRequest.RequestResult.Pending) {
                yield return new WaitForSeconds (0.1f);
            } else if (areq.Result == WebApiRequest.RequestResult.RequestError) {
                failures++;
                yield return new WaitForSeconds (retryDelay);
                areq = WebAccounts.Instance.FetchAccounts (Dir.acco.ActiveSession, new List<WebAccountFilter> (){ af }, true, null, null);
            } else if (areq.Result == WebApiRequest.RequestResult.ServerError) {
               yield break;
            } else {
                yield break;
            }
        }
        // Only the first returned account is used.
        OurPlayerAccount acco = new OurPlayerAccount (areq.Accounts [0]);

        ShowPlayerInfo (acco);

        StartCoroutine (FetchExtendedInfoRoutine (acco));
    }

    private IEnumerator FetchExtendedInfoRoutine(OurPlayerAccount acco)
    {
        WebScoresFilter sf = new WebScoresFilter ();
        sf.playerIds = new List<string> (){ acco.PublicId };
        sf.scoreTypes = new List<string> ();
        // League 0 means no league, so no weekly league score is requested for it.
        if (acco.RankingLeague != 0) {
            sf.scoreTypes.Add (Dir.hsm.GetLeagueWeeklyTopName (acco.RankingLeague));
        }
        for (int i = 0; i < Dir.gm.levels.Count; i++) {
            sf.scoreTypes.Add (Dir.hsm.GetFriendAlltimeTopName (Dir.gm.levels [i].levelId));
        }
        ScoresFetchRequest areq = null;
        int failures = 0;
        while (areq == null || areq.Result != WebApiRequest.RequestResult.Ok) {
            int retryDelay = (failures + 1) * 10;
            if (areq == null) {
                // Unlike the account fetch, this request takes no session.
                areq = WebScores.Instance.GetScores (new List<WebScoresFilter> () { sf }, null);
                yield return new WaitForSeconds (0.1f);
            } else if (areq.Result == WebApiRequest.RequestResult.Pending) {
                yield return new WaitForSeconds (0.1f);
            } else if (areq.Result == WebApiRequest.RequestResult.RequestError) {
                failures++;
                yield return new WaitForSeconds (retryDelay);
                areq = WebScores.Instance.GetScores (new List<WebScoresFilter> () { sf }, null);
            } else if (areq.Result == WebApiRequest.RequestResult.ServerError) {
                yield break;
            } else {
                yield break;
            }
        }

        ShowExtendedInfo (acco, areq.Scores);
    }

    public void Continue()
    {
        Dir.mm.PopMenu ();
    }

    public override void ActivateWindow ()
    {
        loadingTextContainer.SetActive (true);
        playerInfoContainer.SetActive (false);
        recordsContainer.SetActive (false);
        flagVisu.gameObject.SetActive (false);
        superSkillCalculationContainer.SetActive (false);
        calculationRowPrefab.gameObject.SetActive (false);
        olderTotalRow.SetActive (false);
        superSkillRow.SetActive (false);
        base.ActivateWindow ();

        StartCoroutine (FetchAccountInfoRoutine ());
    }

    private void ShowPlayerInfo(OurPlayerAccount acco)
    {
        headingText.text = acco.PublicName;
        flagVisu.sprite = PhocaFlags.GetCountryFlagSprite (acco.CountryCode);

        leagueInfoContainer.SetActive (acco.RankingLeague != 0);
        leagueNameText.text = Dir.hsm.GetLeagueName (acco.RankingLeague);
        leagueAchievementText.text = string.Empty;

        flagVisu.gameObject.SetActive (true);
        // Moves the loading text out of the scroll content before hiding it. The end of this
        // method appends it back, so it reappears after the rows added here while the scores load.
        loadingTextContainer.transform.SetParent (this.transform);
        loadingTextContainer.SetActive (false);
        playerInfoContainer.SetActive (true);
        superSkillCalculationContainer.SetActive (true);

        if (acco.RankingLeague > 0) {
            leagueNumberText.text = acco.RankingLeague.ToString ();
        }
        else {
            leagueNumberText.text = string.Empty;
        }

        // A player with zero SuperSkill gets no breakdown at all.
        if (acco.SuperSkill == 0f) {
            superSkillCalculationContainer.SetActive (false);
        }

        for (int i = 0; i < calculationRows.Count; i++) {
            Destroy (calculationRows [i].gameObject);
        }
        calculationRows.Clear ();
        DateTime startDate = Dir.gm.Now;
        DateTime endDate = Dir.gm.Now;

        // Steps back from now one day at a time for seven steps, with endDate fixed at now. A row
        // is added when GetTotalSuperSkill for that range is positive, or when startDate is today,
        // so today always gets a row.
        for (int i = 0; i < 7; startDate = startDate.AddDays (-1), i++) {
            if (acco.GetTotalSuperSkill (startDate, endDate) > 0 || startDate.Date == Dir.gm.Now.Date) {
                SuperSkillCalculationRowController row = Instantiate (calculationRowPrefab);
                row.Acco = acco;
                row.Date = startDate;
                row.transform.SetParent (superSkillCalculationContainer.transform, false);
                row.gameObject.SetActive (true);
                calculationRows.Add (row);
            }
        }
        // After the loop, startDate is now minus 7 days. One more step gives now minus 8 days, the
        // range summed for the older-total row.
        startDate = startDate.AddDays (-1);
        oldSuperskill = acco.GetTotalSuperSkill (startDate, endDate);
        if (oldSuperskill > 0) {
            // Setting the parent away and back makes the row the last child, so it lands below the
            // day rows just added. The same is done for the SuperSkill row below it.
            olderTotalRow.transform.SetParent (this.transform);
            olderTotalRow.transform.SetParent (superSkillCalculationContainer.transform);
            olderTotalRow.SetActive (true);
            olderTotalText.text = oldSuperskill.ToString("F2");
        }

        superSkillRow.transform.SetParent (this.transform);
        superSkillRow.transform.SetParent (superSkillCalculationContainer.transform);
        superSkillText.text = acco.SuperSkill.ToString("F2");
        superSkillRow.SetActive (true);
        loadingTextContainer.transform.SetParent (scrollableContentContainer.transform);
        loadingTextContainer.SetActive (true);
    }

    private void ShowExtendedInfo(OurPlayerAccount acco, List<WebScore> scores)
    {
        loadingTextContainer.SetActive (false);
        // levelTopScores needs one text for each index in Dir.gm.levels.
        for (int i = 0; i < Dir.gm.levels.Count; i++) {
            levelTopScores [i].text = string.Empty;
        }
        float total = 0f;
        for (int i = 0; scores != null && i < scores.Count; i++) {
            WebScore ws = scores [i];
            // Scores ending in "_alltime2" are level bests; each feeds both its level's text and
            // the total. A level id that matches no level is skipped.
            if (ws.scoreType.EndsWith ("_alltime2")) {
                string levelid = Dir.hsm.GetLevelIdFromAlltimeScoreType (ws.scoreType);
                JavelinLevel level = Dir.gm.GetLevel (levelid);
                if (level == null)
                    continue;
                int levelIx = Dir.gm.levels.IndexOf (level);
                levelTopScores [levelIx].text = ws.score.ToString("F2");
                total += ws.score;
            }
            else if (acco.RankingLeague != 0 && ws.scoreType == Dir.hsm.GetLeagueWeeklyTopName (acco.RankingLeague)) {
                leagueAchievementText.text = OurTools.Translate ("League_N points this week", ws.score.ToString("F0"));
            }
        }

        // The records section appears only when the summed level bests are non-zero.
        recordsContainer.SetActive (total != 0f);
    }

    private void Update()
    {
        if (Input.GetKeyDown (KeyCode.Escape)) {
            Continue ();
        }
    }
}
