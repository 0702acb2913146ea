using System;
using System.Linq;
using Xunit;

/// <summary>
/// One player's game from the host start, as a user drives it.
/// </summary>
public class Play {
	public readonly string dir;
	public readonly GameHost host;
	public string log;

	public Play(string dir = null, string fb = null, string friends = null, string server = null) {
		this.dir = dir ?? Harness.NewDir();
		host = new GameHost(this.dir, server ?? Harness.Server(), 1, fb, friends);
		log = host.Start();
	}

	public string Run(string command) {
		string s = host.Run(command);
		log += s;
		Assert.DoesNotContain("Exception", s);
		return s;
	}

	public string Screen() {
		return Run("screen");
	}

	/// <summary>
	/// Taps an empty spot (which also moves the tutorial's messages on) until the screen shows
	/// the expected line.
	/// </summary>
	public string TapUntil(string expected, int max = 60) {
		for (int i = 0; i < max; i++) {
			string s = Screen();
			if (s.Contains(expected)) {
				return s;
			}
			Run("tap 640 700");
			Run("wait 0.5");
		}
		throw new Exception("never shown: " + expected + "\n" + log);
	}

	/// <summary>
	/// The screen point of the first screen line that starts with the prefix ("... at X Y").
	/// </summary>
	public string At(string prefix, string screen = null) {
		string line = (screen ?? Screen()).Split('\n').First(l => l.StartsWith(prefix));
		return line.Substring(line.LastIndexOf(" at ") + 4).Trim();
	}

	public void Drag(string from, string to) {
		Run("drag " + from + " " + to);
	}

	/// <summary>
	/// The whole tutorial: the first fight, Main, the scan and catch, the formation step and the
	/// name, which makes the account and opens Main.
	/// </summary>
	public static Play NewAccount(string name, string fb = null, string friends = null) {
		Play p = new Play(null, fb, friends);
		p.TapUntil("text Msg: Touch to start");
		p.Run("tap 640 360");
		p.TapUntil("button Scan on");
		p.Run("click Scan");
		p.Run("click Catch");
		p.TapUntil("button Exit on");
		p.Run("click Exit");
		p.Run("click Team");
		p.TapUntil("onto the field.");
		p.Run("tap 640 700");
		p.Run("wait 0.5");
		p.Drag(p.At("boxunit 2"), p.Run("cell 9 5").Substring(11).Trim());
		p.TapUntil("button Exit on");
		p.Run("click Exit");
		p.TapUntil("input ");
		p.Run("type " + name);
		p.Run("click InputOk");
		return p;
	}
}
