using Xunit;

[Collection("engine")]
public class TutorialTests {
	[Fact]
	public void TutorialCreatesTheAccountAndOpensMain() {
		Play p = Play.NewAccount("Ann");
		string s = p.Screen();
		Assert.Contains("scenes: Main", s);
		Assert.Contains("text Name: Ann", s);
		Assert.True(DataManagerHas(p));
		// The next launch skips the tutorial.
		Play again = new Play(p.dir);
		again.Run("tap 640 360");
		Assert.Contains("text Name: Ann", again.Screen());
	}

	static bool DataManagerHas(Play p) {
		return DataManager.IsUcAvailable() && DataManager.LoadMonBox().Count == 2 && DataManager.LoadFormation().Count == 2;
	}
}
