/*
 * Shows the result of a competition against one competitor read from Dir.cgc: names, flags, best
 * scores, the bet, thrower poses, and win or lose music. ActivateWindow fills the whole view
 * through SetMenu. Continue closes the competition, hands control back to the game flow and stops
 * the music SetMenu started. Share posts the results, and Escape or Space continue unless the
 * window is closing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ElriNex;

public class CompetitionResultMenuController : MenuController
{
  public AudioClip[] winClips;
  
  public AudioClip[] loseClips;

  public TextMeshProUGUI headingText;

  public Image ownFlag;

  public Image competitorFlag;

  public TextMeshProUGUI ownNameText;

  public TextMeshProUGUI compNameText;

  public Image ownThrowerVisu;

  public Image compThrowerVisu;

  public TextMeshProUGUI playerResultText;

  public TextMeshProUGUI competitorResultText;

  public TextMeshProUGUI explanationText;

  public GameObject playerWonCoinsSection;

  public TextMeshProUGUI playerWonCoinsText;

  public GameObject competitorWonCoinsSection;

  public TextMeshProUGUI competitorWonCoinsText;
  
  /// <summary>
  /// Handle to the music started in SetMenu, kept so Continue can stop it.
  /// </summary>
  private AudioSource musicAudio;
  
  public override void ActivateWindow()
  {
    base.ActivateWindow();
    SetMenu();
  }


  private void SetMenu()
  {
    ownNameText.text = Dir.acco.PublicName;
    compNameText.text = Dir.cgc.CompetitorsEntry.playerName;
    ownFlag.sprite = PhocaFlags.GetCountryFlagSprite(Dir.acco.CountryCode);
    competitorFlag.sprite = PhocaFlags.GetCountryFlagSprite(Dir.cgc.CompetitorsEntry.CountryCode);
    // A missing best score (null) shows as 0, which the F2 format renders as "0.00".
    float playerBestScore = Dir.hsm.CurrentCompetitionTop.GetBestScore(Dir.hsm.EntryId) ?? 0;
    float competitorBestScore = Dir.hsm.CurrentCompetitionTop.GetBestScore(Dir.cgc.CompetitorsEntry.playerId) ?? 0;
    playerResultText.text = playerBestScore.ToString("F2");
    competitorResultText.text = competitorBestScore.ToString("F2");
    var competitorSpec = Dir.cgc.GetThrowerSpec();
    // Both coin texts show the same bet; only the section of whoever won is made visible below.
    playerWonCoinsText.text = Dir.cgc.Bet.ToString();
    competitorWonCoinsText.text = Dir.cgc.Bet.ToString();
    // The two branches mirror each other: the winner gets wonPose and its coin section, the loser
    // gets lostPose, and the music is a random clip from the matching array.
    if (Dir.cgc.PlayerWon) {
      // The heading embeds the result difference with two decimals; for example, 1.234 becomes
      // "1.23".
      headingText.text = OurTools.Translate("Competition_Competition Won", Dir.cgc.ResultDiff.ToString("F2"));
      explanationText.text = OurTools.Translate("Competition_The prize is yours");
      playerWonCoinsSection.gameObject.SetActive(true);
      competitorWonCoinsSection.gameObject.SetActive(false);
      musicAudio = Dir.music.PlaySpecialMusic(winClips.RandomSelect(), true);
      ownThrowerVisu.sprite = Dir.gm.GetThrower(Dir.acco.ActiveThrowerId).wonPose;
      // The competitor's thrower is found by mapping its spec to a thrower id through the account.
      compThrowerVisu.sprite = Dir.gm.GetThrower(Dir.acco.ThrowerId(competitorSpec)).lostPose;
    } else {
      headingText.text = OurTools.Translate("Competition_Competition Lost", Dir.cgc.ResultDiff.ToString("F2"));
      explanationText.text = OurTools.Translate("Competition_Better luck next time");
      playerWonCoinsSection.gameObject.SetActive(false);
      competitorWonCoinsSection.gameObject.SetActive(true);
      musicAudio = Dir.music.PlaySpecialMusic(loseClips.RandomSelect(), true);
      ownThrowerVisu.sprite = Dir.gm.GetThrower(Dir.acco.ActiveThrowerId).lostPose;
      compThrowerVisu.sprite = Dir.gm.GetThrower(Dir.acco.ThrowerId(competitorSpec)).wonPose;
    }
  }


  /// <summary>
  /// Shares the visible result with a fixed title and message, then logs an analytics event tagged
  /// Won or Lost.
  /// </summary>
  public void Share()
  {
    var scorePercentage = Dir.rules.FinalScore;
    var btnText = OurTools.Translate("Share_Share Results");
    var coolMsg = "Javelin Masters 3 Competition Results!";
    var title = "Javelin Masters 3 Competition Results!";
    Dir.share.ShareVisible(btnText, coolMsg, title, 0.11f, null);
    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Share:CompetitionResult:" + (Dir.cgc.PlayerWon ? "Won" : "Lost"));
  }

  public void Continue()
  {
    // Closes the competition before handing control back to the game flow; the music is stopped
    // last.
    Dir.cgc.CloseCompetition();
    Dir.gc.ContinueGameFlow(this);
    if (musicAudio != null) {
      Dir.music.StopSpecialMusic(musicAudio);
    }
  }


  void Update()
  {
    // Key presses are ignored while closing, so a second press can't call Continue again.
    if (currentOperation == WindowController.WindowOperation.deactivating) {
      return;
    }
    if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space)) {
      Continue();
    }
  }
}
