/*
 * Runs the team-formation editor, where the player drags units between a storage box and the floor
 * grid. Update turns touch or mouse input into the Began, Dragging and Ended phases, and calls
 * OnBeginTouch, OnBeginDrag, OnDrag and OnEndTouch in that order. All of these share unitSelected,
 * boxUnit and one reused selection marker. Dragging a box unit moves a clone, which is placed on
 * the floor or thrown away. On exit, the formation is compared with the copy taken in Start and
 * uploaded only if it differs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class StageEditor : MonoBehaviour {
	public Transform preSelection;
	public Button trashBtn;
	public Text msgTxt;
	public Text countTxt;
	
	enum Phase {
		Began,
		Dragging,
		Ended,
	}
	/// <summary>
	/// Began means a unit was pressed but has not moved past the drag threshold, Dragging means it
	/// follows the pointer, and Ended means no gesture is active.
	/// </summary>
	Phase phase = Phase.Ended;
	Unit unitSelected;
	int fingerId;
	/// <summary>
	/// Non-null only while the selection came from the box list, and this is how later steps tell a
	/// box unit from a floor unit.
	/// </summary>
	BoxUnit boxUnit;
	/// <summary>
	/// World point where the press started, used with originalPos to move the unit by the pointer's
	/// offset.
	/// </summary>
	Vector3 touchPos;
	Vector3 originalPos;
	MonBox monBox;
	Transform selectionMarker;
	List<IdPt> listBackup;
	int teamCount;
	bool tutorialMode;
	public bool inputEnabled = true;
	
	void Start () {
		monBox = FindObjectOfType<MonBox>();
		trashBtn.interactable = false;
		listBackup = GameFloor.instance.DefenderListForSave();
		RefreshCount();
		if (Global.instance.playMode == Global.PlayMode.Tutorial) {
			TutorialDisableInput();
		}
	}
	
	void Update () {
		if (!inputEnabled) {
			return;
		}
		
		// Touch input takes priority over the mouse, so the mouse branch runs only on devices
		// without touch support.
		if (Input.touchSupported) {
			if (Input.touchCount > 0) {
				// During a gesture, only the finger that started it is followed, and other touches
				// are ignored.
				if (phase != Phase.Ended) {
					var touches = Input.touches;
					foreach (var touch in touches) {
						if (touch.fingerId == this.fingerId) {
							var worldPos = Camera.main.ScreenToWorldPoint(touch.position);
							if (touch.phase == TouchPhase.Moved) {
								if (phase == Phase.Began) {
									// A squared distance of 0.1 is about 0.32 world units of
									// movement, which must be passed before a press becomes a
									// drag.
									if ((worldPos - touchPos).sqrMagnitude > 0.1f) {
										OnBeginDrag(worldPos);
									}
								} else if (phase == Phase.Dragging) {
									OnDrag(worldPos);			
								}
							} else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
								OnEndTouch(worldPos);
							}
							break;
						}
					}
				} else {
					// With no active gesture, only the first touch can start one.
					var touch = Input.GetTouch(0);
					if (touch.phase == TouchPhase.Began) {
						var pos = (Vector3)(touch.position);
						if (IsValidTouch(pos)) {
							if (CheckTouch(pos)) {
								fingerId = touch.fingerId;
							} else {
								// A press that misses every unit clears the current selection.
								Reset();
							}
						}
					}
				}
			}
		} else if (Input.mousePresent) {
			if (phase != Phase.Ended) {
				var worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				if (Input.GetMouseButton(0)) {
					if (phase == Phase.Began) {
						if ((worldPos - touchPos).sqrMagnitude > 0.1f) {
							OnBeginDrag(worldPos);
						}
					} else if (phase == Phase.Dragging) {
						OnDrag(worldPos);
					}
				} else {
					OnEndTouch(worldPos);
				}
			} else if (Input.GetMouseButtonDown(0)) {
				var pos = Input.mousePosition;
				if (IsValidTouch(pos)) {
					if (CheckTouch(pos)) {
						// The mouse has no finger id, so 0 stands in for it.
						fingerId = 0;
					} else {
						Reset();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Rejects presses in a corner region derived from the trash button's screen position. For a
	/// button at (50, 50), only presses with x &gt; 100 or y &gt; 100 are accepted.
	/// </summary>
	bool IsValidTouch(Vector3 pos) {
		var widthAvail = trashBtn.transform.position;
		widthAvail.x += widthAvail.y;
		widthAvail.y *= 2f;
		return pos.x > widthAvail.x || pos.y > widthAvail.y;
	}
	
	bool CheckTouch(Vector3 sp) {
		var worldPos = Camera.main.ScreenToWorldPoint(sp);
		var collider = Physics2D.OverlapPoint(worldPos);
		if (collider) {
			var unit = collider.GetComponent<Unit>();
			if (unit != null) {
				touchPos = worldPos;
				OnBeginTouch(unit);
				return true;
			}
		}
		return false;
	}
	
	void OnBeginTouch(Unit unit) {
		Reset();
		phase = Phase.Began;
		Select(unit);
		// Records the unit's start position so CancelDrag can put a floor unit back.
		originalPos = unitSelected.transform.position;
	}
	
	void OnBeginDrag(Vector3 pos) {
		phase = Phase.Dragging;
		
		// A box unit is never dragged itself. Its box entry is hidden and a clone is dragged
		// instead, so the entry can be restored on cancel.
		boxUnit = unitSelected.GetComponentInParent<BoxUnit>();
		if (boxUnit != null) {
			boxUnit.gameObject.SetActive(false);
			// Detaches the marker first so that it is neither hidden with the box nor lost with
			// it.
			selectionMarker.SetParent(null);
			Select(Instantiate(unitSelected, unitSelected.transform.position, unitSelected.transform.rotation));
		}
		unitSelected.SetSortingLayer(true);
		OnDrag(pos);
	}
	
	void OnDrag(Vector3 pos) {
		if (phase == Phase.Dragging) {
			unitSelected.transform.position = this.originalPos + (pos - touchPos);
		}
	}
	
	void OnEndTouch(Vector3 pos) {
		if (phase == Phase.Dragging){
			// Only floor units can be dropped onto the box to be trashed. Box units dropped there
			// fall through to the floor check and are cancelled.
			if (!boxUnit && monBox.IsPosInside(pos)) {
				Trash();
			} else {
				var floor = GameFloor.instance;
				pos = floor.transform.InverseTransformPoint(pos);
				var pt = floor.CellFromPos(pos);
				// Only columns 4 and above accept placement, and the target cell must also be
				// free.
				if (pt.x >= 4 && floor.IsCellAvailable(pt)) {
					// The 20-unit cap applies only to units coming from the box. Moving a unit
					// already on the floor does not change the count.
					if (boxUnit != null && !CanAddToTeam()) {
						CancelDrag();
					} else {
						unitSelected.SetSortingLayer(false);
						floor.AddDefender(unitSelected, pt);
						if (boxUnit != null) {
							boxUnit.transform.SetParent(null);
							// The clone now lives on the floor, so the hidden box entry is
							// destroyed and the box list is rebuilt.
							Destroy(boxUnit.gameObject);
							monBox.ListUnits();
						}
						Select(unitSelected);
						unitSelected.GetComponent<Animator>().enabled = true;
						RefreshCount();
						// In the tutorial, placing the unit with unitId 0 locks the editor and
						// advances the tutorial.
						if (tutorialMode && unitSelected.unitId == 0) {
							TutorialDisableInput();
							var tutorial = FindObjectOfType<Tutorial>();
							tutorial.NextPhase();
						}
					}
				} else {
					CancelDrag();
				}
			}
		}
		phase = Phase.Ended;
	}

	void CancelDrag() {
		if (boxUnit != null) {
			var unit = unitSelected;
			// Passes true to include inactive objects, because the box entry is still hidden at
			// this point.
			Select(boxUnit.GetComponentInChildren<Unit>(true));
			unit.transform.SetParent(null);
			Destroy(unit.gameObject);
			boxUnit.gameObject.SetActive(true);
		} else {
			unitSelected.SetSortingLayer(false);
			unitSelected.transform.position = originalPos;
		}
	}
	
	/// <summary>
	/// Clears the selection and destroys the marker. The next Select creates a new marker.
	/// </summary>
	void Reset() {
		phase = Phase.Ended;
		unitSelected = null;
		boxUnit = null;
		if (selectionMarker != null) {
			selectionMarker.SetParent(null);
			Destroy(selectionMarker.gameObject);
			selectionMarker = null;
		}
		trashBtn.interactable = false;
		msgTxt.text = string.Empty;
	}
	
	void Select(Unit unit) {
		unitSelected = unit;
		if (selectionMarker == null) {
			selectionMarker = Instantiate(preSelection);
		}
		selectionMarker.SetParent(unitSelected.transform);
		selectionMarker.localPosition = Vector3.zero;
		// The trash button is enabled only when the selected unit is a defender.
		trashBtn.interactable = unitSelected.defender;
		msgTxt.text = "Lv." + unit.level + " " + unit.unitName;
	}
	
	public void Exit() {
		var newFormation = GameFloor.instance.DefenderListForSave();
		// In the tutorial, nothing is uploaded. The formation is handed to Tutorial, which sends
		// it with the new-user request.
		if (Global.instance.playMode == Global.PlayMode.Tutorial) {
			var tutorial = FindObjectOfType<Tutorial>();
			tutorial.ipList = newFormation;
			Global.instance.Back();
			return;
		}
		
		bool changed = false;
		// The comparison is position by position, so the same units in a different order count as
		// a change.
		if (newFormation.Count == listBackup.Count) {
			for (int i = 0 ; i < newFormation.Count; i++) {
				if (!newFormation[i].IsEqual(listBackup[i])) {
					changed = true;
					break;
				}
			}
		} else {
			changed = true;
		}
		
		if (changed) {
			Debug.Log("Saving Team");
			StartCoroutine(NetSave(newFormation));
		} else {
			Global.instance.Back();
		}
	}
	
	void NetStart() {
		Global.instance.NetStart();
		EnableInput(false);
		monBox.EnableInput(false);
	}
	
	void NetEnd() {
		Global.instance.NetEnd();
		EnableInput(true);
		monBox.EnableInput(true);
	}
	
	IEnumerator NetSave(List<IdPt> list) {
		NetStart();
		List<string> upList = new List<string>();
		// Sends a flat list that alternates unit id and packed cell, for example "5,12,7,30" for
		// two units.
		foreach (var ip in list) {
			upList.Add(ip.id.ToString());
			upList.Add(ip.ToSinglePt().ToString());
		}
		WWWForm form = new WWWForm();
		form.AddField("u0", DataManager.LoadUc());
		form.AddField("pts", string.Join(",", upList.ToArray()));
		WWW www = new WWW(Global.GetUrl("team"), form);
		yield return www;
		if (www.error == null) {
			// The formation is saved locally only after the server accepts it.
			DataManager.SaveFormation(list);
			NetEnd();
			Global.instance.Back();
		} else {
			Debug.Log(www.error);
			Global.instance.NetEnd();
			if (Global.CheckDataError(www.error)) {
				// The error dialog calls NetEnd as its callback, which re-enables the editor and
				// the box.
				Global.instance.ShowNetErrorDlg(NetEnd, false);
			}
		}
	}
	
	public void Trash() {
		if (unitSelected == null) {
			return;
		}
		// Only floor units can be trashed. The unit gets a new box entry at its current position,
		// and that entry stays selected.
		if (boxUnit == null) {
			var unit = unitSelected;
			Reset();
			boxUnit = monBox.AddBoxUnit(unit.id, unit.transform.position);
			Select(boxUnit.GetComponentInChildren<Unit>());
			GameFloor.instance.RemoveDefender(unit);
			monBox.ListUnits();
			RefreshCount();
		}
	}

	bool CanAddToTeam() {
		// teamCount is updated by RefreshCount after each placement or trash, and holds the number
		// of defenders counted at that time.
		return teamCount < 20;
	}

	void RefreshCount() {
		teamCount = GameFloor.instance.CountDefender();
		countTxt.text = string.Format("{0}/{1}", teamCount, 20);
	}

	void TutorialDisableInput() {
		EnableInput(false);
		monBox.EnableInput(false);
		var btnList = GetComponentsInChildren<Button>();
		foreach (var btn in btnList) {
			btn.interactable = false;
		}
	}
	
	public void TutorialEnableEditor(bool tutorialMode) {
		this.tutorialMode = tutorialMode;
		EnableInput(true);
		monBox.EnableInput(true);
		var btnList = GetComponentsInChildren<Button>();
		foreach (var btn in btnList) {
			// In tutorial mode, buttons whose names start with "Exit" stay disabled. Otherwise
			// every child button is enabled.
			if (!tutorialMode || 
				!btn.gameObject.name.StartsWith("Exit")
			){
				btn.interactable = true;
			}
		}
	}
	
	public void EnableInput(bool enable) {
		if (!enable) {
			// Turning input off drops any active gesture, so the next press starts from scratch.
			phase = Phase.Ended;
		}
		inputEnabled = enable;
	}
}
