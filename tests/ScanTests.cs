using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The scan screen. The server owns the scan and its waits, so each test starts its own
/// account; the catch roll comes from the server's seed: seed 3 catches, seed 7 lets the unit escape.
/// </summary>
[Collection("engine")]
public class ScanTests {
	const string Full = "Your box is full (30). Release a unit to catch more.";
	const string NoScan = "Nothing to scan now. Come back later.";
	const string AdPrompt = "Watch a video for an extra scan?";

	static long Now() {
		return Global.UnixTimeInSeconds();
	}

	// A new account on a fresh server whose seed decides the catch roll, on Hunt after a catch.
	static (Play, List<long> box, List<long> squad, ScanData scan, string s) ScanAndCatch(int seed) {
		Harness.NewServer(seed);
		Play p = Play.NewAccount("Sam");
		var box = DataManager.LoadMonBox().Select(u => u.id).ToList();
		var squad = DataManager.LoadSquad();
		p.Run("click Scan");
		string s = p.Screen();
		Assert.Contains("scenes: Hunt", s);
		Assert.Contains("button Catch on", s);
		ScanData scan = DataManager.LoadScan();
		Assert.True(scan.chance > 0);
		Assert.Contains("text Chance: " + (scan.chance / 10f) + "%", s);
		Assert.Contains("unit 0 ", s);
		p.Run("click Catch");
		s = p.Screen();
		Assert.Contains("button Catch off", s);
		Assert.Contains("button Ignore off", s);
		Assert.Equal(-1, DataManager.LoadScan().chance);
		return (p, box, squad, scan, s);
	}

	[Fact]
	public void ACaughtUnitJoinsBoxAndSquad() {
		var (p, box, squad, scan, s) = ScanAndCatch(3);
		UnitDesc caught = Assert.Single(DataManager.LoadMonBox(), u => !box.Contains(u.id));
		Assert.Equal(scan.unitId, caught.unitId);
		Assert.Equal(squad.Append(caught.id), DataManager.LoadSquad());
		Assert.Contains("unit 0 ", s);
		p.Run("click Exit");
		Assert.Contains("scenes: Main", p.Screen());
	}

	[Fact]
	public void AnEscapedUnitLeavesAndNothingIsAdded() {
		var (_, box, squad, _, s) = ScanAndCatch(7);
		Assert.Equal(box, DataManager.LoadMonBox().Select(u => u.id));
		Assert.Equal(squad, DataManager.LoadSquad());
		Assert.DoesNotContain("unit 0 ", s);
	}

	[Fact]
	public void APendingScanIsRestoredAndAFullBoxAllowsOnlyIgnore() {
		Play p = Play.NewAccount("Ivy");
		p.Run("click Scan");
		ScanData scan = DataManager.LoadScan();
		Assert.True(scan.chance > 0);
		p.Run("click Exit");
		// Fill the local box to 30, then come back to the pending scan: no new scan is made.
		var box = DataManager.LoadMonBox();
		for (long id = 900001; box.Count < 30; id++) {
			box.Add(new UnitDesc { id = id, unitId = 0 });
		}
		DataManager.SaveMonBox(box);
		p.Run("click Scan");
		string s = p.Screen();
		Assert.Contains("text Chance: " + (scan.chance / 10f) + "%", s);
		Assert.Contains("text DialogText: " + Full, s);
		Assert.Contains("button Catch off", s);
		Assert.Contains("button Ignore on", s);
		Assert.Contains("error: no active button Catch", p.Run("click Catch"));
		p.Run("click OK");

		p.Run("click Ignore");
		s = p.Screen();
		Assert.DoesNotContain("text Chance:", s);
		Assert.Contains("button Ignore off", s);
		Assert.DoesNotContain("unit 0 ", s);
		Assert.Equal(-1, DataManager.LoadScan().chance);
		Assert.Equal(30, DataManager.LoadMonBox().Count);
		// Reopened, the screen neither restores the unit nor scans again (free scan used).
		p.Run("click Exit");
		Global.SetLong("adTime", Now());
		p.Run("click Scan");
		Assert.Contains("text Msg: " + NoScan, p.Screen());
	}

	[Fact]
	public void NoScanMessageUntilTheAdWaitPassesThenTheOrbGivesARewardedScan() {
		Play p = Play.NewAccount("Ada");
		// Free scan used just now, ad scan used just now: nothing to offer.
		DataManager.SaveScan(new ScanData { chance = -1, time = Now() });
		Global.SetLong("adTime", Now());
		p.Run("click Scan");
		string s = p.Screen();
		Assert.Contains("text Msg: " + NoScan, s);
		Assert.DoesNotContain("orb at", s);
		Assert.Contains("button Catch off", s);
		p.Run("click Exit");

		// The ad wait (600 s) has passed: the orb is offered; declining keeps it touchable.
		Global.SetLong("adTime", Now() - 600);
		p.Run("click Scan");
		s = p.Screen();
		Assert.DoesNotContain("text Msg:", s);
		string orb = p.At("orb at", s).Replace("orb ", "");
		p.Run("tap " + orb);
		Assert.Contains("text DialogText: " + AdPrompt, p.Screen());
		p.Run("click Cancel");
		Assert.Equal(0, PlayerPrefs.GetInt("adEnable", 0));
		p.Run("tap " + orb);
		Assert.Contains("text DialogText: " + AdPrompt, p.Screen());
		p.Run("click OK");
		s = p.Screen();
		Assert.DoesNotContain("orb at", s);
		Assert.Contains("button Catch on", s);
		Assert.Equal(1, PlayerPrefs.GetInt("adEnable", 0));
		Assert.True(DataManager.LoadScan().chance > 0);
		Assert.True(Now() - Global.GetLong("adTime") < 60);
		p.Run("click Ignore");
		p.Run("click Exit");

		// Second visit: the orb goes straight to the ad, no consent; the server still counts its
		// own 600 s, so this rewarded scan is refused and the no-scan message shows.
		Global.SetLong("adTime", Now() - 600);
		p.Run("click Scan");
		p.Run("tap " + p.At("orb at").Replace("orb ", ""));
		s = p.Screen();
		Assert.DoesNotContain(AdPrompt, s);
		Assert.DoesNotContain("orb at", s);
		Assert.Contains("text Msg: " + NoScan, s);
	}
}
