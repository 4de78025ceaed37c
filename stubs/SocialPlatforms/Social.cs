// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms), behind which
// Game Center and Google Play Games sign in: neither is available here. Authentication succeeds as
// the user that the environment variable SIGNIN_USER names (id and name alike); without it, it is
// refused and the local user stays unauthenticated with no id. LoadFriends gives the authenticated
// user the friends that SIGNIN_FRIENDS lists (ids separated by commas). Achievement reports fail,
// and there is no achievements screen to show.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		IUserProfile[] friends { get; }
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
	}

	class UserProfile : IUserProfile
	{
		public string id { get; set; }
		public string userName { get { return id; } }
	}

	class SignInLocalUser : ILocalUser
	{
		public bool authenticated { get { return id != null; } }
		public string id { get; private set; }
		public string userName { get { return id; } }
		public IUserProfile[] friends { get; private set; } = new IUserProfile[0];

		public void Authenticate(Action<bool> callback)
		{
			string user = Environment.GetEnvironmentVariable("SIGNIN_USER");
			id = string.IsNullOrEmpty(user) ? null : user;
			friends = new IUserProfile[0];
			if (callback != null)
				callback(authenticated);
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (authenticated)
				friends = Array.ConvertAll((Environment.GetEnvironmentVariable("SIGNIN_FRIENDS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), f => (IUserProfile)new UserProfile { id = f.Trim() });
			if (callback != null)
				callback(authenticated);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static readonly SocialPlatforms.ILocalUser localUser = new SocialPlatforms.SignInLocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public static void ShowAchievementsUI()
		{
		}
	}
}
