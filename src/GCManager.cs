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
		this.player = player;
		LoginStatus = LoginStatus.LoggingIn;
		Social.localUser.Authenticate(ok =>
		{
			if (ok)
				OnLoggedIn(AuthMethod.GameCenter, Social.localUser.id, null, Social.localUser.userName);
			else
				OnLoginFailed("Game Center refused the sign-in.");
		});
	}

	public override void UpdatePlayerBasicInfo(OurPlayerAccount acco)
	{
		if (UserName != null)
			acco.gcName = UserName;
	}

	public void SendSocialAchievements(OurPlayerAccount acco)
	{
		ReportAchievements(acco, a => a.idGameCenter);
	}

	public void ShowSocialAchievements()
	{
		Social.ShowAchievementsUI();
	}
}
