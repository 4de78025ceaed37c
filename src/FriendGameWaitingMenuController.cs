/*
 * Shows the lobby of a friend game while it waits to start: a heading, two prize counters and one
 * row per player id in Dir.ogc.CurrentRoom, or a loading row while there is no room.
 * ActivateWindow draws the menu with SetMenu and starts MaintainListRoutine, which every 0.1
 * seconds compares the shown rows with the room. Whenever the loading state, the player count or
 * any row's player id no longer matches, it calls SetMenu, which destroys and recreates every row.
 * Escape aborts the game through Dir.ogc and Return asks Dir.ogc to start it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendGameWaitingMenuController : MenuController
{
    #region Inspector and inherited attributes

    public TMPro.TextMeshProUGUI headingText;

    public ElriNex.CounterField winnerPrize;

    public ElriNex.CounterField secondPrize;

    public GameObject loadingRow;

    public Button startGameButton;

    public MenuTopsRowController playerRowPrefab;

    public VerticalLayoutGroup rowsContainer;
    #endregion Inspector and inherited attributes

    #region Private and Protected Members
    /// <summary>
    /// Rows made by SetMenu, in the same order as CurrentRoom.players, so index a in both refers to
    /// the same player; MaintainListRoutine relies on that alignment.
    /// </summary>
    private List<MenuTopsRowController> rows = new List<MenuTopsRowController>();
    #endregion

    #region Unity Messages

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cancel();
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            StartGame();
        }
    }
    #endregion Unity Messages
    
    #region Public and Overridden Methods

    public void StartGame()
    {
        Dir.ogc.StartFriendGame();
    }
    
    public void Cancel()
    {
        Dir.ogc.AbortGame();
    }

    public override void ActivateWindow()
    {
        base.ActivateWindow();

        SetMenu();
        StartCoroutine(MaintainListRoutine());
    }
    
    #endregion Public and Overridden Methods

    #region Private and Protected Methods

    private IEnumerator MaintainListRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // The loading row is shown exactly when there is no room, so a mismatch means the room
            // appeared or vanished since the last SetMenu; the menu is rebuilt and checked again
            // on the next tick.
            if (loadingRow.activeInHierarchy != (Dir.ogc.CurrentRoom == null))
            {
                SetMenu();
                continue;
            }
            
            // Still no room, and the loading row already shows it: there is nothing else to
            // compare.
            if (Dir.ogc.CurrentRoom == null) continue;

            // A player joined or left; for example, 2 rows against 3 ids in the room triggers a
            // full rebuild.
            if (Dir.ogc.CurrentRoom.players.Count != rows.Count)
            {
                SetMenu();
                continue;
            }

            for (int a = 0; a < Dir.ogc.CurrentRoom.players.Count; a++)
            {
                JavelinNetworkPlayer participant = JavelinNetworkPlayer.FindPlayer(Dir.ogc.CurrentRoom.players[a]);
                MenuTopsRowController row = rows[a];
            
                // SetMenu gives a player it can't find the placeholder id "Unknown", so a missing
                // player counts as a change only if the row shows someone else. break leaves just
                // the for loop, since SetMenu has already rebuilt every row.
                if (participant == null && row.Entry.playerId != "Unknown")
                {
                    SetMenu();
                    break;
                }
            
                // A found player whose id differs from the row's entry means the order or
                // membership changed.
                if (participant != null && row.Entry.playerId != participant.info.publicId)
                {
                    SetMenu();
                    break;
                }
            }
        }
    }

    private void SetMenu()
    {
        if (Dir.ogc.CurrentState == OnlineGameState.CreatingFriendGame)
        {
            headingText.text = OurTools.Translate("Online_Ask your friends to join");
        }
        else
        {
            headingText.text = OurTools.Translate("Online_Waiting for game to start");
        }

        // Prize(0) and Prize(1) feed the winner and second-place counters, and are set again on
        // every rebuild.
        winnerPrize.CountTarget = Dir.ogc.Prize(0);
        secondPrize.CountTarget = Dir.ogc.Prize(1);
        
        for (int a = 0; a < rows.Count; a++)
        {
            Destroy(rows[a].gameObject);
        }
        rows.Clear();

        // The template stays hidden; only its clones are shown.
        playerRowPrefab.gameObject.SetActive(false);

        loadingRow.gameObject.SetActive(Dir.ogc.CurrentRoom == null);

        // The null check sits in the loop condition, so no rows are made while there is no room.
        for (int a = 0; Dir.ogc.CurrentRoom != null && a < Dir.ogc.CurrentRoom.players.Count; a++)
        {
            MenuTopsRowController row = Instantiate(playerRowPrefab);
            row.transform.SetParent(rowsContainer.transform, false);
            
            string playerId = Dir.ogc.CurrentRoom.players[a];
            JavelinNetworkPlayer search = JavelinNetworkPlayer.FindPlayer(playerId);
            if (search == null)
            {
                row.Entry = new OurWebScore { playerId = "Unknown", playerName = "Unknown", score = 0, CountryCode = null};
            }
            else
            {
                row.Rank = a;
                row.Entry = new OurWebScore { playerId = search.info.publicId, playerName = search.info.publicName, score = search.info.lateBestResult, CountryCode = search.info.countryCode};
            }

            row.gameObject.SetActive(true);
            rows.Add(row);
        }

        // Start is offered only while creating the game, with at least two players in the room;
        // with 1 player it stays disabled.
        if (Dir.ogc.CurrentState == OnlineGameState.CreatingFriendGame &&
            Dir.ogc.CurrentRoom != null && Dir.ogc.CurrentRoom.players.Count > 1)
        {
            startGameButton.interactable = true;
        }
        else
        {
            startGameButton.interactable = false;
        }
    }

    #endregion Private and Protected Methods
}
