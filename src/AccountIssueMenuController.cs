/*
 * Explains a clash between a platform login (Facebook, Game Center or Google Play Games) and the
 * credentials held by Dir.acco. The player can switch to the account that owns that credential or
 * log out of the platform. OnEnable picks the credential and fills the texts, and both buttons act
 * on that remembered credential, so OnEnable has to run before SwitchAccount or IgnoreCred.
 */
using UnityEngine;
using TMPro;
using ElriNex;
using System.Collections.Generic;

public class AccountIssueMenuController : MenuController
{

	public TextMeshProUGUI headingText;
	public TextMeshProUGUI explanationText;
	public GameObject fbVisu;
	public GameObject gcVisu;
	public GameObject gpgVisu;

	private Credential cred;

	private void OnEnable()
	{
		// Each pass overwrites cred and the texts, so with several conflicts the last one
		// enumerated is the one shown and acted on; a method other than the three checked still
		// sets cred but leaves the texts unchanged.
		foreach ( KeyValuePair<Credential, WebAccount> conflict in Dir.acco.conflictingCredentials ) 
		{
			cred = conflict.Key;

			if ( cred.Method == AuthMethod.Facebook ) 
			{
				SetMenuFB();
				continue;
			}

			if ( cred.Method == AuthMethod.GameCenter )
			{
				SetMenuGC();
				continue;
			}

			if ( cred.Method == AuthMethod.GooglePlayGames )
			{
				SetMenuGPG();
				continue;
			}
		}
	}

	public void SetMenuFB()
	{
		headingText.text = "Facebook Account Conflict";
		explanationText.text = "You are currently in Facebook as " + Dir.fbm.UserName + ". That's not the Facebook account registered to " + Dir.acco.PublicName + ". \n\nSwitch player or ignore Facebook for now?";
		fbVisu.SetActive( true );
		gcVisu.SetActive( false );
		gpgVisu.SetActive( false );
	}

	public void SetMenuGC()
	{
		headingText.text = "Game Center Account Conflict";
		explanationText.text = "You are currently in Game Center as " + Dir.gcm.UserName + ". That's not the Game Center account registered to " + Dir.acco.PublicName + ". \n\nSwitch player or ignore Game Center for now?";
		fbVisu.SetActive( false );
		gcVisu.SetActive( true );
		gpgVisu.SetActive( false );
	}

	public void SetMenuGPG()
	{
		headingText.text = "Google Play Account Conflict";
		explanationText.text = "You are currently in Google Play as " + Dir.gpgm.UserName + ". That's not the Google Play account registered to " + Dir.acco.PublicName + ". \n\nSwitch player or ignore Google Play Games for now?";
		fbVisu.SetActive( false );
		gcVisu.SetActive( false );
		gpgVisu.SetActive( true );
	}

	public void SwitchAccount ()
	{ 
		Dir.am.ChangeMainPlayerWithCredential( cred );
		Dir.mm.ShowProfileMenu();
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AccountIssueMenuController:SwitchAccount" );
	}

	public void IgnoreCred ()
	{
		if ( cred.Method == AuthMethod.Facebook )
		{
			Dir.fbm.Logout();
		}
		else if ( cred.Method == AuthMethod.GameCenter )
		{
			Dir.gcm.Logout();
		}
		else if ( cred.Method == AuthMethod.GooglePlayGames )
		{
			Dir.gpgm.Logout();
		}
		// With the entry removed, the next OnEnable no longer offers this conflict.
		Dir.acco.conflictingCredentials.Remove( cred );
		Dir.mm.ShowProfileMenu();
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AccountIssueMenuController:IgnoreCred" );
	}
}
