/*
 * When the dialog starts, fills the rename and credit labels from the language data loaded through
 * Global.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsDialog : DialogBase {
	[Serializable]
	public class Lang {
		public string rename;
		public string credit;
	}
	public Text renameTxt;
	public Text creditTxt;

	void Start() {
		Lang lang = Global.LoadLang<Lang>();
		renameTxt.text = lang.rename;
		creditTxt.text = lang.credit;
	}
}
