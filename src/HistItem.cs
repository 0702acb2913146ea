using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One fight against the player: the attacker, whether the defence won, a fight back button and a
/// rehearsal against the attacker's squad.
/// </summary>
public class HistItem : MonoBehaviour {
	public Text nameTxt;
	public Text fameTxt;
	public Text resultTxt;
	public Button fightBtn;
	public Button simulBtn;
	string uid;

	public void SetContent(Lobby.Hist h, bool canFight) {
		uid = h.i;
		nameTxt.text = h.n;
		fameTxt.text = Global.FameText(h.f);
		resultTxt.text = h.w != 0 ? "Won" : "Lost";
		fightBtn.interactable = canFight;
	}

	public void Fight() {
		FindObjectOfType<Lobby>().Invade(uid);
	}

	public void Simul() {
		FindObjectOfType<Lobby>().Simul(uid);
	}
}
