/*
 * Shows the player's opponents and fight history, served from a local cache until a refresh
 * interval passes and then fetched from the server. Start loads per-opponent fight times into
 * fightDic and calls InitLobby, which either lists the cache or runs NetLobby; both paths end in
 * ListAll, which fills rows cloned from two templates. Invade fetches an opponent's units and
 * loads the game with them as defenders, while Simul uses cached units or NetDefence and loads
 * them as invaders. Each started invasion stamps fightDic, and that stamp decides whether the
 * opponent's fight button is enabled when rows are built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Lobby : MonoBehaviour
{
	/// <summary>
	/// Seconds, compared with the gap between the current Unix time and the stored lobbyTime.
	/// </summary>
	private const long lobbyRefreshIntervalInSeconds = 1200;
	private const long histRefreshIntervalInSeconds = 1200;

	public LobbyItem lobbyItem;
	public HistItem histItem;
	public Text nameTxt;
	public Text fameTxt;
	public Text msgTxt;
	/// <summary>
	/// Parents of the two templates; the templates stay children of these and are hidden rather
	/// than destroyed.
	/// </summary>
	Transform content;
	Transform contentHist;

	/// <summary>
	/// Maps an opponent id to the Unix second of the last fight with them; loaded in Start, updated
	/// by UpdateFightTime and read when rows are built.
	/// </summary>
	Dictionary<string, long> fightDic;

	[Serializable]
	public class Lang
	{
		public string no_opponents;
		public string fame_reset;
	}

	[Serializable]
	public class Opponent
	{
		public string i; // user id
		public string n; // user name
		public int f; // user fame
	}

	[Serializable]
	public class Unit
	{
		public int m; // unit id
		public int x; // experience
		public long t; // trait
		public int p; // pos index
	}

	[Serializable]
	public class Hist
	{
		public string i; // user id
		public string n; // user name
		public int f; // fame
		public int w;
	}

	[Serializable]
	public class LobbyRes
	{
		public Opponent[] l;
		public Hist[] h;
		public long t;
		public int f; // fame
	}

	[Serializable]
	public class InvadeRes
	{
		public Unit[] m; // monsters
	}

	void Start()
	{
		Global.instance.PlayBgm(BGM.Expe, true);


		msgTxt.text = null;

		content = lobbyItem.transform.parent;
		contentHist = histItem.transform.parent;
		lobbyItem.gameObject.SetActive(false);
		histItem.gameObject.SetActive(false);

		nameTxt.text = PlayerPrefs.GetString("userName");
		fameTxt.text = Global.FameText();

		// Must be loaded before InitLobby, since listing reads it.
		fightDic = DataManager.LoadFights();

		InitLobby();
	}

	void AddOpponent(int idx, Opponent o, bool canFight)
	{
		LobbyItem item;

		// Rows are reused by position: an existing child at idx, which may be the template itself,
		// is reactivated; otherwise the template is cloned.
		if (content.childCount > idx)
		{
			item = content.GetChild(idx).GetComponent<LobbyItem>();
			item.gameObject.SetActive(true);
		}
		else
		{
			item = Instantiate(lobbyItem, content);
		}
		item.SetContent(o, canFight);
	}

	void AddHist(int idx, Hist o, bool canFight)
	{
		HistItem item;

		if (contentHist.childCount > idx)
		{
			item = contentHist.GetChild(idx).GetComponent<HistItem>();
			item.gameObject.SetActive(true);
		}
		else
		{
			item = Instantiate(histItem, contentHist);
		}
		item.SetContent(o, canFight);

	}

	void InitLobby()
	{
		LobbyRes res = DataManager.LoadLobby();
		long now = Global.UnixTimeInSeconds();
		// Cached data is listed without a request until the interval has passed since the last
		// successful fetch; the cached t is sent back with the request.
		if (Global.HasIntervalElapsed(now - Global.GetLong("lobbyTime"), lobbyRefreshIntervalInSeconds))
		{
			StartCoroutine(NetLobby(res.t));
		}
		else
		{
			ListAll(res);
		}
	}

	IEnumerator NetLobby(long nt)
	{
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		form.AddField("nt", nt.ToString());
		WWW www = new WWW(Global.GetUrl("lobby"), form);
		yield return www;
		if (www.error == null)
		{
			LobbyRes res = JsonUtility.FromJson<LobbyRes>(www.text);
			// A reply with history replaces the whole cache and drops cached opponent units, so
			// Simul refetches them; a reply without history keeps the previously stored h and t.
			if (res.h != null && res.h.Length > 0)
			{
				DataManager.SaveLobby(res);
				DataManager.ClearOpps();
			}
			else
			{
				LobbyRes dat = DataManager.LoadLobby();
				res.h = dat.h;
				res.t = dat.t;
				DataManager.SaveLobby(res);
			}
			// Only a successful reply restarts the refresh interval, so after an error the next
			// InitLobby requests again.
			Global.SetLong("lobbyTime", Global.UnixTimeInSeconds());
			PlayerPrefs.SetInt("fame", res.f);

			Global.instance.NetEnd();

			fameTxt.text = Global.FameText(res.f);
			ListAll(res);
		}
		else
		{
			Debug.Log(www.error);
			Global.instance.NetEnd();
			if (Global.CheckDataError(www.error))
			{
				// Unlike the invade and defence errors, this dialog is given Exit as its callback.
				Global.instance.ShowNetErrorDlg(Exit);
			}
		}
	}

	void ListAll(LobbyRes res)
	{
		ListLobby(res);
		ListHist(res);
	}

	void ListLobby(LobbyRes res)
	{
		int idx = 0;
		if (res != null && res.l != null)
		{
			long now = Global.UnixTimeInSeconds();
			foreach (Opponent o in res.l)
			{
				long prev_time;
				// A missing id leaves prev_time at 0, so the elapsed value passed on is the
				// current Unix time itself, far above 3600.
				fightDic.TryGetValue(o.i, out prev_time);
				AddOpponent(idx++, o, Global.HasIntervalElapsed(now - prev_time, 3600));
			}
		}
		// With no opponents, or when called with null, the no-opponents message is shown.
		if (idx == 0)
		{
			Lang lang = Global.LoadLang<Lang>();
			msgTxt.text = lang.no_opponents;
		}
		// Rows past the used ones are removed except the template, which is hidden and skipped;
		// detaching before Destroy matters because Destroy runs at frame end, so childCount would
		// not drop and the loop would not end.
		while (idx < content.childCount)
		{
			Transform child = content.GetChild(idx);
			if (child == lobbyItem.transform)
			{
				child.gameObject.SetActive(false);
				++idx;
			}
			else
			{
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
	}

	void ListHist(LobbyRes res)
	{
		int idx = 0;
		if (res != null && res.h != null)
		{
			long now = Global.UnixTimeInSeconds();
			foreach (Hist h in res.h)
			{
				long prev_time;
				fightDic.TryGetValue(h.i, out prev_time);
				AddHist(idx++, h, Global.HasIntervalElapsed(now - prev_time, 3600));
			}
		}
		// Same trimming as ListLobby, but history shows no empty message.
		while (idx < contentHist.childCount)
		{
			Transform child = contentHist.GetChild(idx);
			if (child == histItem.transform)
			{
				child.gameObject.SetActive(false);
				++idx;
			}
			else
			{
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
	}

	public void Exit()
	{
		Global.instance.Back();
	}

	public void Invade(string uid)
	{
		StartCoroutine(NetInvade(uid));
	}

	public void Simul(string uid)
	{
		// Cached opponent units skip the request; NetLobby clears this cache when fresh history
		// arrives.
		Dictionary<string, InvadeRes> dic = DataManager.LoadOpps();
		InvadeRes res;
		if (dic.TryGetValue(uid, out res))
		{
			LoadSimul(res.m);
		}
		else
		{
			StartCoroutine(NetDefence(uid));
		}
	}

	static void LoadSimul(Unit[] arr)
	{
		// Null units return without loading the game.
		if (arr == null)
		{
			return;
		}

		// Ids are assigned 1, 2, 3 and so on in array order; positions are not used here, unlike
		// LoadInvade.
		int id = 1;
		List<UnitDesc> lst = new List<UnitDesc>(arr.Length);
		foreach (Unit u in arr)
		{
			UnitDesc ud = new UnitDesc();
			ud.id = id++;
			ud.unitId = u.m;
			ud.trait = u.t;
			ud.exp = u.x;
			lst.Add(ud);
		}
		// The opponent's units become invaders for a simulated defence.
		Global.instance.invaders = lst.ToArray();
		Global.instance.playMode = Global.PlayMode.SimulDefence;
		GameLoader.LoadGame();
	}

	public static void LoadInvade(Unit[] arr, Global.PlayMode mode)
	{
		if (arr == null)
		{
			return;
		}

		long id = 1;
		List<UnitPt> lst = new List<UnitPt>(arr.Length);
		foreach (Unit u in arr)
		{
			UnitDesc ud = new UnitDesc();
			ud.id = id++;
			ud.unitId = u.m;
			ud.trait = u.t;
			ud.exp = u.x;
			// The position index is cast to ushort and paired with the unit.
			lst.Add(new UnitPt(ud, (ushort)(u.p)));
		}
		// Here the units become defenders, and the caller picks the play mode.
		Global.instance.defenders = lst.ToArray();
		Global.instance.playMode = mode;
		GameLoader.LoadGame();
	}

	IEnumerator NetInvade(string uid)
	{
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("i", uid);
		form.AddField("u0", DataManager.LoadUc());
		WWW www = new WWW(Global.GetUrl("invade"), form);
		yield return www;
		if (www.error == null)
		{
			// The fight time is recorded as soon as the request succeeds, before the reply is
			// parsed.
			UpdateFightTime(uid);

			InvadeRes res = JsonUtility.FromJson<InvadeRes>(www.text);

			Global.instance.NetEnd();
			LoadInvade(res.m, Global.PlayMode.Invade);
		}
		else
		{
			Debug.Log(www.error);
			Global.instance.NetEnd();
			// A 410 reply also records the fight time and calls ListLobby with null, which removes
			// every opponent row and shows the no-opponents message.
			if (Global.CodeFromError(www.error) == 410)
			{
				UpdateFightTime(uid);
				ListLobby(null);
			}
			else if (Global.CheckDataError(www.error))
			{
				Global.instance.ShowNetErrorDlg();
			}
		}
	}

	IEnumerator NetDefence(string uid)
	{
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("i", uid);
		WWW www = new WWW(Global.GetUrl("def"), form);
		yield return www;
		if (www.error == null)
		{
			InvadeRes res = JsonUtility.FromJson<InvadeRes>(www.text);
			Dictionary<string, InvadeRes> dic = DataManager.LoadOpps();
			// The fetched units are cached per opponent id for later Simul calls.
			dic[uid] = res;
			DataManager.SaveOpps(dic);
			Global.instance.NetEnd();
			LoadSimul(res.m);
		}
		else
		{
			Debug.Log(www.error);
			Global.instance.NetEnd();
			if (Global.CheckDataError(www.error))
			{
				Global.instance.ShowNetErrorDlg();
			}
		}
	}

	void UpdateFightTime(string uid)
	{
		// Saved on every update, so the times outlast the scene.
		fightDic[uid] = Global.UnixTimeInSeconds();
		DataManager.SaveFights(fightDic);
	}
}
