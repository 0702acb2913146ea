/*
 * Fills one list row from a Visit.FbUser and sends its buttons to the scene's Visit component with
 * the stored fbid and uid. SetContent must run before Fight or Visit, because it sets the ids they
 * read. The avatar, and the name on the player's own row, arrive later through Graph API
 * callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class FbItem : MonoBehaviour
{
	public Text nameTxt;
	public Text fameTxt;
	public Button fightBtn;
	public Button visitBtn;
	public RawImage icon;

	string fbid;
	string uid;

	public void SetContent(Visit.FbUser user, bool canFight, bool canVisit, bool me = false) 
	{
		uid = user.id;
		fbid = user.fbid;
		nameTxt.text = user.name;
		fameTxt.text = "Fame " + user.fame;
		// The player's own row hides both buttons and swaps in the name returned by the /me
		// request.
		if(me) {
			fightBtn.gameObject.SetActive(false);
			visitBtn.gameObject.SetActive(false);
			// My name
			FB.API("/me?fields=name", HttpMethod.GET, MeCallback);
		} else {
			fightBtn.gameObject.SetActive(true);
			visitBtn.gameObject.SetActive(true);
			fightBtn.interactable = canFight;
			visitBtn.interactable = canVisit;
		}
		FB.API(string.Format("/{0}/picture", fbid), HttpMethod.GET, PicCallback);
	}

	public void Fight()
	{
		FindObjectOfType<Visit>().Invade(fbid, uid);
	}

	private void PicCallback(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error))
		{
			Debug.Log(result.Error);
		}
		else if (!result.Cancelled)
		{
			icon.texture = result.Texture;
		}
	}

	private void MeCallback(IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
		{
			nameTxt.text = result.ResultDictionary["name"].ToString();
		}
	}

	public void Visit()
	{
		FindObjectOfType<Visit>().DoVisit(fbid, uid);
	}
}
