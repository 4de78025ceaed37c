/*
 * Signs the player in to Google Play Games through the shared Social API path and writes the
 * results into the account's gpgName and GPGFriends fields.
 */
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

/// <summary>
/// Google Play Games sign-in, through Unity's Social API.
/// </summary>
public class GPGManager : SocialLoginManager
{
	public void RegisterCallbacks()
	{
		Dir.gpgm = this;
	}

	public void Login(OurPlayerAccount player, bool silent)
	{
		SocialApiLogin(player, AuthMethod.GooglePlayGames, "Google Play Games");
	}

	public override void UpdatePlayerBasicInfo(OurPlayerAccount acco)
	{
		if (UserName != null)
			acco.gpgName = UserName;
	}

	protected override void UpdatePlayerFriends(OurPlayerAccount acco, Dictionary<string, string> friends)
	{
		acco.GPGFriends = friends;
	}

	public void SendSocialAchievements(OurPlayerAccount acco)
	{
		// The lambda picks each achievement's Google Play Games id for the report.
		ReportAchievements(acco, a => a.idGooglePlayGames);
	}

	public void ShowSocialAchievements()
	{
		Social.ShowAchievementsUI();
	}
}
