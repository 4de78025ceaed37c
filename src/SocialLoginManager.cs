using System;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

/// <summary>
/// What the Facebook, Game Center and Google Play Games sign-in managers share. A sign-in joins
/// the service's user id to the player's account (Dir.am.OnSocialLogin), keeps the user's name
/// with it and puts the user's friends on the service into the account as unresolved ids (the
/// account manager resolves them on the backend); a refused one leaves the account as it was.
/// </summary>
public abstract class SocialLoginManager : MonoBehaviour
{
	public OurAccountManager.AccountDelegate AccountUpdatedCallbacks;

	public LoginStatus LoginStatus { get; protected set; }
	public string UserId { get; protected set; }
	public string UserName { get; protected set; }

	protected OurPlayerAccount player;

	public abstract void UpdatePlayerBasicInfo(OurPlayerAccount acco);

	protected abstract void UpdatePlayerFriends(OurPlayerAccount acco, Dictionary<string, string> friends);

	public virtual void Logout()
	{
		LoginStatus = LoginStatus.NotLoggedIn;
		UserId = null;
		UserName = null;
	}

	/// <summary>
	/// A sign-in through Unity's Social API, as Game Center and Google Play Games make it.
	/// </summary>
	protected void SocialApiLogin(OurPlayerAccount player, AuthMethod method, string service)
	{
		this.player = player;
		LoginStatus = LoginStatus.LoggingIn;
		Social.localUser.Authenticate(ok =>
		{
			if (ok)
			{
				OnLoggedIn(method, Social.localUser.id, null, Social.localUser.userName);
				Social.localUser.LoadFriends(loaded => { if (loaded) OnFriends(Array.ConvertAll(Social.localUser.friends, f => f.id)); });
			}
			else
				OnLoginFailed(service + " refused the sign-in.");
		});
	}

	protected void OnLoginFailed(string error)
	{
		SLog.w(GetType() + "::Login - sign-in failed: " + error);
		LoginStatus = LoginStatus.Failed;
	}

	protected void OnLoggedIn(AuthMethod method, string id, string token, string name)
	{
		UserId = id;
		LoginStatus = LoginStatus.LoggedIn;
		Dir.am.OnSocialLogin(player, method, id, token);
		OnUserName(name);
	}

	protected void OnUserName(string name)
	{
		UserName = name;
		UpdatePlayerBasicInfo(player);
		if (AccountUpdatedCallbacks != null)
			AccountUpdatedCallbacks(player);
	}

	/// <summary>
	/// The friends' service ids, each still to be resolved to a player id.
	/// </summary>
	protected void OnFriends(IEnumerable<string> ids)
	{
		Dictionary<string, string> friends = new Dictionary<string, string>();
		foreach (string id in ids)
			friends[id] = null;
		UpdatePlayerFriends(player, friends);
		if (AccountUpdatedCallbacks != null)
			AccountUpdatedCallbacks(player);
	}

	/// <summary>
	/// Reports the account's achievements that the service knows (by its own id) as complete.
	/// </summary>
	protected void ReportAchievements(OurPlayerAccount acco, Func<Achievement, string> serviceId)
	{
		foreach (Achievement achievement in Dir.achm.allAchievements)
		{
			string id = serviceId(achievement);
			if (!string.IsNullOrEmpty(id) && acco.HasAchievement(achievement.achievementId))
				Social.ReportProgress(id, 100.0, ok => { if (!ok) SLog.w(GetType() + "::SendSocialAchievements - reporting " + id + " failed."); });
		}
	}
}
