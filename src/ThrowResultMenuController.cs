/*
 * Builds the result screen after a throw: coin and super skill counters that count up from zero, a
 * session-finished row, consumables, and one row per throw target with non-negative priority. It
 * also sets a heading whose colour shows the best outcome and, in competitions, a lead or win
 * line. The continue button, Escape or Space lead to ContinueGameFlow. The other actions open tops
 * or super skill info or share the result, each sending an analytics design event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNex;
using GameAnalyticsSDK;

/// <summary>
/// Specialized controller for ThrowResultMenu.
/// </summary>
public class ThrowResultMenuController : MenuController {
    // Heading
    public TextMeshProUGUI headingText;

    public VerticalLayoutGroup targets;
    public MenuThrowTargetRowController throwTargetRowPrefab;
    public GameObject sessionFinishedRow;
    public ElriNex.CounterField coinRewardCounter;
    public ElriNex.CounterField superSkillAddCounter;
    public ConsumablesContainerController consumablesContainer;
    public Button shareButton;
    public GameObject earningsSection;
    public TextMeshProUGUI competitionStatusText;

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space)) {
            // Continue.
            Continue();
        }
    }

    public void Continue() {
        Dir.gc.ContinueGameFlow(this);
    }

    public void ShowTops() {
        // Competition tops are shown only in competition mode, with the competition ongoing or
        // finished and at least one entry. Every other case shows the league level tops.
        if (Dir.gm.CurrentMode == GameMode.Competition && Dir.cgc.State.In(CompetitionState.Ongoing, CompetitionState.Finished) && Dir.hsm.CurrentCompetitionTop.Count > 0) {
            Dir.mm.ShowTopsMenu(TopsMenuController.Mode.Competition);
        } else {
            Dir.mm.ShowTopsMenu(TopsMenuController.Mode.LeagueLevel);
        }
        GameAnalytics.NewDesignEvent("ThrowResult:Tops");
    }

    public void ShowSuperSkillInfo() {
        Dir.mm.ShowSuperSkillInfoMenu();
        GameAnalytics.NewDesignEvent("ThrowResult:SuperSkillInfo");
    }

    public void Share() {
        var score = Dir.rules.FinalScore;
        var title = OurTools.Translate("Share_Share Results");
        // The score is printed with two decimals, so 87.456 gives "87.46 m in " plus the level
        // name. During the competitor's turn both texts are replaced by a fixed stats line.
        var subject = string.Format("{0:0.00}", score) + " m in " + Dir.lev.LevelName + "!";
        var body = "I threw " + string.Format("{0:0.00}", score) + " m in " + Dir.lev.LevelName + "!";
        if (Dir.gc.IsCompetitorsTurn) {
            subject = "Javelin Masters 3 Competition Stats";
            body = "Javelin Masters 3 Competition Stats";
        }
        Dir.share.ShareVisible(title, subject, body, 0.11f);
        GameAnalytics.NewDesignEvent("Share:ThrowResult", score);
    }

    public override void ActivateWindow() {
        SetMenu();
        base.ActivateWindow();
    }

    void SetMenu() {
        // Init rewarded targets.
        coinRewardCounter.Init(0);
        coinRewardCounter.CountTarget = Dir.rules.ThrowCoinReward;
        superSkillAddCounter.Init(0);
        // The session super skill bonus is added only once the session is finished, the same case
        // that shows the finished row below.
        superSkillAddCounter.CountTarget = Dir.rules.ThrowSuperSkillAdd + (Dir.gc.IsFinished ? Dir.gc.SessionSuperSkillBonus : 0);

        if (Dir.gc.IsFinished) {
            this.sessionFinishedRow.SetActive(true);
        } else {
            this.sessionFinishedRow.SetActive(false);
        }

        consumablesContainer.UpdateConsumables();

        // Instantiate and show against what throw targets we progressed.
        var progressedOpenEnded = false;
        var improved = false;
        // The sort below orders targets by descending priority, scaled by 10000 and truncated to
        // int. For priorities 0.5 and 0.2 the comparer gives ±3000, so 0.5 comes first, while gaps
        // under 0.0001 count as equal.
        var targets = Dir.hsm.ThrowTargets;
        // Order by priority
        targets.Sort((x, y) => (int)(10000f * y.Priority - 10000f * x.Priority));
        // The rows of the last opening go before new ones are made.
        foreach (var row in this.targets.GetComponentsInChildren<MenuThrowTargetRowController>(true))
            if (row != throwTargetRowPrefab)
                Destroy(row.gameObject);
        foreach (var target in targets) {
            // Because the list is sorted descending, the first negative priority ends the loop,
            // since every later target is negative too.
            if (target.Priority < 0)
                break;

            var instance = Instantiate(throwTargetRowPrefab);
            instance.Target = target;
            instance.transform.SetParent(this.targets.transform);
            instance.gameObject.SetActive(true);

            // Any progressed target outranks any improved one when the heading is chosen below.
            if (target.Progressed) {
                progressedOpenEnded = true;
            }
            if (target.Improved) {
                improved = true;
            }
        }
        // Remove throw target prefab.
        throwTargetRowPrefab.gameObject.SetActive(false);

        // Update heading
        if (progressedOpenEnded) {
            // All three headings show score and level name, and progressed or improved ones end in
            // "!!". Green marks progress, gold an improvement and silver neither. During the
            // competitor's turn the name is prefixed and red is used in every case.
            headingText.text = Dir.rules.FinalScore.ToString("F2") + " m - " + Dir.lev.LevelName + "!!";
            if (Dir.cgc.IsCompetitorsTurn) {
                headingText.text = Dir.cgc.CompetitorsEntry.playerName + " " + headingText.text;
                headingText.colorGradient = Dir.mm.redGradient;
            } else {
                headingText.colorGradient = Dir.mm.greenGradient;
            }
        } else if (improved) {
            headingText.text = Dir.rules.FinalScore.ToString("F2") + " m - " + Dir.lev.LevelName + "!!";
            if (Dir.cgc.IsCompetitorsTurn) {
                headingText.text = Dir.cgc.CompetitorsEntry.playerName + " " + headingText.text;
                headingText.colorGradient = Dir.mm.redGradient;
            } else {
                headingText.colorGradient = Dir.mm.goldGradient;
            }
        } else {
            headingText.text = Dir.rules.FinalScore.ToString("F2") + " m - " + Dir.lev.LevelName;
            if (Dir.cgc.IsCompetitorsTurn) {
                headingText.text = Dir.cgc.CompetitorsEntry.playerName + " " + headingText.text;
                headingText.colorGradient = Dir.mm.redGradient;
            } else {
                headingText.colorGradient = Dir.mm.silverGradient;
            }
        }

        // In an ongoing or finished competition, the earnings section is hidden and the status
        // follows the first entry of the competition top. This entry shows in green ("won" once
        // finished, else "has the lead"), another player in red with the competitor's name, and a
        // missing first entry gives no text. ResultDiff is shown with two decimals.
        if (Dir.gm.CurrentMode == GameMode.Competition && Dir.cgc.State.In(CompetitionState.Ongoing, CompetitionState.Finished)) {
            this.earningsSection.SetActive(false);
            if (Dir.hsm.CurrentCompetitionTop.GetPlayerId(0) == Dir.hsm.EntryId) {
                if (Dir.cgc.State == CompetitionState.Finished) {
                    competitionStatusText.text = OurTools.Translate("Competition_Player won", Dir.cgc.ResultDiff.ToString("F2"));
                } else {
                    competitionStatusText.text = OurTools.Translate("Competition_Player has the lead", Dir.cgc.ResultDiff.ToString("F2"));
                }
                competitionStatusText.colorGradient = Dir.mm.greenGradient;
            } else if (Dir.hsm.CurrentCompetitionTop.GetPlayerId(0) != null) {
                if (Dir.cgc.State == CompetitionState.Finished) {
                    competitionStatusText.text = OurTools.Translate("Competition_Competitor won", Dir.cgc.CompetitorsEntry.playerName, Dir.cgc.ResultDiff.ToString("F2"));
                } else {
                    competitionStatusText.text = OurTools.Translate("Competition_Competitor has the lead", Dir.cgc.CompetitorsEntry.playerName, Dir.cgc.ResultDiff.ToString("F2"));
                }
                competitionStatusText.colorGradient = Dir.mm.redGradient;
            } else {
                competitionStatusText.text = string.Empty;
            }
        } else {
            competitionStatusText.text = string.Empty;
        }
    }
}
