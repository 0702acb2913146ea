using System.Collections.Generic;
using System.Linq;
using Xunit;

[Collection("engine")]
public class VisitTests {
	const string annFb = "100:Ann", bobFb = "200:Bob";
	static Play a, b;
	static int aTeam;

	// Ann and Bob are Facebook friends; each opens Visit once so the server learns its id.
	static Play Bob() {
		if (a == null) {
			a = Play.NewAccount("VisAnn", annFb, bobFb);
			aTeam = DataManager.LoadFormation().Count;
			a.Run("click Visit");
			b = Play.NewAccount("VisBob", bobFb, annFb);
			b.Run("click Visit");
		}
		Play p = On.Reopen(b, bobFb, annFb);
		DataManager.SaveFights(new Dictionary<string, long>());
		return p;
	}

	static FbItem Ann() {
		return On.Row<FbItem>(r => r.nameTxt, "VisAnn");
	}

	[Fact]
	public void AVisitWaitsADayAcrossReopens() {
		Play p = Bob();
		DataManager.SaveVisits(new Dictionary<string, long>());
		Assert.Contains("scene Visit", p.Run("click Visit"));
		string s = p.Screen();
		// The player's own row comes first, named from Facebook, without buttons.
		Assert.Contains("text FriendName: Bob", s);
		Assert.True(Ann().fightBtn.interactable);
		Assert.True(DataManager.LoadFbUsers().ContainsKey("100"));

		On.Press(p, Ann().visitBtn);
		Assert.False(Ann().visitBtn.interactable);
		string uid = DataManager.LoadVisits().Keys.Single();
		p.Run("click Exit");
		p.Run("click Visit");
		Assert.False(Ann().visitBtn.interactable);
		Assert.True(Ann().fightBtn.interactable);

		// A day later the next launch clears the stamp and the visit is open again.
		DataManager.SaveVisits(new Dictionary<string, long> { [uid] = Global.UnixTimeInSeconds() - 24 * 3600 });
		p = Bob();
		Assert.Empty(DataManager.LoadVisits());
		p.Run("click Visit");
		Assert.True(Ann().visitBtn.interactable);
	}

	[Fact]
	public void AFightAttacksTheFriendsFormationAndGoesBackToVisit() {
		Play p = Bob();
		p.Run("click Visit");
		string s = On.Press(p, Ann().fightBtn);
		Assert.Contains("scene Game", s);
		Assert.Contains("music Battle", s);
		Assert.Equal(Global.PlayMode.FbInvade, Global.instance.playMode);
		// Before the squad enters only Ann's defenders stand on the floor.
		Assert.Equal(aTeam, p.Screen().Split('\n').Count(l => l.StartsWith("unit ")));
		On.PlayOut(p, "Visit");
		Assert.False(Ann().fightBtn.interactable);
	}
}
