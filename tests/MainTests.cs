/*
 * Drives the Main screen of new accounts through the Play harness. It checks the labels Main
 * shows, that each button loads its scene and Exit comes back, that resuming the app re-evaluates
 * the scan sign from saved times, and that renaming works through Settings.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MainTests {
	[Fact]
	public void MainShowsThePlayerAndEachButtonOpensItsScreen() {
		Play p = Play.NewAccount("Mia");
		string s = p.Screen();
		Assert.Contains("text Fame: Fame 0", s);
		Assert.Contains("text ScanSign: ?", s);
		Assert.Contains("text Tip: ", s);

		// Each pair is a button on Main and the scene it must load. Exit is clicked after each
		// one, so the way back to Main is checked every time.
		foreach (var (button, scene) in new[] { ("Squad", "Squad"), ("Team", "Game"), ("Challenge", "Challenge"),
				("MonBox", "MonBox"), ("Lobby", "Lobby"), ("Scan", "Hunt") }) {
			Assert.Contains("scene " + scene, p.Run("click " + button));
			Assert.Contains("scene Main", p.Run("click Exit"));
		}
		// With nobody signed in to Facebook, Visit says so and goes back.
		Assert.Contains("scene Visit", p.Run("click Visit"));
		Assert.Contains("scene Main", p.Run("click OK"));
	}

	[Fact]
	public void ResumingTheAppRechecksTheScanSign() {
		Play p = Play.NewAccount("Rui");
		// A scan chance of -1 saved now, plus an ad time of now, hides the sign. Moving adTime
		// back 600 seconds before resume must bring the "?" back.
		DataManager.SaveScan(new ScanData { chance = -1, time = Global.UnixTimeInSeconds() });
		Global.SetLong("adTime", Global.UnixTimeInSeconds());
		p.Run("click Lobby");
		p.Run("click Exit");
		Assert.DoesNotContain("text ScanSign", p.Screen());
		p.Run("pause");
		Global.SetLong("adTime", Global.UnixTimeInSeconds() - 600);
		p.Run("resume");
		Assert.Contains("text ScanSign: ?", p.Screen());
	}

	[Fact]
	public void RenameThroughSettingsAndCredits() {
		Play p = Play.NewAccount("Ned");
		p.Run("click Settings");
		p.Run("click Credit");
		Assert.Contains("text CreditText: Credits", p.Screen());
		p.Run("click Close");

		p.Run("click Settings");
		p.Run("click Rename");
		// A name of only spaces still enables InputOk, but accepting it keeps the old name Ned.
		p.Run("type   ");
		Assert.Contains("button InputOk on", p.Screen());
		p.Run("click InputOk");
		Assert.Equal("Ned", PlayerPrefs.GetString("userName"));
		p.Run("click Settings");
		p.Run("click Rename");
		p.Run("type Neo");
		p.Run("click InputOk");
		Assert.Contains("text Name: Neo", p.Screen());
		Assert.Equal("Neo", PlayerPrefs.GetString("userName"));
	}
}
