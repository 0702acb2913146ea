/*
 * Lists the player and the friends who also play, with a one hour wait between fights and a one
 * day wait between visits, both kept as Unix timestamps. Start loads the cached times and friends,
 * then runs Facebook init and login. OnLogin shows the cached list at once and asks the Graph API
 * for friends. NetFriends posts their ids to the server, then replaces, saves and relists the
 * friend map. ListAll needs both content and myFbid, so it can only run after Start and login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// Friends who play: signs in to Facebook, asks the server which friends have an account, and lists
/// them with a fight button (once an hour) and a visit button (once a day).
/// </summary>
public class Visit : MonoBehaviour {
	private const long fightIntervalInSeconds = 3600;
	private const long visitIntervalInSeconds = 24 * 3600;

	public FbItem fbItem;
	Transform content;
	/// <summary>
	/// Both time maps are keyed by the game's user id, while users is keyed by Facebook id.
	/// </summary>
	Dictionary<string, long> fightDic;
	Dictionary<string, long> visitDic;
	Dictionary<string, User> users;
	string myFbid;

	[Serializable]
	public class FbUser {
		public string id; // user id
		public string fbid;
		public string name;
		public int fame;
	}

	/// <summary>
	/// A friend who plays, kept by Facebook id in the fb users file.
	/// </summary>
	[Serializable]
	public class User {
		public string id;
		public string name;
		public int fame;
	}

	[Serializable]
	class FbRes {
		public FbUser[] u;
	}

	void Start() {
		Global.instance.PlayBgm(BGM.Expe, true);

		content = fbItem.transform.parent;
		fbItem.gameObject.SetActive(false);

		fightDic = DataManager.LoadFights();
		visitDic = DataManager.LoadVisits();
		users = DataManager.LoadFbUsers();

		if (FB.IsInitialized) {
			OnInit();
		} else {
			FB.Init(OnInit);
		}
	}

	void OnInit() {
		if (FB.IsLoggedIn) {
			OnLogin(null);
		} else {
			FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, OnLogin);
		}
	}

	/// <summary>
	/// OnLogin is passed null when the player is already logged in. The result is only read on the
	/// failure path, which that case never reaches.
	/// </summary>
	void OnLogin(ILoginResult result) {
		if (!FB.IsLoggedIn) {
			Debug.Log(result.Error);
			Global.instance.ShowNetErrorDlg(Exit);
			return;
		}
		myFbid = AccessToken.CurrentAccessToken.UserId;
		// The friends seen last time are listed while the server is asked again.
		ListAll();
		FB.API("/me/friends", HttpMethod.GET, OnFriends);
	}

	void OnFriends(IGraphResult result) {
		if (!string.IsNullOrEmpty(result.Error)) {
			Debug.Log(result.Error);
			Global.instance.ShowNetErrorDlg(Exit);
			return;
		}
		List<string> ids = new List<string>();
		// An empty friend list sends an empty ids string.
		foreach (object o in (List<object>)result.ResultDictionary["data"]) {
			ids.Add(((Dictionary<string, object>)o)["id"].ToString());
		}
		StartCoroutine(NetFriends(string.Join(",", ids.ToArray())));
	}

	IEnumerator NetFriends(string ids) {
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		form.AddField("fbid", myFbid);
		form.AddField("ids", ids);
		WWW www = new WWW(Global.GetUrl("fb"), form);
		yield return www;
		if (www.error == null) {
			FbRes res = JsonUtility.FromJson<FbRes>(www.text);
			// The server's answer replaces the whole map, so friends it no longer returns
			// disappear from both the list and the saved copy.
			users = new Dictionary<string, User>();
			foreach (FbUser f in res.u) {
				User u = new User();
				u.id = f.id;
				u.name = f.name;
				u.fame = f.fame;
				users[f.fbid] = u;
			}
			DataManager.SaveFbUsers(users);
			Global.instance.NetEnd();
			ListAll();
		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();
			// NetEnd runs on both paths to match NetStart. Only errors that CheckDataError accepts
			// show the dialog, and its callback leaves the scene.
			if (Global.CheckDataError(www.error)) {
				Global.instance.ShowNetErrorDlg(Exit);
			}
		}
	}

	/// <summary>
	/// The player's own row comes first, then one row a friend; rows are reused as in the lobby.
	/// </summary>
	void ListAll() {
		FbUser me = new FbUser();
		me.fbid = myFbid;
		me.name = PlayerPrefs.GetString("userName");
		me.fame = PlayerPrefs.GetInt("fame", 0);
		int idx = 0;
		AddUser(idx++, me, false, false, true);

		long now = Global.UnixTimeInSeconds();
		foreach (var e in users) {
			FbUser f = new FbUser();
			f.id = e.Value.id;
			f.fbid = e.Key;
			f.name = e.Value.name;
			f.fame = e.Value.fame;
			long fightTime;
			// TryGetValue leaves 0 for a friend never fought or visited, so the elapsed value
			// passed is all of now. A friend fought at now - 1800 passes 1800 against the 3600
			// second wait.
			fightDic.TryGetValue(f.id, out fightTime);
			long visitTime;
			visitDic.TryGetValue(f.id, out visitTime);
			AddUser(idx++, f, Global.HasIntervalElapsed(now - fightTime, fightIntervalInSeconds),
				Global.HasIntervalElapsed(now - visitTime, visitIntervalInSeconds));
		}

		// Removes rows left over from a longer earlier list. SetParent(null) comes first because
		// Destroy takes effect later: the child must leave content at once so that childCount
		// drops and the loop ends. The fbItem template is only hidden and stepped over.
		while (idx < content.childCount) {
			Transform child = content.GetChild(idx);
			if (child == fbItem.transform) {
				child.gameObject.SetActive(false);
				++idx;
			} else {
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Rows already under content, the template among them, are reused in order. A clone of fbItem
	/// is made only when idx runs past them.
	/// </summary>
	void AddUser(int idx, FbUser user, bool canFight, bool canVisit, bool me = false) {
		FbItem item;
		if (content.childCount > idx) {
			item = content.GetChild(idx).GetComponent<FbItem>();
			item.gameObject.SetActive(true);
		} else {
			item = Instantiate(fbItem, content);
		}
		item.SetContent(user, canFight, canVisit, me);
	}

	public void Exit() {
		Global.instance.Back();
	}

	public void Invade(string fbid, string uid) {
		StartCoroutine(NetInvade(uid));
	}

	IEnumerator NetInvade(string uid) {
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("i", uid);
		form.AddField("u0", DataManager.LoadUc());
		WWW www = new WWW(Global.GetUrl("invade"), form);
		yield return www;
		if (www.error == null) {
			// The fight time is stamped and saved before the fight scene loads, so the hour's wait
			// starts whatever the fight's outcome.
			UpdateTime(fightDic, uid);
			DataManager.SaveFights(fightDic);
			Lobby.InvadeRes res = JsonUtility.FromJson<Lobby.InvadeRes>(www.text);
			Global.instance.NetEnd();
			Lobby.LoadInvade(res.m, Global.PlayMode.FbInvade);
		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();
			// As in the lobby, a friend who cannot be fought starts the wait all the same.
			if (Global.CodeFromError(www.error) == 410) {
				UpdateTime(fightDic, uid);
				DataManager.SaveFights(fightDic);
				ListAll();
			} else if (Global.CheckDataError(www.error)) {
				// Unlike NetFriends, this dialog has no Exit callback, so the player stays on this
				// screen.
				Global.instance.ShowNetErrorDlg();
			}
		}
	}

	public void DoVisit(string fbid, string uid) {
		StartCoroutine(NetVisit(uid));
	}

	IEnumerator NetVisit(string uid) {
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		form.AddField("i", uid);
		WWW www = new WWW(Global.GetUrl("visit"), form);
		yield return www;
		if (www.error == null) {
			UpdateTime(visitDic, uid);
			DataManager.SaveVisits(visitDic);
			Global.instance.NetEnd();
			// Rebuilding the list recomputes canVisit from the new time, so this friend now shows
			// the day-long wait.
			ListAll();
		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();
			if (Global.CheckDataError(www.error)) {
				Global.instance.ShowNetErrorDlg();
			}
		}
	}

	static void UpdateTime(Dictionary<string, long> dic, string uid) {
		dic[uid] = Global.UnixTimeInSeconds();
	}
}
