// Stand-in for the game's HTTP backend (accounts, sessions, credentials, web objects, scores):
// a plain console program on 127.0.0.1 that keeps in memory what clients send and answers from it
// as the client's request classes (src/ElriNex) expect.
// Routing is by path: one base URL http://127.0.0.1:N/ serves WebAccounts at <base>accounts/,
// WebObjects at <base>objects/ and WebScores at <base>scores/; the query's "action" picks the call.
// Options: --port N (default 8780), --appkey K (default "dev"), --data DIR (state kept in DIR/backend.json),
// --min-version V (requests from app versions below V get error 100, obsolete client).
// Without a saved state it starts from Opponents.json beside it: the first recorded opponents (see Store).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Backend
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 8780;
			string key = "dev", data = null, minVersion = null;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else if (args[i] == "--appkey") key = args[++i];
				else if (args[i] == "--data") data = args[++i];
				else if (args[i] == "--min-version") minVersion = args[++i];
			}
			using (BackendServer s = BackendServer.Start(port, key, data, minVersion))
			{
				Console.WriteLine("backend listening on " + s.Url);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}

	/// <summary>
	/// The HTTP side: POSTs with form fields in, one JSON object out (see Store).
	/// </summary>
	public sealed class BackendServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Store store;

		BackendServer(int port, Store store)
		{
			Port = port;
			this.store = store;
		}

		public int Port { get; }
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

		public static BackendServer Start(int port, string appKey)
		{
			return Start(port, appKey, null);
		}

		/// <summary>
		/// Port 0 picks a free loopback port.
		/// </summary>
		public static BackendServer Start(int port, string appKey, string dataDir, string minVersion = null)
		{
			if (port == 0)
			{
				TcpListener t = new TcpListener(IPAddress.Loopback, 0);
				t.Start();
				port = ((IPEndPoint)t.LocalEndpoint).Port;
				t.Stop();
			}
			BackendServer s = new BackendServer(port, new Store(appKey, dataDir, minVersion));
			s.listener.Prefixes.Add(s.Url);
			s.listener.Start();
			new Thread(s.Loop) { IsBackground = true }.Start();
			return s;
		}

		void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(c));
			}
		}

		void Serve(HttpListenerContext c)
		{
			int status = 200;
			string reply;
			try
			{
				string body;
				using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
				Dictionary<string, string> form = new Dictionary<string, string>();
				foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
				foreach (string k in c.Request.QueryString.AllKeys)
				{
					if (k != null && !form.ContainsKey(k)) form[k] = c.Request.QueryString[k];
				}
				reply = store.Handle(c.Request.Url.AbsolutePath.Trim('/'), form);
				if (reply == null) { status = 404; reply = "{}"; }
			}
			catch (Exception e)
			{
				// A request missing its fields or with unreadable values.
				status = 400;
				reply = "{\"message\":" + Newtonsoft.Json.JsonConvert.ToString(e.Message) + "}";
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			try
			{
				c.Response.StatusCode = status;
				c.Response.ContentType = "application/json; charset=utf-8";
				c.Response.ContentLength64 = bytes.Length;
				c.Response.OutputStream.Write(bytes, 0, bytes.Length);
				c.Response.Close();
			}
			catch (Exception) { }
		}

		public void Dispose()
		{
			try { listener.Stop(); listener.Close(); }
			catch (Exception) { }
		}
	}
}
