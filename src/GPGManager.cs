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
		this.player = player;
		LoginStatus = LoginStatus.LoggingIn;
		Social.localUser.Authenticate(ok =>
		{
			if (ok)
				OnLoggedIn(AuthMethod.GooglePlayGames, Social.localUser.id, null, Social.localUser.userName);
			else
				OnLoginFailed("Google Play Games refused the sign-in.");
		});
	}

	public override void UpdatePlayerBasicInfo(OurPlayerAccount acco)
	{
		if (UserName != null)
			acco.gpgName = UserName;
	}

	public void SendSocialAchievements(OurPlayerAccount acco)
	{
		ReportAchievements(acco, a => a.idGooglePlayGames);
	}

	public void ShowSocialAchievements()
	{
		Social.ShowAchievementsUI();
	}
}
