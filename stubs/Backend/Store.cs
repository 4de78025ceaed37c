// Stand-in for the game's backend: what it keeps (accounts, credentials, sessions, web objects,
// scores) and its actions, answering as the client's request classes in src/ElriNex expect.
// Where the game's server ranks players into leagues, it puts each account without one in league 1.
// With --min-version V, requests from app versions below V get error 100 (obsolete client).
// Without a saved state it starts from Opponents.json: the first recorded opponents, one competition
// entry per level (that file's "_comment" tells how it was made).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
	public class Account
	{
		public string Id, Name, Ver;
		// Linked ids by auth method: 1 email, 2 Facebook, 3 Game Center, 4 Google Play Games.
		public string[] Ids = new string[5];
		public JObject Pub, Priv;
	}

	public class Cred
	{
		public string Aid, Id, Key;
		public int M;
	}

	public class Sess
	{
		public string Aid;
		public DateTime ValidTo;
	}

	public class WebObj
	{
		public string Id, Type;
		public DateTime Ut;
		public DateTime? ValidTo;
		public JObject Pub, Priv;
		public List<string> R, W, M;
	}

	public class Score
	{
		public string Sct, Pid, Name, D;
		public double S;
		public DateTime Pt;
	}

	/// <summary>
	/// Everything kept; written whole to DIR/backend.json after each call when a data folder is given.
	/// </summary>
	public class State
	{
		public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		// By "method:id"; one account per credential.
		public Dictionary<string, Cred> Creds = new Dictionary<string, Cred>();
		public Dictionary<string, Sess> Sessions = new Dictionary<string, Sess>();
		public Dictionary<string, WebObj> Objects = new Dictionary<string, WebObj>();
		// By score type + "\n" + player id: a player has one entry per score type.
		public Dictionary<string, Score> Scores = new Dictionary<string, Score>();
	}

	/// <summary>
	/// The actions. Auth methods are the client's AuthMethod numbers: SecretKey 0, EmailAndPassword 1,
	/// Facebook 2, GameCenter 3, GooglePlayGames 4. Error codes as the client reads them: 100 obsolete
	/// client, 300 credential owned by another account, 400 invalid credentials/session/checksum, 500
	/// concurrent change (with the current account/object), 600 not found, 700 access denied (with the
	/// object).
	/// </summary>
	public class Store
	{
		const int SessionSecs = 3600;
		static readonly string[] IdKeys = { null, "email", "fbId", "gcId", "gpgId" };
		readonly string appKey, file;
		readonly Version minVersion;
		readonly State st;
		Dictionary<string, string> f;
		DateTime now;

		/// <summary>
		/// Without a saved state the backend starts from Opponents.json beside it: the first recorded
		/// opponents. Requests from app versions ("ver") below minVersion get error 100.
		/// </summary>
		public Store(string appKey, string dataDir, string minVersion = null)
		{
			this.appKey = appKey;
			this.minVersion = minVersion == null ? null : new Version(minVersion);
			if (dataDir != null)
			{
				Directory.CreateDirectory(dataDir);
				file = Path.Combine(dataDir, "backend.json");
			}
			st = JsonConvert.DeserializeObject<State>(File.ReadAllText(file != null && File.Exists(file) ? file : Path.Combine(AppContext.BaseDirectory, "Opponents.json")));
		}

		/// <summary>
		/// One call: api is the path ("accounts", "objects", "scores"), form holds the form fields and
		/// the query values. Returns the JSON reply, or null for an unknown call.
		/// </summary>
		public string Handle(string api, Dictionary<string, string> form)
		{
			lock (this)
			{
				f = form;
				now = DateTime.UtcNow;
				now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
				JObject r;
				if (minVersion != null && new Version(F("ver")) < minVersion) r = Err(100);
				else switch (api + "/" + F("action"))
				{
					case "accounts/create": r = AccCreate(); break;
					case "accounts/login": r = Login(); break;
					case "accounts/update": r = AccUpdate(); break;
					case "accounts/credadd": r = CredAdd(); break;
					case "accounts/credrm": r = CredRemove(); break;
					case "accounts/credmg": r = CredManage(); break;
					case "accounts/spassreset": r = PassReset(); break;
					case "accounts/fetch": r = AccFetch(); break;
					case "objects/create": r = ObjCreate(); break;
					case "objects/update": r = ObjUpdate(); break;
					case "objects/fetch": r = ObjFetch(); break;
					case "scores/add": r = ScoresWrite(true); break;
					case "scores/overwrite": r = ScoresWrite(false); break;
					case "scores/fetch": r = ScoresFetch(); break;
					default: return null;
				}
				r["st"] = Fmt(now);
				if (file != null) File.WriteAllText(file, JsonConvert.SerializeObject(st));
				return r.ToString(Formatting.None);
			}
		}

		#region accounts

		JObject AccCreate()
		{
			JObject acc = (JObject)J("account");
			string name = (string)acc["publicName"], id = F("id");
			int m = I("authm");
			if (!CsOk("cs", name + "," + m + "," + id)) return Err(400);
			if (st.Creds.ContainsKey(m + ":" + id)) return Err(300);
			Account a = new Account { Id = NewId(), Name = name, Ver = F("nv"), Pub = acc["pubData"] as JObject, Priv = acc["privData"] as JObject };
			Rank(a);
			st.Accounts[a.Id] = a;
			AddCred(a, m, id, F("key"));
			return new JObject { ["account"] = AccJson(a, true, true), ["session"] = NewSession(a) };
		}

		JObject Login()
		{
			int m = I("authm");
			string id = F("id");
			if (!CsOk("cs", m + "," + id)) return Err(400);
			Cred c;
			// Secret keys and passwords must match; for social sign-ins there is no provider here to
			// ask, so their tokens are taken as given.
			if (!st.Creds.TryGetValue(m + ":" + id, out c) || (m < 2 && c.Key != F("key"))) return Err(400);
			Account a = st.Accounts[c.Aid];
			Rank(a);
			return new JObject { ["account"] = AccJson(a, true, true), ["session"] = NewSession(a) };
		}

		// The game's server ranks players into leagues (public data "rl"); here an account without
		// one is put in league 1.
		static void Rank(Account a)
		{
			if (((int?)a.Pub?["rl"] ?? 0) == 0) (a.Pub ??= new JObject())["rl"] = 1;
		}

		JObject AccUpdate()
		{
			JObject ch = (JObject)J("plrchanges");
			string aid = (string)ch["publicId"];
			if (!CsOk("cs", aid + "," + F("sid"))) return Err(400);
			JObject err;
			Account a = Auth(aid, out err);
			if (a == null) return err;
			if (!Known(a)) return Err(500, "account", AccJson(a, true, true));
			if (ch["publicName"] != null) a.Name = (string)ch["publicName"];
			a.Pub = Merge(a.Pub, ch["pubData"], ch["pubDataRemovals"]);
			a.Priv = Merge(a.Priv, ch["privData"], ch["privDataRemovals"]);
			a.Ver = F("nv");
			return new JObject();
		}

		JObject CredAdd()
		{
			string aid = F("aid"), id = F("id");
			int m = I("authm");
			if (!CsOk("cs", aid + "," + m + "," + F("sid"))) return Err(400);
			JObject err;
			Account a = Auth(aid, out err);
			if (a == null) return err;
			Cred c;
			if (st.Creds.TryGetValue(m + ":" + id, out c) && c.Aid != aid) return Err(300);
			if (!Known(a)) return Err(500, "account", AccJson(a, true, true));
			AddCred(a, m, id, F("key"));
			a.Ver = F("nv");
			return new JObject();
		}

		JObject CredRemove()
		{
			string aid = F("aid");
			int m = I("authm");
			if (!CsOk("cs", aid + "," + m + "," + F("sid"))) return Err(400);
			JObject err;
			Account a = Auth(aid, out err);
			if (a == null) return err;
			Cred c;
			if (!st.Creds.TryGetValue(m + ":" + F("id"), out c) || c.Aid != aid) return Err(600);
			if (!Known(a)) return Err(500, "account", AccJson(a, true, true));
			RemoveCred(a, c);
			a.Ver = F("nv");
			return new JObject();
		}

		/// <summary>
		/// Removals rm{i}/rid{i}, additions am{i}/aid{i}/ak{i}, moves mvm{i}/mvaid{i}/mvsid{i} (every
		/// credential of that method leaves the source account, whose session must be live).
		/// </summary>
		JObject CredManage()
		{
			string aid = F("aid");
			if (!CsOk("cs", aid + "," + F("sid"))) return Err(400);
			JObject err;
			Account a = Auth(aid, out err);
			if (a == null) return err;
			Cred c;
			Sess s;
			for (int i = 0; F("am" + i) != null; i++)
			{
				if (st.Creds.TryGetValue(I("am" + i) + ":" + F("aid" + i), out c) && c.Aid != aid) return new JObject { ["Error"] = 300, ["AddIdx"] = i };
			}
			for (int i = 0; F("mvm" + i) != null; i++)
			{
				if (!st.Sessions.TryGetValue(F("mvsid" + i) ?? "", out s) || s.ValidTo < now || s.Aid != F("mvaid" + i)) return Err(400);
			}
			if (!Known(a)) return Err(500, "account", AccJson(a, true, true));
			for (int i = 0; F("rm" + i) != null; i++)
			{
				if (st.Creds.TryGetValue(I("rm" + i) + ":" + F("rid" + i), out c) && c.Aid == aid) RemoveCred(a, c);
			}
			for (int i = 0; F("am" + i) != null; i++) AddCred(a, I("am" + i), F("aid" + i), F("ak" + i));
			for (int i = 0; F("mvm" + i) != null; i++)
			{
				int m = I("mvm" + i);
				Account from = st.Accounts[F("mvaid" + i)];
				foreach (Cred mc in st.Creds.Values.Where(x => x.Aid == from.Id && x.M == m).ToList())
				{
					RemoveCred(from, mc);
					AddCred(a, m, mc.Id, mc.Key);
				}
			}
			a.Ver = F("nv");
			return new JObject();
		}

		JObject PassReset()
		{
			string email = F("id");
			if (!CsOk("cs", email)) return Err(400);
			if (!st.Creds.ContainsKey("1:" + email)) return Err(600);
			// No mail leaves the stand-in; the request is logged.
			Console.WriteLine("backend: password reset requested for " + email);
			return new JObject();
		}

		/// <summary>
		/// A filter matches an account in any of its id lists (aids, fbIds, gcIds, gpgIds; all accounts
		/// when none is given) and all its pubData constraints.
		/// </summary>
		JObject AccFetch()
		{
			if (!CsOk("cs", F("filters"))) return Err(400);
			JObject err;
			Account me = Auth(F("aid"), out err);
			if (me == null) return err;
			List<Account> found = new List<Account>();
			foreach (JObject flt in Filters())
			{
				found.AddRange(st.Accounts.Values.Where(a => !found.Contains(a) && IdsMatch(flt, a) && DataMatch(flt, a.Pub)).Take(Limit(flt["limit"])).ToList());
			}
			JObject r = new JObject { ["pc"] = found.Count };
			for (int i = 0; i < found.Count; i++) r["p" + i] = AccJson(found[i], found[i] == me, F("fd") == "1");
			return r;
		}

		static bool IdsMatch(JObject flt, Account a)
		{
			string[] lists = { "aids", null, "fbIds", "gcIds", "gpgIds" };
			bool any = false;
			for (int m = 0; m < 5; m++)
			{
				JArray l = m == 1 ? null : flt[lists[m]] as JArray;
				if (l == null) continue;
				any = true;
				string v = m == 0 ? a.Id : a.Ids[m];
				if (v != null && l.Any(t => (string)t == v)) return true;
			}
			return !any;
		}

		/// <summary>
		/// Own account: with version, email and private data. Others: public id, name, social ids, and
		/// public data when asked for (fd).
		/// </summary>
		static JObject AccJson(Account a, bool own, bool data)
		{
			JObject o = new JObject { ["publicId"] = a.Id, ["publicName"] = a.Name };
			if (own) o["currentVersion"] = a.Ver;
			for (int m = own ? 1 : 2; m < 5; m++)
			{
				if (a.Ids[m] != null) o[IdKeys[m]] = a.Ids[m];
			}
			if (data && a.Pub != null) o["pubData"] = a.Pub.DeepClone();
			if (own && a.Priv != null) o["privData"] = a.Priv.DeepClone();
			return o;
		}

		void AddCred(Account a, int m, string id, string key)
		{
			// One credential per linked method (secret keys may be several, one per device).
			if (m > 0)
			{
				foreach (Cred c in st.Creds.Values.Where(x => x.Aid == a.Id && x.M == m).ToList()) st.Creds.Remove(m + ":" + c.Id);
				a.Ids[m] = id;
			}
			st.Creds[m + ":" + id] = new Cred { Aid = a.Id, M = m, Id = id, Key = key };
		}

		void RemoveCred(Account a, Cred c)
		{
			st.Creds.Remove(c.M + ":" + c.Id);
			if (c.M > 0 && a.Ids[c.M] == c.Id) a.Ids[c.M] = null;
		}

		JObject NewSession(Account a)
		{
			foreach (string k in st.Sessions.Where(p => p.Value.ValidTo < now).Select(p => p.Key).ToList()) st.Sessions.Remove(k);
			string sid = NewId();
			st.Sessions[sid] = new Sess { Aid = a.Id, ValidTo = now.AddSeconds(SessionSecs) };
			return new JObject { ["id"] = sid, ["aid"] = a.Id, ["valid"] = SessionSecs };
		}

		/// <summary>
		/// The account of the live session "sid", which must be aid's; null (error 400) otherwise.
		/// </summary>
		Account Auth(string aid, out JObject err)
		{
			Sess s;
			err = Err(400);
			if (!st.Sessions.TryGetValue(F("sid") ?? "", out s) || s.ValidTo < now || (aid != null && s.Aid != aid)) return null;
			return st.Accounts[s.Aid];
		}

		// A change applies only from a version the client knows ("kv").
		bool Known(Account a)
		{
			return (F("kv") ?? "").Split(',').Contains(a.Ver);
		}

		#endregion

		#region web objects

		JObject ObjCreate()
		{
			string pid = F("pid");
			if (!CsOk("cs", pid + "," + F("sid"))) return Err(400);
			JObject err;
			if (Auth(pid, out err) == null) return err;
			JObject j = (JObject)J("object");
			WebObj o = new WebObj { Id = NewId(), Type = (string)j["objectType"], Ut = now, Pub = j["pubData"] as JObject, Priv = j["privData"] as JObject,
				R = j["readACL"]?.ToObject<List<string>>(), W = j["writeACL"]?.ToObject<List<string>>(), M = j["manageACL"]?.ToObject<List<string>>() };
			if (o.Type == null) throw new ArgumentException("objectType missing");
			if (j["valid"] != null) o.ValidTo = now.AddSeconds((long)j["valid"]);
			st.Objects[o.Id] = o;
			return new JObject { ["id"] = o.Id, ["ut"] = Fmt(o.Ut) };
		}

		/// <summary>
		/// Applies "objchanges" only from the update time the client last heard ("ut").
		/// </summary>
		JObject ObjUpdate()
		{
			string pid = F("pid");
			if (!CsOk("cs", pid + "," + F("sid"))) return Err(400);
			JObject err;
			if (Auth(pid, out err) == null) return err;
			Purge();
			JObject ch = (JObject)J("objchanges");
			WebObj o;
			if (!st.Objects.TryGetValue((string)ch["publicId"] ?? "", out o)) return Err(600);
			if (!Writer(o, pid)) return Err(700, "object", ObjJson(o, pid));
			if (PT(F("ut")) != o.Ut) return Err(500, "object", ObjJson(o, pid));
			if (ch["valid"] != null) o.ValidTo = now.AddSeconds((long)ch["valid"]);
			o.Pub = Merge(o.Pub, ch["pubData"], ch["pubDataRemovals"]);
			o.Priv = Merge(o.Priv, ch["privData"], ch["privDataRemovals"]);
			o.R = AclMerge(o.R, ch["readACL"], ch["readACLRemovals"]);
			o.W = AclMerge(o.W, ch["writeACL"], ch["writeACLRemovals"]);
			o.M = AclMerge(o.M, ch["manageACL"], ch["manageACLRemovals"]);
			// Each update gets a later time, so a client holding the previous one sees the change.
			o.Ut = now > o.Ut ? now : o.Ut.AddSeconds(1);
			return new JObject { ["ut"] = Fmt(o.Ut) };
		}

		/// <summary>
		/// Filters: objectTypes, objectIds, excludedObjectIds, limit, pubDataConstraints. Expired objects
		/// are gone; an object with a read list is seen only by those on it or its write/manage lists.
		/// </summary>
		JObject ObjFetch()
		{
			string pid = F("pid");
			if (!CsOk("cs", pid + "," + F("sid"))) return Err(400);
			JObject err;
			if (Auth(pid, out err) == null) return err;
			Purge();
			List<WebObj> found = new List<WebObj>();
			foreach (JObject flt in Filters())
			{
				found.AddRange(st.Objects.Values.Where(o => !found.Contains(o) && (o.R == null || o.R.Count == 0 || o.R.Contains(pid) || Writer(o, pid))
					&& In(flt["objectTypes"], o.Type, true) && In(flt["objectIds"], o.Id, true) && !In(flt["excludedObjectIds"], o.Id, false)
					&& DataMatch(flt, o.Pub)).Take(Limit(flt["limit"])).ToList());
			}
			JObject r = new JObject { ["oc"] = found.Count };
			for (int i = 0; i < found.Count; i++) r["o" + i] = ObjJson(found[i], pid);
			return r;
		}

		JObject ObjJson(WebObj o, string pid)
		{
			JObject j = new JObject { ["publicId"] = o.Id, ["objectType"] = o.Type, ["updateTime"] = Fmt(o.Ut) };
			if (o.ValidTo != null) j["valid"] = (long)(o.ValidTo.Value - now).TotalSeconds;
			if (o.Pub != null) j["pubData"] = o.Pub.DeepClone();
			if (o.Priv != null && Writer(o, pid)) j["privData"] = o.Priv.DeepClone();
			if (o.R != null) j["readACL"] = JArray.FromObject(o.R);
			if (o.W != null) j["writeACL"] = JArray.FromObject(o.W);
			if (o.M != null) j["manageACL"] = JArray.FromObject(o.M);
			return j;
		}

		static bool Writer(WebObj o, string pid)
		{
			return (o.W != null && o.W.Contains(pid)) || (o.M != null && o.M.Contains(pid));
		}

		static List<string> AclMerge(List<string> acl, JToken adds, JToken removals)
		{
			if (adds is JArray a)
			{
				acl = acl ?? new List<string>();
				acl.AddRange(a.Select(t => (string)t).Where(x => !acl.Contains(x)).ToList());
			}
			if (removals is JArray r && acl != null) acl.RemoveAll(x => r.Any(t => (string)t == x));
			return acl;
		}

		void Purge()
		{
			foreach (string k in st.Objects.Where(p => p.Value.ValidTo < now).Select(p => p.Key).ToList()) st.Objects.Remove(k);
		}

		#endregion

		#region scores

		/// <summary>
		/// "scores": [{pid, sid, pname, scores: [{sct, scores: [{s, d?, vd?, pt?}]}]}]. A score counts as
		/// ignored when its player's session is not live or its value unreadable; "add" adds to the
		/// player's score of that type, "overwrite" replaces it.
		/// </summary>
		JObject ScoresWrite(bool add)
		{
			if (!CsOk("scs", F("scores"))) return Err(400);
			int written = 0, ignored = 0;
			foreach (JObject p in ((JArray)J("scores")).OfType<JObject>())
			{
				string pid = (string)p["pid"];
				Sess s;
				bool ok = st.Sessions.TryGetValue((string)p["sid"] ?? "", out s) && s.ValidTo >= now && s.Aid == pid;
				foreach (JObject t in (p["scores"] as JArray ?? new JArray()).OfType<JObject>())
				{
					foreach (JObject e in (t["scores"] as JArray ?? new JArray()).OfType<JObject>())
					{
						double v;
						if (!ok || !double.TryParse((string)e["s"], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) { ignored++; continue; }
						string key = (string)t["sct"] + "\n" + pid;
						Score old;
						st.Scores.TryGetValue(key, out old);
						st.Scores[key] = new Score { Sct = (string)t["sct"], Pid = pid, Name = (string)p["pname"], S = add && old != null ? old.S + v : v, D = (string)e["d"], Pt = PT((string)e["pt"]) ?? now };
						written++;
					}
				}
			}
			return new JObject { ["hs"] = written, ["is"] = ignored };
		}

		/// <summary>
		/// Filters (all values strings): scts, pids, epids, sct_likes (comma lists), order_by (1 score,
		/// 2 perform time), ordering (1 ascending, 2 descending), limit, minpt/maxpt, mins/maxs (bounds
		/// included). Reply: "scores" maps each score type to its entries; "pt" only with fetchptimes=1.
		/// </summary>
		JObject ScoresFetch()
		{
			if (!CsOk("fcs", F("filters"))) return Err(400);
			JObject res = new JObject();
			HashSet<Score> seen = new HashSet<Score>();
			foreach (JObject flt in Filters())
			{
				IEnumerable<Score> q = st.Scores.Values.Where(s => Csv(flt["scts"], s.Sct, true) && Csv(flt["pids"], s.Pid, true) && !Csv(flt["epids"], s.Pid, false)
					&& (flt["sct_likes"] == null || ((string)flt["sct_likes"]).Split(',').Any(l => Like(l, s.Sct)))
					&& (flt["minpt"] == null || s.Pt >= PT((string)flt["minpt"])) && (flt["maxpt"] == null || s.Pt <= PT((string)flt["maxpt"]))
					&& (flt["mins"] == null || s.S >= Num(flt["mins"])) && (flt["maxs"] == null || s.S <= Num(flt["maxs"])));
				string ob = (string)flt["order_by"];
				if (ob == "1" || ob == "2")
				{
					Func<Score, object> k = s => ob == "1" ? (object)s.S : s.Pt;
					q = (string)flt["ordering"] == "1" ? q.OrderBy(k) : q.OrderByDescending(k);
				}
				foreach (Score s in q.Take(Limit(flt["limit"])).ToList())
				{
					if (!seen.Add(s)) continue;
					JObject e = new JObject { ["pid"] = s.Pid, ["pname"] = s.Name, ["s"] = ((float)s.S).ToString(CultureInfo.InvariantCulture) };
					if (F("fetchptimes") == "1") e["pt"] = Fmt(s.Pt);
					if (s.D != null) e["d"] = s.D;
					((JArray)(res[s.Sct] ?? (res[s.Sct] = new JArray()))).Add(e);
				}
			}
			return new JObject { ["scores"] = res };
		}

		static bool Csv(JToken csv, string v, bool ifNone)
		{
			return csv == null ? ifNone : ((string)csv).Split(',').Contains(v);
		}

		#endregion

		#region helpers

		string F(string k)
		{
			string v;
			return f.TryGetValue(k, out v) ? v : null;
		}

		int I(string k)
		{
			return int.Parse(F(k), CultureInfo.InvariantCulture);
		}

		// A form field's JSON; dates stay strings.
		JToken J(string k)
		{
			using (JsonTextReader r = new JsonTextReader(new StringReader(F(k) ?? throw new ArgumentException(k + " missing"))) { DateParseHandling = DateParseHandling.None })
			{
				return JToken.ReadFrom(r);
			}
		}

		IEnumerable<JObject> Filters()
		{
			return (J("filters") as JArray ?? new JArray()).OfType<JObject>();
		}

		// sha1 hex of appKey + ":" + payload, ASCII as the client hashes it.
		bool CsOk(string field, string payload)
		{
			using (SHA1 sha = SHA1.Create())
			{
				return Convert.ToHexStringLower(sha.ComputeHash(Encoding.ASCII.GetBytes(appKey + ":" + payload))) == F(field);
			}
		}

		static JObject Err(int code, string key = null, JToken v = null)
		{
			JObject o = new JObject { ["Error"] = code };
			if (key != null) o[key] = v;
			return o;
		}

		static JObject Merge(JObject d, JToken adds, JToken removals)
		{
			if (adds is JObject a)
			{
				d = d ?? new JObject();
				foreach (JProperty p in a.Properties())
				{
					if (p.Value.Type == JTokenType.Null) d.Remove(p.Name);
					else d[p.Name] = p.Value.DeepClone();
				}
			}
			if (removals is JObject r && d != null)
			{
				foreach (JProperty p in r.Properties()) d.Remove(p.Name);
			}
			return d;
		}

		// pubDataConstraints: [{k: "dot.path" (in pubData), f: {op: "eq"|"like", v}}], all must hold.
		static bool DataMatch(JObject flt, JObject data)
		{
			foreach (JObject c in (flt["pubDataConstraints"] as JArray ?? new JArray()).OfType<JObject>())
			{
				JToken v = data;
				string k = (string)c["k"];
				foreach (string part in (k.StartsWith("pubData.") ? k.Substring(8) : k).Split('.')) v = (v as JObject)?[part];
				string want = (string)c["f"]?["v"];
				if (!(v is JValue) || want == null) return false;
				if ((string)c["f"]["op"] == "like" ? !Like(want, (string)v) : (string)v != want) return false;
			}
			return true;
		}

		// SQL LIKE: % any run, _ one character.
		static bool Like(string pattern, string s)
		{
			return s != null && Regex.IsMatch(s, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.Singleline);
		}

		static bool In(JToken list, string v, bool ifNone)
		{
			return list is JArray l ? l.Any(t => (string)t == v) : ifNone;
		}

		static int Limit(JToken l)
		{
			return l == null ? int.MaxValue : int.Parse((string)l, CultureInfo.InvariantCulture);
		}

		static double Num(JToken t)
		{
			return double.Parse((string)t, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}

		// Server times: UTC, "yyyy-MM-dd HH:mm:ss".
		static string Fmt(DateTime t)
		{
			return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		static DateTime? PT(string s)
		{
			DateTime d;
			return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d : (DateTime?)null;
		}

		#endregion
	}
}
