/*
 * Runs the hunt screen. It scatters random background sprites, shows one pending wild unit from
 * the saved scan data, and lets the player catch or ignore it through server requests. Each
 * request is a coroutine that posts the stored user code, updates the saved scan data on success,
 * and then calls UpdateCtrls, which enables Catch, Lure and Ignore only while a unit is on screen.
 * When no scan is pending, Start requests a new scan, offers an ad orb whose finished video
 * triggers an ad-flagged scan, or shows the no-scan message. In tutorial mode the unit is fixed
 * and catching skips the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Advertisements;

public class Hunt : MonoBehaviour {
	const string unityAdZoneId = "rewardedVideo";
	public SpriteRenderer[] bgObjs;
	public SpriteRenderer[] bgSmallObjs;
	public Text chanceTxt;
	public GameObject ranEffect;
	public GameObject successEffect;
	public Text msgTxt;
	/// <summary>
	/// Orb the player touches to opt into a rewarded video; it stays hidden unless Start finds no
	/// scan pending and CanAd is true.
	/// </summary>
	public GetTouch adOrb;

	/// <summary>
	/// The unit on screen, or null once it has been destroyed; the null checks in Catch, Ignore and
	/// UpdateCtrls depend on it.
	/// </summary>
	private Unit unit;
	/// <summary>
	/// Held separately because InstantiateUnit moves the shadow out of the unit's hierarchy, so
	/// destroying the unit alone would leave it behind.
	/// </summary>
	private GameObject shadow;

	// Use this for initialization
	void Start () {
		msgTxt.text = string.Empty;
		adOrb.gameObject.SetActive(false);
		InitBoard();

		// In the tutorial, unit 0 is always shown, Catch buttons are highlighted and every other
		// button is disabled until TutorialEnableExit turns Exit back on.
		if (Global.instance.playMode == Global.PlayMode.Tutorial) {
			InstantiateUnit(0);
			Button[] btns = GetComponentsInChildren<Button>();
			foreach (Button b in btns) {
				if (b.gameObject.name.StartsWith("Catch")) {
					Tutorial.Highlight(b.transform);
				} else {
					b.interactable = false;
				}
			}

		} else {
			Global.instance.PlayBgm(BGM.Hunt, true);

			chanceTxt.text = string.Empty;
			ScanData dat = DataManager.LoadScan();
			// A positive chance means a scan result is still waiting to be caught or ignored;
			// catching and ignoring set it to -1.
			if (dat.chance > 0) {
				SpawnUnit(dat);
			} else {
				UpdateCtrls(false, false);
				if (dat.CanScan()) {
					StartCoroutine(NetScan(false));
				} else if (CanAd()) {
					adOrb.gameObject.SetActive(true);
					adOrb.SetPos(new Vector3(Random.Range(-4f, 4f), Random.Range(-1f, 1f), 0f));
					adOrb.EnableInput();
				} else {
					ShowNoScanMsg();
				}
			}
		}
	}

	/// <summary>
	/// Builds two columns of large sprites along the left and right edges at x = ±5, spaced at
	/// least 1 apart vertically, then drops a few small sprites in the middle.
	/// </summary>
	private void InitBoard() {
		float width = 4f;
		float height = 1f;
		Vector3 half = new Vector3(width + 1f, height + 1f);
		Vector3 pos = new Vector3(-half.x, -half.y + 1f);
		// Example for the left column: y starts at -1; adding 1.4 gives 0.4, so a sprite is placed
		// there and y becomes 1.4; adding 0.8 gives 2.2, which is above 2, so the column ends.
		while (true) {
			pos.x += Random.Range(0f, 0.5f);
			pos.y += Random.Range(0f, 3f);
			if (pos.y > half.y) {
				break;
			} else {
				// z follows y, so sprites placed higher on the board also sit farther along z.
				pos.z = pos.y;
				CreateBgObj(pos);
				// x resets to the edge so the random jitter does not add up across rows, and the
				// extra 1 on y keeps rows from overlapping.
				pos.x = -half.x;
				++pos.y;
			}
		}
		pos = new Vector3(half.x, -half.y + 1f);
		while (true) {
			pos.x += Random.Range(-0.5f, 0f);
			pos.y += Random.Range(0f, 3f);
			if (pos.y > half.y) {
				break;
			} else {
				pos.z = pos.y;
				CreateBgObj(pos);
				pos.x = half.x;
				++pos.y;
			}
		}
		// The integer Random.Range excludes its upper bound, so 2 to 5 small sprites are placed
		// within ±4 in x and ±1 in y.
		int cnt = Random.Range(2, 6);
		for (int i = 0; i < cnt; i++) {
			pos = new Vector3(Random.Range(-width, width), Random.Range(-height, height));
			pos.z = pos.y;
			SpriteRenderer bg = Instantiate(bgSmallObjs[Random.Range(0, bgSmallObjs.Length)], transform);
			bg.transform.localPosition = pos;
		}
	}

	private void CreateBgObj(Vector3 pos) {
		SpriteRenderer bg = Instantiate(bgObjs[Random.Range(0, bgObjs.Length)], transform);
		bg.transform.localPosition = pos;
	}

	private void SpawnUnit(ScanData dat) {
		msgTxt.text = string.Empty;
		InstantiateUnit(dat.unitId);
		// chance is stored in tenths of a percent, so 255 shows as "25.5%".
		chanceTxt.text = (dat.chance / 10f) + "%";
		List<UnitDesc> unitList = DataManager.LoadMonBox();
		// With 30 or more units already owned, only Ignore stays enabled and a dialog explains
		// that the box is full.
		if (unitList.Count >= 30) {
			UpdateCtrls(false, true);
			ShowUnitFullDlg();
		} else {
			UpdateCtrls(true, true);
		}
	}

	private void InstantiateUnit(int unitId) {
		unit = Instantiate(Global.instance.preUnits[unitId], transform);
		unit.transform.localPosition = Vector3.zero;
		unit.transform.localScale = Vector3.one * 2f;
		// Disabling the Unit component keeps the unit as a static display instead of letting its
		// own per-frame logic run.
		unit.enabled = false;
		shadow = unit.shadow.gameObject;
		shadow.transform.SetParent(transform);
	}

	private void DestroyUnit() {
		Destroy(unit.gameObject);
		Destroy(shadow);
		unit = null;
		shadow = null;
	}

	/// <summary>
	/// Once the unit has been destroyed, further button presses do nothing.
	/// </summary>
	public void Catch() {
		if (unit == null) return;

		// In the tutorial, the catch always succeeds locally, the Catch button is locked, and the
		// tutorial moves to its next phase.
		if (Global.instance.playMode == Global.PlayMode.Tutorial) {
			ShowSuccess();
			Button[] btns = GetComponentsInChildren<Button>();
			foreach (Button b in btns) {
				if (b.gameObject.name.StartsWith("Catch")) {
					Tutorial.KillHighlight(b.transform);
					b.interactable = false;
					break;
				}
			}
			Tutorial t = FindObjectOfType<Tutorial>();
			t.NextPhase();

		} else {
			StartCoroutine(NetCatch());
		}
	}

	public void Ignore() {
		if (unit == null) return;
		StartCoroutine(NetIgnore());
	}

	public void Exit() {
		Global.instance.Back();
	}

	public void TutorialEnableExit() {
		Button[] btns = GetComponentsInChildren<Button>();
		foreach (Button b in btns) {
			if (b.gameObject.name.StartsWith("Exit")) {
				Tutorial.Highlight(b.transform);
				b.interactable = true;
				break;
			}
		}
	}

	[System.Serializable]
	public class ScanRes {
		public int m;
		public int c;
	}

	[System.Serializable]
	public class Lang {
		public string unit_full;
		public string no_scan;
		public string ad_prompt;
	}

	/// <summary>
	/// Asks the server for a new scan result. An ad-funded scan stamps the ad timer that CanAd
	/// reads; a normal scan stamps the scan data's own time instead.
	/// </summary>
	IEnumerator NetScan(bool ad) {
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		if (ad) {
			form.AddField("ad", "1");
		}

		WWW www = new WWW(Global.GetUrl("scan"), form);
		yield return www;

		if (www.error == null) {
			ScanRes res = JsonUtility.FromJson<ScanRes>(www.text);

			ScanData dat = DataManager.LoadScan();
			dat.unitId = res.m;
			dat.chance = res.c;
			if (ad) {
				Global.SetLong("adTime", Global.UnixTimeInSeconds());
			} else {
				dat.time = Global.UnixTimeInSeconds();
			}
			DataManager.SaveScan(dat);

			if (dat.chance > 0) {
				SpawnUnit(dat);
			} else {
				ShowNoScanMsg();
			}

			Global.instance.NetEnd();

		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();

			// On error code 410 the same timestamp is still recorded, so that scan source is
			// treated as used, and the no-scan message is shown.
			if (Global.CodeFromError(www.error) == 410) {
				if (ad) {
					Global.SetLong("adTime", Global.UnixTimeInSeconds());
				} else {
					ScanData dat = DataManager.LoadScan();
					dat.time = Global.UnixTimeInSeconds();
					DataManager.SaveScan(dat);
				}
				ShowNoScanMsg();

			} else if (Global.CheckDataError(www.error)) {
				Global.instance.ShowNetErrorDlg(null, false);
			}
		}
	}

	[System.Serializable]
	private class CatchRes {
		public long i;
		public int m;
		public long t;
	}

	/// <summary>
	/// Sends the catch request. A returned id of 0 means the unit ran off; any other id is the new
	/// owned unit.
	/// </summary>
	IEnumerator NetCatch() {
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());

		WWW www = new WWW(Global.GetUrl("catch"), form);
		yield return www;
		
		if (www.error == null) {
			CatchRes res = JsonUtility.FromJson<CatchRes>(www.text);

			ScanData dat = DataManager.LoadScan();
			// The pending scan is used up whatever the outcome, so reopening the screen will not
			// show this unit again.
			dat.chance = -1;
			DataManager.SaveScan(dat);

			if (res.i == 0) {
				ranEffect.SetActive(true);
				DestroyUnit();
			} else {
				UnitDesc ud = new UnitDesc();
				ud.id = res.i;
				ud.unitId = res.m;
				ud.trait = res.t;
				List<UnitDesc> unitList = DataManager.LoadMonBox();
				unitList.Add(ud);
				DataManager.SaveMonBox(unitList);
				List<long> squad = DataManager.LoadSquad();
				// The new unit joins the squad only while the squad has fewer than 20 members;
				// otherwise it stays in the box only.
				if (squad.Count < 20) {
					squad.Add(ud.id);
					DataManager.SaveSquad(squad);
				}
				ShowSuccess();
			}

			// After a successful catch the unit stays on screen for the celebration, so the
			// buttons have to be disabled explicitly.
			UpdateCtrls(false, false);
			Global.instance.NetEnd();

		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();
			
			if (Global.CheckDataError(www.error)) {
				Global.instance.ShowNetErrorDlg(null, false);
			}
		}
	}

	/// <summary>
	/// Tells the server the unit is dismissed, then clears the pending scan, removes the unit and
	/// blanks the chance text.
	/// </summary>
	IEnumerator NetIgnore() {
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());

		WWW www = new WWW(Global.GetUrl("ignore"), form);
		yield return www;
		
		if (www.error == null) {
			ScanData dat = DataManager.LoadScan();
			dat.chance = -1;
			DataManager.SaveScan(dat);

			ShowFail();
			DestroyUnit();
			chanceTxt.text = string.Empty;

			UpdateCtrls(false, false);
			Global.instance.NetEnd();

		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();

			if (Global.CheckDataError(www.error)) {
				Global.instance.ShowNetErrorDlg(null, false);
			}
		}
	}

	private void UpdateCtrls(bool canCatch, bool canIgnore) {
		Button[] btns = GetComponentsInChildren<Button>();
		foreach (Button b in btns) {
			if (b.gameObject.name.StartsWith("Catch") || b.gameObject.name.StartsWith("Lure")) {
				// Catch and Lure share one flag, and every button stays disabled while no unit
				// exists, whatever flags are passed.
				b.interactable = canCatch && (unit != null);
			} else if (b.gameObject.name.StartsWith("Ignore")) {
				b.interactable = canIgnore && (unit != null);
			}
		}
	}

	private void ShowSuccess() {
		successEffect.SetActive(true);
		// After a 0.5 second delay the unit hops up to world y 1 in 0.1 seconds, bounces back to y
		// 0 in 0.3 seconds, and waits 3 seconds, repeating without end.
		DOTween.Sequence().Append(unit.transform.DOMoveY(1f, 0.1f).SetEase(Ease.OutQuint)).Append(unit.transform.DOMoveY(0f, 0.3f).SetEase(Ease.OutBounce)).AppendInterval(3f).SetLoops(-1).SetDelay(0.5f);
	}

	private void ShowFail() {
		ranEffect.SetActive(true);
	}
	
	private void ShowUnitFullDlg() {
		Lang lang = Global.LoadLang<Lang>();
		Global.instance.ShowOkDlg(lang.unit_full, null, false);
	}

	private void ShowNoScanMsg() {
		Lang lang = Global.LoadLang<Lang>();
		msgTxt.text = lang.no_scan;
	}

	// AD
	public static bool CanAd() {
		// Needs a loaded rewarded video and a check, passed the seconds since the last ad scan and
		// 600, through Global.HasIntervalElapsed.
		return Advertisement.IsReady(unityAdZoneId) && Global.HasIntervalElapsed(Global.UnixTimeInSeconds() - Global.GetLong("adTime"), 600);
	}

	/// <summary>
	/// Consent is remembered in PlayerPrefs, so the prompt appears only until the player accepts
	/// once.
	/// </summary>
	public void OnOrbTouched() {
		if (PlayerPrefs.GetInt("adEnable", 0) == 1) {
			ShowAd();
		} else {
			Lang lang = Global.LoadLang<Lang>();
			Global.instance.ShowOkCancelDlg(lang.ad_prompt, EnableAd, DeclineAd, false);
		}
	}

	private void EnableAd() {
		PlayerPrefs.SetInt("adEnable", 1);
		ShowAd();
	}

	/// <summary>
	/// Input is turned back on so the orb can be touched again after declining.
	/// </summary>
	private void DeclineAd() {
		adOrb.EnableInput();
	}

	/// <summary>
	/// The orb is hidden before the video, and a skipped or failed video does not bring it back.
	/// </summary>
	private void ShowAd() {
		adOrb.gameObject.SetActive(false);
		UnityAdShow();
	}

	private void UnityAdShow() {
		if (Advertisement.IsReady(unityAdZoneId)) {
			var options = new ShowOptions { resultCallback = UnityAdResult };
			Advertisement.Show(unityAdZoneId, options);
		}
	}
	
	void UnityAdResult (ShowResult result) {
		switch (result) {
		// Only a fully watched video grants the extra scan.
		case ShowResult.Finished:
			StartCoroutine(NetScan(true));
			break;
		case ShowResult.Skipped:
			break;
		case ShowResult.Failed:
			Debug.LogError("The ad failed to be shown.");
			break;
		}
	}
}
