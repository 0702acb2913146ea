using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Squad, monster box, formation. The tests share one account and leave it with two
/// units in the squad and the formation; releasing gets an account of its own.
/// </summary>
[Collection("engine")]
public class BoxTests {
	static string dir;

	/// <summary>
	/// The shared account, restarted from the Load screen on Main.
	/// </summary>
	static Play Open() {
		dir ??= Play.NewAccount("Bea").dir;
		Play p = new Play(dir);
		p.Run("tap 640 360");
		return p;
	}

	/// <summary>
	/// Restarts with a resync from the server (the 409 path), so saved files show what it stored.
	/// </summary>
	static Play Resync(Play p) {
		PlayerPrefs.SetInt("dataErrorCode", 409);
		Play again = new Play(p.dir);
		Assert.Contains("Refreshing Data", again.log);
		return again;
	}

	static string X(string at) {
		return at.Split(' ')[0];
	}

	[Fact]
	public void SquadDragAndSwitchAreSavedOnExit() {
		Play p = Open();
		List<long> squad = DataManager.LoadSquad();
		Assert.Equal(2, squad.Count);
		long a = squad[0], b = squad[1];
		p.Run("click Squad");
		string s = p.Screen();
		string firstCell = p.At("boxunit " + a, s), secondCell = p.At("boxunit " + b, s);
		// Switch moves the selected squad unit to the box on the right.
		p.Run("tap " + firstCell);
		p.Run("click Switch");
		p.Run("wait 0.5");
		s = p.Screen();
		Assert.Contains("text Count: 1/20", s);
		Assert.True(int.Parse(X(p.At("boxunit " + a, s))) > 640);
		// Dragged from the box to the squad's second cell, it comes back after the other unit.
		p.Drag(p.At("boxunit " + a, s), secondCell);
		p.Run("wait 0.5");
		s = p.Screen();
		Assert.Contains("text Count: 2/20", s);
		Assert.Equal(firstCell, p.At("boxunit " + b, s));
		Assert.Equal(secondCell, p.At("boxunit " + a, s));
		string log = p.Run("click Exit");
		Assert.Contains("Saving Squad", log);
		Assert.Contains("scenes: Main", p.Screen());
		Assert.Equal(new List<long> { b, a }, DataManager.LoadSquad());
		Resync(p);
		Assert.Equal(new List<long> { b, a }, DataManager.LoadSquad());
	}

	[Fact]
	public void SquadLeftUnchangedSendsNothing() {
		Play p = Open();
		List<long> squad = DataManager.LoadSquad();
		p.Run("click Squad");
		Assert.DoesNotContain("Saving Squad", p.Run("click Exit"));
		Assert.Contains("scenes: Main", p.Screen());
		// Out and back in at the same place is no change either.
		p.Run("click Squad");
		long last = squad[squad.Count - 1];
		p.Run("tap " + p.At("boxunit " + last));
		p.Run("click Switch");
		p.Run("click Switch");
		Assert.Contains("text Count: " + squad.Count + "/20", p.Screen());
		Assert.DoesNotContain("Saving Squad", p.Run("click Exit"));
		Assert.Contains("scenes: Main", p.Screen());
		Assert.Equal(squad, DataManager.LoadSquad());
	}

	[Fact]
	public void AFullSquadTakesNoMoreBySwitchOrDrag() {
		Play p = Play.NewAccount("Zed");
		// Local only: 19 more units, 18 of them filling the squad to 20, one left in the box.
		var box = DataManager.LoadMonBox();
		var squad = DataManager.LoadSquad();
		for (long id = 800001; id <= 800019; id++) {
			box.Add(new UnitDesc { id = id, unitId = (int)(id % 16) });
			if (id < 800019) {
				squad.Add(id);
			}
		}
		DataManager.SaveMonBox(box);
		DataManager.SaveSquad(squad);
		p.Run("click Squad");
		string at = p.At("boxunit 800019");
		Assert.True(int.Parse(X(at)) > 640);
		Assert.Contains("text Count: 20/20", p.Screen());
		p.Run("tap " + at);
		p.Run("click Switch");
		p.Drag(at, "200 400");
		p.Run("wait 0.5");
		string s = p.Screen();
		Assert.Contains("text Count: 20/20", s);
		Assert.Equal(at, p.At("boxunit 800019", s));
		Assert.DoesNotContain("Saving Squad", p.Run("click Exit"));
		Assert.Equal(squad, DataManager.LoadSquad());
	}

	[Fact]
	public void MonBoxHoldShowsDetailsAndRenameIsSaved() {
		Play p = Open();
		UnitDesc first = DataManager.LoadMonBox()[0];
		p.Run("click MonBox");
		string at = p.At("boxunit " + first.id);
		p.Run("hold " + at + " 1");
		string s = p.Screen();
		Assert.Contains("text UnitName: ", s);
		Assert.Contains("text UnitClass: ", s);
		Assert.Contains("text UnitStats: ", s);
		Assert.Contains("STR", s);
		Assert.Contains("button Close on", s);
		p.Run("click Close");
		p.Run("wait 0.5");
		Assert.DoesNotContain("text UnitName: ", p.Screen());

		p.Run("click Rename");
		p.Run("type Rex");
		p.Run("click InputOk");
		s = p.Screen();
		Assert.Contains("boxunit " + first.id + " Rex at", s);
		Assert.Contains("text Name: Rex", s);
		Assert.Equal("Rex", DataManager.LoadMonBox().Single(u => u.id == first.id).name);
		Resync(p);
		Assert.Equal("Rex", DataManager.LoadMonBox().Single(u => u.id == first.id).name);
	}

	[Fact]
	public void ReleaseIsRefusedInSquadOrFormationAndFreesAFreeUnit() {
		Play p = Play.NewAccount("Rae");
		const string refused = "text DialogText: Units in the squad or the formation cannot be released.";
		long id = DataManager.LoadSquad()[0];
		Assert.Contains(DataManager.LoadFormation(), ip => ip.id == id);
		// In squad and formation.
		TryRelease(p, id);
		Assert.Contains(refused, p.Screen());
		p.Run("click OK");
		p.Run("click Exit");
		// Out of the squad, still in the formation.
		p.Run("click Squad");
		p.Run("tap " + p.At("boxunit " + id));
		p.Run("click Switch");
		p.Run("click Exit");
		Assert.DoesNotContain(id, DataManager.LoadSquad());
		TryRelease(p, id);
		Assert.Contains(refused, p.Screen());
		p.Run("click OK");
		p.Run("click Exit");
		// Out of the formation too: released after the confirm.
		p.Run("click Team");
		p.Run("tap " + p.At("unit " + id));
		p.Run("click Trash");
		p.Run("click Exit");
		Assert.DoesNotContain(DataManager.LoadFormation(), ip => ip.id == id);
		TryRelease(p, id);
		string s = p.Screen();
		Assert.Contains("text DialogText: Release Lv.", s);
		Assert.Contains("button Cancel on", s);
		p.Run("click OK");
		s = p.Screen();
		Assert.DoesNotContain("boxunit " + id + " ", s);
		Assert.Contains("text Count: 1/30", s);
		Assert.DoesNotContain(DataManager.LoadMonBox(), u => u.id == id);
		Resync(p);
		Assert.DoesNotContain(DataManager.LoadMonBox(), u => u.id == id);
	}

	static void TryRelease(Play p, long id) {
		p.Run("click MonBox");
		p.Run("tap " + p.At("boxunit " + id));
		p.Run("click Release");
	}

	[Fact]
	public void FormationPlacesFromTheBoxOnColumnFourAndUpAndSavesOnExit() {
		Play p = Open();
		long id = DataManager.LoadFormation()[0].id;
		p.Run("click Team");
		Assert.Contains("scenes: Game", p.Screen());
		// Take a placed unit back into the editor's box first.
		p.Run("tap " + p.At("unit " + id));
		p.Run("click Trash");
		p.Run("wait 0.5");
		string s = p.Screen();
		Assert.Contains("text Count: 1/20", s);
		string inBox = p.At("boxunit " + id, s);
		// Column 3 is the invaders' side: the unit goes back to the box.
		p.Drag(inBox, p.Run("cell 3 2").Substring(11).Trim());
		p.Run("wait 0.5");
		s = p.Screen();
		Assert.Contains("text Count: 1/20", s);
		Assert.Equal(inBox, p.At("boxunit " + id, s));
		string cell = p.Run("cell 5 2").Substring(11).Trim();
		p.Drag(inBox, cell);
		s = p.Screen();
		Assert.Contains("text Count: 2/20", s);
		Assert.DoesNotContain("boxunit " + id + " ", s);
		Assert.Equal(cell, p.At("unit " + id, s));
		Assert.Contains("Saving Team", p.Run("click Exit"));
		Assert.Contains("scenes: Main", p.Screen());
		// Cell (5, 2) is 8 columns left of the goal (13, 3) and one row below it.
		IdPt saved = DataManager.LoadFormation().Single(ip => ip.id == id);
		Assert.Equal((8, -1), (saved.x, saved.y));
		p = Resync(p);
		Assert.True(DataManager.LoadFormation().Single(ip => ip.id == id).IsEqual(saved));
		p.Run("tap 640 360");
		p.Run("click Team");
		Assert.Equal(cell, p.At("unit " + id));
	}
}
