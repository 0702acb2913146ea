/*
 * Drives the first-run tutorial, which stays alive across scene loads. Each tap advances through
 * one shared phrase list. An empty phrase ends the current phase's dialog and unlocks the matching
 * scene's controls. Those scenes call NextPhrase to move on. At the name phase, the player's name
 * and the formation stored by StageEditor.Exit are posted to create an account. The server's ids
 * are then saved locally and the Main scene is loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class Tutorial : MonoBehaviour {
	public enum Phase {
		Start,
		Welcome,
		Main,
		Scan,
		/// <summary>
		/// Formation and Upgrade are aliases with the same values as Scan and TeamFree, so switch
		/// cases and phase++ treat each pair as one phase.
		/// </summary>
		Formation = Scan,
		Team,
		TeamFree,
		Upgrade = TeamFree,
		Name,
	}

	[System.Serializable]
	class NewUc {
		public string uc;
		public long m1;
		public long m2;
	}
	
	[System.Serializable]
	class Lang {
		public string[] phrase;
		public string enter_name;
	}
	
	Dialog dialog;
	public Phase phase;
	public List<IdPt> ipList;
	string userName;
	Lang lang;
	int phraseIdx;

	void Start() {
		// Keeps the tutorial object across scene changes so that phase, phrase position and ipList
		// carry over.
		DontDestroyOnLoad(gameObject);
		dialog = Global.instance.dialog;
		var tutorialTxt = Resources.Load<TextAsset>("lang/tutorial_en").text;
		lang = JsonUtility.FromJson<Lang>(tutorialTxt);
		Global.instance.playMode = Global.PlayMode.Tutorial;
		GameLoader.LoadGame();
	}

	void Update() {
		// A tap advances the dialog only when it is visible and not animating.
		if (dialog.IsVisible() && Global.IsTouched() && dialog.IsIdle()) {
			DisplayMsg();
		}
	}
	
	public void NextPhase() {
		// Relies on the enum values being consecutive, so the increment moves to the next declared
		// phase.
		phase++;
		Invoke("DisplayMsg", 1f);
	}
	
	void DisplayMsg() {
		var msg = NextPhrase();
		// An empty phrase in the list marks the end of a phase's messages, so phrases for all
		// phases are stored in one array.
		if (msg.Length == 0) {
			if (phase == Phase.Name) {
				dialog.Show(lang.enter_name, string.Empty, OnNameEntered, false);
			} else {
				dialog.Dismiss();
				switch(phase) {
				case Phase.Welcome:
					Invoke("Engage", 1f);
					break;
				case Phase.Main:
					var main = FindObjectOfType<Main>();
					main.TutorialEnableScan();
					break;
				case Phase.Scan:
					var hunt = FindObjectOfType<Hunt>();
					hunt.TutorialEnableExit();
					break;
				case Phase.Team:
				case Phase.TeamFree:
					var editor = FindObjectOfType<StageEditor>();
					// During the Team phase the editor is enabled with Exit buttons locked. During
					// TeamFree everything is unlocked.
					editor.TutorialEnableEditor(phase == Phase.Team);
					break;
				}
			}
		} else {
			dialog.Show(msg);
		}
	}
	
	string NextPhrase() {
		// The index only moves forward, and each call uses up exactly one phrase.
		return lang.phrase[phraseIdx++];
	}
	
	void Engage() {
		var floor = FindObjectOfType<GameFloor>();
		floor.Engage();
	}
	
	public static void Highlight(Transform form) {
		// Pulses the scale up to 1.3 every 0.4 seconds and back, repeating with no end until
		// KillHighlight is called.
		form.DOScale(1.3f, 0.4f).SetLoops(-1, LoopType.Yoyo);
	}
	
	public static void KillHighlight(Transform form) {
		form.DOKill(false);
		form.localScale = Vector3.one;
	}
	
	void OnNameEntered(string text) {
		userName = text.Trim();
		// A blank or whitespace-only name is ignored and the dialog stays open.
		if (userName.Length <= 0) {
			return;
		}
		Post();
	}
	
	void Post() {
		dialog.Dismiss();
		StartCoroutine(NetNewUser());
	}
	
	IEnumerator NetNewUser() {
		Global.instance.NetStart();
		List<string> intList = new List<string>();
		foreach (var ip in ipList) {
			intList.Add(ip.id.ToString());
			intList.Add(ip.ToSinglePt().ToString());
		}
		WWWForm form = new WWWForm();
		form.AddField("name", userName);
		form.AddField("pts", string.Join(",", intList.ToArray()));
		WWW www = new WWW(Global.GetUrl("newusr"), form);
		yield return www;
		if (www.error == null) {
			var res = JsonUtility.FromJson<NewUc>(www.text);
			DataManager.SaveUc(res.uc);
			List<UnitDesc> unitList = new List<UnitDesc>();
			var ud = new UnitDesc();
			ud.id = res.m1;
			ud.unitId = 1;
			ud.trait = Unit.traitPushy;
			unitList.Add(ud);
			ud = new UnitDesc();
			ud.id = res.m2;
			ud.unitId = 0;
			unitList.Add(ud);
			DataManager.SaveMonBox(unitList);
			List<long> idList = new List<long>();
			idList.Add(res.m1);
			idList.Add(res.m2);
			DataManager.SaveSquad(idList);
			// The formation uses ids 1 and 2 as placeholders for the two starter units. These are
			// replaced by the ids the server returned before saving.
			foreach (var ip in ipList) {
				if (ip.id == 1) {
					ip.id = res.m1;
				} else if (ip.id == 2) {
					ip.id = res.m2;
				}
			}
			DataManager.SaveFormation(ipList);
			
			Global.instance.playMode = Global.PlayMode.Invade;
			PlayerPrefs.SetString("userName", userName);
			Global.instance.NetEnd();
			Destroy(gameObject);
			SceneManager.LoadScene("Main");
		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();
			// The retry callback is Post, which dismisses the dialog and sends the request again.
			Global.instance.ShowNetErrorDlg(Post, true);
		}
	}
}
