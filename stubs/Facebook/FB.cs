// Stand-in for the Facebook SDK for Unity (Facebook.Unity): there is no Facebook here. FB
// initialises; a login succeeds as the user that the environment variable SIGNIN_USER names (id and
// name alike) and is refused without it (the result carries an Error and no AccessToken). For the
// logged-in user, Graph "/me/friends" answers SIGNIN_FRIENDS (ids separated by commas) as its "data"
// list and "/me" answers the user's id and name; other Graph calls, or calls while nobody is logged
// in, fail as the refused login does.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public class AccessToken
	{
		public string TokenString { get; set; }
		public string UserId { get; set; }
	}

	class RefusedResult : ILoginResult, IGraphResult
	{
		public string Error { get { return "Facebook is not available."; } }
		public bool Cancelled { get { return false; } }
		public IDictionary<string, object> ResultDictionary { get { return null; } }
		public AccessToken AccessToken { get { return null; } }
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get { return null; } }
		public bool Cancelled { get { return false; } }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public static class FB
	{
		static string user;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return user != null; } }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			user = Environment.GetEnvironmentVariable("SIGNIN_USER");
			if (string.IsNullOrEmpty(user))
				user = null;
			if (callback != null)
				callback(user == null ? (ILoginResult)new RefusedResult() : new Result { AccessToken = new AccessToken { UserId = user, TokenString = "token-" + user } });
		}

		public static void LogOut()
		{
			user = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			IGraphResult result = new RefusedResult();
			if (user != null && query.StartsWith("/me/friends"))
			{
				List<object> friends = new List<object>();
				foreach (string id in (Environment.GetEnvironmentVariable("SIGNIN_FRIENDS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					friends.Add(new Dictionary<string, object> { { "id", id.Trim() }, { "name", id.Trim() } });
				result = new Result { ResultDictionary = new Dictionary<string, object> { { "data", friends } } };
			}
			else if (user != null && (query == "/me" || query.StartsWith("/me?")))
				result = new Result { ResultDictionary = new Dictionary<string, object> { { "id", user }, { "name", user } } };
			if (callback != null)
				callback(result);
		}
	}
}
