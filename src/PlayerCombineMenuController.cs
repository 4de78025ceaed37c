/*
 * Asks the player what to do when a Facebook, Game Center or Google Play Games login belongs to a
 * different account than the local one. One of SetMenuFB, SetMenuGC or SetMenuGPG must be called
 * first. Each stores both accounts through SetPlayers, shows the matching platform visual and
 * writes the explanation. The buttons then switch to the remote account, combine it through
 * Dir.am, or cancel. All three choices return to the profile menu and log a design event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using TMPro;
using UnityEngine.UI;

public class PlayerCombineMenuController : MenuController
{
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI explanationText;
    public GameObject facebookVisu;
    public GameObject gameCenterVisu;
    public GameObject gpgVisu;
    public Button switchPlayerButton;
    public Button combinePlayersButton;
    public Button cancelButton;

    /// <summary>
    /// Set by SetPlayers. The explanation text and both actions read these accounts, so they stay
    /// null until one of the SetMenu methods runs.
    /// </summary>
    private OurPlayerAccount remotePlayer;
    private OurPlayerAccount localPlayer;
    private OurPlayerAccount combinedAcco;

    private void Update ()
    {
        if (Input.GetKeyDown (KeyCode.Escape) && cancelButton.gameObject.activeInHierarchy) {
            Cancel ();
        }
    }

    /// <summary>
    /// Lists the platforms through which the local account can be reached again. Credential
    /// presence is checked on localPlayer, while display names come from player; every caller here
    /// passes localPlayer, so the two agree.
    /// </summary>
    public string GetEffectiveCredentialsDesc(OurPlayerAccount player)
    {
        List<string> matchedCredentials = new List<string> ();
        if (localPlayer.EffectiveFBCredential != null)
            matchedCredentials.Add (player.fbName + " in Facebook");
        if (localPlayer.EffectiveGCCredential != null)
            matchedCredentials.Add (player.gcName + " in GameCenter");
        if (localPlayer.EffectiveGPGCredential != null)
            matchedCredentials.Add (player.gpgName + " in Google Play Games");

        return ElriNex.Strings.Join (", ", matchedCredentials, " or ", false);
    }

    public void SetMenuFB (OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer)
    {
        SetPlayers (localPlayer, remotePlayer);

        facebookVisu.SetActive (true);
        gameCenterVisu.SetActive (false);
        gpgVisu.SetActive (false);

        StartCoroutine (UpdateExplanationFBRoutine ());
    }

    /// <summary>
    /// Shows "User" until the Facebook name is known, then rewrites the text once the name arrives.
    /// It polls every 0.1 s and has no exit, so it runs until Unity stops it, for example when the
    /// object is deactivated.
    /// </summary>
    private IEnumerator UpdateExplanationFBRoutine ()
    {
        string displayName = string.IsNullOrEmpty (Dir.fbm.UserName) ? "User" : Dir.fbm.UserName;
        string shownName = null;
        while (true) {
            // Rewrites only on a change, so the text is built once at start and once more when the
            // real name appears.
            if (displayName != shownName) {
                explanationText.text = displayName + " in Facebook is player " + remotePlayer.PublicName + ".";
                explanationText.text += " Combine " + remotePlayer.PublicName + " with " + localPlayer.PublicName + "?";
                explanationText.text += "\n\nYou can also switch to " + remotePlayer.PublicName + " and continue playing as " + localPlayer.PublicName + " later by using " + GetEffectiveCredentialsDesc (localPlayer) + ".";
                shownName = displayName;
            }

            if (!string.IsNullOrEmpty (Dir.fbm.UserName)) {
                displayName = Dir.fbm.UserName;
            }
            yield return new WaitForSeconds (0.1f);
        }
    }

    public void SetMenuGC (OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer)
    {
        SetPlayers (localPlayer, remotePlayer);

        facebookVisu.SetActive (false);
        gameCenterVisu.SetActive (true);
        gpgVisu.SetActive (false);

        // Unlike the Facebook variant, the Game Center name is read once, with no placeholder and
        // no later refresh.
        explanationText.text = Dir.gcm.UserName + " in Game Center is player " + remotePlayer.PublicName + ".";
        explanationText.text += " Combine " + remotePlayer.PublicName + " with " + localPlayer.PublicName + "?";
        explanationText.text += "\n\nYou can also switch to " + remotePlayer.PublicName + " and continue playing as " + localPlayer.PublicName + " later by using " + GetEffectiveCredentialsDesc (localPlayer) + ".";
    }

    public void SetMenuGPG (OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer)
    {
        SetPlayers (localPlayer, remotePlayer);

        facebookVisu.SetActive (false);
        gameCenterVisu.SetActive (false);
        gpgVisu.SetActive (true);

        explanationText.text = Dir.gpgm.UserName + " in Google Play Games is player " + remotePlayer.PublicName + ".";
        explanationText.text += " Combine " + remotePlayer.PublicName + " with " + localPlayer.PublicName + "?";
        explanationText.text += "\n\nYou can also switch to " + remotePlayer.PublicName + " and continue playing as " + localPlayer.PublicName + " later by using " + GetEffectiveCredentialsDesc (localPlayer) + ".";
    }

    private void SetPlayers (OurPlayerAccount localAcco, OurPlayerAccount remoteAcco)
    {
        this.localPlayer = localAcco;
        this.remotePlayer = remoteAcco;
        combinedAcco = Dir.am.GetCombinedAccount (localAcco, remoteAcco);
    }

    public void SwitchPlayer ()
    {
        // Acts on remotePlayer, so a SetMenu call must have run before this button is usable.
        Dir.am.SwitchAccount (remotePlayer);
        Dir.mm.ShowProfileMenu ();
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("PlayerCombineMenu:SwitchPlayer");
    }

    public void CombinePlayer ()
    {
        Dir.am.CombineAccount (remotePlayer);
        Dir.mm.ShowProfileMenu ();
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("PlayerCombineMenu:CombinePlayer");
    }

    public void Cancel ()
    {
        Dir.mm.ShowProfileMenu ();
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("PlayerCombineMenu:Cancel");
    }
}
