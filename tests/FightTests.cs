using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Row buttons and account switching: the host's click takes the last button of a name, so a
/// row's own button is tapped at its screen point.
/// </summary>
static class On {
	static IEnumerable<T> Rows<T>() where T : Component {
		return Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
	}

	public static T Row<T>(Func<T, Text> name, string n) where T : Component {
		return Rows<T>().First(r => name(r).text == n);
	}

	public static string Press(Play p, Button b) {
		Assert.True(b.interactable);
		Vector2 c = ((RectTransform)b.transform).ScreenRect().center;
		return p.Run("tap " + Mathf.RoundToInt(c.x) + " " + Mathf.RoundToInt(c.y));
	}

	public static string[] Names<T>(Func<T, Text> name) where T : Component {
		return Rows<T>().Select(r => name(r).text).ToArray();
	}

	// The next launch of an account's game, on Main (its files become the current ones).
	public static Play Reopen(Play p, string fb = null, string friends = null) {
		Play q = new Play(p.dir, fb, friends);
		q.Run("tap 640 360");
		return q;
	}

	// Plays a fight to its end; a Result screen is left by Exit. Returns all that was printed.
	public static string PlayOut(Play p, string back) {
		string all = "";
		for (int i = 0; i < 60 && !all.Contains("scene " + back); i++) {
			all += p.Run("wait 1") + p.Screen();
			if (all.Contains("scene Result") && !all.Contains("click-exit")) {
				all += p.Screen() + p.Run("click Exit") + "click-exit\n";
			}
		}
		Assert.Contains("scene " + back, all);
		return all;
	}
}

[Collection("engine")]
public class FightTests {
	static Play a, b, c;
	static Play A { get { Accounts(); return a; } }
	static Play B { get { Accounts(); return b; } }
	static Play C { get { Accounts(); return c; } }

	// A never attacks, so its fame stays 0 and it heads C's list; only this class fights them.
	static void Accounts() {
		if (a == null) {
			Harness.NewServer();
			a = Play.NewAccount("FtA");
			b = Play.NewAccount("FtB");
			c = Play.NewAccount("FtC");
		}
	}

	// On Lobby with every fight wait over and a fresh list.
	static Play InLobby(Play who) {
		Play p = On.Reopen(who);
		DataManager.SaveFights(new Dictionary<string, long>());
		Global.SetLong("lobbyTime", 0);
		p.Run("click Lobby");
		return p;
	}

	static List<UnitDesc> Squad() {
		List<long> ids = DataManager.LoadSquad();
		return DataManager.LoadMonBox().Where(u => ids.Contains(u.id)).OrderBy(u => u.id).ToList();
	}

	[Fact]
	public void LobbyFightWaitsAnHourHistoryStaysWholeAndTheDefenderRehearsesIt() {
		// C's list holds A, then B: a tap on A's row, not the last, fights A alone.
		Play p = InLobby(C);
		Assert.Equal(new[] { "FtA", "FtB" }, On.Names<LobbyItem>(r => r.nameTxt));
		string s = On.Press(p, On.Row<LobbyItem>(r => r.nameTxt, "FtA").fightBtn);
		Assert.Contains("scene Game", s);
		Assert.Equal(Global.PlayMode.Invade, Global.instance.playMode);
		On.PlayOut(p, "Lobby");
		string aId = DataManager.LoadLobby().l.First(o => o.n == "FtA").i;
		Assert.Equal(new[] { aId }, DataManager.LoadFights().Keys);
		Assert.True(On.Row<LobbyItem>(r => r.nameTxt, "FtB").fightBtn.interactable);
		// A sees C's fight.
		p = On.Reopen(A);
		Global.SetLong("lobbyTime", 0);
		p.Run("click Lobby");
		Assert.Equal(new[] { "FtC" }, On.Names<HistItem>(r => r.nameTxt));

		p = InLobby(B);
		s = On.Press(p, On.Row<LobbyItem>(r => r.nameTxt, "FtA").fightBtn);
		Assert.Contains("scene Game", s);
		Assert.Contains("music Battle", s);
		s = On.PlayOut(p, "Lobby");
		Assert.Contains("text Title: Victory", s);
		Assert.False(On.Row<LobbyItem>(r => r.nameTxt, "FtA").fightBtn.interactable);
		Assert.InRange(Global.UnixTimeInSeconds() - DataManager.LoadFights()[aId], 0, 60);
		// An hour after the fight the button is on again (the cached list is shown).
		DataManager.SaveFights(new Dictionary<string, long> { [aId] = Global.UnixTimeInSeconds() - 3600 });
		p.Run("click Exit");
		p.Run("click Lobby");
		Assert.True(On.Row<LobbyItem>(r => r.nameTxt, "FtA").fightBtn.interactable);

		// 20 minutes on, A's history holds B's newer fight and C's older one, with a fight back
		// and a rehearsal against B's squad.
		p = On.Reopen(A);
		Global.SetLong("lobbyTime", Global.UnixTimeInSeconds() - 1260);
		p.Run("click Lobby");
		Assert.Equal(new[] { "FtB", "FtC" }, On.Names<HistItem>(r => r.nameTxt));
		HistItem h = On.Row<HistItem>(r => r.nameTxt, "FtB");
		Assert.True(h.fightBtn.interactable);
		s = On.Press(p, h.simulBtn);
		Assert.Contains("scene Game", s);
		Assert.Equal(Global.PlayMode.SimulDefence, Global.instance.playMode);
		s = On.PlayOut(p, "Lobby");
		Assert.DoesNotContain("scene Result", s);
	}

	[Fact]
	public void CachedLobbyIsShownForTwentyMinutesAndAGoneOpponentEndsTheList() {
		Play p = On.Reopen(B);
		var cached = new Lobby.LobbyRes {
			l = new[] { new Lobby.Opponent { i = "99999", n = "Cached", f = 3 } },
			h = new[] { new Lobby.Hist { i = "99998", n = "OldFoe", f = 1, w = 1 } }, t = 5 };
		DataManager.SaveLobby(cached);
		DataManager.SaveFights(new Dictionary<string, long>());
		Global.SetLong("lobbyTime", Global.UnixTimeInSeconds() - 1190);
		p.Run("click Lobby");
		string s = p.Screen();
		Assert.Contains("text OppName: Cached", s);
		Assert.DoesNotContain("FtA", s);
		// That account cannot be fought (410): the wait starts all the same and the list empties.
		s = On.Press(p, On.Row<LobbyItem>(r => r.nameTxt, "Cached").fightBtn);
		Assert.DoesNotContain("scene Game", s);
		Assert.True(DataManager.LoadFights().ContainsKey("99999"));
		Assert.DoesNotContain("OppName", p.Screen());
		Assert.Contains("text Msg: ", p.Screen());

		// After 20 minutes the server is asked; no newer history keeps the cached one and its time.
		p.Run("click Exit");
		Global.SetLong("lobbyTime", Global.UnixTimeInSeconds() - 1200);
		p.Run("click Lobby");
		s = p.Screen();
		Assert.Contains("text OppName: FtA", s);
		Assert.DoesNotContain("Cached", s);
		Assert.Contains("text HistName: OldFoe", s);
		Assert.Equal(5, DataManager.LoadLobby().t);
		Assert.InRange(Global.UnixTimeInSeconds() - Global.GetLong("lobbyTime"), 0, 60);
	}

	[Fact]
	public void WonFightSharesExperienceShowsLevelsAndAddsFame() {
		Play p = InLobby(B);
		// Fresh units, so the shared experience surely gives each a level.
		List<UnitDesc> box = DataManager.LoadMonBox();
		box.ForEach(u => u.exp = 0);
		DataManager.SaveMonBox(box);
		List<UnitDesc> before = Squad();
		int fame = PlayerPrefs.GetInt("fame", 0);
		On.Press(p, On.Row<LobbyItem>(r => r.nameTxt, "FtA").fightBtn);
		string s = On.PlayOut(p, "Lobby");
		Assert.Contains("text Title: Victory", s);
		Assert.Contains("scene Result", s);
		List<UnitDesc> after = Squad();
		int each = after[0].exp - before[0].exp;
		Assert.True(each > 0);
		for (int i = 0; i < after.Count; i++) {
			Assert.Equal(before[i].exp + each, after[i].exp);
			string entry = "Lv." + Unit.LevelFromExp(after[i].exp) + " ";
			Assert.Equal(Unit.LevelFromExp(after[i].exp) > Unit.LevelFromExp(before[i].exp), s.Contains(entry));
		}
		int gained = PlayerPrefs.GetInt("fame", 0) - fame;
		Assert.True(gained >= 5);
		Assert.Contains("text Fame: Fame " + (fame + gained), p.Run("click Exit") + p.Screen());
	}

	[Fact]
	public void LostFightGoesBackWithoutAResult() {
		Play p = InLobby(B);
		List<UnitDesc> box = DataManager.LoadMonBox();
		List<long> squad = DataManager.LoadSquad();
		int fame = PlayerPrefs.GetInt("fame", 0);
		DataManager.SaveSquad(new List<long>());
		try {
			On.Press(p, On.Row<LobbyItem>(r => r.nameTxt, "FtA").fightBtn);
			string s = On.PlayOut(p, "Lobby");
			Assert.Contains("text Title: Defeat", s);
			Assert.Contains("music Lose", s);
			Assert.DoesNotContain("scene Result", s);
			Assert.Equal(fame, PlayerPrefs.GetInt("fame", 0));
			Assert.Equal(box.Select(u => u.exp), DataManager.LoadMonBox().Select(u => u.exp));
		} finally {
			DataManager.SaveSquad(squad);
		}
		// No result was sent, so the server keeps it as A's won defence.
		p = On.Reopen(A);
		Global.SetLong("lobbyTime", 0);
		p.Run("click Lobby");
		Assert.Equal("Won", On.Row<HistItem>(r => r.nameTxt, "FtB").resultTxt.text);
	}

	[Fact]
	public void ChallengeStagesUnlockOnePastTheHighestWon() {
		Play p = On.Reopen(B);
		PlayerPrefs.SetInt("stage", 0);
		string s = p.Run("click Challenge") + p.Screen();
		Assert.Contains("button 1 on", s);
		Assert.Contains("button 2 off", s);
		s = p.Run("tap " + p.At("button 1 ", s));
		Assert.Contains("scene Game", s);
		Assert.Equal(Global.PlayMode.ChallDeffence, Global.instance.playMode);
		s = On.PlayOut(p, "Challenge");
		Assert.Contains("text Title: Victory", s);
		Assert.Equal(1, PlayerPrefs.GetInt("stage", 0));
		s = p.Screen();
		Assert.Contains("button 2 on", s);
		Assert.Contains("button 3 off", s);
		// A drag from the gap between stages 1 and 2 scrolls them and starts nothing; stage 2 is
		// then tapped where it went. An even stage attacks the stage's defenders with the squad.
		string at = p.At("button 2 ", s);
		Assert.DoesNotContain("scene", p.Run("drag 460 360 260 360"));
		Assert.NotEqual(at, p.At("button 2 "));
		s = p.Run("tap " + p.At("button 2 ")) + p.Screen();
		Assert.Equal(Global.PlayMode.ChallOffence, Global.instance.playMode);
		Assert.Contains("unit 1 Archer", s);
		On.PlayOut(p, "Challenge");
		Assert.Equal(2, PlayerPrefs.GetInt("stage", 0));
	}
}
