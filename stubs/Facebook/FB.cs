// Stand-in for the Facebook SDK for Unity (Facebook.Unity): there is no Facebook here. FB
// initialises, but a login is refused (the result carries an Error and no AccessToken), nobody is
// logged in, and Graph API calls fail the same way.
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

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (callback != null)
				callback(new RefusedResult());
		}

		public static void LogOut()
		{
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			if (callback != null)
				callback(new RefusedResult());
		}
	}
}
