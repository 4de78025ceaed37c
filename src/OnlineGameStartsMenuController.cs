/*
 * Lists the players entering an online game, with the prizes for first and second place. Each
 * activation rebuilds the prize message and one row per entry in Dir.ogc.Players. Update closes
 * all menus on Escape or Return. It deactivates only this window once Dir.ncs reports less than 8
 * of throw time left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ElriNex;
using TMPro;
using UnityEngine.UI;

public class OnlineGameStartsMenuController : MenuController
{
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI messageText;
    public MenuTopsRowController topsRowPrefab;
    public VerticalLayoutGroup rowsContainer;

    List<GameObject> rows = new List<GameObject> ();

    public void Continue()
    {
        Dir.mm.DisableMenus ();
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

        // The template row is hidden so that only its clones appear in the list.
        topsRowPrefab.gameObject.SetActive (false);
        // Rows from an earlier activation are destroyed first, so activating the window again does
        // not stack duplicate rows.
        for (int i = 0; i < rows.Count; i++) {
            UnityEngine.Object.Destroy (rows [i]);
        }
        rows.Clear ();
        for (int i = 0; i < Dir.ogc.Players.Count; ++i) {
            MenuTopsRowController row = UnityEngine.Object.Instantiate (topsRowPrefab);
            row.transform.SetParent (rowsContainer.transform, false);

            OurPlayerAccount acco = Dir.ogc.Players [i];
            // Rank is zero-based, and it follows the order of Dir.ogc.Players.
            row.Rank = i;
            row.Entry = new OurWebScore () {
                playerId = acco.PublicId,
                playerName = acco.PublicName,
                score = acco.LateBestOnlineResult,
                CountryCode = acco.CountryCode
            };

            row.gameObject.SetActive (true);
            rows.Add (row.gameObject);
        }
    }

    private void Update()
    {
        // Key presses and the throw timer are ignored while the window is animating in or out.
        if (currentOperation != WindowOperation.none) {
            return;
        }

        if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Return)) {
            Continue ();
        }

        if (Dir.ncs != null && Dir.ncs.ThrowTimeLeft < 8) {
            DeactivateWindow ();
        }
    }
}
