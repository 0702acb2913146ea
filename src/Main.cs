/*
 * Drives the main menu: outside the tutorial it shows name, fame, scan status and a random tip,
 * and inside it disables buttons and advances or highlights tutorial steps. Menu actions set
 * Global.instance.playMode where needed and load scenes, keeping Tutorial mode when it is active.
 * Renaming runs from Rename to a text dialog, then OnRenameOk, which filters the input, then
 * NetRename, which stores the name only on success. Scan status is checked again when the app
 * resumes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Main : MonoBehaviour
{
	public ScanSign scanSign;
	public Text nameTxt;
	public Text fameTxt;
	public DialogBase settingsDlg;
	public DialogBase creditDlg;
	public Text tipTxt;
	/// <summary>
	/// Set only outside the tutorial, so OnApplicationPause rechecks the scan only then.
	/// </summary>
	bool scannerOn;

	[Serializable]
	public class Lang
	{
		public string rename_prompt;
	}

	[Serializable]
	public class Tip
	{
		public string[] tips;
	}


	void Start()
	{
		if (Global.instance.playMode == Global.PlayMode.Tutorial)
		{
			Global.instance.PlayBgm(BGM.Title, true);

			nameTxt.text = string.Empty;
			fameTxt.text = string.Empty;
			tipTxt.text = string.Empty;

			Tutorial tutorial = FindObjectOfType<Tutorial>();
			Button[] btns = GetComponentsInChildren<Button>();
			// Outside the scan phase every button is disabled and the tutorial is advanced at
			// once; the scan sign shows found before the Upgrade phase and is reset from then on.
			if (tutorial.phase != Tutorial.Phase.Scan)
			{
				foreach (Button b in btns)
				{
					b.interactable = false;
				}

				if (tutorial.phase < Tutorial.Phase.Upgrade)
				{
					this.scanSign.SetFound();
				}
				else
				{
					this.scanSign.Reset();
				}
				tutorial.NextPhase();
			}
			else
			{
				foreach (Button b in btns)
				{
					// In the scan phase only buttons named with a Team prefix are highlighted and
					// left enabled.
					if (b.gameObject.name.StartsWith("Team"))
					{
						Tutorial.Highlight(b.transform);
					}
					else
					{
						b.interactable = false;
					}
				}
				this.scanSign.Reset();
			}
		}
		else
		{
			Global.instance.PlayBgm(BGM.Main, true);

			nameTxt.text = PlayerPrefs.GetString("userName");
			fameTxt.text = Global.FameText();
			CheckScan();
			DisplayTip();
			scannerOn = true;
		}
	}

	public void SquadScene()
	{
		Global.instance.playMode = Global.PlayMode.Squad;
		SceneManager.LoadScene("Squad");
	}

	public void FormationScene()
	{
		// Tutorial mode is kept rather than overwritten.
		if (Global.instance.playMode != Global.PlayMode.Tutorial)
		{
			Global.instance.playMode = Global.PlayMode.Formation;
		}
		GameLoader.LoadGame();
	}

	public void ChallengeScene()
	{
		SceneManager.LoadScene("Challenge");
	}

	public void MonBoxScene()
	{
		SceneManager.LoadScene("MonBox");
	}

	public void Scan()
	{
		if (Global.instance.playMode != Global.PlayMode.Tutorial)
		{
			Global.instance.playMode = Global.PlayMode.Scan;
		}
		SceneManager.LoadScene("Hunt");
	}

	public void LobbyScene()
	{
		SceneManager.LoadScene("Lobby");
	}

	public void VisitScene()
	{
		SceneManager.LoadScene("Visit");
	}

	public void TutorialEnableScan()
	{
		Button[] btns = GetComponentsInChildren<Button>();
		foreach (Button b in btns)
		{
			// Only the first Scan-prefixed button is enabled and highlighted.
			if (b.gameObject.name.StartsWith("Scan"))
			{
				b.interactable = true;
				Tutorial.Highlight(b.transform);
				break;
			}
		}
	}

	void CheckScan()
	{
		ScanData dat = DataManager.LoadScan();
		// Found takes priority: a positive chance shows found even when scanning is possible, and
		// the ad check is only a fallback for available.
		if (dat.chance > 0)
		{
			scanSign.SetFound();
		}
		else if (dat.CanScan() || Hunt.CanAd())
		{
			scanSign.SetAvailable();
		}
		else
		{
			scanSign.Reset();
		}
	}

	void DisplayTip()
	{
		Tip t = Global.LoadTip<Tip>();
		// Range with ints excludes the upper bound, so the index runs from 0 to Length - 1.
		tipTxt.text = t.tips[UnityEngine.Random.Range(0, t.tips.Length)];
	}

	public void Settings()
	{
		settingsDlg.Show();
	}

	void OnRenameOk(string text)
	{
		// The trimmed text is what gets compared and sent; blank or unchanged names make no
		// request.
		text = text.Trim();
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		if (text.Equals(PlayerPrefs.GetString("userName", string.Empty)))
		{
			return;

		}

		StartCoroutine(NetRename(text));
	}

	public void Rename()
	{
		settingsDlg.Dismiss();
		Lang lang = Global.LoadLang<Lang>();
		Global.instance.dialog.Show(lang.rename_prompt, PlayerPrefs.GetString("userName", string.Empty), OnRenameOk, true);
	}

	public void Credit()
	{
		settingsDlg.Dismiss();
		creditDlg.Show();
	}

	IEnumerator NetRename(string text)
	{
		Global.instance.NetStart();

		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		form.AddField("n", text);
		WWW www = new WWW(Global.GetUrl("rename"), form);
		yield return www;
		if (www.error == null)
		{
			// The name is stored locally only after the server accepts it.
			PlayerPrefs.SetString("userName", text);
			nameTxt.text = text;
			Global.instance.NetEnd();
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

	void OnApplicationPause(bool pauseStatus)
	{
		// Only a resume, not a pause, triggers the check, and only once Start has run outside the
		// tutorial.
		if (scannerOn && !pauseStatus)
		{
			CheckScan();
		}
	}
}
