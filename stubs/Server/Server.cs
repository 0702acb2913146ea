// Stand-in for the game's server (not part of the game): answers the calls the scripts make
// (newusr, refresh, rename, scan, catch, ignore, lobby, invade, def, result, stage, squad, team,
// release, renm, fb, visit) with accounts kept in memory while it runs.
// Every call is a form POST to http://127.0.0.1:PORT/<name>; u0 is the account code.
// Start: dotnet run --project stubs/Server -- PORT [update]; with "update" every call answers 412,
// as a server does that needs a newer app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class GameServer {
	public static void Main(string[] args) {
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		Start(port, 0, args.Length > 1 && args[1] == "update");
		Console.WriteLine("server stand-in listening on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}

	// Listens on 127.0.0.1:port with fresh accounts; Stop() or Close() the listener to end it.
	// seed 0 makes the random answers time-based; update answers 412 to every call.
	public static HttpListener Start(int port, int seed = 0, bool update = false) {
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		var state = new State(seed == 0 ? new Random() : new Random(seed)) { update = update };
		var thread = new Thread(() => {
			while (true) {
				HttpListenerContext ctx;
				try {
					ctx = listener.GetContext();
				} catch (Exception) {
					return; // stopped
				}
				ThreadPool.QueueUserWorkItem(_ => state.Serve(ctx));
			}
		});
		thread.IsBackground = true;
		thread.Start();
		return listener;
	}
}

// An answer other than 200, thrown by the handlers.
class Status : Exception {
	public int code;
	public Status(int code) { this.code = code; }
}

class Unit {
	public long id;
	public int kind;
	public string name;
	public long trait;
	public int exp;
}

class Fight {
	public Account attacker;
	public long time;
	public int w; // 1 when the defence won
}

class Account {
	public string uc, id, name, fbid;
	public int fame;
	public List<Unit> units = new List<Unit>();
	public List<long> squad = new List<long>();
	public List<KeyValuePair<long, int>> team = new List<KeyValuePair<long, int>>(); // id, point
	public int scanKind, scanChance = -1; // pending scan; chance -1 when none
	public long freeScanTime, adScanTime; // Unix seconds of the last scans
	public List<Fight> fights = new List<Fight>(); // fights against this account
	public Account curDefender; // the attacker's current fight
	public Fight curFight;

	public Unit Get(long unitId) {
		var u = units.Find(x => x.id == unitId);
		if (u == null)
			throw new Status(409);
		return u;
	}
}

class State {
	const long scanWait = 4 * 3600, adWait = 600;
	static readonly long[] traitBits = { 1, 2, 256, 512, 1024 };

	readonly Random rnd;
	readonly Dictionary<string, Account> byUc = new Dictionary<string, Account>();
	readonly Dictionary<string, Account> byId = new Dictionary<string, Account>();
	long nextUnitId = 1001, nextUserId = 10001, lastFightTime;

	public bool update;

	public State(Random rnd) { this.rnd = rnd; }

	public void Serve(HttpListenerContext ctx) {
		int code = 200;
		string body = null;
		try {
			string text;
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				text = reader.ReadToEnd();
			var form = ParseForm(text);
			string call = ctx.Request.Url.AbsolutePath.Trim('/');
			if (update)
				throw new Status(412);
			lock (this) {
				object res = Handle(call, form);
				if (res != null)
					body = JsonSerializer.Serialize(res);
			}
		} catch (Status s) {
			code = s.code;
		} catch (Exception e) when (e is FormatException || e is OverflowException) {
			code = 400;
		} catch (Exception e) {
			Console.Error.WriteLine(e);
			code = 500;
		}
		try {
			var resp = ctx.Response;
			resp.StatusCode = code;
			byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
			if (body != null)
				resp.ContentType = "application/json";
			resp.ContentLength64 = bytes.Length;
			resp.OutputStream.Write(bytes, 0, bytes.Length);
			resp.Close();
		} catch (Exception) {
			// the client went away
		}
	}

	static Dictionary<string, string> ParseForm(string text) {
		var form = new Dictionary<string, string>();
		foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return form;
	}

	static string Field(Dictionary<string, string> form, string key) {
		string v;
		if (!form.TryGetValue(key, out v))
			throw new Status(400);
		return v;
	}

	static long[] Longs(string list) {
		return list.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray();
	}

	static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

	Account User(Dictionary<string, string> form) {
		Account a;
		if (!form.TryGetValue("u0", out string uc) || !byUc.TryGetValue(uc, out a))
			throw new Status(409);
		return a;
	}

	Account Other(Dictionary<string, string> form, int missing) {
		Account a;
		if (!byId.TryGetValue(Field(form, "i"), out a))
			throw new Status(missing);
		return a;
	}

	Unit NewUnit(Account a, int kind, long trait) {
		var u = new Unit { id = nextUnitId++, kind = kind, trait = trait };
		a.units.Add(u);
		return u;
	}

	// id,pt pairs; map turns each sent id into a held unit id (409 when not held).
	static List<KeyValuePair<long, int>> Pts(string list, Func<long, long> map) {
		long[] v = Longs(list);
		var team = new List<KeyValuePair<long, int>>();
		for (int i = 0; i + 1 < v.Length; i += 2)
			team.Add(new KeyValuePair<long, int>(map(v[i]), (int)v[i + 1]));
		return team;
	}

	// Splits exp evenly over the units, each capped at max, as the game does locally.
	static void ShareExp(Account a, IEnumerable<long> ids, int exp, int max) {
		var list = a.units.Where(u => ids.Contains(u.id)).ToList();
		if (list.Count == 0)
			return;
		int each = exp / list.Count;
		foreach (var u in list)
			u.exp = Math.Max(u.exp, Math.Min(max, u.exp + each));
	}

	static object Units(IEnumerable<Unit> units, Func<Unit, int> pt) {
		return new { m = units.Select(u => new { m = u.kind, x = u.exp, t = u.trait, p = pt(u) }).ToArray() };
	}

	// The answer object (serialized to JSON), or null for 200 with an empty body.
	object Handle(string call, Dictionary<string, string> form) {
		switch (call) {
		case "newusr": {
			var a = new Account { name = Field(form, "name"), id = (nextUserId++).ToString() };
			var bytes = new byte[16];
			rnd.NextBytes(bytes);
			a.uc = Convert.ToHexString(bytes).ToLowerInvariant();
			var m1 = NewUnit(a, 1, 256);
			var m2 = NewUnit(a, 0, 0);
			a.squad.Add(m1.id);
			a.squad.Add(m2.id);
			a.team = Pts(Field(form, "pts"), id => id == 1 ? m1.id : id == 2 ? m2.id : throw new Status(409));
			byUc[a.uc] = a;
			byId[a.id] = a;
			return new { uc = a.uc, m1 = m1.id, m2 = m2.id };
		}
		case "refresh": {
			var a = User(form);
			var m = a.units.Select(u => {
				int pi = a.team.FindIndex(kv => kv.Key == u.id);
				return new {
					i = u.id, m = u.kind, n = u.name, t = u.trait, x = u.exp,
					o = a.squad.IndexOf(u.id) + 1, p = pi < 0 ? -1 : a.team[pi].Value
				};
			}).ToArray();
			return new { m, s = new { m = a.scanKind, c = a.scanChance } };
		}
		case "rename":
			User(form).name = Field(form, "n");
			return null;
		case "scan": {
			var a = User(form);
			bool ad = form.TryGetValue("ad", out string adv) && adv == "1";
			long now = Now();
			if (ad) {
				if (a.adScanTime > 0 && now - a.adScanTime < adWait)
					throw new Status(410);
				a.adScanTime = now;
			} else {
				if (a.freeScanTime > 0 && now - a.freeScanTime < scanWait)
					throw new Status(410);
				a.freeScanTime = now;
			}
			// Higher kinds are rarer: the chance falls from about 90% (kind 0) to about 7% (kind 15).
			a.scanKind = rnd.Next(16);
			a.scanChance = 900 - 52 * a.scanKind - rnd.Next(51);
			return new { m = a.scanKind, c = a.scanChance };
		}
		case "catch": {
			var a = User(form);
			if (a.scanChance < 0)
				throw new Status(410);
			int kind = a.scanKind;
			bool caught = rnd.Next(1000) < a.scanChance;
			a.scanChance = -1;
			if (!caught)
				return new { i = 0L, m = kind, t = 0L };
			long trait = 0;
			foreach (long bit in traitBits)
				if (rnd.Next(100) < 15)
					trait |= bit;
			var u = NewUnit(a, kind, trait);
			if (a.squad.Count < 20)
				a.squad.Add(u.id);
			return new { i = u.id, m = kind, t = trait };
		}
		case "ignore": {
			var a = User(form);
			if (a.scanChance < 0)
				throw new Status(410);
			a.scanChance = -1;
			return null;
		}
		case "lobby": {
			var a = User(form);
			long nt = long.Parse(Field(form, "nt"));
			var l = byId.Values.Where(o => o != a && o.team.Count > 0)
				.OrderBy(o => Math.Abs(o.fame - a.fame)).Take(10)
				.Select(o => new { i = o.id, n = o.name, f = o.fame }).ToArray();
			// Any newer fight sends the whole recent history, as the game replaces its saved one.
			var fights = a.fights.OrderByDescending(x => x.time).Take(20).ToList();
			long t = fights.Count > 0 ? fights[0].time : nt;
			if (t <= nt)
				fights.Clear();
			var h = fights.Select(x => new { i = x.attacker.id, n = x.attacker.name, f = x.attacker.fame, w = x.w }).ToArray();
			return new { l, h, t, f = a.fame };
		}
		case "invade": {
			var d = Other(form, 410);
			var a = User(form);
			if (d == a || d.team.Count == 0)
				throw new Status(410);
			// Fight times are milliseconds, bumped so two fights never share one.
			lastFightTime = Math.Max(lastFightTime + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			var fight = new Fight { attacker = a, time = lastFightTime, w = 1 };
			d.fights.Add(fight);
			a.curDefender = d;
			a.curFight = fight;
			return Units(d.team.Select(kv => d.Get(kv.Key)), u => d.team.Find(kv => kv.Key == u.id).Value);
		}
		case "def": {
			var d = Other(form, 409);
			return Units(d.squad.Select(d.Get), u => 0);
		}
		case "result": {
			var a = User(form);
			if (a.curFight == null)
				throw new Status(410);
			int x = 20 * a.curDefender.team.Count, f = 5 + a.curDefender.fame / 10;
			a.curFight.w = 0;
			a.fame += f;
			ShareExp(a, a.squad, x, 524288);
			a.curFight = null;
			a.curDefender = null;
			return new { x, f };
		}
		case "stage": {
			var a = User(form);
			int n = int.Parse(Field(form, "n"));
			int x = 40 * n, f = n;
			a.fame += f;
			// Even stages attack with the squad, odd ones defend with the formation.
			ShareExp(a, n % 2 == 0 ? a.squad : a.team.Select(kv => kv.Key), x, 2048);
			return new { x, f };
		}
		case "squad": {
			var a = User(form);
			a.squad = Longs(Field(form, "ids")).Select(id => a.Get(id).id).ToList();
			return null;
		}
		case "team": {
			var a = User(form);
			a.team = Pts(Field(form, "pts"), id => a.Get(id).id);
			return null;
		}
		case "release": {
			var a = User(form);
			var u = a.Get(long.Parse(Field(form, "i")));
			a.units.Remove(u);
			a.squad.Remove(u.id);
			a.team.RemoveAll(kv => kv.Key == u.id);
			return null;
		}
		case "renm": {
			var a = User(form);
			a.Get(long.Parse(Field(form, "m"))).name = Field(form, "n");
			return null;
		}
		case "fb": {
			var a = User(form);
			a.fbid = Field(form, "fbid");
			var ids = new HashSet<string>(Field(form, "ids").Split(',', StringSplitOptions.RemoveEmptyEntries));
			var u = byId.Values.Where(o => o != a && o.fbid != null && ids.Contains(o.fbid))
				.Select(o => new { id = o.id, fbid = o.fbid, name = o.name, fame = o.fame }).ToArray();
			return new { u };
		}
		case "visit":
			User(form);
			Other(form, 409);
			return null;
		default:
			throw new Status(404);
		}
	}
}
