using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// One entry of a unit box: a shown, disabled unit and its name, named by the unit id so the box
/// can find it again.
/// </summary>
public class BoxUnit : MonoBehaviour {
	public Text nameText;

	/// <summary>
	/// result is set on the Result screen, where the entry shows the level the unit reached.
	/// </summary>
	public void FromDesc(UnitDesc desc, bool result) {
		gameObject.name = desc.id.ToString();
		Unit unit = Instantiate(Global.instance.preUnits[desc.unitId], transform);
		unit.transform.localPosition = Vector3.zero;
		unit.enabled = false;
		unit.FromDesc(desc);
		nameText.text = result ? "Lv." + unit.level + " " + unit.unitName : unit.unitName;
	}

	/// <summary>
	/// pos: local position of the entry's cell; the entry slides there from where it stands.
	/// </summary>
	public void SetPos(Vector3 pos) {
		transform.DOKill();
		transform.DOLocalMove(pos, 0.2f);
	}
}
