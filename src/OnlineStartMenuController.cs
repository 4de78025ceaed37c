/*
 * The online lobby menu: three buy-in tiers with live player counts, plus an animated earnings
 * popup. While the window is active, it listens to PlayerCoinsCounterField's static target-changed
 * callback and shows "+N" with a random clink whenever coins rise. Update refreshes the counts
 * every 100 frames. When the window is idle, Update also handles, in priority order, cancelling,
 * the update-game prompt, the league-changed menu and the purchase menu.
 */
using UnityEngine;
using System.Collections.Generic;
using ElriNex;
using TMPro;
using GameAnalyticsSDK;

public class OnlineStartMenuController : MenuController
{
    public TextMeshProUGUI earningsText;
    public TextMeshProUGUI beginnerCount;
    public TextMeshProUGUI proCount;
    public TextMeshProUGUI masterCount;
    public AudioClip[] cashierClinks;

    public override void ActivateWindow ()
    {
        earningsText.gameObject.SetActive (false);
        // Added here and removed in DeactivateWindow; without the removal, the static delegate
        // would keep calling this instance after the window closes.
        PlayerCoinsCounterField.CountTargetChangedCallbacks += OnPlayerCoinsCountTargetChanged;
        UpdatePlayerCounts ();
        base.ActivateWindow ();
    }

    public override void DeactivateWindow ()
    {
        PlayerCoinsCounterField.CountTargetChangedCallbacks -= OnPlayerCoinsCountTargetChanged;
        base.DeactivateWindow ();
    }

    private void OnPlayerCoinsCountTargetChanged (int oldTarget, int newTarget)
    {
        // Only increases are shown. Example: a target change from 1200 to 1450 shows "+250", while
        // a drop from 1450 to 1200 is ignored.
        if (gameObject.activeInHierarchy && oldTarget < newTarget) {
            string msg = "+" + (newTarget - oldTarget);
            earningsText.gameObject.SetActive (true);
            earningsText.text = msg;
            earningsText.GetComponent<Animator> ().Play ("OnlineEarningsTextAnimation", 0, 0f);
            Dir.gm.PlayAudioEffect (cashierClinks.RandomSelect ());
        }
    }
    private void UpdatePlayerCounts ()
    {
        // With no server, or a server without player counts, all three texts are cleared.
        ServerWebObject server = Dir.ogc.SelectBestServer ();
        if (server == null || server.PlayerCounts == null) {
            beginnerCount.text = string.Empty;
            proCount.text = string.Empty;
            masterCount.text = string.Empty;
        } else {
            Dictionary<string, int> counts = server.PlayerCounts;
            // Counts are keyed by the buy-in amount as a string, and a tier missing from the
            // dictionary counts as 0.
            int beginner = counts.ContainsKey (Dir.ogc.StarterGameBuyIn.ToString ()) ? counts [Dir.ogc.StarterGameBuyIn.ToString ()] : 0;
            int pro = counts.ContainsKey (Dir.ogc.ProGameBuyIn.ToString ()) ? counts [Dir.ogc.ProGameBuyIn.ToString ()] : 0;
            int master = counts.ContainsKey (Dir.ogc.MasterGameBuyIn.ToString ()) ? counts [Dir.ogc.MasterGameBuyIn.ToString ()] : 0;
            beginnerCount.text = OurTools.Translate ("Online_N players", beginner);
            proCount.text = OurTools.Translate ("Online_N players", pro);
            masterCount.text = OurTools.Translate ("Online_N players", master);
        }
    }

    private void Update()
    {
        if (currentOperation != WindowOperation.none) {
            return;
        }

        // Throttles the count refresh to every 100th frame.
        if (Time.frameCount % 100 == 0) {
            UpdatePlayerCounts ();
        }

        // Escape takes priority over everything else. The later checks are else branches, and the
        // league branch returns, so at most one menu opens per frame.
        if (Input.GetKeyDown (KeyCode.Escape)) {
            Cancel ();
        }
        else if (Dir.gm.ObsoleteClient && !Dir.gm.ObsoleteClientNotified) {
            Dir.mm.ShowUpdateGameMenu ();
        }
        else {
            // The league-changed menu requires all of the following: a league change not yet
            // announced, SuperSkill of at least 2000, a loaded weekly league list, and over 210
            // points in that list.
            if (Dir.acco.RankingLeague != Dir.acco.InformedRankingLeague
                && Dir.acco.SuperSkill >= 2000f
                && Dir.hsm.LeagueWeeklyTop != null)
            {
                float? leaguePoints = Dir.hsm.LeagueWeeklyTop.GetBestScore (Dir.hsm.EntryId);
                if (leaguePoints != null && leaguePoints > 210f) {
                    Dir.mm.ShowLeagueChangedMenu ();
                    return;
                }
            }
            if (Dir.iap.succeededPurchases.Count > 0 || Dir.iap.failedPurchases.Count > 0) {
                Dir.mm.ShowPurchasedMenu ();
            }
        }
    }

    public void StarterGame()
    {
        Dir.mm.ShowEnterOnlineCompetitionMenu (Dir.ogc.StarterGameBuyIn);
    }

    public void ProGame()
    {
        Dir.mm.ShowEnterOnlineCompetitionMenu (Dir.ogc.ProGameBuyIn);
    }

    public void MastersGame()
    {
        Dir.mm.ShowEnterOnlineCompetitionMenu (Dir.ogc.MasterGameBuyIn);
    }

    public void Cancel()
    {
        Dir.gm.EndOnline ();
    }

    public void FriendGame()
    {
        Dir.mm.ShowJoinFriendGameMenu ();
    }
}
