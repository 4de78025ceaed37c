using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElriNex;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// The online jobs: the backend stand-in here, the dedicated server and a second player as
/// `Example server` / `Example client` processes, and this process as the first player, run at
/// real time.
/// </summary>
public class OnlineJobs : JobTest, IDisposable
{
	readonly List<Process> processes = new List<Process>();
	readonly int port;

	public OnlineJobs()
	{
		TcpListener t = new TcpListener(IPAddress.Loopback, 0);
		t.Start();
		port = ((IPEndPoint)t.LocalEndpoint).Port;
		t.Stop();
	}

	void IDisposable.Dispose()
	{
		foreach (Process p in processes)
			try { p.Kill(true); } catch (InvalidOperationException) { }
		Dispose();
	}

	/// <summary>
	/// Example.dll with its arguments; its output is kept in the returned list.
	/// </summary>
	Process Launch(List<string> lines, params string[] args)
	{
		ProcessStartInfo si = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		si.ArgumentList.Add(typeof(Program).Assembly.Location);
		foreach (string a in args)
			si.ArgumentList.Add(a);
		Process p = Process.Start(si);
		processes.Add(p);
		p.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
		p.ErrorDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		return p;
	}

	List<string> serverLog = new List<string>();

	void StartServer(string version = null)
	{
		Launch(serverLog, "server", "--backend", backend.Url, "--data", options.DataDir + "-srv", "netaddress", "127.0.0.1", "netport", port.ToString(),
			"minpoolsize", "2", "goodpoolsize", "2", "minmatchsize", "2", "maxmatchsize", "2", "okwaittime", "1", "longwaittime", "2");
	}

	/// <summary>
	/// The second player: a client process named name that goes online; its commands follow.
	/// </summary>
	Process StartOther(List<string> log, string name)
	{
		Process p = Launch(log, "client", "--backend", backend.Url, "--data", options.DataDir + "-" + name);
		Send(p, "wait 3", "press StartMenuController.GoOnline", "wait 1", "type PlayerProfileMenuController.nameInputField " + name,
			"press PlayerProfileMenuController.Continue", "wait 1", "press StartMenuController.GoOnline", "wait 1", "show");
		Assert.True(Real(() => Text(log).Contains("== OnlineStartMenuController"), 30), Text(log));
		return p;
	}

	static void Send(Process p, params string[] lines)
	{
		foreach (string l in lines)
			p.StandardInput.WriteLine(l);
		p.StandardInput.Flush();
	}

	/// <summary>
	/// The other player's screen, past any menu that Return closes, until it shows text.
	/// </summary>
	bool Shows(Process p, List<string> log, string text, float seconds)
	{
		return Real(() =>
		{
			int mark;
			lock (log) mark = log.Count;
			Send(p, "key Return", "wait 0.3", "show");
			return Real(() => { lock (log) return log.Skip(mark).Any(l => l != null && l.Contains(text)); }, 1.5f);
		}, seconds);
	}

	static string Text(List<string> log)
	{
		lock (log) return string.Join("\n", log);
	}

	/// <summary>
	/// Frames at real time (once this player has started) until the condition holds.
	/// </summary>
	bool Real(Func<bool> condition, float seconds)
	{
		Stopwatch w = Stopwatch.StartNew();
		while (w.Elapsed.TotalSeconds < seconds)
		{
			if (condition())
				return true;
			commands?.Step(Dt);
			Thread.Sleep((int)(Dt * 1000));
		}
		return condition();
	}

	/// <summary>
	/// This player, named name with coins, online with the server's entry fetched from the backend.
	/// </summary>
	void GoOnline(string name)
	{
		Start();
		Dir.acco.PublicName = name;
		Dir.acco.Coins = Dir.acco.SafeCoins + 1000;
		Run("press StartMenuController.GoOnline");
		Assert.True(Real(() => Dir.ogc.SelectBestServer() != null && Dir.mm.IsMenuEnabled(Dir.mm.onlineStartMenu), 40), Log() + Text(serverLog));
	}

	/// <summary>
	/// Alice here and Bob in his process, each in the starter tier (Bob through an ad), matched into a game.
	/// </summary>
	Process Match(List<string> bobLog)
	{
		StartServer();
		GoOnline("Alice");
		return Pair(bobLog);
	}

	Process Pair(List<string> bobLog)
	{
		Process bob = StartOther(bobLog, "Bob");
		Run("press OnlineStartMenuController.StarterGame", "press EnterOnlineCompetitionMenuController.Pay");
		Send(bob, "press OnlineStartMenuController.StarterGame", "press EnterOnlineCompetitionMenuController.WatchAd");
		Assert.True(Real(() => Dir.ogc.CurrentState == OnlineGameState.Playing && Dir.ogc.Players.Count == 2 && Dir.thrower != null, 60), Log() + Text(bobLog) + Text(serverLog));
		return bob;
	}

	static string Best(string name)
	{
		WebScore s = Dir.hsm.CurrentOnlineTop.GetBestEntry(Dir.ogc.Players.Find(p => p.PublicName == name).PublicId);
		return name + ", " + s.score.ToString("F2") + " m";
	}

	[Fact]
	public void DedicatedServerAdvertisesItselfOnTheBackend()
	{
		StartServer();
		GoOnline("Alice");
		ServerWebObject server = Dir.ogc.SelectBestServer();
		Assert.Equal("127.0.0.1", server.NetAddress);
		Assert.Equal(port, server.Port);
		Assert.Equal(Dir.gm.GameVersion, server.GameVersion);
		Assert.True(server.AcceptingConnections);
		Assert.Equal(0, server.ActiveConnections);

		// An ad pays the entry in the starter tier only, also after a tier that the coins don't reach.
		Run("press OnlineStartMenuController.MastersGame", "wait 1", "press EnterOnlineCompetitionMenuController.Cancel", "wait 1", "press OnlineStartMenuController.StarterGame", "wait 1");
		Assert.Contains("[watchAdButton] on", Commands.Show());
		Run("press EnterOnlineCompetitionMenuController.Cancel", "wait 1", "press OnlineStartMenuController.ProGame", "wait 1");
		Assert.Contains("[payButton] on", Commands.Show());
		Assert.DoesNotContain("[watchAdButton]", Commands.Show());
	}

	[Fact]
	public void TwoPlayersAreMatchedAndPlayACompetition()
	{
		List<string> bobLog = new List<string>();
		Process bob = Match(bobLog);
		while (Dir.ogc.ThrowsLeft > 0)
		{
			int done = Dir.ogc.CompletedTurns;
			if (Dir.ogc.IsCompetitorsTurn)
			{
				// Bob, once his feet buttons show, runs and throws; a late throw is a foul, a result all the same.
				Assert.True(Shows(bob, bobLog, "[leftFootButton] on", 30), Text(bobLog));
				List<string> run = new List<string>();
				for (int i = 0; i < 50; i++)
					run.Add(i % 2 == 0 ? "press GameHUD.OnLeftFootButtonPressed" : "press GameHUD.OnRightFootButtonPressed");
				run.Add("press GameHUD.OnThrowButtonPressed");
				run.Add("press GameHUD.OnThrowButtonReleased");
				Send(bob, run.ToArray());
			}
			else
			{
				// Alice past the standings, with her HUD back.
				Assert.True(Real(() =>
				{
					if (Dir.mm.IsAnyMenuActive)
						Run("key Return");
					return !Dir.mm.IsAnyMenuActive && Dir.rules.Phase == ThrowPhase.Starting && Open(Dir.hud, 0);
				}, 30), Log());
				for (int i = 0; i < 600 && Dir.rules.Phase <= ThrowPhase.Running && Dir.thrower.Position.x < Scene.ThrowStartX - 0.5f; i++)
				{
					Run(i % 2 == 0 ? "press GameHUD.OnLeftFootButtonPressed" : "press GameHUD.OnRightFootButtonPressed");
					Thread.Sleep((int)(Dt * 1000));
				}
				Run("press GameHUD.OnThrowButtonPressed", "press GameHUD.OnThrowButtonReleased");
			}
			Assert.True(Real(() => Dir.ogc.CompletedTurns > done, 60), Log() + Text(bobLog) + Text(serverLog));
		}
		Assert.True(Real(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineGameFinishedMenu), 20), Log());
		// Both finished menus show both players' best results, as each player computed his own.
		string shown = Commands.Show(), aliceBest = Best("Alice"), bobBest = Best("Bob");
		Assert.Contains(aliceBest, shown);
		Assert.Contains(bobBest, shown);
		// Two buy-ins of 100: the winner 80 % of them and 20 each, the second 20 % and 20.
		Assert.Equal(Dir.hsm.CurrentOnlineTop.GetRank(Dir.acco.PublicId) == 0 ? 200 : 80, (int)Dir.mm.onlineGameFinishedMenu.earningsCounter.CountTarget);
		Send(bob, "wait 3", "show");
		Assert.True(Real(() => Text(bobLog).Contains(aliceBest) && Text(bobLog).Contains(bobBest), 20), Text(bobLog));
	}

	[Fact]
	public void AFriendJoinsTheRoomAndTheOrganizerStarts()
	{
		// Bob, then Alice, friends on Google Play: the game signs each in with it at the first launch.
		StartServer();
		SignIn("bob", "alice");
		List<string> bobLog = new List<string>();
		Process bob = StartOther(bobLog, "Bob");
		Send(bob, "press OnlineStartMenuController.FriendGame", "wait 0.5", "press JoinFriendGameMenuController.CreateGame", "wait 0.5", "press StartFriendGameMenuController.WatchAd");
		SignIn("alice", "bob");
		GoOnline("Alice");
		// Bob's room as the backend lists it; Alice has Bob among her friends once the game resolves her sign-in's friends.
		OnlineGameWebObject game = null;
		Assert.True(Real(() => (game = FetchGame("Bob")) != null, 40), Text(bobLog) + Text(serverLog));
		Assert.Equal(port, game.Port);
		Assert.Equal(100, game.BuyIn);
		Assert.True(Real(() => Dir.acco.IsFriend(game.OrganizerId), 20), Log());
		Run("press OnlineStartMenuController.FriendGame");
		Assert.True(Real(() => UnityEngine.Object.FindObjectOfType<MenuOnlineGameRowController>() != null, 20), Log());
		int coins = Dir.acco.Coins;
		Run("press MenuOnlineGameRowController.BuyIn");
		Assert.Equal(coins - 100, Dir.acco.Coins);
		Assert.True(Real(() => Dir.ogc.CurrentRoom != null && Dir.ogc.CurrentRoom.players.Count == 2 && Dir.mm.IsMenuEnabled(Dir.mm.friendGameWaitingMenu), 30), Log() + Text(serverLog));
		Assert.Equal(game.OrganizerId, Dir.ogc.CurrentRoom.players[0]);
		Send(bob, "wait 1", "press FriendGameWaitingMenuController.StartGame");
		Assert.True(Real(() => Dir.ogc.CurrentState == OnlineGameState.Playing && Dir.ogc.Players.Count == 2, 30), Log() + Text(bobLog));
		Assert.Equal("Bob", Dir.ogc.Players[0].PublicName);
		Assert.Same(Dir.acco, Dir.ogc.Players[1]);
	}

	OnlineGameWebObject FetchGame(string organizer)
	{
		WebObjectFilter filter = new WebObjectFilter { objectTypes = new List<string> { "OnlineGame" } };
		WebObjectFetchRequest req = WebObjects.Instance.FetchObjects(new List<WebObjectFilter> { filter }, Dir.acco.ActiveSession);
		Real(() => req.Result != WebApiRequest.RequestResult.Pending, 10);
		if (req.Objects != null)
			foreach (WebObject o in req.Objects)
				if (new OnlineGameWebObject(o).OrganizerName == organizer)
					return new OnlineGameWebObject(o);
		return null;
	}

	[Fact]
	public void AChatLineReachesTheOtherPlayerWhoReportsIt()
	{
		List<string> bobLog = new List<string>();
		Process bob = Match(bobLog);
		Assert.True(Shows(bob, bobLog, "[chatButton] on", 30), Text(bobLog));
		Send(bob, "press GameHUD.OnChatButtonPressed", "type GameHUD.chatInputField Good luck Alice");
		Assert.True(Real(() => Dir.ncs.consoleMessages.Any(m => m.msgType == ConsoleMessageType.Chat), 20), Log() + Text(bobLog));
		ConsoleMessage line = Dir.ncs.consoleMessages.First(m => m.msgType == ConsoleMessageType.Chat);
		Assert.Equal("Good luck Alice", line.message);
		Assert.Equal(Dir.ogc.Players.Find(p => p.PublicName == "Bob").PublicId, line.sender);
		Assert.True(Open(Dir.mm.onlineGameStartsMenu));
		Run("press OnlineGameStartsMenuController.Continue");
		Assert.True(Real(() => Commands.Show().Contains("Good luck Alice"), 5), Commands.Show());
		// Alice reports the line: the report goes with her account's data to the backend.
		ConsoleMessageRowController row = UnityEngine.Object.FindObjectsOfType<ConsoleMessageRowController>().First(r => r.msg.msgType == ConsoleMessageType.Chat);
		row.ReportAbusePressed();
		Assert.True(Open(Dir.mm.reportAbuseMenu));
		Run("type ReportAbuseMenuController.commentInputField rude", "press ReportAbuseMenuController.Report");
		Assert.Contains(Dir.acco.PrivDataGetList<Dictionary<string, object>>("AbuseReports"), r => (string)r["account_id"] == line.sender && (string)r["message"] == "Good luck Alice" && (string)r["comment"] == "rude");
	}

	[Fact]
	public void AnAbortedWaitRefundsADroppedPlayerReconnectsAnotherVersionIsRefused()
	{
		StartServer();
		GoOnline("Alice");
		int coins = Dir.acco.Coins;
		Run("press OnlineStartMenuController.StarterGame", "press EnterOnlineCompetitionMenuController.Pay");
		Assert.Equal(coins - 100, Dir.acco.Coins);
		Assert.True(Real(() => Dir.ogc.WaitingPlayerCount == 1 && Dir.lnp != null && Dir.thrower != null, 30), Log() + Text(serverLog));
		Wait(1);
		if (Dir.help != null)
			Run("press GameHelpController.Continue");
		Assert.True(Real(() => Dir.hud.gameObject.activeInHierarchy && Dir.hud.currentOperation == WindowController.WindowOperation.none, 10), Log());
		Run("press GameHUD.OnMenuButtonPressed");
		Assert.True(Open(Dir.mm.abortSessionMenu));
		Run("press AbortSessionMenuController.EndSession");
		Assert.Equal(coins, Dir.acco.Coins);
		Assert.True(Real(() => Dir.mm.IsMenuEnabled(Dir.mm.onlineStartMenu) && Dir.nm.client == null, 10), Log());

		// In a game the connection breaks: the game reconnects and the server hands the competition back.
		List<string> bobLog = new List<string>();
		Pair(bobLog);
		NetworkCompetitionState ncs = Dir.ncs;
		Dir.nm.client.connection.Disconnect();
		Assert.True(Real(() => Dir.ogc.Reconnecting, 5), Log());
		Assert.True(Real(() => !Dir.ogc.Reconnecting && Dir.ncs != null && Dir.ncs != ncs && Dir.ogc.CurrentState == OnlineGameState.Playing, 40), Log() + Text(serverLog));
		Assert.Equal(2, Dir.ogc.Players.Count);
		Assert.Contains(Dir.ncs.consoleMessages, m => m.msgType == ConsoleMessageType.Dropped && m.message == "Alice");
		Assert.Contains(Dir.ncs.consoleMessages, m => m.msgType == ConsoleMessageType.Reconnected && m.message == "Alice");

		// The player introduces itself again as a client of version 1.5.0: the server refuses it.
		typeof(JavelinNetworkPlayer).GetMethod("CmdInitPlayer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Dir.lnp, new object[] { Dir.lnp.info, "1.5.0", false });
		Assert.True(Real(() => Dir.mm.IsMenuEnabled(Dir.mm.loginRejectedMenu) && Dir.nm.client == null, 20), Log() + Text(serverLog));
	}
}
