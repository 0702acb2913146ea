/*
 * Creates the shared templates that scenes clone: three projectiles, blank effect and marker
 * sprites, a heal particle, the box entry, scenery sprites and one Unit for each row of the kinds
 * table. Each template goes through Engine.MakeAsset, which takes it out of every scene, so it
 * gets no messages and survives single-mode scene loads. Stages does not use the instance. It
 * turns a fixed table of kind indexes into challenge stage data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The assets a Unity project would keep as prefab files: unit kinds, projectiles, effects, the box
/// entry, the selection marker and blank scenery. Built once per host, inside the first scene build.
/// </summary>
public class Prefabs
{
	/// <summary>
	/// One unit kind. Stats and growth are x10 as Unit reads them; flags name the kind's abilities.
	/// </summary>
	record Kind(string name, Unit.UnitType type, int str, int strInc, int dex, int dexInc, int intel, int intInc,
		int con, int conInc, float speed, float interval, string flags = "");

	const Unit.UnitType W = Unit.UnitType.Warrior, R = Unit.UnitType.Ranger, M = Unit.UnitType.Mage;

	// Index = unit kind. Plane shows 2 and 15; the tutorial uses 0, 1 (the invader) and 2.
	static readonly Kind[] kinds = {
		new("Slime", W, 80, 8, 60, 6, 40, 4, 110, 14, 1.0f, 1.2f),
		new("Goblin", W, 100, 10, 80, 9, 40, 4, 100, 12, 1.2f, 1.0f),
		new("Archer", R, 70, 8, 110, 13, 50, 5, 80, 9, 1.0f, 1.4f, "critical"),
		new("Wisp", M, 50, 5, 70, 8, 110, 14, 70, 8, 0.9f, 1.6f, "resistant"),
		new("Knight", W, 110, 12, 60, 7, 40, 4, 120, 14, 0.8f, 1.2f, "block"),
		new("Rogue", W, 90, 10, 110, 13, 50, 5, 80, 9, 1.4f, 0.8f, "stealth critical"),
		new("Hunter", R, 80, 9, 100, 12, 50, 5, 90, 10, 1.0f, 1.5f, "arc"),
		new("Frost", M, 50, 5, 70, 8, 120, 15, 70, 8, 0.9f, 1.7f, "resistant"),
		new("Bat", W, 80, 8, 100, 12, 50, 5, 80, 9, 1.5f, 0.9f, "vampiric"),
		new("Golem", W, 120, 14, 50, 5, 40, 4, 120, 15, 0.6f, 1.5f, "block resistant spawn"),
		new("Sniper", R, 70, 8, 120, 15, 50, 5, 70, 8, 0.9f, 1.8f, "critical"),
		new("Shaman", M, 60, 6, 70, 8, 110, 13, 90, 10, 0.9f, 1.6f),
		new("Ninja", W, 90, 10, 120, 14, 50, 5, 80, 8, 1.4f, 0.8f, "stealth"),
		new("Catapult", R, 110, 12, 80, 9, 40, 4, 100, 12, 0.6f, 2.0f, "arc"),
		new("Vampire", M, 80, 9, 80, 9, 100, 12, 90, 10, 1.0f, 1.5f, "vampiric"),
		new("Dragon", W, 120, 15, 90, 10, 90, 10, 120, 15, 1.1f, 1.3f, "critical resistant spawn"),
	};

	/// <summary>
	/// units[k] is the template for unit kind k, because the constructor fills it in the same order
	/// as kinds. Stages and the tutorial rely on these positions, so rows of kinds must not be
	/// reordered.
	/// </summary>
	public readonly Unit[] units;
	public readonly Projectile arrow, rock, energy;
	public readonly Transform slash, hitEffect, iceEffect, dazedEffect, disarmedEffect, selection;
	public readonly SpriteRenderer destSign;
	public readonly ParticleSystem healEffect;
	public readonly BoxUnit boxUnit;
	public readonly SpriteRenderer[] bgObjs, bgSmallObjs;

	public Prefabs()
	{
		arrow = MakeProjectile<Projectile>("Arrow", 6f);
		rock = MakeProjectile<ArcProjectile>("Rock", 4f);
		energy = MakeProjectile<EnergyProjectile>("Energy", 5f);
		// Only the energy shot gets an Animator. After a trigger is set on it, the engine ends the
		// state 0.3 seconds later and calls ProjectileSm.OnStateExit.
		Animator ani = energy.gameObject.AddComponent<Animator>();
		ani.behaviours.Add(ScriptableObject.CreateInstance<ProjectileSm>());
		ani.stateLength = 0.3f;

		slash = Sprite("Slash").transform;
		hitEffect = Sprite("HitEffect").transform;
		iceEffect = Sprite("IceEffect").transform;
		dazedEffect = Sprite("DazedEffect").transform;
		disarmedEffect = Sprite("DisarmedEffect").transform;
		selection = Sprite("Selection").transform;
		destSign = Sprite("DestSign");

		GameObject heal = new GameObject("HealEffect");
		healEffect = heal.AddComponent<ParticleSystem>();
		healEffect.duration = 1f;
		Engine.MakeAsset(heal);

		bgObjs = new[] { Sprite("Tree"), Sprite("Rock"), Sprite("Bush") };
		bgSmallObjs = new[] { Sprite("Grass"), Sprite("Flower"), Sprite("Pebble") };

		// The name Text is a child of the box before MakeAsset runs, so the text is marked as an
		// asset along with it, and each clone of the box gets its own label.
		GameObject box = new GameObject("BoxUnit");
		Text name = Make.Text("Name", box.transform, 0f, -0.7f);
		boxUnit = box.AddComponent<BoxUnit>();
		boxUnit.nameText = name;
		Engine.MakeAsset(box);

		// Units are built last because MakeUnit uses slash, arrow, rock and energy, which would
		// still be null if units were built earlier. The loop index becomes each unit's unitId.
		units = new Unit[kinds.Length];
		for (int i = 0; i < kinds.Length; i++) {
			units[i] = MakeUnit(i, kinds[i]);
		}
	}

	/// <summary>
	/// Every unit gets a sprite, an animator, a 0.8 square collider and a shadow 0.35 below. Only
	/// Warrior kinds get an Attack child 0.4 ahead; for Ranger and Mage kinds attackEffect stays
	/// null.
	/// </summary>
	Unit MakeUnit(int unitId, Kind k)
	{
		GameObject go = new GameObject("Unit" + unitId);
		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		Animator ani = go.AddComponent<Animator>();
		go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
		SpriteRenderer shadow = Make.Obj("Shadow", go.transform, 0f, -0.35f).AddComponent<SpriteRenderer>();

		AttackEffect effect = null;
		if (k.type == W) {
			GameObject attack = Make.Obj("Attack", go.transform, 0.4f, 0f);
			// Flags are matched with Contains, so one string can carry several: Golem's "block
			// resistant spawn" gives a SpawnEffect here, and block and resistant below. The spawn
			// test sits inside the Warrior branch, so the flag does nothing on other types.
			if (k.flags.Contains("spawn")) {
				SpawnEffect spawn = attack.AddComponent<SpawnEffect>();
				spawn.preEffect = slash;
				effect = spawn;
			} else {
				attack.AddComponent<ParticleSystem>();
				effect = attack.AddComponent<ParticleEffect>();
			}
		}

		Unit u = go.AddComponent<Unit>();
		u.unitId = unitId;
		u.unitName = k.name;
		u.type = k.type;
		u.str = k.str;
		u.strInc = k.strInc;
		u.dex = k.dex;
		u.dexInc = k.dexInc;
		u.intel = k.intel;
		u.intInc = k.intInc;
		u.con = k.con;
		u.conInc = k.conInc;
		u.stealth = k.flags.Contains("stealth");
		u.critical = k.flags.Contains("critical");
		u.block = k.flags.Contains("block");
		u.resistant = k.flags.Contains("resistant");
		u.vampiric = k.flags.Contains("vampiric");
		u.speed = k.speed;
		u.attackInterval = k.interval;
		// Range depends on type: Warrior 1, Ranger 3, Mage 2.5. Mages always shoot energy. Rangers
		// shoot rock when they have the arc flag (Hunter, Catapult) and arrow otherwise. Warriors
		// get no projectile.
		u.range = k.type == W ? 1f : k.type == R ? 3f : 2.5f;
		u.preProjectile = k.type == M ? energy : k.type == R ? (k.flags.Contains("arc") ? rock : arrow) : null;
		u.attackEffect = effect;
		u.shadow = shadow;
		u.ani = ani;
		u.sr = sr;
		// Every field is set before the unit becomes an asset. After that the engine skips it, so
		// Start and Update never run on the template itself.
		Engine.MakeAsset(go);
		return u;
	}

	static T MakeProjectile<T>(string name, float speed) where T : Projectile
	{
		GameObject go = new GameObject(name);
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<CircleCollider2D>().radius = 0.1f;
		T p = go.AddComponent<T>();
		p.speed = speed;
		Engine.MakeAsset(go);
		return p;
	}

	/// <summary>
	/// A blank sprite asset: scenery, markers and simple effects.
	/// </summary>
	static SpriteRenderer Sprite(string name)
	{
		GameObject go = new GameObject(name);
		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		Engine.MakeAsset(go);
		return sr;
	}

	/// <summary>
	/// Challenge stages: odd ones defend against invaders, even ones attack placed defenders; both
	/// grow with the stage number.
	/// </summary>
	public static StageData[] Stages()
	{
		// Row s describes stage s + 1. Each entry is an index into kinds, and its position in the
		// row gives that unit the id i + 1.
		int[][] kindsOf = {
			new[] { 0 },
			new[] { 2, 0 },
			new[] { 1, 4, 0, 5 },
			new[] { 4, 2, 3, 9 },
			new[] { 4, 9, 5, 8, 12, 15 },
			new[] { 9, 10, 7, 4, 13, 15 },
		};
		StageData[] stages = new StageData[kindsOf.Length];
		for (int s = 0; s < stages.Length; s++) {
			StageData data = ScriptableObject.CreateInstance<StageData>();
			List<UnitDesc> invaders = new List<UnitDesc>();
			List<UnitPt> defenders = new List<UnitPt>();
			int[] ks = kindsOf[s];
			for (int i = 0; i < ks.Length; i++) {
				UnitDesc d = new UnitDesc();
				d.id = i + 1;
				d.unitId = ks[i];
				// Experience rises by 40 per stage: units get 0 in stage 1 and 200 in stage 6.
				d.exp = s * 40;
				// Even s (stages 1, 3, 5) fills invaders and odd s fills placed defenders. The row
				// is (sign * (1 + i / 2)) % 4, worked left to right: i = 0 gives column 1 row 1, i
				// = 1 column 1 row -1, i = 2 column 3 row 2, i = 3 column 3 row -2, i = 4 column 5
				// row 3, i = 5 column 5 row -3.
				if (s % 2 == 0) {
					invaders.Add(d);
				} else {
					// Columns 1, 3, 5 ... from the goal, rows alternating around the middle.
					defenders.Add(new UnitPt(d, 1 + 2 * (i / 2), (i % 2 == 0 ? 1 : -1) * (1 + i / 2) % 4));
				}
			}
			data.invaders = invaders.ToArray();
			data.defenders = defenders.ToArray();
			stages[s] = data;
		}
		return stages;
	}
}
