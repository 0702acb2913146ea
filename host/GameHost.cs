using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the game without Unity: builds scenes on demand, runs the frame loop, turns commands into
/// mouse input and prints what the screen shows. The program and the tests drive this class.
/// </summary>
public class GameHost
{
	const int fps = 30;
	// Frames run after a command once nothing is in flight, so follow-up work shows.
	const int settleFrames = 3;
	// Guard against something staying busy for ever: 5 minutes of game time.
	const int maxFrames = 300 * fps;

	readonly StringBuilder output = new StringBuilder();
	readonly Scenes scenes;

	public bool Quit { get; private set; }

	/// <param name="fb">"ID:NAME" of the signed-in Facebook user, or null when not signed in.</param>
	/// <param name="friends">"ID:NAME,ID:NAME,..." friends of that user.</param>
	public GameHost(string dataDir, string serverUrl, int seed = 1, string fb = null, string friends = null)
	{
		Engine.Reset();
		Engine.log = line => output.AppendLine(line);
		Application.persistentDataPath = dataDir;
		UnityEngine.Random.InitState(seed);
		// Always set, so a host made after another starts with no user when fb is null.
		FB.SetUser(fb, friends);
		scenes = new Scenes(serverUrl);
		Engine.sceneBuilder = scenes.Build;
	}

	/// <summary>
	/// Loads the first scene and runs until it is idle; returns what was printed.
	/// </summary>
	public string Start()
	{
		SceneManager.LoadScene("Load");
		Settle();
		return Flush();
	}

	/// <summary>
	/// Runs one command line and returns everything printed while it ran.
	/// </summary>
	public string Run(string command)
	{
		string[] a = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string rest = a.Length > 1 ? a[1] : string.Empty;
		float[] n = Numbers(rest);
		try {
			switch (a.Length > 0 ? a[0] : string.Empty) {
			case "": break;
			case "screen": Screen(); break;
			case "cell" when n.Length == 2: Cell((int)n[0], (int)n[1]); break;
			case "click": Click(rest.Trim()); break;
			case "tap" when n.Length == 2: Tap(n[0], n[1]); break;
			case "drag" when n.Length == 4: Drag(n[0], n[1], n[2], n[3]); break;
			case "hold" when n.Length == 3: Hold(n[0], n[1], n[2]); break;
			case "type": Type(rest); break;
			case "wait" when n.Length == 1: Wait(n[0]); break;
			case "pause": Engine.ApplicationPause(true); break;
			case "resume": Engine.ApplicationPause(false); Settle(); break;
			case "quit": Quit = true; break;
			default: Print("error: unknown command: " + command); break;
			}
		} catch (Exception e) {
			Print("error: " + e.GetType().Name + ": " + e.Message);
		}
		return Flush();
	}

	static float[] Numbers(string s)
	{
		List<float> list = new List<float>();
		foreach (string part in s.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
			if (!float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) {
				return new float[0];
			}
			list.Add(f);
		}
		return list.ToArray();
	}

	void Print(string line)
	{
		output.AppendLine(line);
	}

	string Flush()
	{
		string s = output.ToString();
		output.Clear();
		return s;
	}

	/// <summary>
	/// Runs frames while something is in flight, then a few more so its results show.
	/// </summary>
	void Settle()
	{
		int quiet = 0;
		for (int i = 0; quiet < settleFrames; i++) {
			if (i >= maxFrames) {
				Print("error: still busy after " + maxFrames / fps + " s");
				return;
			}
			Engine.Frame();
			quiet = Engine.Busy ? 0 : quiet + 1;
		}
	}

	void Frames(int count, Vector3 mouse, bool pressed)
	{
		for (int i = 0; i < count; i++) {
			Input.SetMouse(mouse, pressed);
			Engine.Frame();
		}
	}

	void Tap(float x, float y)
	{
		Vector3 p = new Vector3(x, y, 0f);
		Frames(1, p, true);
		Frames(1, p, false);
		Settle();
	}

	void Drag(float x1, float y1, float x2, float y2)
	{
		Vector3 from = new Vector3(x1, y1, 0f), to = new Vector3(x2, y2, 0f);
		Frames(1, from, true);
		const int steps = 10;
		for (int i = 1; i <= steps; i++) {
			Frames(1, Vector3.Lerp(from, to, i / (float)steps), true);
		}
		Frames(1, to, false);
		Settle();
	}

	void Hold(float x, float y, float seconds)
	{
		Vector3 p = new Vector3(x, y, 0f);
		Frames(Math.Max(1, (int)Math.Round(seconds * fps)), p, true);
		Frames(1, p, false);
		Settle();
	}

	void Wait(float seconds)
	{
		for (int i = (int)Math.Round(seconds * fps); i > 0; i--) {
			Engine.Frame();
		}
		Settle();
	}

	void Type(string text)
	{
		InputField field = Live<InputField>().LastOrDefault();
		if (field == null) {
			Print("error: no active input field");
			return;
		}
		field.text = text;
		field.onValueChanged.Invoke(text);
		Settle();
	}

	void Click(string name)
	{
		// The most recently created one wins when several are shown.
		Button b = Live<Button>().LastOrDefault(x => x.gameObject.name == name && x.interactable);
		if (b == null) {
			Print("error: no active button " + name);
			return;
		}
		b.onClick.Invoke();
		Settle();
	}

	void Cell(int x, int y)
	{
		GameFloor floor = Live<GameFloor>().FirstOrDefault();
		if (floor == null) {
			Print("error: no GameFloor");
			return;
		}
		Vector3 p = ScreenPoint(floor.transform.TransformPoint(floor.PosFromCell(new Point(x, y))));
		Print(string.Format("cell {0} {1} at {2} {3}", x, y, p.x, p.y));
	}

	static Vector3 ScreenPoint(Vector3 world)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		return new Vector3(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), 0f);
	}

	/// <summary>
	/// Prints the loaded scenes, then the shown texts, buttons, input fields, units and the ad orb.
	/// </summary>
	void Screen()
	{
		Print("scenes: " + string.Join(" ", Engine.loadedScenes));
		foreach (Text t in Live<Text>()) {
			if (t.enabled && !string.IsNullOrEmpty(t.text)) {
				Print(string.Format("text {0}: {1}", t.gameObject.name, t.text.Replace("\n", "\\n")));
			}
		}
		foreach (Button b in Live<Button>()) {
			Vector2 c = ((RectTransform)b.transform).ScreenRect().center;
			Print(string.Format("button {0} {1} at {2} {3}", b.gameObject.name, b.interactable ? "on" : "off",
				Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y)));
		}
		foreach (InputField f in Live<InputField>()) {
			Print(string.Format("input {0}: {1}", f.gameObject.name, f.text));
		}
		foreach (BoxUnit bu in Live<BoxUnit>()) {
			Unit u = bu.GetComponentInChildren<Unit>();
			Vector3 p = ScreenPoint(bu.transform.position);
			Print(string.Format("boxunit {0} {1} at {2} {3}", bu.gameObject.name, u != null ? u.unitName : "?", p.x, p.y));
		}
		foreach (GetTouch orb in Live<GetTouch>()) {
			Vector3 p = ScreenPoint(orb.transform.position);
			Print(string.Format("orb at {0} {1}", p.x, p.y));
		}
		foreach (Unit u in Live<Unit>()) {
			// Units inside a box entry are listed with the entry above; off-screen ones are left out.
			Vector3 p = ScreenPoint(u.transform.position);
			if (u.GetComponentInParent<BoxUnit>() == null && p.x >= 0 && p.x <= 1280 && p.y >= 0 && p.y <= 720) {
				Print(string.Format("unit {0} {1} at {2} {3}", u.id, u.unitName, p.x, p.y));
			}
		}
	}

	/// <summary>
	/// Components of type T on active objects of the loaded scenes, in creation order.
	/// </summary>
	static List<T> Live<T>() where T : Component
	{
		List<T> list = new List<T>();
		foreach (GameObject go in Engine.Objects.ToList()) {
			if (go.activeInHierarchy) {
				list.AddRange(go.GetComponents<T>());
			}
		}
		return list;
	}
}
