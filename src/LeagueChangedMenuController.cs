/*
 * Tells the player about their ranking league, with an intro heading if no league has been shown
 * yet and a changed-league heading otherwise. Continue records the league as shown, reports the
 * account update and goes to the online or normal start menu.
 */
using UnityEngine;

public class LeagueChangedMenuController : MenuController
{
    #region Inspector and inherited attributes
    public TMPro.TextMeshProUGUI headingText;

    public TMPro.TextMeshProUGUI explanationText;
    #endregion Inspector and inherited attributes
    
    #region Public and Overridden Methods
    public override void ActivateWindow()
    {
        if (Dir.acco.InformedRankingLeague == 0)
        {
            headingText.text = OurTools.Translate("League_Intro Heading");
        }
        else
        {
            headingText.text = OurTools.Translate("League_Changed Heading");
        }

        string leagueName = Dir.hsm.GetLeagueName(Dir.acco.RankingLeague);
        // With no weekly score the ?? falls back to 0; F0 prints the score with no decimals, so
        // 612.7 shows as 613.
        float result = Dir.hsm.GetLeagueWeeklyTop().GetBestScore(Dir.hsm.EntryId) ?? 0f;
        
        explanationText.text = OurTools.Translate("League_Changed Explanation", leagueName, result.ToString("F0"), 630.ToString());

        base.ActivateWindow();
    }
    
    public void Continue()
    {
        // Once a nonzero league is stored here, later openings show the changed heading.
        Dir.acco.InformedRankingLeague = Dir.acco.RankingLeague;
        Dir.am.OnAccountUpdated(Dir.acco);

        if (Dir.gm.CurrentMode == GameMode.Online)
        {
            Dir.mm.ShowOnlineStartMenu();
        }
        else
        {
            ElriNex.Singleton<MenuManager>.Instance.ShowStartMenu();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }
    
    #endregion Public and Overridden Methods
}
