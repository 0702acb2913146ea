/*
 * Tests DataManager's saved files on a fresh data folder for each test. The constructor resets the
 * engine, points persistentDataPath at a new directory and saves the account code "code-1", so
 * every test starts from that single file and nothing carries over between them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Saved data through DataManager, on the engine stand-in's data folder.
/// </summary>
[Collection("engine")]
public class DataTests {
	public DataTests() {
		Engine.Reset();
		Application.persistentDataPath = Harness.NewDir();
		DataManager.SaveUc("code-1");
	}

	[Fact]
	public void BoxSquadAndFormationRoundTripEncrypted() {
		var ud = new UnitDesc { id = 7, unitId = 3, name = "Rex", trait = 256, exp = 40 };
		DataManager.SaveMonBox(new List<UnitDesc> { ud });
		DataManager.SaveSquad(new List<long> { 7 });
		DataManager.SaveFormation(new List<IdPt> { new IdPt(7, 2, -1) });

		Assert.Equal("code-1", DataManager.LoadUc());
		var box = DataManager.LoadMonBox();
		// The four fields are compared as one tuple in a single assert; the literal 256L matches
		// trait's long type.
		Assert.Equal(("Rex", 3, 256L, 40), (box[0].name, box[0].unitId, box[0].trait, box[0].exp));
		Assert.Equal(new List<long> { 7 }, DataManager.LoadSquad());
		Assert.True(new IdPt(7, 2, -1).IsEqual(DataManager.LoadFormation()[0]));
		// Files are encrypted: the name is not in plain text.
		Assert.DoesNotContain("Rex", File.ReadAllText(Application.persistentDataPath + "/roster.lc"));
	}

	[Fact]
	public void MissingFilesGiveEmptyScanAndNullBox() {
		// With no scan file, the loader still returns an object whose chance is 0, while the box
		// loader returns null.
		Assert.Equal(0, DataManager.LoadScan().chance);
		Assert.Null(DataManager.LoadMonBox());
	}

	[Fact]
	public void ClearOldDropsDayOldRecordsOnly() {
		long now = Global.UnixTimeInSeconds();
		// Fights hold a record 1 hour old and one exactly 24 hours old; visits hold one 25 hours
		// old and one from now. Only "new" survives in each, so a record exactly a day old already
		// counts as old.
		DataManager.SaveFights(new Dictionary<string, long> { { "old", now - 24 * 3600 }, { "new", now - 3600 } });
		DataManager.SaveVisits(new Dictionary<string, long> { { "old", now - 25 * 3600 }, { "new", now } });
		DataManager.ClearOld();
		Assert.Equal(new[] { "new" }, DataManager.LoadFights().Keys);
		Assert.Equal(new[] { "new" }, DataManager.LoadVisits().Keys);
	}

}
