/*
 * Shows league standings in a daily or a weekly mode, chosen by the static CurrentMode.
 * ActivateWindow calls SetMenu, which fills the heading and today's league points, destroys the
 * previous rows and starts a coroutine that clones the matching row prefab once for each entry in
 * Dir.hsm's daily or weekly list. ToggleMode closes the window and shows it again through Dir.mm
 * with the other mode. The row coroutines spread their work over frames once building takes long,
 * and stop as soon as the window is hidden or closing.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class LeagueStandingsMenuController : MenuController
{
    public enum Mode
    {
        Weekly,
        Daily,
    }

    #region Inspector and inherited attributes
    public GameObject dailyHeadingSection;
    public TMPro.TextMeshProUGUI leagueNumberText;
    public TMPro.TextMeshProUGUI headingText;
    public TMPro.TextMeshProUGUI achievementText;
    public TMPro.TextMeshProUGUI[] dailyLevelHeadings;

    public GameObject weeklyHeadingSection;

    public MenuLeagueDailyStandingRowController dailyStandingsRowPrefab;
    public MenuLeagueWeeklyStandingRowController weeklyStandingsRowPrefab;

    public VerticalLayoutGroup rowsContainer;

    public TMPro.TextMeshProUGUI modeButtonText;
    public Button shareButton;
    public Button loginButton;
    #endregion Inspector and inherited attributes

    #region Private and Protected Members
    private List<GameObject> rows = new List<GameObject>();
    #endregion

    #region Unity Messages
    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space))
        {
            Continue();
        }
    }

    #endregion Unity Messages
    #region Public and Overridden Methods

    /// <summary>
    /// Static, so the chosen mode survives between openings and is shared by every instance.
    /// </summary>
    public static Mode CurrentMode { get; set; }

    public void Continue()
    {
        if (Dir.gm.CurrentMode == GameMode.League)
        {
            Dir.mm.ShowStartMenu();
        }
        else
        {
            Dir.gc.ContinueGameFlow(this);
        }
    }

    public void OpenProfile()
    {
        GameAnalytics.NewDesignEvent("LeagueStandings:OpenProfile:" + CurrentMode);
        Dir.mm.ShowProfileMenu();
    }

    public void Share()
    {
        string shareText = OurTools.Translate("Share_Share Results");
        string subject = "Javelin Masters 3 League Stats";
        string subject2 = "My Javelin Masters 3 League Stats";
        Dir.share.ShareVisible(shareText, subject, subject2, 0.11f);
        GameAnalytics.NewDesignEvent("Share:LeagueStandings:" + CurrentMode);
    }
    
    public void ToggleMode()
    {
        if (CurrentMode == Mode.Daily)
        {
            DeactivateWindow();
            Dir.mm.ShowLeagueStandingsMenu(Mode.Weekly);
        }
        else if (CurrentMode == Mode.Weekly)
        {
            DeactivateWindow();
            Dir.mm.ShowLeagueStandingsMenu(Mode.Daily);
        }
        else
        {
            // Any mode other than Daily or Weekly is logged and falls back to Daily.
            SLog.e("LeagueStandingsMenuController::ToggleMode - unknown mode " + CurrentMode + ".");
            Dir.mm.ShowLeagueStandingsMenu(Mode.Daily);
        }
    }

    public override void ActivateWindow()
    {
        base.ActivateWindow();
        
        SetMenu();
    }
    

    private IEnumerator AddLeagueDailyEntries(OurHighScoreList top)
    {
        float startTime = Time.realtimeSinceStartup;

        for (int a = 0; a < top.Entries.Count; a++)
        {
            // The first 10 rows are always built at once. After that, once more than 0.25 seconds
            // have passed, the routine yields a frame every tenth row and waits while the window
            // is still opening; for example, at row 20 after 0.3 s it waits for the end of the
            // frame, then holds in 0.1 s steps until activation ends.
            if (a >= 10 && Time.realtimeSinceStartup - startTime > 0.25f)
            {
                if (a % 10 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }

                while (gameObject.activeInHierarchy && currentOperation == ElriNex.WindowController.WindowOperation.activating)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
            
            // Stops as soon as the menu is hidden or has begun closing, so no rows are added to a
            // closed window.
            if (!gameObject.activeInHierarchy || currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
            {
                yield break;
            }

            MenuLeagueDailyStandingRowController row = Instantiate(dailyStandingsRowPrefab);

            row.Rank = a;
            // Entries are cast to OurWebScore, and index a becomes the row's Rank, starting from
            // 0.
            row.Entry = (OurWebScore)top.Entries[a];
            row.transform.SetParent(rowsContainer.transform, false);

            row.gameObject.SetActive(true);
            rows.Add(row.gameObject);
        }
    }

    private IEnumerator AddLeagueWeeklyEntries(OurHighScoreList top)
    {
        float startTime = Time.realtimeSinceStartup;

        for (int a = 0; a < top.Entries.Count; a++)
        {
            // Uses the same pacing and stop rules as AddLeagueDailyEntries, only with the weekly
            // row prefab.
            if (a >= 10 && Time.realtimeSinceStartup - startTime > 0.25f)
            {
                if (a % 10 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }

                while (gameObject.activeInHierarchy && currentOperation == ElriNex.WindowController.WindowOperation.activating)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            if (!gameObject.activeInHierarchy || currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
            {
                yield break;
            }

            MenuLeagueWeeklyStandingRowController row = Instantiate(weeklyStandingsRowPrefab);
            
            row.Rank = a;
            row.Entry = (OurWebScore)top.Entries[a];
            row.transform.SetParent(rowsContainer.transform, false);

            row.gameObject.SetActive(true);
            rows.Add(row.gameObject);
        }
    }
    #endregion Public and Overridden Methods

    #region Private and Protected Methods

    private void SetMenu()
    {
        dailyStandingsRowPrefab.gameObject.SetActive(false);
        weeklyStandingsRowPrefab.gameObject.SetActive(false);

        weeklyHeadingSection.SetActive(false);
        dailyHeadingSection.SetActive(false);

        // Points are this entry's best score in FriendDailyTop, or 0 if it has none; F2 prints two
        // decimals, so 12.5 shows as 12.50.
        float score = Dir.hsm.FriendDailyTop.GetBestScore(Dir.hsm.EntryId) ?? 0f;

        // A league of 0 or below shows an empty number.
        leagueNumberText.text = Dir.acco.RankingLeague > 0 ? Dir.acco.RankingLeague.ToString() : string.Empty;
        headingText.text = Dir.hsm.GetLeagueName(Dir.acco.RankingLeague);
        achievementText.text = OurTools.Translate("LStandings_X league points from LEVEL today", score.ToString("F2"), Dir.lev.LevelName);
        
        // Turn off layout to prevent it from recalculating all the time.
        rowsContainer.gameObject.SetActive(false);

        // Remove the previous rows.
        for (int a = 0; a < rows.Count; a++)
        {
            Destroy(rows[a]);
        }

        rows.Clear();

        OurHighScoreList top = null;


        // Fill the rows that are required.
        if (CurrentMode == Mode.Daily)
        {
            dailyHeadingSection.SetActive(true);
            top = Dir.hsm.LeagueDailyTop;
            // StartCoroutine runs the builder up to its first yield before returning, so rows made
            // before any yield are added while the container is still off.
            StartCoroutine(AddLeagueDailyEntries(top));
            modeButtonText.text = OurTools.Translate("League_This week");
        }
        else if (CurrentMode == Mode.Weekly)
        {
            weeklyHeadingSection.SetActive(true);
            top = Dir.hsm.LeagueWeeklyTop;
            StartCoroutine(AddLeagueWeeklyEntries(top));
            modeButtonText.text = OurTools.Translate("League_Today");
        }
        else
        {
            SLog.e("LeagueStandingsMenuController::SetMenu - unsupported mode " + CurrentMode + ".");
        }

        // Rows that are added after the first yield arrive while the layout is active again.
        rowsContainer.gameObject.SetActive(true);

        // A valid public name offers sharing; otherwise the login button is shown in its place.
        if (Dir.gm.IsValidPublicName(Dir.acco.PublicName))
        {
            shareButton.gameObject.SetActive(true);
            loginButton.gameObject.SetActive(false);
        }
        else
        {
            shareButton.gameObject.SetActive(false);
            loginButton.gameObject.SetActive(true);
        }
    }
    #endregion Private and Protected Methods
}
