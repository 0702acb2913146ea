/*
 * Runs one battle on a cellCols×cellRows grid. Defenders come from Global.defenders, placed
 * relative to the destination cell. Invaders come from Global.invaders; they start at column 0 of
 * the destination row and are released one at a time. The units array maps cells to defenders and
 * invaderList holds the live invaders, and the public callbacks keep both current. Whichever of
 * CheckGameEnd and OnInvaderWin fires first fixes the result. Depending on the mode, the result
 * either posts a win to the server and grants experience and fame, or returns to the previous
 * scene after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public struct Point
{
	public int x;
	public int y;

	public Point(int i, int j)
	{
		x = i;
		y = j;
	}
};

public class GameFloor : MonoBehaviour
{
	enum GameOver
	{
		NotOver,
		Win,
		Lose
	};

	[System.Serializable]
	class ResultRes {
		public int x;
		public int f;
	}

	const float exitDelay = 4.5f;
	static GameFloor _instance = null;

	public int cellCols = 14;
	public int cellRows = 7;
	public Transform bg;
	public Transform grid;
	public SpriteRenderer[] bgObjs;
	public SpriteRenderer[] bgSmallObjs;
	public SpriteRenderer[] destSigns;
	public StageEditor stageEditor;
	public Transform hitEffect;
	public Transform iceEffect;
	public Transform dazedEffect;
	public Transform disarmedEffect;
	public Text titleTxt;
	public Text subTitleTxt;
	public ParticleSystem healEffect;
	GameOver gameOver;
	Unit[,] units;
	List<Unit> invaderList;

	public static GameFloor instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
		// The cell array is sized from the inspector values at Awake, so later changes to cellCols
		// or cellRows do not resize it.
		units = new Unit[cellCols, cellRows];
		titleTxt.enabled = false;
		subTitleTxt.enabled = false;
	}

	void Start()
	{
		InitGame();
	}

	void InitGame()
	{
		Global g = Global.instance;
		bool editMode = g.playMode == Global.PlayMode.Formation;

		if (g.playMode == Global.PlayMode.Tutorial) {
			Tutorial tut = FindObjectOfType<Tutorial>();
			if (tut.phase >= Tutorial.Phase.Formation) {
				editMode = true;
			}
		}

		InitBoard(editMode);

		if (g.defenders != null && g.defenders.Length > 0) {
			Point dest = DestCell();
			foreach (UnitPt d in g.defenders) {
				// Saved offsets count columns leftward and rows upward from the destination cell.
				// With a 14×7 grid the destination is (13,3), so offset (2,1) lands on cell
				// (11,4).
				Point pt = new Point(dest.x - d.x, dest.y + d.y);
				Unit u = Instantiate<Unit>(g.preUnits[d.unitId]);
				u.FromDesc(d);
				AddDefender(u, pt);
				if (editMode) {
					u.enabled = false;
				} else {
					u.WarmUp();
				}
            }
		}
		g.defenders = null;

		if (editMode) {
			stageEditor.gameObject.SetActive(true);
		}

		// The tutorial hands off to its next phase and edit mode waits for the stage editor. Every
		// other mode starts the battle at once.
		if (g.playMode == Global.PlayMode.Tutorial) {
			Tutorial tut = FindObjectOfType<Tutorial>();
			tut.NextPhase();
		} else if (!editMode) {
			Engage();
		}
	}

	void InitBoard(bool editMode)
	{
		if (Global.instance.playMode == Global.PlayMode.SimulDefence) {
			grid.gameObject.SetActive(true);
			bg.gameObject.SetActive(false);
		} else {
			float radX = cellCols / 2.0f;
			float radY = cellRows / 2.0f;
			// The background covers the grid plus two extra columns and two extra rows, at one
			// tenth scale. For example, a 14×7 grid gives a scale of 1.8×0.9.
			bg.localScale = new Vector3((cellCols + 4) / 10.0f, (cellRows + 2) / 10.0f, 1);

			Vector3 max = new Vector3(radX + 1.3f, radY + 2);
			Vector3 pos = new Vector3(-max.x, -max.y );
			// Scatters decorations up the left edge. Each step climbs 1 plus a random 0–2.5 with
			// slight x jitter, and stops once past the top. The next loop mirrors this on the
			// right edge.
			while(true) {
				pos.x += Random.Range(0f, 0.5f);
				pos.y += Random.Range(0f, 2.5f);
				if (pos.y > max.y) {
					break;
				}
				CreateBgObj(pos);
				pos.x = -max.x;
				++pos.y;
			}

			pos = new Vector3(max.x, -max.y);
			while(true) {
				pos.x += Random.Range(-0.5f, 0f);
				pos.y += Random.Range(0f, 2.5f);
				if (pos.y > max.y) {
					break;
				}
				CreateBgObj(pos);
				pos.x = max.x;
				++pos.y;
			}

			int count = Random.Range(3, 7);
			for (int i = 0; i < count; ++i) {
				pos = new Vector3(Random.Range(-radX, radX), Random.Range(-radY, radY));
				CreateSmallObj(pos);
			}
		}
		SpriteRenderer sr = Instantiate(destSigns[0], transform);
		sr.transform.localPosition = PosFromCell(DestCell());
	}

	void CreateBgObj(Vector3 pos) 
	{
		pos.z = pos.y + 0.5f;
		SpriteRenderer sr = Instantiate(bgObjs[Random.Range(0, bgObjs.Length)], transform);
		sr.transform.localPosition = pos;
	}

	void CreateSmallObj(Vector3 pos) 
	{
		pos.z = pos.y + 0.5f;
		SpriteRenderer sr = Instantiate(bgSmallObjs[Random.Range(0, bgSmallObjs.Length)], transform);
		sr.transform.localPosition = pos;
	}

	public void Engage() 
	{
		if (Global.instance.playMode != Global.PlayMode.Tutorial) {
			Global.instance.PlayBgm(BGM.Battle);
		} 
		titleTxt.enabled = true;
		SpawnInvader();
		StartCoroutine(StartFight());
	}

	void SpawnInvader()
	{
		Global g = Global.instance;
		Point pt = DestCell();
		// Invaders stay inactive at the spawn cell until StartFight enables them.
		invaderList = new List<Unit>(g.invaders.Length);
		Vector3 pos = PosFromCell(new Point(0, pt.y));
		foreach (UnitDesc d in g.invaders) {
			Unit u = Instantiate(g.preUnits[d.unitId], transform);
			if (g.playMode == Global.PlayMode.Tutorial) {
				u.con = 9999;
			}
			u.FromDesc(d);
			u.transform.localPosition = pos;
			u.WarmUp();
			u.gameObject.SetActive(false);
			invaderList.Add(u);
		}
		g.invaders = null;
	}

	IEnumerator StartFight()
	{
		yield return new WaitForSeconds(1f);
		titleTxt.enabled = false;
		float delay = 0;
		// Invaders are released 0.5 s apart, so the third appears 1 s after the first. If the list
		// is empty, CheckGameEnd ends the game at once.
		foreach (Unit u in invaderList) {
			StartCoroutine(EnableAfterDelay(u, delay));
			delay += 0.5f;
		}
		CheckGameEnd();
	}

	IEnumerator EnableAfterDelay(Unit u, float delay)
	{
		yield return new WaitForSeconds(delay);
		u.gameObject.SetActive(true);
		u.enabled = true;
	}

	public void OnUnitDead(Unit unit)
	{
		if (gameOver != GameOver.NotOver) {
			return;
		}
		// A dead defender frees its cell and each invader is told through OnUnitRemoved. A dead
		// invader leaves the list, which may end the game. Deaths after the result is set are
		// ignored.
		if (unit.defender) {
			UnmapDefender(unit);
			foreach(Unit u in invaderList) {
				u.OnUnitRemoved(unit);
			}
		} else {
			invaderList.Remove(unit);
			CheckGameEnd();
		}
	}

	public void OnDefenderPosChangedTo(Unit unit, Point pt)
	{
		UnmapDefender(unit);
		// Clears the defender's old cell before recording the new one, then tells each invader the
		// new cell.
		units[pt.x, pt.y] = unit;
		foreach (Unit u in invaderList) {
			u.OnDefenderPosChangedTo(pt);
		}
	}

	public Vector3 PosFromCell(Point pt)
	{
		// Gives cell centres with the grid centred on the origin, using y as depth. On a 14×7
		// grid, cell (0,0) is (-6.5,-3) and (13,3) is (6.5,0). CellFromPos reverses this: x=6.5
		// gives floor(13.5)=13.
		Vector3 pos = new Vector3(pt.x - cellCols / 2.0f + 0.5f, pt.y - cellRows / 2.0f + 0.5f);
		pos.z = pos.y;
		return pos;
	}

	public Point CellFromPos(Vector2 pos)
	{
		return new Point(Mathf.FloorToInt(pos.x + cellCols / 2.0f), 
			             Mathf.FloorToInt(pos.y + cellRows / 2.0f));
	}

	public Point DestCell()
	{
		// The right-most column in the middle row; 7 rows give row 3.
		return new Point(cellCols - 1, cellRows / 2);
	}

	public bool IsValidCell(Point pt)
	{
		return (pt.x >= 0 && pt.x < cellCols && pt.y >= 0 && pt.y < cellRows);
	}

	public bool IsCellAvailable(Point pt)
	{
		if (!IsValidCell(pt)) {
			return false;
		}
		return units[pt.x, pt.y] == null;
	}

	public Unit UnitFromCell(Point pt)
	{
		if (!IsValidCell(pt)) {
			return null;
		}
		return units[pt.x, pt.y];
	}

	/// <summary>
	/// These neighbour helpers add a cell only if it lies on the grid. They do not check whether it
	/// is occupied.
	/// </summary>
	public void CheckTopCell(List<Point> list, Point pt)
	{
		Point next = new Point(pt.x, pt.y + 1);
		if (IsValidCell(next)) {
			list.Add(next);
		}
	}
	public void CheckBottomCell(List<Point> list, Point pt)
	{
		Point next = new Point(pt.x, pt.y - 1);
		if (IsValidCell(next)) {
			list.Add(next);
		}
	}

	public void CheckLeftCell(List<Point> list, Point pt)
	{
		Point next = new Point(pt.x - 1, pt.y);
		if (IsValidCell(next)) {
			list.Add(next);
		}
	}

	public void CheckRightCell(List<Point> list, Point pt)
	{
		Point next = new Point(pt.x + 1, pt.y);
		if (IsValidCell(next)) {
			list.Add(next);
		}
	}

	public void AddDefender(Unit unit, Point newPt)
	{
		// A unit already under this floor is being moved, so its old cell is cleared. A new unit
		// is named by its id and reparented. Either way it is registered as a defender on the
		// defender layer.
		if (unit.transform.IsChildOf(transform)) {
			UnmapDefender(unit);
		} else {
			unit.gameObject.name = unit.id.ToString();
			unit.transform.SetParent(transform);
		}
		unit.transform.localPosition = PosFromCell(newPt);
		units[newPt.x, newPt.y] = unit;
		unit.defender = true;
		unit.gameObject.layer = Global.layerDefender;
		unit.ResetFacing();
	}

	public void RemoveDefender(Unit unit)
	{
		UnmapDefender(unit);
		unit.transform.SetParent(null);
		Destroy(unit.gameObject);
	}

	void UnmapDefender(Unit unit)
	{
		for (int i = 0; i < units.GetLength(0); ++i) {
			for (int j = 0; j < units.GetLength(1); ++j) {
				if (units[i, j] == unit) {
					units[i, j] = null;
					break;
				}
			}
		}
	}

	void CheckGameEnd()
	{
		if (gameOver != GameOver.NotOver) {
			return;
		}
		if (invaderList.Count == 0) {
			// The result is from the player's side. In these four modes the player owns the
			// invaders, so losing them all is a defeat.
			switch(Global.instance.playMode) {
			case Global.PlayMode.ChallOffence:
			case Global.PlayMode.Invade:
			case Global.PlayMode.FbInvade:
			case Global.PlayMode.Tutorial:
				gameOver = GameOver.Lose;
				break;
			default:
				gameOver = GameOver.Win;
				break;
			}
			EndGame();
		}
	}

	public void OnInvaderWin()
	{
		if (gameOver != GameOver.NotOver) {
			return;
		}
		switch(Global.instance.playMode) {
		case Global.PlayMode.ChallOffence:
		case Global.PlayMode.Invade:
		case Global.PlayMode.FbInvade:
		case Global.PlayMode.Tutorial:
			gameOver = GameOver.Win;
			break;
		default:
			gameOver = GameOver.Lose;
			break;
		}
		// gameOver is set first, so OnUnitDead ignores deaths caused here. The invaders freeze and
		// every remaining defender dies.
		foreach (Unit u in invaderList) {
			u.enabled = false;
			u.ani.SetBool("walking", false);
		}
		for (int i = 0; i < units.GetLength(0); ++i) {
			for (int j = 0; j < units.GetLength(1); ++j) {
				if (units[i, j] != null) {
					units[i, j].Die();
				}
			}
		}
		EndGame();
	}

	void EndGame() 
	{
		bool win = gameOver == GameOver.Win;
		Global.instance.PlayBgm(win ? BGM.Win : BGM.Lose, false);
		if (win) {
			titleTxt.color = Color.blue;
			titleTxt.text = "Victory";
		} else {
			titleTxt.color = Color.red;
			titleTxt.text = "Defeat";
		}
		titleTxt.enabled = true;
		// Only wins outside Tutorial and SimulDefence go through the server. Other endings call
		// Exit by name after exitDelay.
		if (win && Global.instance.playMode != Global.PlayMode.Tutorial && 
			Global.instance.playMode != Global.PlayMode.SimulDefence) {
			Result();
		} else {
			Invoke("Exit", exitDelay);
		}
	}

	void Exit()
	{
		Global.instance.Back();
	}

	public List<IdPt> DefenderListForSave()
	{
		List<IdPt> list = new List<IdPt>();
		Point dest = DestCell();
		// Only columns from 4 rightward are saved, as offsets that reverse InitGame's mapping;
		// cell (11,4) becomes (2,1).
		for (int i = 4; i < cellCols; ++i) {
			for (int j = 0; j < cellRows; ++j) {
				if (units[i, j] != null) {
					Unit u = units[i, j];
					list.Add(new IdPt(u.id, dest.x - i, j - dest.y));
				}
			}
		}
		return list;
	}

	public int CountDefender()
	{
		int count = 0;
		for (int i = 0; i < units.GetLength(0); ++i) {
			for (int j = 0; j < units.GetLength(1); ++j) {
				if (units[i, j] != null) {
					++count;
				}
			}
		}
		return count;
	}

	void Result()
	{
		StartCoroutine(NetResult());
	}

	IEnumerator NetResult()
	{
		Global g = Global.instance;
		string nextScene = g.BackSceneName();
		float delay = exitDelay;
		if (gameOver == GameOver.Win) {
			g.NetStart();
			// Challenge modes post to "stage" with the stage number, and the other modes post to
			// "result".
			bool challenge = g.playMode == Global.PlayMode.ChallOffence || g.playMode == Global.PlayMode.ChallDeffence;
			var form = new WWWForm();
			form.AddField("u0", DataManager.LoadUc());
			if (challenge) {
				form.AddField("n", g.stageNo);
			}
			WWW www = new WWW(Global.GetUrl(challenge ? "stage" : "result"), form);
			yield return www;
			if (www.error == null) {
				ResultRes res = JsonUtility.FromJson<ResultRes>(www.text);
				StringBuilder sb = new StringBuilder();
				if (res.x > 0) {
					List<UnitDesc> list = new List<UnitDesc>();
					List<UnitDesc> unitList = DataManager.LoadMonBox();
					if (g.playMode == Global.PlayMode.ChallDeffence) {
						List<IdPt> ipList = DataManager.LoadFormation();
						foreach (UnitDesc ud in unitList) {
							foreach (IdPt ip in ipList) {
								if (ud.id == ip.id) {
									list.Add(ud);
									break;
								}
							}
						}
					} else {
						List<long> idList = DataManager.LoadSquad();
						foreach (UnitDesc ud in unitList) {
							foreach (long id in idList) {
								if (ud.id == id) {
									list.Add(ud);
									break;
								}
							}
						}
					}
					// The reward x is split by integer division among the formation or squad units
					// found in storage. For example, x=100 over 3 units gives 33 each.
					int exp = res.x / list.Count;
					int totalExp = 0;
					// Caps a unit's experience: 2048 in challenge modes and 524288 otherwise.
					int maxExp = g.playMode == Global.PlayMode.ChallDeffence || g.playMode == Global.PlayMode.ChallOffence ? 2048 : 524288;
					// Each unit gains up to its share without passing the cap. Units that did not
					// level up are removed, and i only advances past kept ones, so the list ends
					// with just the units that levelled.
					for (int i = 0; i < list.Count; ) {
						UnitDesc ud = list[i];
						int level = Unit.LevelFromExp(ud.exp);
						if (ud.exp < maxExp) {
							int e = Mathf.Min(maxExp - ud.exp, exp);
							ud.exp += e;
							totalExp += e;
						}
						if (Unit.LevelFromExp(ud.exp) <= level) {
							list.RemoveAt(i);
						} else {
							++i;
						}
					}
					DataManager.SaveMonBox(unitList);
					// Units that levelled go to the Result scene through g.invaders, and the wait
					// shortens by 1.5 s.
					if (list.Count > 0) {
						g.invaders = list.ToArray();
						nextScene = "Result";
						delay -= 1.5f;
					}
					if (totalExp > 0) {
						sb.Append(string.Format("+{0}XP", totalExp));
					}
				}
				if (res.f > 0) {
					PlayerPrefs.SetInt("fame", PlayerPrefs.GetInt("fame", 0) + res.f);
					if (sb.Length > 0) {
						sb.Append(" ");
					}
					sb.Append(string.Format("+{0}fame", res.f));
				}
				if (sb.Length > 0) {
					subTitleTxt.text = sb.ToString();
					subTitleTxt.color = Color.blue;
					subTitleTxt.enabled = true;
				}
				// Stores only the highest stage cleared.
				if (challenge && PlayerPrefs.GetInt("stage", 0) < g.stageNo) {
					PlayerPrefs.SetInt("stage", g.stageNo);
				}
				Global.instance.NetEnd();
			} else {
				Debug.Log(www.error);
				Global.instance.NetEnd();
				// On a data error the dialog retries by calling Result, which restarts this
				// coroutine. On any error the scene change is skipped.
				if (Global.CheckDataError(www.error)) {
					Global.instance.ShowNetErrorDlg(Result, true);
				}
				yield break;
			}
		}
		yield return new WaitForSeconds(delay);
		SceneManager.LoadScene(nextScene);
	}

	public void SpawnHealEffect(Transform target)
	{
		ParticleSystem ps = Instantiate(healEffect, target);
		ps.transform.localPosition = Vector3.zero;
		// Destroys the effect once its duration has passed.
		Destroy(ps.gameObject, ps.duration);
	}
}
