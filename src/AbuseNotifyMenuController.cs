/*
 * Shows a warning or a lockup notice chosen from the account's ABPoints; Continue records those
 * points as notified, then moves on to the online start menu.
 */
using UnityEngine;
using TMPro;

public class AbuseNotifyMenuController : MenuController
{
	public TextMeshProUGUI heading;
	public TextMeshProUGUI message;
	
	public void Continue()
	{
		Dir.acco.NotifiedABPoints = Dir.acco.ABPoints;
		Dir.mm.ShowOnlineStartMenu();
		Dir.am.OnAccountUpdated( Dir.acco );
	}

	public override void ActivateWindow ()
	{
		// Only more than one point shows the lockup text, so zero or one point shows the warning.
		if ( Dir.acco.ABPoints > 1 )
		{
			heading.text = OurTools.Translate( "Online_Abuse lockup heading" );
			message.text = OurTools.Translate( "Online_Abuse lockup explanation" );
		}
		else
		{
			heading.text = OurTools.Translate( "Online_Abuse warning heading" );
			message.text = OurTools.Translate( "Online_Abuse warning explanation" );
		}
		message.text += "\n\n" + OurTools.Translate( "Online_Report abuse explanation" );

		base.ActivateWindow ();
	}
}
