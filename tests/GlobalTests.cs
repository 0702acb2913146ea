/*
 * Tests how Global chooses the scene that Back leads to. It also covers what the game does when
 * the server reports a data error, when a resync meets a network failure and Retry is used, and
 * when the load screen starts with a saved dataErrorCode. The later tests drive the game through
 * the Play harness against the test server.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("engine")]
public class GlobalTests {
	[Fact]
	public void BackGoesToTheScreenWhereTheFightWasChosen() {
		Engine.Reset();
		// The scene builder does nothing here, so loading a scene only makes its name current for
		// BackSceneName.
		Engine.sceneBuilder = name => { };
		Global g = new GameObject("Global").AddComponent<Global>();
		var expected = new[] {
			(Global.PlayMode.Invade, "Lobby"), (Global.PlayMode.SimulDefence, "Lobby"),
			(Global.PlayMode.ChallOffence, "Challenge"), (Global.PlayMode.ChallDeffence, "Challenge"),
			(Global.PlayMode.FbInvade, "Visit"), (Global.PlayMode.Tutorial, "Main"), (Global.PlayMode.Formation, "Main"),
		};
		// From both Game and Result, the answer depends on playMode alone. Hunt is checked on its
		// own, because from there Invade leads to Main and not to Lobby.
		foreach (string scene in new[] { "Game", "Result" }) {
			SceneManager.LoadScene(scene);
			Engine.Frame();
			foreach (var (mode, back) in expected) {
				g.playMode = mode;
				Assert.Equal(back, g.BackSceneName());
			}
		}
		SceneManager.LoadScene("Hunt");
		Engine.Frame();
		g.playMode = Global.PlayMode.Invade;
		Assert.Equal("Main", g.BackSceneName());
	}

	[Fact]
	public void DataErrorResyncsAndNetworkFailureRetries() {
		Play p = Play.NewAccount("Ola");
		// A unit the server does not hold: releasing it answers 409.
		var box = DataManager.LoadMonBox();
		box.Add(new UnitDesc { id = 999999, unitId = 3 });
		DataManager.SaveMonBox(box);
		p.Run("click MonBox");
		p.Run("tap " + p.At("boxunit 999999"));
		p.Run("click Release");
		string s = p.Run("click OK");
		// After OK, the game reloads and refreshes from the server. That brings the box back to 2
		// units and resets the saved error code to 0.
		Assert.Contains("scene Load", s);
		Assert.Contains("Refreshing Data", s);
		Assert.Equal(2, DataManager.LoadMonBox().Count);
		Assert.Equal(0, PlayerPrefs.GetInt("dataErrorCode", 0));
		Assert.Contains("scene Main", p.Run("tap 640 360"));

		// The resync itself fails while the server cannot be reached; Retry sends it again.
		PlayerPrefs.SetInt("dataErrorCode", 409);
		// Loopback port 9 is used as an address that gives no service, so the resync ends in a
		// network error. The harness server URL is set only after the error dialog shows, so Retry
		// reaches it.
		Play q = new Play(p.dir, server: "http://127.0.0.1:9/");
		Assert.Contains("text DialogText: Network error", q.TapUntil("button Retry on"));
		Global.instance.serverUrl = Harness.Server();
		Assert.Contains("Refreshing Data", q.log);
		q.Run("click Retry");
		Assert.Contains("text Msg: Touch to start", q.Screen());
		Assert.Equal(0, PlayerPrefs.GetInt("dataErrorCode", 0));

		// An error shown while a message is still being typed keeps its own text.
		Global.instance.dialog.Show("A message typed one letter at a time");
		q.Run("wait 0.1");
		// The error is raised 0.1 s into the typed message. After 3 s the dialog must show the
		// error text, not the rest of the message.
		Global.instance.ShowNetErrorDlg(null, true);
		q.Run("wait 3");
		Assert.Contains("text DialogText: Network error", q.Screen());
	}

	[Fact]
	public void LoadScreenAsksForUpdateOrStopsOnADataError() {
		string dir = Harness.NewDir();
		Application.persistentDataPath = dir;
		DataManager.SaveUc("unknown-account");
		PlayerPrefs.SetInt("dataErrorCode", 412);
		Play p = new Play(dir);
		Assert.Contains("text Msg: Touch to update the game", p.Screen());
		Assert.Contains("open market://", p.Run("tap 640 360"));

		// The resync of an account the server does not know stops on the critical message.
		PlayerPrefs.SetInt("dataErrorCode", 409);
		p = new Play(dir);
		Assert.Contains("text Msg: Your data cannot be loaded.", p.Screen());
		// With 409 set for an unknown account, the resync cannot succeed, so tapping must load no
		// scene at all.
		Assert.DoesNotContain("scene", p.Run("tap 640 360"));
	}
}
