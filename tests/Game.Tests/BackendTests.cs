using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Backend;
using ElriNex;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's own request classes against the backend stand-in on a free loopback port, frames
/// stepped by the engine stand-in until each request is decided.
/// </summary>
public class BackendTests : IDisposable
{
	const string Key = "test-key";
	/// <summary>
	/// As a field initializer this runs before the constructor, so server.Url is already known when
	/// Api builds the endpoints.
	/// </summary>
	readonly BackendServer server = BackendServer.Start(0, Key);
	readonly WebAccounts accounts;
	readonly WebObjects objects;
	readonly WebScores scores;

	public BackendTests()
	{
		Engine.Reset();
		// Any code that reaches an API through its static Instance now uses this test's component
		// and server.
		WebAccounts.Instance = accounts = Api<WebAccounts>("accounts/");
		WebObjects.Instance = objects = Api<WebObjects>("objects/");
		WebScores.Instance = scores = Api<WebScores>("scores/");
	}

	public void Dispose()
	{
		server.Dispose();
		Engine.Reset();
	}

	T Api<T>(string path) where T : WebApi
	{
		// Each API is a component, so it sits on its own GameObject named after its type, e.g.
		// "WebScores".
		T api = new GameObject(typeof(T).Name).AddComponent<T>();
		api.appKey = Key;
		api.appId = "test";
		api.appVersion = "1.6.0";
		// The endpoint is the server URL followed by the path, e.g. followed by "accounts/".
		api.serverEndPoint = server.Url + path;
		return api;
	}

	/// <summary>
	/// The deadline is ten seconds of wall-clock time, not frames. Each pass steps one frame and
	/// sleeps 2 ms so the HTTP task gets time to answer. On timeout it returns without failing, and
	/// the caller's next assertion reports the problem.
	/// </summary>
	static void StepUntil(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!done() && DateTime.Now < end)
		{
			Engine.Step(0.02f);
			Thread.Sleep(2);
		}
	}

	/// <summary>
	/// Returns the request itself so a call and its assertion fit in one expression. After a
	/// timeout the request is still Pending, so an assertion that expects Ok fails.
	/// </summary>
	static T Run<T>(T request) where T : WebApiRequest
	{
		StepUntil(() => request.Result != WebApiRequest.RequestResult.Pending);
		return request;
	}

	Session Register(WebAccountCore account, Credential cred)
	{
		// The league the stand-in gives each account without one: the plain WebAccountCore never
		// combines changes that a create reply brings.
		account.PubDataSet("rl", 1);
		// The create gives the account its PublicId, and the returned Session is what later
		// updates and writes authenticate with.
		AccountCreateRequest req = Run(accounts.CreateAccount(account, cred));
		Assert.Equal(WebApiRequest.RequestResult.Ok, req.Result);
		return req.Session;
	}

	[Fact]
	public void AccountsRegisterLoginAndRefuseStaleUpdates()
	{
		WebAccountCore a = new WebAccountCore(null, "Anna");
		a.PubDataSet("coins", "10");
		SecretKeyCredential cred = new SecretKeyCredential("device-1", "secret");
		Session session = Register(a, cred);
		Assert.False(string.IsNullOrEmpty(a.PublicId));
		Assert.Equal(a.PublicId, session.AccountId);
		// Reusing the same device credential for a second account is refused as
		// ReservedCredential.
		Assert.Equal(WebApiRequest.ServerErrorCode.ReservedCredential, Run(accounts.CreateAccount(new WebAccountCore(null, "Bo"), cred)).ServerError);
		Assert.Equal(WebApiRequest.ServerErrorCode.InvalidCredentials, Run(accounts.Login(null, new SecretKeyCredential("device-1", "wrong"))).ServerError);

		// A second device logs in and holds the account as it is now.
		LoginRequest login = Run(accounts.Login(null, cred));
		Assert.Equal(WebApiRequest.RequestResult.Ok, login.Result);
		Assert.Equal("10", login.ServerAccount.PubDataGetString("coins"));
		// b starts from the account as the login returned it, with coins "10".
		WebAccountCore b = new WebAccountCore(login.ServerAccount);

		a.PubDataSet("coins", "20");
		// a's update is accepted first, so the server now holds "20" and b's view is out of date.
		Assert.Equal(WebApiRequest.RequestResult.Ok, Run(accounts.UpdateAccount(a, session)).Result);
		b.PubDataSet("coins", "30");
		// Its result is read in the callback, once the request has unpacked the server's account.
		AccountUpdateRequest stale = null;
		// b still carries the state from before a's update. The server refuses it as
		// ConcurrentChange and sends its own account back, so the coins read there are "20", not
		// b's "30".
		accounts.UpdateAccount(b, login.Session, r => stale = (AccountUpdateRequest)r);
		StepUntil(() => stale != null);
		Assert.Equal(WebApiRequest.ServerErrorCode.ConcurrentChange, stale.ServerError);
		Assert.Equal("20", stale.ServerAccount.PubDataGetString("coins"));
	}

	[Fact]
	public void ScoresWrittenAndFetchedByFilter()
	{
		WebAccountCore a = new WebAccountCore(null, "Anna"), b = new WebAccountCore(null, "Bo");
		Session sa = Register(a, new SecretKeyCredential("device-a", "k")), sb = Register(b, new SecretKeyCredential("device-b", "k"));
		ScoresWriteRequest write = Run(scores.OverwriteScores(sa.SessionId, new List<WebScore> {
			new WebScore(a, "HEL_alltime2", 85.5f, DateTime.UtcNow), new WebScore(a, "LA_alltime2", 70f, DateTime.UtcNow) }));
		Assert.Equal(WebApiRequest.RequestResult.Ok, write.Result);
		Assert.Equal(2, write.WrittenScores);
		Assert.Equal(WebApiRequest.RequestResult.Ok, Run(scores.OverwriteScore(sb.SessionId, new WebScore(b, "HEL_alltime2", 60f))).Result);

		WebScoresFilter best = new WebScoresFilter { scoreTypes = new List<string> { "HEL_alltime2" }, orderby = WebScoresFilter.OrderbyField.Score, limit = 1 };
		WebScoresFilter like = new WebScoresFilter { scoreTypesLike = new List<string> { "LA_%" }, playerIds = new List<string> { a.PublicId } };
		WebScoresFilter low = new WebScoresFilter { maxScore = 65f };
		// The three filters go in one fetch. best keeps the top HEL_alltime2 score only (Anna
		// 85.5). like matches "LA_" types of Anna (70). low keeps scores up to 65 (Bo 60). That
		// gives three rows.
		ScoresFetchRequest fetch = Run(scores.GetScores(new List<WebScoresFilter> { best, like, low }));
		Assert.Equal(WebApiRequest.RequestResult.Ok, fetch.Result);
		// Sorted ordinally so the check does not depend on the order in which the filters' results
		// come back.
		Assert.Equal(new[] { "HEL_alltime2 Anna 85.5", "HEL_alltime2 Bo 60", "LA_alltime2 Anna 70" },
			fetch.Scores.Select(s => s.scoreType + " " + s.playerName + " " + s.score).OrderBy(s => s, StringComparer.Ordinal));
	}

	[Fact]
	public void WebObjectsCreatedFetchedAndExpired()
	{
		WebAccountCore a = new WebAccountCore(null, "Host");
		Session session = Register(a, new SecretKeyCredential("server-1", "k"));
		// Expires three minutes from now; the second object below expired five seconds ago.
		WebObject server = new WebObject(null, "Server", DateTime.Now.AddMinutes(3));
		server.PubDataSetString("NetAddress", "127.0.0.1");
		Assert.Equal(WebApiRequest.RequestResult.Ok, Run(objects.CreateObject(server, session)).Result);
		Assert.False(string.IsNullOrEmpty(server.PublicId));
		// Creating an already expired object still succeeds. The fetch leaves it out, so only one
		// Server object comes back.
		Assert.Equal(WebApiRequest.RequestResult.Ok, Run(objects.CreateObject(new WebObject(null, "Server", DateTime.Now.AddSeconds(-5)), session)).Result);

		WebObjectFetchRequest fetch = Run(objects.FetchObjects(new WebObjectFilter { objectTypes = new List<string> { "Server" } }, session));
		Assert.Equal(WebApiRequest.RequestResult.Ok, fetch.Result);
		Assert.Single(fetch.Objects);
		Assert.Equal(server.PublicId, fetch.Objects[0].PublicId);
		Assert.Equal("127.0.0.1", fetch.Objects[0].PubDataGetString("NetAddress"));
	}
}
