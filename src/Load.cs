/*
 * Drives the loading screen. Start begins an additive async load of the Load2 scene and checks a
 * stored data error code, which may lead to a refresh of all player data from the server. Update
 * tracks load progress until the scene is done, then CheckDone combines the two readiness flags
 * with the current State to show either the touch prompt, an update message, a retry dialog or a
 * critical message. When Ready, a touch goes to the tutorial or the main scene; when Update, a
 * touch opens the store page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Load : MonoBehaviour {
	public Text msgTxt;
	public Text maskTxt;
	public PercentMask loadMask;

	private State state;
	private LoadLang lang;
	private AsyncOperation aoAssets;
	private bool dataReady;
	/// <summary>
	/// Two flags decide when loading is finished: dataReady is set by LoadData or a successful
	/// refresh, and assetReady is set once the async load completes.
	/// </summary>
	private bool assetReady;

	private enum State {
		Loading, Ready, Update, NetError, Critical
	}

	// Use this for initialization
	void Start () {
		loadMask.SetValue(0);
		LoadAssets();
		LoadData();
	}

	private void LoadData() {
		int error = PlayerPrefs.GetInt("dataErrorCode", 0);
		// Code 412 is cleared at once, while 409 stays stored until a refresh succeeds, so a
		// failed refresh is tried again on the next launch.
		if (error == 412) {
			PlayerPrefs.DeleteKey("dataErrorCode");
			SetState(State.Update);
		} else if (error == 409) {
			Debug.Log("Refreshing Data");
			RefreshData();
		} else {
			dataReady = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Once the assets are ready, Update only reacts to touches in the Ready or Update state.
		if (assetReady) {
			switch (state) {
			case State.Ready:
			case State.Update:
				if (Global.IsTouched()) {
					if (state == State.Update) {
						Application.OpenURL("market://details?id=com.example.htd");
					} else if (!DataManager.IsUcAvailable()) {
						SceneManager.LoadScene("Tutorial");
					} else {
						DataManager.ClearOld();
						SceneManager.LoadScene("Main");
					}
				}
				break;
			}

		} else if (aoAssets != null) {
			loadMask.SetValue(aoAssets.progress);

			if (aoAssets.isDone) {
				assetReady = true;
				CheckDone();
			}
		}
	}
	
	private void CheckDone() {
		if (assetReady) {
			switch (state) {
			case State.Loading:
				if (dataReady) {
					SetDone();
				}
				break;
			case State.Update:
				loadMask.gameObject.SetActive(false);
				msgTxt.text = lang.touch_update;
				msgTxt.color = Color.green;
				break;
			// NetError means a refresh failed before the assets finished; the retry dialog is held
			// back until now.
			case State.NetError:
				SetState(State.Loading);
				Global.instance.ShowNetErrorDlg(RefreshData, true);
				break;
			case State.Critical:
				loadMask.gameObject.SetActive(false);
				msgTxt.text = lang.critical;
				msgTxt.color = Color.red;
				break;
			}
		}
	}

	private void SetDone() {
		SetState(State.Ready);
		Global.instance.PlayBgm(BGM.Title, true);

		loadMask.gameObject.SetActive(false);
		msgTxt.text = lang.touch_any;
		msgTxt.color = Color.yellow;
		
		GameObject ruby = GameObject.FindWithTag("Finish");
		ruby.transform.GetChild(0).gameObject.SetActive(true);
	}

	private void SetState(State newState) {
		state = newState;
	}

	[System.Serializable]
	public class LoadLang {
		public string loading;
		public string touch_any;
		public string touch_update;
		public string critical;
	}

	private void LoadAssets() {
		aoAssets = SceneManager.LoadSceneAsync("Load2", LoadSceneMode.Additive);

		lang = Global.LoadLang<LoadLang>();
		msgTxt.text = maskTxt.text = lang.loading;
	}

	[System.Serializable]
	private class RefreshRes {
		public UnitData[] m;
		public ScanData s;
	}

	[System.Serializable]
	public class UnitData {
		public long i;
		public int m;
		public string n;
		public long t;
		public int x;
		public int o;
		public int p;
	}

	[System.Serializable]
	public class ScanData {
		public int m;
		public int c;
	}

	void RefreshData() {
		StartCoroutine(NetRefresh());
	}

	IEnumerator NetRefresh() {
		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		
		WWW www = new WWW(Global.GetUrl("refresh"), form);
		yield return www;
		
		if (www.error == null) {
			List<UnitDesc> unitList = new List<UnitDesc>();
			List<IdOrder> squad = new List<IdOrder>();
			List<IdPt> team = new List<IdPt>();

			RefreshRes res = JsonUtility.FromJson<RefreshRes>(www.text);
			foreach (UnitData x in res.m) {
				UnitDesc ud = new UnitDesc();
				ud.id = x.i;
				ud.unitId = x.m;
				ud.name = x.n;
				ud.trait = x.t;
				ud.exp = x.x;
				unitList.Add(ud);
				// Only units with a positive order join the squad; after sorting, orders 3, 0 and
				// 1 give a squad of the order-1 unit, then the order-3 unit.
				if (x.o > 0) {
					squad.Add(new IdOrder(x.i, x.o));
				}
				// A non-negative value places the unit in the formation at that position.
				if (x.p >= 0) {
					team.Add(new IdPt(x.i, (ushort)x.p));
				}
			}

			squad.Sort((IdOrder x, IdOrder y) => x.order.CompareTo(y.order));
			List<long> idList = new List<long>();
			foreach (IdOrder io in squad) {
				idList.Add(io.id);
			}
			squad = null;

			DataManager.SaveMonBox(unitList);
			DataManager.SaveSquad(idList);
			DataManager.SaveFormation(team);
			unitList = null;
			idList = null;
			team = null;

			// The global:: prefix is needed because the nested Load.ScanData class hides the
			// top-level ScanData type.
			global::ScanData scanData = DataManager.LoadScan();
			scanData.unitId = res.s.m;
			scanData.chance = res.s.c;
			DataManager.SaveScan(scanData);
			scanData = null;

			// Clearing the code here means later launches skip the refresh.
			PlayerPrefs.DeleteKey("dataErrorCode");
			dataReady = true;
			CheckDone();

		} else {
			Debug.Log(www.error);

			// Data errors are final and lead to the critical message; other errors offer a retry,
			// right away if the assets are ready or later through CheckDone.
			if (Global.IsDataError(www.error)) {
				SetState(State.Critical);
				CheckDone();
				yield break;
			}

			if (assetReady) {
				Global.instance.ShowNetErrorDlg(RefreshData, true);
			} else {
				SetState(State.NetError);
			}
		}
	}

	private class IdOrder {
		public long id;
		public int order;

		public IdOrder(long i, int o) {
			id = i;
			order = o;
		}
	}
}
