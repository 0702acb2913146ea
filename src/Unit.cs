using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A creature. On the battle floor it fights: defenders hold their cell and attack invaders in
/// reach, invaders walk from column 0 to the goal cell and attack defenders in reach. In the
/// editor, the boxes and the backgrounds it is disabled and only shown.
/// </summary>
public class Unit : MonoBehaviour
{
	public enum UnitType
	{
		Warrior,
		Ranger,
		Mage
	};

	/// <summary>
	/// What a hit needs from its attacker, taken when the attack starts so that a projectile can
	/// still hit after its attacker died.
	/// </summary>
	[System.Serializable]
	public class AttackAttributes
	{
		public int damage;
		public bool magic;
		public long trait;
		public bool critical;
		public bool vampiric;
		// Where the attacker stood, in floor space; a push goes away from it.
		public Vector3 from;
	}

	// Trait bits of UnitDesc.trait.
	public const long traitAggressive = 1L;
	public const long traitAwareness = 2L;
	public const long traitPushy = 256L;
	public const long traitIcy = 512L;
	public const long traitDisarm = 1024L;

	const float reachSlack = 0.3f;      // a Warrior with range 1 reaches the four neighbour cells
	const float critChance = 0.25f;
	const float blockChance = 0.25f;
	const float procChance = 0.3f;      // chance of a push or a disarm on a hit
	const float slowTime = 2f;
	const float disarmTime = 2f;
	const float effectTime = 0.5f;
	const float dieDelay = 1f;

	public long id;
	public int unitId;
	public string unitName;
	public int level = 1;
	public UnitType type;
	public long trait;
	// Stats are kept times ten, with their growth per level.
	public int str, strInc, dex, dexInc, intel, intInc, con, conInc;
	public bool stealth, critical, block, resistant, vampiric;
	public float speed = 1f;            // cells per second
	public float range = 1f;            // attack reach in cells
	public float attackInterval = 1f;
	public Projectile preProjectile;
	public AttackEffect attackEffect;
	public SpriteRenderer shadow;
	public Animator ani;
	public SpriteRenderer sr;
	[HideInInspector] public bool defender;

	string kindName;
	int health;
	int maxHealth;
	bool dead;
	float attackTimer;
	float slowTimer;
	float disarmTimer;

	// Invaders only: the cell stood on (or being left), the step under way and the planned path.
	Point cell;
	Point next;
	bool stepping;
	List<Point> path;
	Unit blocker;

	public static int LevelFromExp(int exp)
	{
		// Level 2 at 16 experience, and every level after needs twice as much: 2048 gives 9,
		// 524288 gives 17.
		int level = 1;
		for (int need = 16; need > 0 && need <= exp; need <<= 1) {
			++level;
		}
		return level;
	}

	public void FromDesc(UnitDesc d)
	{
		if (kindName == null) {
			kindName = unitName;
		}
		id = d.id;
		unitId = d.unitId;
		trait = d.trait;
		unitName = string.IsNullOrEmpty(d.name) ? kindName : d.name;
		level = LevelFromExp(d.exp);
	}

	/// <summary>
	/// Readies the unit for a fight; con (possibly raised by the caller) sets the health.
	/// </summary>
	public void WarmUp()
	{
		maxHealth = Mathf.Max(1, Stat(con, conInc) * 10);
		health = maxHealth;
		dead = false;
		attackTimer = Interval() * 0.5f;
		slowTimer = 0;
		disarmTimer = 0;
		path = null;
		blocker = null;
		stepping = false;
		ResetFacing();
	}

	void Start()
	{
		cell = GameFloor.instance.CellFromPos(transform.localPosition);
	}

	void Update()
	{
		if (dead) {
			return;
		}
		float dt = Time.deltaTime;
		slowTimer -= dt;
		disarmTimer -= dt;
		if (slowTimer > 0) {
			// A slowed unit walks and readies its attacks at half speed.
			dt *= 0.5f;
		}
		if (!defender) {
			Walk(dt);
			// Reaching the goal ends the fight and disables every invader.
			if (!enabled) {
				return;
			}
		}
		attackTimer -= dt;
		if (attackTimer <= 0 && disarmTimer <= 0) {
			Unit target = FindTarget();
			if (target != null) {
				Attack(target);
				attackTimer = Interval();
			}
		}
	}

	/// <summary>
	/// Stat at the unit's level, as UnitDialog shows it.
	/// </summary>
	int Stat(int value, int inc)
	{
		return (value + (level - 1) * inc) / 10;
	}

	float Interval()
	{
		// Dexterity and aggression shorten the wait between attacks.
		float t = attackInterval * 20f / (20f + Mathf.Max(0, Stat(dex, dexInc)));
		if ((trait & traitAggressive) != 0) {
			t *= 0.75f;
		}
		return t;
	}

	bool IsAlive()
	{
		return !dead && health > 0;
	}

	/***** Walking (invaders) *****/

	void Walk(float dt)
	{
		GameFloor floor = GameFloor.instance;
		if (!stepping) {
			if (IsSame(cell, floor.DestCell())) {
				SetWalking(false);
				floor.OnInvaderWin();
				return;
			}
			if (path == null) {
				Plan();
			}
			// A defender on the next cell blocks the way and is fought until it dies or moves.
			blocker = path.Count > 0 ? floor.UnitFromCell(path[0]) : null;
			if (path.Count == 0 || blocker != null) {
				SetWalking(false);
				return;
			}
			next = path[0];
			path.RemoveAt(0);
			stepping = true;
			if (next.x != cell.x) {
				Face(next.x < cell.x);
			}
			SetWalking(true);
		}
		Vector3 goal = floor.PosFromCell(next);
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, goal, speed * dt);
		if (transform.localPosition == goal) {
			cell = next;
			stepping = false;
		}
	}

	void SetWalking(bool walking)
	{
		if (ani != null) {
			ani.SetBool("walking", walking);
		}
	}

	/// <summary>
	/// The shortest path of free cells to the goal; without one, the shortest path through the
	/// defenders, so that the first defender on it gets fought.
	/// </summary>
	void Plan()
	{
		Point dest = GameFloor.instance.DestCell();
		path = FindPath(cell, dest, true);
		if (path == null) {
			path = FindPath(cell, dest, false);
		}
		if (path == null) {
			path = new List<Point>();
		}
	}

	static List<Point> FindPath(Point from, Point to, bool freeOnly)
	{
		GameFloor floor = GameFloor.instance;
		bool[,] seen = new bool[floor.cellCols, floor.cellRows];
		Point[,] prev = new Point[floor.cellCols, floor.cellRows];
		Queue<Point> queue = new Queue<Point>();
		List<Point> around = new List<Point>();
		queue.Enqueue(from);
		if (floor.IsValidCell(from)) {
			seen[from.x, from.y] = true;
		}
		while (queue.Count > 0) {
			Point pt = queue.Dequeue();
			if (IsSame(pt, to)) {
				List<Point> list = new List<Point>();
				for (; !IsSame(pt, from); pt = prev[pt.x, pt.y]) {
					list.Insert(0, pt);
				}
				return list;
			}
			around.Clear();
			// Going right first makes ties lean toward the goal.
			floor.CheckRightCell(around, pt);
			floor.CheckTopCell(around, pt);
			floor.CheckBottomCell(around, pt);
			floor.CheckLeftCell(around, pt);
			foreach (Point n in around) {
				if (seen[n.x, n.y] || (freeOnly && !floor.IsCellAvailable(n))) {
					continue;
				}
				seen[n.x, n.y] = true;
				prev[n.x, n.y] = pt;
				queue.Enqueue(n);
			}
		}
		return null;
	}

	static bool IsSame(Point a, Point b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public void OnUnitRemoved(Unit unit)
	{
		if (blocker == unit) {
			blocker = null;
		}
		path = null;
	}

	public void OnDefenderPosChangedTo(Point pt)
	{
		path = null;
	}

	/***** Fighting *****/

	float DistanceTo(Unit u)
	{
		Vector3 d = u.transform.localPosition - transform.localPosition;
		return Mathf.Sqrt(d.x * d.x + d.y * d.y);
	}

	bool CanTarget(Unit u)
	{
		// A stealthy unit is seen only with awareness, unless it stands in the way.
		return u.IsAlive() && u.defender != defender && u.gameObject.activeInHierarchy &&
			(!u.stealth || (trait & traitAwareness) != 0 || u == blocker);
	}

	/// <summary>
	/// The nearest enemy in reach; an invader fights the defender in its way first. Fighters are
	/// the Units among the floor's children.
	/// </summary>
	Unit FindTarget()
	{
		float reach = range + reachSlack;
		if (blocker != null && CanTarget(blocker) && DistanceTo(blocker) <= reach) {
			return blocker;
		}
		Transform floor = transform.parent;
		Unit best = null;
		for (int i = 0; i < floor.childCount; ++i) {
			Unit u = floor.GetChild(i).GetComponent<Unit>();
			if (u == null || !CanTarget(u)) {
				continue;
			}
			float d = DistanceTo(u);
			if (d <= reach) {
				best = u;
				reach = d;
			}
		}
		return best;
	}

	AttackAttributes MakeAttributes()
	{
		AttackAttributes a = new AttackAttributes();
		a.magic = type == UnitType.Mage;
		a.damage = Mathf.Max(1, a.magic ? Stat(intel, intInc) : Stat(str, strInc));
		a.trait = trait;
		a.critical = critical;
		a.vampiric = vampiric;
		a.from = transform.localPosition;
		return a;
	}

	void Attack(Unit target)
	{
		Face(target.transform.localPosition.x < transform.localPosition.x);
		if (ani != null) {
			ani.SetTrigger("attack");
		}
		if (type == UnitType.Warrior) {
			if (attackEffect != null) {
				attackEffect.Play();
			}
			target.OnAttacked(this, null);
		} else {
			Projectile p = Instantiate(preProjectile, GameFloor.instance.transform);
			p.transform.localPosition = transform.localPosition;
			p.target = target.gameObject;
			p.attacker = this;
			p.attackAttributes = MakeAttributes();
		}
	}

	/// <summary>
	/// A hit by attacker, through a projectile or (null) in close combat. False when it does not
	/// count: the unit is already dead or blocks it.
	/// </summary>
	public bool OnAttacked(Unit attacker, Projectile p)
	{
		if (!IsAlive()) {
			return false;
		}
		AttackAttributes a = p != null ? p.attackAttributes : attacker.MakeAttributes();
		if (block && Random.value < blockChance) {
			return false;
		}
		int damage = a.damage;
		if (a.critical && Random.value < critChance) {
			damage *= 2;
		}
		if (a.magic && resistant) {
			damage = Mathf.Max(1, damage / 2);
		}
		health -= damage;
		GameFloor floor = GameFloor.instance;
		ShowEffect(floor.hitEffect);
		if (a.vampiric && attacker != null && attacker.IsAlive()) {
			attacker.health = Mathf.Min(attacker.maxHealth, attacker.health + Mathf.Max(1, damage / 2));
			floor.SpawnHealEffect(attacker.transform);
		}
		if (health <= 0) {
			Die();
			return true;
		}
		if ((a.trait & traitIcy) != 0) {
			slowTimer = slowTime;
			ShowEffect(floor.iceEffect);
		}
		if ((a.trait & traitDisarm) != 0 && Random.value < procChance) {
			disarmTimer = disarmTime;
			ShowEffect(floor.disarmedEffect);
		}
		if ((a.trait & traitPushy) != 0 && Random.value < procChance) {
			Push(a.from);
		}
		return true;
	}

	/// <summary>
	/// A defender is pushed a cell away from the attacker, an invader a cell back toward its
	/// entry; only onto a free cell.
	/// </summary>
	void Push(Vector3 from)
	{
		GameFloor floor = GameFloor.instance;
		Point pt = floor.CellFromPos(transform.localPosition);
		if (defender) {
			Vector3 d = transform.localPosition - from;
			if (Mathf.Abs(d.x) >= Mathf.Abs(d.y)) {
				pt.x += d.x >= 0 ? 1 : -1;
			} else {
				pt.y += d.y >= 0 ? 1 : -1;
			}
		} else {
			pt = stepping ? cell : pt;
			pt.x -= 1;
		}
		if (!floor.IsCellAvailable(pt)) {
			return;
		}
		transform.localPosition = floor.PosFromCell(pt);
		if (defender) {
			floor.OnDefenderPosChangedTo(this, pt);
		} else {
			cell = pt;
			stepping = false;
			path = null;
			blocker = null;
		}
		ShowEffect(floor.dazedEffect);
	}

	public void Die()
	{
		if (dead) {
			return;
		}
		dead = true;
		health = 0;
		enabled = false;
		SetWalking(false);
		if (ani != null) {
			ani.SetTrigger("die");
		}
		GameFloor.instance.OnUnitDead(this);
		Destroy(gameObject, dieDelay);
	}

	void ShowEffect(Transform effect)
	{
		if (effect == null) {
			return;
		}
		Transform e = Instantiate(effect, transform);
		e.localPosition = Vector3.zero;
		Destroy(e.gameObject, effectTime);
	}

	/***** Look *****/

	public void ResetFacing()
	{
		// Defenders face the invaders coming from the left.
		Face(defender);
	}

	void Face(bool left)
	{
		Vector3 s = transform.localScale;
		s.x = Mathf.Abs(s.x) * (left ? -1f : 1f);
		transform.localScale = s;
	}

	public void Flip()
	{
		Vector3 s = transform.localScale;
		s.x = -s.x;
		transform.localScale = s;
	}

	public void SetSortingLayer(bool top)
	{
		// A dragged unit draws above the others.
		sr.sortingLayerName = top ? "Drag" : "Default";
	}
}
