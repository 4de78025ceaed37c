/*
 * Signs the player in to Game Center through the shared Social API path and writes the results
 * into the account's gcName and GCFriends fields.
 */
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

/// <summary>
/// Game Center sign-in, through Unity's Social API.
/// </summary>
public class GCManager : SocialLoginManager
{
	public void RegisterCallbacks()
	{
		Dir.gcm = this;
	}

	public void Login(OurPlayerAccount player, bool silent)
	{
		SocialApiLogin(player, AuthMethod.GameCenter, "Game Center");
	}

	public override void UpdatePlayerBasicInfo(OurPlayerAccount acco)
	{
		if (UserName != null)
			acco.gcName = UserName;
	}

	protected override void UpdatePlayerFriends(OurPlayerAccount acco, Dictionary<string, string> friends)
	{
		acco.GCFriends = friends;
	}

	public void SendSocialAchievements(OurPlayerAccount acco)
	{
		// The lambda picks each achievement's Game Center id for the report.
		ReportAchievements(acco, a => a.idGameCenter);
	}

	public void ShowSocialAchievements()
	{
		Social.ShowAchievementsUI();
	}
}
