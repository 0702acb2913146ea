/*
 * Builds each named scene's objects in code and wires them into the scene scripts: the fields
 * those scripts read, button callbacks bound to their public methods, and templates from one
 * shared Prefabs instance. Build dispatches on the scene name, while Camera, Canvas, Dialog,
 * Panel, Box and List build pieces that several scenes share. While the engine is building a scene
 * it holds back Awake until the builder returns, so fields assigned after AddComponent are already
 * set when the scripts wake. Objects still inactive when Build ends are only awoken once something
 * activates them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's objects when the scripts load it, as the scene files would hold them:
/// names the scripts look up, inspector fields, and buttons wired to the scripts' public methods.
/// Screen is 1280 x 720 pixels; UI positions are pixels from the bottom left.
/// </summary>
public class Scenes
{
	readonly string serverUrl;
	/// <summary>
	/// Stays null until the first Build and is then kept for the life of this object, so every
	/// scene shares the same templates.
	/// </summary>
	Prefabs p;

	public Scenes(string serverUrl)
	{
		// A url that already ends in "/" is kept as it is; any other url gets one appended.
		this.serverUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
	}

	public void Build(string name)
	{
		// Prefabs are assets: made once, inside the first build, and kept across loads.
		p ??= new Prefabs();
		// An unknown name only logs an error and builds nothing, which leaves the loaded scene
		// empty.
		switch (name) {
		case "Load": Load(); break;
		case "Load2": Load2(); break;
		case "Tutorial": Tutorial(); break;
		case "Main": Main(); break;
		case "Hunt": Hunt(); break;
		case "Squad": Squad(); break;
		case "MonBox": MonBoxScene(); break;
		case "Result": Result(); break;
		case "Game": Game(); break;
		case "Challenge": Challenge(); break;
		case "Lobby": Lobby(); break;
		case "Visit": Visit(); break;
		default: Debug.LogError("host: no scene named " + name); break;
		}
	}

	/// <summary>
	/// The MainCamera tag is what Camera.main looks for. At z -10 the camera sits before the world
	/// objects, which are at z 0 or, like the background Plane, at z 20.
	/// </summary>
	static void Camera()
	{
		GameObject cam = Make.Obj("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0f, 0f, -10f);
	}

	/// <summary>
	/// A screen-sized UI root at the origin, so its children's local positions are pixels.
	/// </summary>
	static Transform Canvas(string name)
	{
		return Make.Ui(name, null, 0f, 0f, 1280f, 720f).transform;
	}

	void Load()
	{
		Camera();

		GameObject go = Make.Obj("Global");
		Global g = go.AddComponent<Global>();
		g.serverUrl = serverUrl;
		g.audioSource = go.AddComponent<AudioSource>();
		g.dialog = Dialog(go.transform);
		GameObject net = Make.Ui("NetIndicator", go.transform, 1220f, 680f, 60f, 60f);
		g.netIndicator = net.AddComponent<NetIndicator>();
		g.netIndicator.ani = net.AddComponent<Animator>();
		net.SetActive(false);
		// Makes one clip per BGM member, named after that member, in the order
		// System.Enum.GetNames returns the names.
		string[] bgms = System.Enum.GetNames(typeof(BGM));
		g.bgms = new AudioClip[bgms.Length];
		for (int i = 0; i < bgms.Length; i++) {
			g.bgms[i] = new AudioClip(bgms[i]);
		}
		// This is the same asset array the Prefabs instance holds, indexed by unit kind, so
		// anything cloned from g.preUnits comes from those templates.
		g.preUnits = p.units;

		// The bar comes first: its Start reads the full width before Load.Start sets it to 0.
		PercentMask bar = Make.Ui("LoadBar", null, 640f, 200f, 800f, 40f).AddComponent<PercentMask>();
		Transform root = Canvas("Load");
		Load load = root.gameObject.AddComponent<Load>();
		load.loadMask = bar;
		load.maskTxt = Make.Text("MaskTxt", bar.transform, 0f, 0f);
		load.msgTxt = Make.Text("Msg", root, 640f, 300f);
	}

	/// <summary>
	/// The shared message dialog lives under Global and starts inactive. OK, InputOk and Retry
	/// share one spot below the text, with Cancel 150 pixels to the right. The input field forwards
	/// every change to OnInputValueChanged without passing the typed string.
	/// </summary>
	static Dialog Dialog(Transform parent)
	{
		GameObject go = Make.Ui("Dialog", parent, 640f, 360f, 1280f, 720f);
		Transform frame = Make.Ui("Frame", go.transform, 0f, 0f, 700f, 400f).transform;
		Dialog d = go.AddComponent<Dialog>();
		d.frame = frame;
		d.txt = Make.Text("DialogText", frame, 0f, 80f);
		d.inputField = Make.Ui("InputField", frame, 0f, 0f, 500f, 60f).AddComponent<InputField>();
		d.inputField.onValueChanged.AddListener(s => d.OnInputValueChanged());
		d.okBtn = Make.Button("OK", frame, 0f, -120f, d.Ok);
		d.inputOkBtn = Make.Button("InputOk", frame, 0f, -120f, d.InputOk);
		d.retryBtn = Make.Button("Retry", frame, 0f, -120f, d.Retry);
		d.cancelBtn = Make.Button("Cancel", frame, 150f, -120f, d.Cancel);
		go.SetActive(false);
		return d;
	}

	/// <summary>
	/// A dialog panel (inactive) with a frame and a "Close" button wired to DialogBase.Ok.
	/// </summary>
	static T Panel<T>(string name) where T : DialogBase
	{
		// The panel is full-screen and centred, so it covers the screen with the 600 x 400 frame
		// in the middle and Close 150 pixels below the frame's centre.
		GameObject go = Make.Ui(name, null, 640f, 360f, 1280f, 720f);
		T d = go.AddComponent<T>();
		d.frame = Make.Ui("Frame", go.transform, 0f, 0f, 600f, 400f).transform;
		d.okBtn = Make.Button("Close", d.frame, 0f, -150f, d.Ok);
		go.SetActive(false);
		return d;
	}

	/// <summary>
	/// Name, class, stats and traits run from the top of the frame downward. Box gives one of these
	/// to every MonBox except in Result mode.
	/// </summary>
	static UnitDialog UnitDlg()
	{
		UnitDialog d = Panel<UnitDialog>("UnitDialog");
		d.nameTxt = Make.Text("UnitName", d.frame, 0f, 140f);
		d.classTxt = Make.Text("UnitClass", d.frame, 0f, 90f);
		d.statTxt = Make.Text("UnitStats", d.frame, 0f, 20f);
		d.traitTxt = Make.Text("UnitTraits", d.frame, 0f, -60f);
		return d;
	}

	/// <summary>
	/// Builds no camera or canvas, only a root tagged Finish that holds an inactive Ruby child.
	/// </summary>
	void Load2()
	{
		GameObject finish = Make.Obj("Finish");
		finish.tag = "Finish";
		Make.Inactive(Make.Obj("Ruby", finish.transform));
	}

	static void Tutorial()
	{
		Camera();
		Make.Obj("Tutorial").AddComponent<Tutorial>();
	}

	Plane Background(Plane.Mode mode, float scrollSpeed)
	{
		Plane plane = Make.Obj("Plane").AddComponent<Plane>();
		// Far behind everything else, so a press on a box unit never picks a background one.
		plane.transform.position = new Vector3(0f, 0f, 20f);
		plane.mode = mode;
		plane.bgObjs = p.bgObjs;
		plane.bgSmallObjs = p.bgSmallObjs;
		plane.scrollSpeed = scrollSpeed;
		return plane;
	}

	void Main()
	{
		Camera();
		Background(Plane.Mode.Basic, -0.3f);

		Transform root = Canvas("Main");
		Main main = root.gameObject.AddComponent<Main>();
		// ScanSign goes on the Text's own object, so main.scanSign and the text share one
		// GameObject.
		Text sign = Make.Text("ScanSign", root, 760f, 470f);
		main.scanSign = sign.gameObject.AddComponent<ScanSign>();
		main.nameTxt = Make.Text("Name", root, 200f, 680f);
		main.fameTxt = Make.Text("Fame", root, 200f, 640f);
		main.tipTxt = Make.Text("Tip", root, 640f, 100f);
		Make.Button("Squad", root, 240f, 420f, main.SquadScene);
		Make.Button("Team", root, 240f, 340f, main.FormationScene);
		Make.Button("Challenge", root, 240f, 260f, main.ChallengeScene);
		Make.Button("MonBox", root, 240f, 180f, main.MonBoxScene);
		Make.Button("Scan", root, 640f, 420f, main.Scan);
		Make.Button("Lobby", root, 1040f, 420f, main.LobbyScene);
		Make.Button("Visit", root, 1040f, 340f, main.VisitScene);
		Make.Button("Settings", root, 1220f, 680f, main.Settings);

		SettingsDialog settings = Panel<SettingsDialog>("SettingsDialog");
		// Each label is a Text at (0, 0) under its button, so it is centred on the button. Both
		// buttons call methods on Main, not on the dialog.
		settings.renameTxt = Make.Text("RenameLabel", Make.Button("Rename", settings.frame, 0f, 60f, main.Rename).transform, 0f, 0f);
		settings.creditTxt = Make.Text("CreditLabel", Make.Button("Credit", settings.frame, 0f, -40f, main.Credit).transform, 0f, 0f);
		main.settingsDlg = settings;
		CreditDialog credit = Panel<CreditDialog>("CreditDialog");
		credit.txt = Make.Text("CreditText", credit.frame, 0f, 40f);
		main.creditDlg = credit;
	}

	void Hunt()
	{
		Camera();
		// A world object at the origin: the board and the wild unit are placed in its local space.
		GameObject go = Make.Obj("Hunt");
		Hunt hunt = go.AddComponent<Hunt>();
		hunt.bgObjs = p.bgObjs;
		hunt.bgSmallObjs = p.bgSmallObjs;
		hunt.chanceTxt = Make.Text("Chance", go.transform, 640f, 560f);
		hunt.msgTxt = Make.Text("Msg", go.transform, 640f, 620f);
		hunt.ranEffect = Make.Inactive(Make.Obj("RanEffect", go.transform));
		hunt.successEffect = Make.Inactive(Make.Obj("SuccessEffect", go.transform));
		GameObject orb = Make.Obj("Orb", go.transform);
		// The 0.5 radius collider gives presses something to hit on the orb, and Hunt keeps the
		// orb's GetTouch as adOrb.
		orb.AddComponent<CircleCollider2D>().radius = 0.5f;
		hunt.adOrb = orb.AddComponent<GetTouch>();
		Make.Button("Catch", go.transform, 440f, 80f, hunt.Catch);
		Make.Button("Ignore", go.transform, 840f, 80f, hunt.Ignore);
		Make.Button("Exit", go.transform, 60f, 40f, hunt.Exit);
	}

	/// <summary>
	/// A unit grid. It scrolls by moving itself, so its buttons and texts live on a separate canvas.
	/// </summary>
	MonBox Box(string name, Transform parent, MonBox.Mode mode, MonBox.ColType colType, int cols, float marginLeft)
	{
		// Every MonBox gets the box entry and selection templates. The scene chooses the mode, the
		// column layout, the number of columns and the left margin in world units.
		MonBox box = Make.Obj(name, parent).AddComponent<MonBox>();
		box.mode = mode;
		box.colType = colType;
		box.cols = cols;
		box.marginLeft = marginLeft;
		box.preBoxUnit = p.boxUnit;
		box.preSelection = p.selection;
		if (mode != MonBox.Mode.Result) {
			box.unitDlg = UnitDlg();
		}
		return box;
	}

	void Squad()
	{
		Camera();
		SquadBox squad = Make.Obj("SquadBox").AddComponent<SquadBox>();
		squad.colType = SquadBox.ColType.Specified;
		squad.cols = 4;
		squad.marginLeft = 0f;
		squad.preBoxUnit = p.boxUnit;
		squad.preSelection = p.selection;
		// The right half: the screen is 17.8 world units wide.
		MonBox box = Box("MonBox", null, MonBox.Mode.Component, MonBox.ColType.Specified, 4, 8.9f);

		Transform ui = Canvas("Canvas");
		squad.backBtn = Make.Button("Exit", ui, 60f, 40f, squad.Exit);
		// Both grids use the one Exit button, which calls squad.Exit.
		box.backBtn = squad.backBtn;
		squad.switchBtn = Make.Button("Switch", ui, 180f, 40f, squad.Switch);
		// The counts sit at x 320 and 960, the middles of the left and right halves of the 1280
		// pixel screen, so each is above its own grid.
		squad.countTxt = Make.Text("Count", ui, 320f, 690f);
		box.countTxt = Make.Text("BoxCount", ui, 960f, 690f);
	}

	void MonBoxScene()
	{
		Camera();
		Background(Plane.Mode.MonBox, -0.3f);
		MonBox box = Box("MonBox", null, MonBox.Mode.Roster, MonBox.ColType.Fill, 2, 0f);

		Transform ui = Canvas("Canvas");
		// Roster mode is the only one with Info, Rename and Release along the bottom right, all
		// calling MonBox methods.
		box.backBtn = Make.Button("Exit", ui, 60f, 40f, box.Exit);
		box.unitBtns = new[] {
			Make.Button("Info", ui, 880f, 40f, box.ShowUnitDlg),
			Make.Button("Rename", ui, 1040f, 40f, box.Rename),
			Make.Button("Release", ui, 1200f, 40f, box.ReleaseUnit),
		};
		box.countTxt = Make.Text("Count", ui, 1180f, 690f);
	}

	void Result()
	{
		Camera();
		MonBox box = Box("MonBox", null, MonBox.Mode.Result, MonBox.ColType.Fill, 2, 0f);
		box.backBtn = Make.Button("Exit", Canvas("Canvas"), 60f, 40f, box.Exit);
	}

	void Game()
	{
		Camera();
		GameObject go = Make.Obj("GameFloor");
		GameFloor floor = go.AddComponent<GameFloor>();
		// The board is 14 by 7 cells, and its grid overlay starts hidden.
		floor.cellCols = 14;
		floor.cellRows = 7;
		floor.bg = Make.Obj("Bg", go.transform).transform;
		floor.bg.gameObject.AddComponent<SpriteRenderer>();
		floor.grid = Make.Inactive(Make.Obj("Grid", go.transform)).transform;
		floor.bgObjs = p.bgObjs;
		floor.bgSmallObjs = p.bgSmallObjs;
		floor.destSigns = new[] { p.destSign };
		floor.hitEffect = p.hitEffect;
		floor.iceEffect = p.iceEffect;
		floor.dazedEffect = p.dazedEffect;
		floor.disarmedEffect = p.disarmedEffect;
		floor.healEffect = p.healEffect;
		Transform hud = Canvas("Hud");
		floor.titleTxt = Make.Text("Title", hud, 640f, 560f, "Fight!");
		floor.subTitleTxt = Make.Text("SubTitle", hud, 640f, 500f);
		// FloorScroll sits on the GameFloor object and later receives the editor's MonBox.
		FloorScroll scroll = go.AddComponent<FloorScroll>();

		// The formation editor, shown by GameFloor in edit modes; its box sits at the left edge.
		GameObject ed = Make.Obj("StageEditor");
		// This box is a child of the StageEditor object, so deactivating ed below also hides the
		// box.
		MonBox box = Box("MonBox", ed.transform, MonBox.Mode.Component, MonBox.ColType.Specified, 2, 0f);
		StageEditor editor = ed.AddComponent<StageEditor>();
		editor.preSelection = p.selection;
		editor.trashBtn = Make.Button("Trash", ed.transform, 60f, 40f, editor.Trash);
		Make.Button("Exit", ed.transform, 1220f, 40f, editor.Exit);
		editor.msgTxt = Make.Text("Msg", ed.transform, 640f, 680f);
		editor.countTxt = Make.Text("Count", ed.transform, 1180f, 680f);
		// ed is inactive when Build returns, so neither the editor nor its box is awoken until
		// GameFloor activates it. The references on floor and scroll are already set.
		ed.SetActive(false);
		floor.stageEditor = editor;
		scroll.monBox = box;
	}

	static void Challenge()
	{
		Camera();
		Transform root = Canvas("Challenge");
		Challenge ch = root.gameObject.AddComponent<Challenge>();
		ch.stages = Prefabs.Stages();
		// A world-space canvas wider than the screen, one canvas pixel per screen pixel; CanvasScroll
		// pins its left edge to the screen's and drags it sideways.
		GameObject stages = Make.Ui("Stages", null, 0f, 0f, 2600f, 300f);
		stages.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		// 10 / 720 is the world size of one screen pixel, since the camera shows 10 units over 720
		// pixels. The 2600 pixel canvas therefore spans about 36 world units, about twice the 17.8
		// unit screen.
		stages.transform.localScale = Vector3.one * (10f / 720f);
		stages.AddComponent<GraphicRaycaster>();
		stages.AddComponent<CanvasScroll>();
		for (int i = 1; i <= ch.stages.Length; i++) {
			// n copies i because all closures made in a for loop share that one variable. Without
			// the copy, every button would call StartStage(7) when there are six stages.
			int n = i;
			// Buttons are spaced 420 pixels apart starting at x 250: stage 1 sits at 250 and stage
			// 6 at 2350. Each is 200 pixels square, so the last one ends at 2450, inside the
			// canvas.
			Button b = Make.Button(n.ToString(), stages.transform, 250f + (n - 1) * 420f, 0f, () => ch.StartStage(n));
			((RectTransform)b.transform).sizeDelta = new Vector2(200f, 200f);
		}
		ch.btnsRoot = stages;
		ch.editToggle = Make.Ui("Edit", root, 1180f, 40f).AddComponent<Toggle>();
		Make.Button("Exit", root, 60f, 40f, ch.Exit);
	}

	/// <summary>
	/// A list that stacks its rows from the top, as a layout group in the scene would.
	/// </summary>
	static Transform List(string name, Transform parent, float x, float w)
	{
		GameObject list = Make.Ui(name, parent, x, 380f, w, 480f);
		list.AddComponent<VerticalLayoutGroup>();
		return list.transform;
	}

	static void Lobby()
	{
		Camera();
		// Row buttons call their row; Instantiate rebinds such listeners to the clone's row.
		Transform root = Canvas("Lobby");
		Lobby lobby = root.gameObject.AddComponent<Lobby>();
		lobby.nameTxt = Make.Text("Name", root, 200f, 680f);
		lobby.fameTxt = Make.Text("Fame", root, 200f, 640f);
		lobby.msgTxt = Make.Text("Msg", root, 640f, 360f);

		// Each list holds one template row. Its position is left at (0, 0) because the list's
		// VerticalLayoutGroup places it.
		GameObject row = Make.Ui("LobbyItem", List("LobbyList", root, 320f, 600f), 0f, 0f, 600f, 60f);
		LobbyItem item = row.AddComponent<LobbyItem>();
		item.nameTxt = Make.Text("OppName", row.transform, -150f, 0f);
		item.fameTxt = Make.Text("OppFame", row.transform, 60f, 0f);
		item.fightBtn = Make.Button("Fight", row.transform, 220f, 0f, item.Fight);
		lobby.lobbyItem = item;

		row = Make.Ui("HistItem", List("HistList", root, 960f, 600f), 0f, 0f, 600f, 60f);
		HistItem hist = row.AddComponent<HistItem>();
		hist.nameTxt = Make.Text("HistName", row.transform, -180f, 0f);
		hist.fameTxt = Make.Text("HistFame", row.transform, -40f, 0f);
		hist.resultTxt = Make.Text("HistResult", row.transform, 60f, 0f);
		hist.fightBtn = Make.Button("HistFight", row.transform, 160f, 0f, hist.Fight);
		hist.simulBtn = Make.Button("Rehearse", row.transform, 250f, 0f, hist.Simul);
		lobby.histItem = hist;

		Make.Button("Exit", root, 60f, 40f, lobby.Exit);
	}

	static void Visit()
	{
		Camera();
		Transform root = Canvas("Visit");
		Visit visit = root.gameObject.AddComponent<Visit>();
		// The friend row is FriendList's only child. Visit treats that parent as the list content.
		GameObject row = Make.Ui("FbItem", List("FriendList", root, 640f, 800f), 0f, 0f, 800f, 60f);
		FbItem item = row.AddComponent<FbItem>();
		item.icon = Make.Ui("Icon", row.transform, -360f, 0f, 50f, 50f).AddComponent<RawImage>();
		item.nameTxt = Make.Text("FriendName", row.transform, -200f, 0f);
		item.fameTxt = Make.Text("FriendFame", row.transform, 0f, 0f);
		item.fightBtn = Make.Button("FbFight", row.transform, 200f, 0f, item.Fight);
		item.visitBtn = Make.Button("FbVisit", row.transform, 340f, 0f, item.Visit);
		visit.fbItem = item;
		Make.Button("Exit", root, 60f, 40f, visit.Exit);
	}
}
