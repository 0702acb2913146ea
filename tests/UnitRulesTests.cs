using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Unit rules on a small floor built in code: levels, path planning, traits.
/// </summary>
[Collection("engine")]
public class UnitRulesTests {
	GameFloor floor;
	List<Unit> invaders;

	[Fact]
	public void LevelFromExp() {
		int[] exp = { 0, 15, 16, 32, 2048, 524288, 1048575 };
		int[] level = { 1, 1, 2, 3, 9, 17, 17 };
		for (int i = 0; i < exp.Length; i++) {
			Assert.Equal(level[i], Unit.LevelFromExp(exp[i]));
		}
	}

	void Setup() {
		Engine.Reset();
		Random.InitState(3);
		invaders = new List<Unit>();
		var g = new GameObject("Global").AddComponent<Global>();
		g.audioSource = g.gameObject.AddComponent<AudioSource>();
		g.bgms = Enumerable.Repeat(new AudioClip("bgm"), 7).ToArray();
		g.playMode = Global.PlayMode.SimulDefence;
		var go = new GameObject("GameFloor");
		go.SetActive(false);
		floor = go.AddComponent<GameFloor>();
		floor.enabled = false;
		floor.titleTxt = new GameObject("Title").AddComponent<Text>();
		floor.subTitleTxt = new GameObject("Sub").AddComponent<Text>();
		floor.hitEffect = Asset("Hit");
		floor.iceEffect = Asset("Ice");
		floor.dazedEffect = Asset("Dazed");
		floor.disarmedEffect = Asset("Disarmed");
		floor.healEffect = Asset("Heal").gameObject.AddComponent<ParticleSystem>();
		go.SetActive(true);
		typeof(GameFloor).GetField("invaderList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(floor, invaders);
	}

	static Transform Asset(string name) {
		var go = new GameObject(name);
		Engine.MakeAsset(go);
		return go.transform;
	}

	Unit Make(int x, int y, bool defender, int con = 100, int str = 100) {
		var u = new GameObject("U" + x + "_" + y).AddComponent<Unit>();
		u.ani = u.gameObject.AddComponent<Animator>();
		u.unitName = "kind";
		u.con = con;
		u.str = str;
		u.speed = 4f;
		if (defender) {
			floor.AddDefender(u, new Point(x, y));
		} else {
			u.transform.SetParent(floor.transform);
			u.transform.localPosition = floor.PosFromCell(new Point(x, y));
			invaders.Add(u);
		}
		u.WarmUp();
		return u;
	}

	Point Cell(Unit u) => floor.CellFromPos(u.transform.localPosition);

	// Frames until the invader is done; the cells it stood on.
	List<Point> Run(Unit u, System.Action<List<Point>> each = null) {
		var cells = new List<Point>();
		for (int i = 0; i < 900 && u.enabled; i++) {
			Engine.Frame();
			Point c = Cell(u);
			if (cells.Count == 0 || !cells[cells.Count - 1].Equals(c)) {
				cells.Add(c);
				each?.Invoke(cells);
			}
		}
		return cells;
	}

	// A wall of shown-only defenders on column 6 with one gap.
	List<Unit> Wall(int gap) {
		Setup();
		var wall = new List<Unit>();
		for (int y = 0; y < 7; y++) {
			if (y != gap) {
				wall.Add(Make(6, y, true));
				wall[wall.Count - 1].enabled = false;
			}
		}
		return wall;
	}

	[Fact]
	public void PathGoesAroundDefendersAndReplansAfterAMove() {
		Wall(5);
		var cells = Run(Make(0, 3, false));
		Assert.Contains(new Point(6, 5), cells);
		Assert.Equal(new Point(13, 3), cells[cells.Count - 1]);
		Assert.Equal("Defeat", floor.titleTxt.text);
		// 13 steps right, 2 up and 2 down: a shortest path.
		Assert.Equal(18, cells.Count);

		var wall = Wall(5);
		bool moved = false;
		cells = Run(Make(0, 3, false), list => {
			// In column 2 the gap moves from row 5 to row 0.
			if (!moved && list[list.Count - 1].x == 2) {
				moved = true;
				floor.OnDefenderPosChangedTo(wall[0], new Point(6, 5));
				wall[0].transform.localPosition = floor.PosFromCell(new Point(6, 5));
			}
		});
		Assert.True(moved);
		Assert.DoesNotContain(new Point(6, 5), cells);
		Assert.Contains(new Point(6, 0), cells);
		Assert.Equal(new Point(13, 3), cells[cells.Count - 1]);
	}

	[Fact]
	public void BlockedInvaderFightsTheDefenderInTheWay() {
		foreach (Unit u in Wall(-1)) {
			u.con = 10;
			u.WarmUp();
		}
		// It breaks through the defender on its row, kills no other, and reaches the goal.
		var cells = Run(Make(0, 3, false, 1000, 50));
		Assert.Contains(new Point(6, 3), cells);
		Assert.Equal(new Point(13, 3), cells[cells.Count - 1]);
		Assert.Equal(6, floor.CountDefender());
	}

	static int HitsToKill(Unit attacker, Unit target) {
		int n = 0;
		while (target.enabled && n < 100) {
			target.OnAttacked(attacker, null);
			n++;
		}
		return n;
	}

	static bool HasChild(Unit u, string name) {
		return u.transform.Find(name + "(Clone)");
	}

	[Fact]
	public void Traits() {
		Setup();
		// Damage 10 against health 100: ten plain hits, each with the hit effect.
		var a = Make(7, 3, false);
		var d = Make(8, 3, true);
		Assert.Equal(10, HitsToKill(a, d));
		Assert.True(HasChild(d, "Hit"));
		a.critical = true;
		Assert.True(HitsToKill(a, Make(8, 4, true)) < 10);
		a.critical = false;
		a.vampiric = true;
		Make(8, 2, true).OnAttacked(a, null);
		Assert.True(HasChild(a, "Heal"));
		a.vampiric = false;

		// Mages do half damage to resistant units.
		var m = Make(5, 3, false);
		m.type = Unit.UnitType.Mage;
		m.intel = 100;
		var r = Make(9, 5, true);
		r.resistant = true;
		Assert.Equal(20, HitsToKill(m, r));

		// Blocking makes some hits not count.
		var b = Make(9, 1, true);
		b.block = true;
		bool blocked = false;
		for (int i = 0; i < 16; i++) {
			blocked |= !b.OnAttacked(m, null);
		}
		Assert.True(blocked);

		// Icy slows and shows ice; disarm and pushy act on some hits.
		a.trait = 512 | 1024 | 256;
		var t = Make(10, 3, true, 10000);
		a.transform.localPosition = floor.PosFromCell(new Point(9, 3));
		for (int i = 0; i < 20; i++) {
			t.OnAttacked(a, null);
		}
		Assert.True(HasChild(t, "Ice"));
		Assert.True(HasChild(t, "Disarmed"));
		Assert.True(HasChild(t, "Dazed"));
		// Pushed away from the attacker, along the row, and moved in the grid too.
		Assert.True(Cell(t).x > 10 && Cell(t).y == 3);
		Assert.Same(t, floor.UnitFromCell(Cell(t)));
		Assert.Null(floor.UnitFromCell(new Point(10, 3)));
	}

	[Fact]
	public void StealthIsSeenOnlyWithAwareness() {
		Setup();
		var def = Make(8, 3, true, 100, 1000);
		var inv = Make(7, 3, false, 10, 0);
		inv.speed = 0;
		inv.stealth = true;
		for (int i = 0; i < 180; i++) {
			// Unseen for three seconds, then the defender gains awareness.
			if (i == 90) {
				Assert.True(inv.enabled);
				def.trait = 2;
			}
			Engine.Frame();
		}
		Assert.False(inv.enabled);
	}
}
