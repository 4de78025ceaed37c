/*
 * Shows the end of an online game: a podium of the top three, the player's prize and super skill
 * bonus, win or lose music, and a short chat console. ActivateWindow subscribes to console updates
 * and builds the screen through SetMenu, which only displays the prize. Continue is what actually
 * credits coins and the bonus before handing control back to the game flow. Both read the player's
 * rank from the current online top list. DeactivateWindow stops the music and unsubscribes.
 */
using System;
using System.Collections.Generic;

using ElriNex;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using GameAnalyticsSDK;

using TMPro;

public class OnlineGameFinishedMenuController : MenuController {
  public AudioClip[] winClips;
  public AudioClip[] loseClips;

  public TextMeshProUGUI headingText;
  public Image earningsVisu;
  public CounterField earningsCounter;
  public CounterField superSkillCounter;
  
  public TextMeshProUGUI earningsMessageText;
  public TextMeshProUGUI noEarningsMessageText;

  public Image[] podiumVisus;
  public TextMeshProUGUI[] podiumTexts;

  private List<ConsoleMessageRowController> consoleRows = new List<ConsoleMessageRowController>();
  public GameObject chatButton;
  public InputField chatInputField;
  public ConsoleMessageRowController consoleRowPrefab;
  public VerticalLayoutGroup consoleRowsContainer;

  private AudioSource musicAudio; 

  public override void ActivateWindow() {
    // The console is refreshed only when a network competition state exists; without one the
    // console keeps whatever rows it already held.
    if (Dir.ncs != null) {
      Dir.ncs.ConsoleMessagesChangedCallbacks += OnConsoleMessagesChanged;
      RefreshConsole(Dir.ncs);
    }

    // The chat input starts hidden on every activation, which also keeps Escape working in Update.
    chatInputField.gameObject.SetActive(false);
    SetMenu();

    base.ActivateWindow();
  }

  public override void DeactivateWindow() {
    // Fade out if stuff went well.
    if (musicAudio != null) {
      Dir.music.StopSpecialMusic(musicAudio, 2.0f);
    }

    if (Dir.ncs != null) {
      Dir.ncs.ConsoleMessagesChangedCallbacks -= OnConsoleMessagesChanged;
    }

    base.DeactivateWindow();
  }

  void Update () {
    // While the chat field is open, Escape does not leave the screen. Y opens chat only when the
    // button is shown and the field is closed.
    if (!chatInputField.gameObject.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape)) {
      Continue();
    }

    if (Input.GetKeyDown(KeyCode.Y) && chatButton.gameObject.activeInHierarchy && !chatInputField.gameObject.activeInHierarchy) {
      OnChatButtonPressed();
    }
  }

  public void Continue() {
    // Grant player the coins earned via the placement.
    bool coinsAdded = false;
    // GetRank gives a zero-based rank, or null when the player is not in the list; null means no
    // prize.
    var winnerIndex = Dir.hsm.CurrentOnlineTop.GetRank(Dir.acco.PublicId);
    if (winnerIndex != null) {
      var prize = Dir.ogc.Prize(winnerIndex.Value);

      if (prize > 0) {
        // The prize is added to SafeCoins and also counted toward weekly world earnings.
        Dir.acco.Coins = Dir.acco.SafeCoins + prize;
        Dir.hsm.AddWorldWeeklyEarnings(prize);

        coinsAdded = true;
      }
    }

    // Add super skill bonus.
    if (Dir.ogc.SessionSuperSkillBonus > 0) {
      Dir.acco.AddSuperSkillBonus(Dir.gm.Now, Dir.ogc.SessionSuperSkillBonus);
      coinsAdded = true;
    }

    // The account update is sent once, whether coins came from the prize, the bonus, or both.
    if (coinsAdded) {
      Dir.am.OnAccountUpdated(Dir.acco);
    }

    Dir.gc.ContinueGameFlow(this);
  }

  public void Share() {
    String title = OurTools.Translate("Share_Share Results");
    String intentMessage = "Javelin Masters 3 Competition Results";
    String chooserMessage = "Javelin Masters 3 Competition Results";

    Dir.share.ShareVisible(title, intentMessage, chooserMessage, 0.11f, null);

    GameAnalytics.NewDesignEvent("Share:CompetitionResult");
  }

  // CONSOLE ///////////////////////////////////////////////////////////////////
  private void OnConsoleMessagesChanged(NetworkCompetitionState ncs) {
    RefreshConsole(ncs);
  }

  private void RefreshConsole(NetworkCompetitionState ncs) {
    // The prefab stays inactive as a template, and the rows are rebuilt from scratch on each
    // refresh.
    consoleRowPrefab.gameObject.SetActive(false);

    // Destroy all gameobjects in the console container that display a message.
    for (int i = 0; i < consoleRows.Count; i++) {
      Destroy(consoleRows[i].gameObject);
    }
    consoleRows.Clear();

    if (ncs == null || ncs.consoleMessages.Count == 0) {
      return;
    }

    // Create new objects to display the consoleRows as they are right now.
    int start = Mathf.Max(ncs.consoleMessages.Count - 5, 0);
    // Only the last five messages are shown. With 8 messages, start is 3 and rows for indices 3 to
    // 7 are built, oldest first.
    for (int i = start; i < ncs.consoleMessages.Count; i++) {
      var consoleRow = Instantiate(consoleRowPrefab);
      consoleRow.gameObject.SetActive(true);
      consoleRow.SetRow(ncs.consoleMessages[i]);
      // Passing false keeps the row's local layout values instead of its world position, so the
      // vertical layout group can place it.
      consoleRow.transform.SetParent(consoleRowsContainer.transform, false);
      consoleRows.Add(consoleRow);
    }
  }
  

  // LEFTOVERS /////////////////////////////////////////////////////////////////
  private void SetMenu() {
    var rank = Dir.hsm.CurrentOnlineTop.GetRank(Dir.acco.PublicId);
    // Pos is the one-based placing for the analytics event, or -1 when the player is unranked. The
    // event value is the game's player count.
    int pos = 0;
    if (rank != null) {
      pos = rank.Value + 1;
    } else {
      pos = -1;
    }

    string eventName = "OnlineGame:Finished:" + pos;
    float eventValue = (float)Dir.ogc.PlayerCount;
    GameAnalytics.NewDesignEvent(eventName, eventValue);

    earningsVisu.gameObject.SetActive(false);
    earningsMessageText.gameObject.SetActive(false);
    earningsCounter.gameObject.SetActive(false);
    noEarningsMessageText.gameObject.SetActive(false);

    // The chat button appears only when the account's ABPoints is at most 1.
    if (Dir.acco.ABPoints <= 1) {
      chatButton.gameObject.SetActive(true);
    } else {
      chatButton.gameObject.SetActive(false);
    }

    // podiumVisus and podiumTexts each need at least three entries. A rank with no entry, or with
    // no stored throwerId, is hidden.
    for (int i=0; i<3; i++) {
      var score = Dir.hsm.CurrentOnlineTop.GetBestEntryByRank(i);
      var podiumVisu = podiumVisus[i];
      var podiumText = podiumTexts[i];

      // Check if entry is null.
      if (score == null) {
        podiumVisu.gameObject.SetActive(false);
        podiumText.gameObject.SetActive(false);
        continue;
      }

      // Set the throwerVisu.
      var throwerId = score.PubDataGetString("throwerId");
      if (throwerId == null) {
        SLog.e("OnlineGameFinishedMenuController::SetMenu - throwerId missing from " + i + ". entry " + score + ".");
        podiumVisu.gameObject.SetActive(false);
        podiumText.gameObject.SetActive(false);
        continue;
      }

      // Format the podiumText; feed data.
      podiumText.text = score.playerName + ", " + score.score.ToString("F2") + " m";
      podiumVisu.sprite = Dir.gm.GetThrower(throwerId).wonPose;

      // Show the stuff.
      podiumVisu.gameObject.SetActive(true);
      podiumText.gameObject.SetActive(true);
    }

    // Play the sound (for now) for which results.
    int finalPrize = 0;
    bool won = false;
    if (rank != null) {
      finalPrize = Dir.ogc.Prize(rank.Value);

      // Ranks 0 to 2 count as won, so the win branch always has a non-null rank, which the message
      // below relies on.
      if (rank.Value <= 2) {
        won = true;
      }
    }

    if (won) {
      musicAudio = Dir.music.PlaySpecialMusic(winClips.RandomSelect(), true);
    } else {
      musicAudio = Dir.music.PlaySpecialMusic(loseClips.RandomSelect(), true);
    }

    // Set the earnings stuff.
    superSkillCounter.CountTarget = Dir.ogc.SessionSuperSkillBonus;

    // The earnings visuals show only for a positive prize; otherwise the no-earnings text appears.
    // Both texts get the same message.
    earningsVisu.gameObject.SetActive(finalPrize > 0);
    earningsCounter.gameObject.SetActive(finalPrize > 0);
    earningsMessageText.gameObject.SetActive(finalPrize > 0);
    noEarningsMessageText.gameObject.SetActive(finalPrize <= 0);
    earningsCounter.CountTarget = finalPrize;
    if (won) {
      // Rank 0 is shown as position 1.
      earningsMessageText.text = OurTools.Translate("Competition_Conrats on N. position", rank.Value + 1);
      noEarningsMessageText.text = OurTools.Translate("Competition_Conrats on N. position", rank.Value + 1);
    } else {
      earningsMessageText.text = OurTools.Translate("Competition_Better luck next time");
      noEarningsMessageText.text = OurTools.Translate("Competition_Better luck next time");
    }
  }

  // CHAT //////////////////////////////////////////////////////////////////////
  public void OnChatButtonPressed() {
    chatInputField.gameObject.SetActive(true);
    // The field is selected and sent a synthetic pointer click through the event system so it
    // takes focus at once.
    Dir.es.SetSelectedGameObject(chatInputField.gameObject);
    chatInputField.OnPointerClick(new PointerEventData(Dir.es));
  }

  public void OnChatInputDone() {
    // Empty input sends nothing. In either case the field is cleared and hidden, which turns
    // Escape and the Y shortcut back on.
    if (!string.IsNullOrEmpty(chatInputField.text)) {
      Dir.lnp.SendChatMessage(chatInputField.text);
    }

    chatInputField.text = string.Empty;
    chatInputField.gameObject.SetActive(false);
  }
}
