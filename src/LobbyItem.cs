/*
 * One opponent row: SetContent stores the id and sets whether the fight button works, and Fight
 * passes that id to the scene's Lobby.Invade.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyItem : MonoBehaviour
{
	public Text nameTxt;
	public Text fameTxt;
	public Button fightBtn;
	string uid;

	public void SetContent(Lobby.Opponent o, bool canFight)
	{
		uid = o.i;
		nameTxt.text = o.n;
		fameTxt.text = Global.FameText(o.f);
		fightBtn.interactable = canFight;
	}

	public void Fight()
	{
		FindObjectOfType<Lobby>().Invade(uid);
	}
}
