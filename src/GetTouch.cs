using UnityEngine;

/// <summary>
/// A touchable orb on the scan screen: a press on its collider while input is on turns input off
/// and tells the Hunt screen.
/// </summary>
public class GetTouch : MonoBehaviour {
	Collider2D coll;
	bool inputEnabled;

	void Awake() {
		coll = GetComponent<Collider2D>();
	}

	void Update() {
		if (inputEnabled && Global.IsTouched()) {
			Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			if (Physics2D.OverlapPoint(pos) == coll) {
				inputEnabled = false;
				FindObjectOfType<Hunt>().OnOrbTouched();
			}
		}
	}

	public void SetPos(Vector3 pos) {
		transform.position = pos;
	}

	public void EnableInput() {
		inputEnabled = true;
	}
}
