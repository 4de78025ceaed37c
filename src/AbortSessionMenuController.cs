/*
 * Fills the abort-session dialog and wires its buttons: ContinueSession closes it through
 * Dir.mm.DisableMenus, EndSession calls Dir.gc.AbortGame and Help calls Dir.gm.EnableHelp, each
 * after logging a GameAnalytics design event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AbortSessionMenuController : MenuController
{
	public Button helpButton;
	public TextMeshProUGUI explanationText;
	public Image sadThrowerVisu;

	public override void ActivateWindow ()
	{
		base.ActivateWindow ();
		sadThrowerVisu.sprite = Dir.thrower.lostPose;

		// Online play still waiting for a match gets its own text; every other case passes
		// Dir.gc.ThrowsLeft into the translated explanation.
		if ( Dir.gm.CurrentMode == GameMode.Online && Dir.ogc.CurrentState == OnlineGameState.WaitingMatchedGame )
		{
			explanationText.text = OurTools.Translate( "Abort_explanation_waiting_match" );
		}
		else
		{
			explanationText.text = OurTools.Translate( "Abort_explanation", Dir.gc.ThrowsLeft );
		}

		if ( Dir.gm.CurrentMode == GameMode.Online )
		{
			helpButton.interactable = false;
		}
	}

	public void ContinueSession()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AbortSessionMenu:ContinueSession" );
		Dir.mm.DisableMenus();
	}

	public void EndSession()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AbortSessionMenu:EndSession" );
		Dir.gc.AbortGame();
	}

	public void Help()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AbortSessionMenu:Help" );
		Dir.gm.EnableHelp();
	}

	private void Update()
	{
		// Escape ends the session rather than continuing it.
		if ( Input.GetKeyDown( KeyCode.Escape ) ) 
		{
			EndSession();
			return;
		}
	}
}
