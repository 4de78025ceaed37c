/*
 * Shows the current online competition standings, with the prize text and a share button.
 * Activation destroys the previous rows and starts AddListEntries. That coroutine builds one
 * OnlineStandingsTopsRowController for each entry of Dir.hsm.CurrentOnlineTop, and spreads the
 * work over frames once building has taken more than a quarter second. Continue, also reached by
 * Escape or Return, hands control back to Dir.gc's game flow.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine.UI;

public class OnlineStandingsMenuController : MenuController 
{
    public enum Mode
    {
        Competition,
    }

    public TextMeshProUGUI headingText;
    public TextMeshProUGUI messageText;
    public Button shareButton;
    public MenuTopsRowController topsRowPrefab;
    public VerticalLayoutGroup rowsContainer;

    List<GameObject> rows = new List<GameObject> ();

    /// <summary>
    /// Static, and read by Share to tag the analytics design event.
    /// </summary>
    public static Mode CurrentMode { get; set; }

    public void Continue()
    {
        Dir.gc.ContinueGameFlow (this);
    }

    public void Share () {
        string title = OurTools.Translate ("Share_Share Results");
        string msg = "Javelin Masters 3 Competition";
        string subject = "Javelin Masters 3 Competition";
        Dir.share.ShareVisible (title, msg, subject, 0.11f, null);
        GameAnalytics.NewDesignEvent ("Share:CompetitionStandings:" + OnlineStandingsMenuController.CurrentMode);
    }

    public override void ActivateWindow ()
    {
        base.ActivateWindow ();

        SetMenu ();
    }

    private void SetMenu()
    {
        messageText.text = OurTools.Translate("Online_N for the winner", Dir.ogc.Prize (0)) + ", " +
            OurTools.Translate("Online_N for the second", Dir.ogc.Prize (1)) + ".";

        shareButton.gameObject.SetActive (true);

        topsRowPrefab.gameObject.SetActive (false);

        // Use current online score list
        OurHighScoreList list = Dir.hsm.CurrentOnlineTop;

        // The coroutine runs synchronously until its first yield, so every row added before that
        // yield exists by the time the container is shown again below.
        rowsContainer.gameObject.SetActive (false);
        for (int i = 0; i < rows.Count; i++) {
            UnityEngine.Object.Destroy (rows [i]);
        }
        rows.Clear ();
        StartCoroutine (AddListEntries (list));

        rowsContainer.gameObject.SetActive (true);
    }

    private IEnumerator AddListEntries (OurHighScoreList list)
    {
        float startTime = Time.realtimeSinceStartup;
        int interrupts = 0;
        for (int i = 0; i < list.Entries.Count; i++) {
            // Example: with 35 entries and more than 0.25 s already spent, the coroutine yields
            // one frame at i = 10, 20 and 30. From then on each entry also waits in 0.1 s steps
            // while the window is still activating.
            if (i >= 10) {     // Don't ever interrupt the first few to assure smooth scrolling
                // Spread frames
                if (Time.realtimeSinceStartup - startTime > 0.25f) {
                    if (i % 10 == 0) {
                        yield return new WaitForEndOfFrame ();
                        interrupts++;
                    }
                    while (gameObject.activeInHierarchy && currentOperation == WindowOperation.activating) {
                        yield return new WaitForSeconds (0.1f);
                    }
                }
            }
            // Stops building once the window is hidden or starts closing, so no rows are added to
            // a window that is going away.
            if (!gameObject.activeInHierarchy || currentOperation == WindowOperation.deactivating) {
                yield break;
            }

            OnlineStandingsTopsRowController row = UnityEngine.Object.Instantiate (topsRowPrefab) as OnlineStandingsTopsRowController;
            row.transform.SetParent (rowsContainer.transform, false);
            // Rank is zero-based; the row displays Rank + 1.
            row.Rank = i;
            // Each list entry must be an OurWebScore for this cast to succeed.
            row.Entry = (OurWebScore)list.Entries [i];
            row.gameObject.SetActive (true);
            rows.Add (row.gameObject);
        }
    }

    private void Update()
    {
        // Cancel by back key
        if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Return)) {
            Continue ();
        }
    }
}
