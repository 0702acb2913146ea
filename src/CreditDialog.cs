/*
 * At start, shows the text of the "credit" text resource in the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditDialog : DialogBase
{
	public Text txt;

	void Start()
	{
		TextAsset t = Resources.Load<TextAsset>("credit");
		txt.text = t.text;
	}
}
