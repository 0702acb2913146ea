using Xunit;

[Collection("engine")]
public class TutorialTests {
	[Fact]
	public void TutorialCreatesTheAccountAndLaterLaunchesOpenMain() {
		Play p = Play.NewAccount("Ann");
		Assert.Contains("text Msg: Touch to start", p.log);
		Assert.Contains("scene Tutorial", p.log);
		string s = p.Screen();
		Assert.Contains("scenes: Main", s);
		Assert.Contains("text Name: Ann", s);
		// The starter units are the box and the squad; the formation has both, with their ids.
		var box = DataManager.LoadMonBox();
		Assert.Equal(2, box.Count);
		Assert.Equal(new[] { box[0].id, box[1].id }, DataManager.LoadSquad());
		Assert.Equal(2, DataManager.LoadFormation().FindAll(ip => ip.id == box[0].id || ip.id == box[1].id).Count);

		Play again = new Play(p.dir);
		again.Run("tap 640 360");
		Assert.Contains("text Name: Ann", again.Screen());
	}
}
