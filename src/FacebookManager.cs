/*
 * Signs the player in with Facebook, then asks the Graph API for the user's name and friend ids
 * and passes them to the base class through OnUserName and OnFriends. The overrides below write
 * the results into the account's fbName and FBFriends fields.
 */
using System.Collections.Generic;
using ElriNex;
using Facebook.Unity;

/// <summary>
/// Facebook sign-in. The user's name and friends come afterwards from the Graph API.
/// </summary>
public class FacebookManager : SocialLoginManager
{
	public void RegisterCallbacks()
	{
		// Registers this instance as the Facebook manager on Dir.
		Dir.fbm = this;
	}

	/// <summary>
	/// A silent login only picks up a Facebook login that is already there; otherwise the user is
	/// asked.
	/// </summary>
	public void Login(OurPlayerAccount player, bool silent)
	{
		this.player = player;
		LoginStatus = LoginStatus.LoggingIn;
		// Before the SDK is initialized, FB.Init is started and the login runs again with the same
		// arguments once it completes.
		if (!FB.IsInitialized)
			FB.Init(() => Login(player, silent));
		else if (silent && !FB.IsLoggedIn)
			LoginStatus = LoginStatus.NotLoggedIn;
		else
			FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, OnLoginResult);
	}

	private void OnLoginResult(ILoginResult result)
	{
		// A cancel is reported as "cancelled", any other failure with the SDK's error text.
		if (result.Error != null || result.Cancelled || result.AccessToken == null)
		{
			OnLoginFailed(result.Cancelled ? "cancelled" : result.Error);
			return;
		}
		// The login is reported before the name and friends arrive; the two Graph requests answer
		// on their own and in no set order.
		OnLoggedIn(AuthMethod.Facebook, result.AccessToken.UserId, result.AccessToken.TokenString, null);
		FB.API("/me?fields=name", HttpMethod.GET, OnNameResult);
		FB.API("/me/friends", HttpMethod.GET, OnFriendsResult);
	}

	private void OnNameResult(IGraphResult result)
	{
		if (result.Error == null && result.ResultDictionary != null && result.ResultDictionary.ContainsKey("name"))
			OnUserName((string) result.ResultDictionary["name"]);
	}

	private void OnFriendsResult(IGraphResult result)
	{
		if (result.Error != null || result.ResultDictionary == null || !result.ResultDictionary.ContainsKey("data"))
			return;
		List<string> ids = new List<string>();
		// Each friend entry in the "data" list is a dictionary, and only its "id" is kept.
		foreach (object friend in (List<object>) result.ResultDictionary["data"])
			ids.Add((string) ((IDictionary<string, object>) friend)["id"]);
		OnFriends(ids);
	}

	public override void Logout()
	{
		FB.LogOut();
		base.Logout();
	}

	public override void UpdatePlayerBasicInfo(OurPlayerAccount acco)
	{
		if (UserName != null)
			acco.fbName = UserName;
	}

	protected override void UpdatePlayerFriends(OurPlayerAccount acco, Dictionary<string, string> friends)
	{
		acco.FBFriends = friends;
	}
}
