// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms), behind which
// Game Center and Google Play Games sign in: neither is available here. Authentication is refused,
// the local user stays unauthenticated with no id, achievement reports fail, and there is no
// achievements screen to show.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string id { get; }
		string userName { get; }
		void Authenticate(Action<bool> callback);
	}

	class UnavailableLocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }
		public string id { get { return null; } }
		public string userName { get { return null; } }

		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static readonly SocialPlatforms.ILocalUser localUser = new SocialPlatforms.UnavailableLocalUser();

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
