/*
 * Shows the player's units as a scrollable grid and lets them select, inspect, rename or release a
 * unit. Awake picks the unit list: a fixed pair in tutorial mode, the handed-over invaders in
 * Result mode, or the saved box otherwise. Start works out the screen and world bounds, the column
 * count and the first cell's position before ListUnits lays the grid out, so it has to run first.
 * Update drives a small phase state machine from touch or mouse: a press on a unit selects it,
 * holding it opens a dialog, and a press on empty space scrolls vertically with rubber-banding and
 * a fling. Rename and release post to the server, then update and save the list; while a dialog or
 * request is open, input is turned off here and in any SquadBox or StageEditor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonBox : MonoBehaviour {
    /// <summary>
    /// Fill derives cols from the available width; Specified keeps cols and pulls the right edge in
    /// to fit them.
    /// </summary>
    public enum ColType {
        Fill, Specified
    }

    public enum Mode {
        Component,
        Roster,
        Result
    }

    /// <summary>
    /// Began means pressed on a unit and not yet moved; Dragging means moved past the threshold, so
    /// no dialog follows; Ended means idle, with the box easing toward posToGo; Scrolling means
    /// following the pointer.
    /// </summary>
    private enum Phase {
        Began,
        Dragging,
        Ended,
        Scrolling
    }

    [Serializable]
    public class Lang {
        public string release_prompt;
        public string cannot_release;
        public string rename_prompt;
    }
    public ColType colType;
    public int cols = 2;
    public float unitWidth = 1.5f;
    public float unitHeight = 1.8f;
    public float paddingHor = 0.3f;
    public float paddingVer = 0.2f;
    public float marginLeft;
    public float marginTop;

    /// <summary>
    /// Order matters: ListUnits places entries in this order, and release and rename find entries
    /// by id and save the whole list.
    /// </summary>
    [HideInInspector]
    public List<UnitDesc> unitList;
    public BoxUnit preBoxUnit;
    public Button backBtn;
    public Mode mode;
    public Button[] unitBtns;
    public Text countTxt;
    public bool inputEnabled = true;

    public UnitDialog unitDlg;
    public Transform preSelection;
    public Transform unitEffect;

    /// <summary>
    /// Starts idle so the first press can begin an interaction.
    /// </summary>
    private Phase phase = Phase.Ended;
    private Transform selectionMarker;
    private Vector3 basePos;
    /// <summary>
    /// Highest y the box may be moved to. The lowest is 0, and ListUnits recomputes this on every
    /// layout.
    /// </summary>
    private float scrollMaxY;
    /// <summary>
    /// Local y of the visible area's bottom edge, which ListUnits compares with the lowest row to
    /// size the scroll range.
    /// </summary>
    private float visibleMaxY;
    /// <summary>
    /// Screen-pixel bounds of the list area, used to test where a press starts.
    /// </summary>
    private Vector3 scrTopRight;
    private Vector3 scrBottomLeft;
    /// <summary>
    /// The same bounds in world space, with margins applied.
    /// </summary>
    private Vector3 posTopRight;
    private Vector3 posBottomLeft;
    /// <summary>
    /// Box position and pointer position at the start of a scroll. The drag offset is measured from
    /// these.
    /// </summary>
    private Vector3 scrollStartPos;
    private Vector3 scrollStartTouchPos;
    /// <summary>
    /// World position the box eases to while idle. Zero is the unscrolled rest position.
    /// </summary>
    private Vector3 posToGo;
    /// <summary>
    /// Decaying sum of per-frame scroll movement. OnEndScroll adds it as a fling, and SmoothDamp
    /// then takes over the same field.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private int fingerId;
    private Vector3 touchPos;
    private float touchTime;
    private Unit unitSelected;
    private SquadBox squadBox;
    private StageEditor stageEditor;

    void Awake() {
        // The tutorial uses two fixed entries instead of save data.
        if (Global.instance.playMode == Global.PlayMode.Tutorial) {
            unitList = new List<UnitDesc>();
            UnitDesc desc = new UnitDesc();
            desc.id = 1;
            desc.unitId = 1;
            unitList.Add(desc);
            desc = new UnitDesc();
            desc.id = 2;
            desc.unitId = 0;
            unitList.Add(desc);
        } else if (mode == Mode.Result) {
            // Copies the invaders into a new list, then clears the global field so it is not
            // picked up again.
            unitList = new List<UnitDesc>(Global.instance.invaders);
            Global.instance.invaders = null;
        } else {
            unitList = DataManager.LoadMonBox();
        }
    }

    void Start() {
        squadBox = FindObjectOfType<SquadBox>();
        stageEditor = FindObjectOfType<StageEditor>();

        Camera cam = Camera.main;
        scrTopRight = new Vector3(cam.pixelWidth, cam.pixelHeight, 0f);
        scrBottomLeft = new Vector3(0f, 0f, 0f);
        if (backBtn != null) {
            // Lifts the bottom edge to twice the back button's y, so the list stays above the
            // button strip.
            scrBottomLeft.y = backBtn.transform.position.y * 2f;
        }
        posTopRight = cam.ScreenToWorldPoint(scrTopRight);
        posBottomLeft = cam.ScreenToWorldPoint(scrBottomLeft);

        posBottomLeft.x += marginLeft;
        // Recomputes the screen bound after the left margin is applied, so touch tests match the
        // world bound.
        scrBottomLeft = cam.WorldToScreenPoint(posBottomLeft);
        posTopRight.y -= marginTop;

        // calculate cols or right position
        if (colType == ColType.Fill) {
            // Example: width 10 minus 2 × 0.3 padding gives 9.4, and 9.4 / 1.5 floors to 6
            // columns. If cols comes out 0 or 1, ListUnits puts every entry on its own row.
            float width = posTopRight.x - posBottomLeft.x;
            width -= paddingHor * 2;
            cols = Mathf.FloorToInt(width / unitWidth);
        } else {
            // Example: with cols 2 the right edge sits 0.6 + 2 × 1.5 = 3.6 past the left edge.
            posTopRight.x = posBottomLeft.x + paddingHor * 2f + cols * unitWidth;
        }
        // Done after the column step because that step may have moved the right edge.
        scrTopRight = cam.WorldToScreenPoint(posTopRight);

        Vector3 lb = transform.InverseTransformPoint(posBottomLeft);
        visibleMaxY = lb.y;

        // The first cell's centre is the top-left corner moved in by the padding and half a cell.
        // Example: corner (-4, 3) gives (-2.95, 1.9) with the default sizes.
        basePos = new Vector3(posBottomLeft.x, posTopRight.y, 0f);
        basePos = transform.InverseTransformPoint(basePos);
        basePos.z = 0f;
        basePos.x += paddingHor + unitWidth / 2f;
        basePos.y -= paddingVer + unitHeight / 2f;

        posToGo = Vector3.zero;

        // Layout needs basePos and visibleMaxY from above. Reset then leaves the unit buttons
        // disabled until something is selected.
        ListUnits();
        RefreshCountMsg();
        Reset();
    }
    void Update() {
        // Turned off while dialogs or requests are open; see DisableInput.
        if (!inputEnabled) {
            return;
        }
        // Touch input is used when supported; the mouse is read only otherwise.
        if (Input.touchSupported) {
            if (Input.touchCount > 0) {
                // During an interaction, only the finger that started it is followed, matched by
                // fingerId.
                if (phase != Phase.Ended) {
                    Touch[] touches = Input.touches;
                    for (int i = 0; i < touches.Length; i++) {
                        Touch touch = touches[i];
                        if (touch.fingerId == fingerId) {
                            Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
                            if (touch.phase == TouchPhase.Moved) {
                                if (phase == Phase.Began) {
                                    // The squared threshold of 0.1 is about 0.32 world units of
                                    // movement. Past it, the press becomes a drag and the
                                    // long-press dialog no longer fires.
                                    if ((pos - touchPos).sqrMagnitude > 0.1f) {
                                        phase = Phase.Dragging;
                                    }
                                } else if (phase == Phase.Scrolling) {
                                    OnScroll(pos);
                                }
                            } else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
                                if (phase == Phase.Scrolling) {
                                    OnEndScroll(pos);
                                } else {
                                    OnEndTouch();
                                }
                            }
                            break;
                        }
                    }
                } else if (Input.GetTouch(0).phase == TouchPhase.Began) {
                    Touch touch = Input.GetTouch(0);
                    Vector3 pos = touch.position;
                    if (IsValidTouch(pos)) {
                        // A hit on a unit wins; otherwise the press tries to start a scroll. The
                        // finger is recorded only if one of them took it.
                        if (CheckTouch(pos) || CheckScroll(pos)) {
                            fingerId = touch.fingerId;
                        }
                    }
                }
            }
        } else if (Input.mousePresent) {
            if (phase != Phase.Ended) {
                Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Holding the button stands in for a moved touch, and releasing it ends the
                // interaction.
                if (Input.GetMouseButton(0)) {
                    if (phase == Phase.Began) {
                        if ((pos - touchPos).sqrMagnitude > 0.1f) {
                            phase = Phase.Dragging;
                        }
                    } else if (phase == Phase.Scrolling) {
                        OnScroll(pos);
                    }
                } else {
                    if (phase == Phase.Scrolling) {
                        OnEndScroll(pos);
                    } else {
                        OnEndTouch();
                    }
                }
            } else if (Input.GetMouseButtonDown(0)) {
                Vector3 pos = Input.mousePosition;
                if (IsValidTouch(pos)) {
                    if (CheckTouch(pos) || CheckScroll(pos)) {
                        fingerId = 0;
                    }
                }
            }
        }

        // While idle, the box eases to posToGo with a 0.09 s smoothing time. This settles
        // overscroll and finishes flings.
        if (phase == Phase.Ended) {
            if (transform.position != posToGo) {
                transform.position = Vector3.SmoothDamp(transform.position, posToGo, ref velocity, 0.09f);
            }
        } else if (phase == Phase.Began) {
            // Holding on a unit for 0.8 s without dragging opens its dialog. ShowUnitDlg disables
            // input, which sets the phase to Ended, so this fires once.
            if (Time.time - touchTime >= 0.8f) {
                ShowUnitDlg();
            }
        }
    }

    /// <summary>
    /// Inclusive test against the list's screen-pixel bounds.
    /// </summary>
    public bool IsScrInside(Vector3 pos) {
        return (pos.x >= scrBottomLeft.x && pos.x <= scrTopRight.x &&
            pos.y >= scrBottomLeft.y && pos.y <= scrTopRight.y);
    }
    /// <summary>
    /// Inclusive test against the list's world-space bounds.
    /// </summary>
    public bool IsPosInside(Vector3 pos) {
        return (pos.x >= posBottomLeft.x && pos.x <= posTopRight.x &&
            pos.y >= posBottomLeft.y && pos.y <= posTopRight.y);
    }

    /// <summary>
    /// pos: screen position in pixel
    /// </summary>
    bool IsValidTouch(Vector3 sp) {
        // In Roster mode, presses must start inside the list area; other modes accept the whole
        // screen here.
        if (mode == Mode.Roster) {
            return IsScrInside(sp);
        } else {
            return true;
        }
    }
    /// <summary>
    /// pos: screen position in pixel
    /// </summary>
    bool CheckTouch(Vector3 sp) {
        // Result mode never selects units, so presses there can only scroll.
        if (mode == Mode.Result) {
            return false;
        }
        Vector3 lp = Camera.main.ScreenToWorldPoint(sp);
        // Only a collider that carries a Unit counts as a hit. touchPos is kept in world space for
        // the drag threshold.
        Collider2D col = Physics2D.OverlapPoint(lp);
        if (col) {
            Unit unit = col.GetComponent<Unit>();
            if (unit != null) {
                touchPos = lp;
                OnBeginTouch(unit);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// pos: screen position in pixel
    /// </summary>
    bool CheckScroll(Vector3 pos) {
        // Resets first, so any press that misses a unit clears the selection and disables the
        // buttons, even outside the list area.
        Reset();
        if (IsScrInside(pos)) {
            OnBeginScroll(Camera.main.ScreenToWorldPoint(pos));
            return true;
        }
        return false;
    }
    void OnBeginTouch(Unit unit) {
        phase = Phase.Began;
        touchTime = Time.time;
        Select(unit);
    }
    void OnEndTouch() {
        phase = Phase.Ended;
    }
    public void OnBeginScroll(Vector3 pos) {
        // Only starts from idle. CheckScroll's Reset has just made sure of that.
        if (phase != Phase.Ended) { return; }
        phase = Phase.Scrolling;
        scrollStartTouchPos = pos;
        scrollStartPos = transform.position;
        // Clears any earlier fling so it does not carry into the new drag.
        velocity = Vector3.zero;
    }
    public void OnScroll(Vector3 pos) {
        if (phase != Phase.Scrolling) { return; }
        // follow vertical movement only
        Vector3 newPos = scrollStartPos + (pos - scrollStartTouchPos);
        newPos.x = scrollStartPos.x;
        if (newPos.y < 0f) {
            // Rubber-band: overshoot past either limit is halved. Example: with scrollMaxY 4, a
            // drag to 6 shows 5, and a drag to -2 shows -1.
            newPos.y = newPos.y / 2f;
        } else if (newPos.y > scrollMaxY) {
            newPos.y = newPos.y - (newPos.y - scrollMaxY) / 2f;
        }
        // Halving the old value each frame keeps the most recent movement dominant.
        velocity = velocity / 2 + (newPos - transform.position);
        transform.position = newPos;
    }
    public void OnEndScroll(Vector3 pos) {
        OnScroll(pos);
        // The fling target is the current position plus the recent movement, clamped to [0,
        // scrollMaxY]. Example: y 3 with velocity 0.5 aims at 3.5, which is clamped to 3 if that
        // is the limit.
        posToGo = transform.position + velocity;
        if (posToGo.y < 0f) {
            posToGo.y = 0f;
        } else if (posToGo.y > scrollMaxY) {
            posToGo.y = scrollMaxY;
        }
        phase = Phase.Ended;
    }
    /// <summary>
    /// Places every entry in grid order and recomputes the scroll range. It is called at start and
    /// again after a release.
    /// </summary>
    public void ListUnits() {
        // find available pos
        GameFloor gameFloor = FindObjectOfType<GameFloor>();

        Vector3 pos = basePos;
        scrollMaxY = 0f;
        float lowestY = pos.y;
        int realCols = 0;
        foreach (UnitDesc desc in unitList) {
            // recycle if available
            string name = desc.id.ToString();
            // Children named by id are reused and only moved. New entries are created unless the
            // game floor already has that id or the squad holds it. Skipped entries take no grid
            // slot.
            Transform trans = transform.FindChild(name);
            if (trans != null) {
                trans.GetComponent<BoxUnit>().SetPos(pos);
            } else {
                // exclude units of squad and one in game
                if (gameFloor != null && gameFloor.transform.FindChild(name) != null) {
                    continue;
                } else if (squadBox != null && squadBox.squadIdList.Contains(desc.id)) {
                    continue;
                } else {
                    // new
                    NewBoxUnit(desc, pos);
                }
            }

            // Tracks the centre y of the last placed row.
            lowestY = pos.y;

            // Example with cols 2: two entries go at base x and base x + 1.5, then x resets and y
            // drops by one unit height.
            realCols++;
            if (realCols < cols) {
                pos.x += unitWidth;
            } else {
                pos.x = basePos.x;
                pos.y -= unitHeight;
                realCols = 0;
            }
        }
        // With one row or none, lowestY still equals the base and the range stays 0.
        if (lowestY != basePos.y) {
            // Turns the last row's centre into the content's bottom edge. Example: visibleMaxY -3
            // and lowestY -5 give an edge of -6.1 and scrollMaxY 3.1.
            lowestY -= paddingVer + unitHeight / 2f;
            if (lowestY < visibleMaxY) {
                scrollMaxY = visibleMaxY - lowestY;
            }
        }
        // After the list shrinks, this keeps the idle target inside the new range.
        if (posToGo.y > scrollMaxY) {
            posToGo.y = scrollMaxY;
        }
    }
    /// <summary>
    /// pos: local position
    /// </summary>
    BoxUnit NewBoxUnit(UnitDesc desc, Vector3 pos) {
        // Created as a child of this box at a local position. In Result mode, FromDesc gets true.
        BoxUnit bu = Instantiate(preBoxUnit, transform);
        bu.transform.localPosition = pos;
        bu.FromDesc(desc, mode == Mode.Result);
        bu.SetPos(pos);
        // The optional spawn effect is attached to the entry and destroyed after 3 s.
        if (unitEffect != null) {
            Transform eff = Instantiate(unitEffect, bu.transform);
            eff.transform.localPosition = Vector3.zero;
            Destroy(eff.gameObject, 3f);
        }
        return bu;
    }
    /// <summary>
    /// pos: global position
    /// </summary>
    public BoxUnit AddBoxUnit(long id, Vector3 pos) {
        // Converts the world position to local. Throws InvalidOperationException when no entry has
        // that id. It does not touch the grid slots or the scroll range.
        foreach (UnitDesc desc in unitList) {
            if (desc.id == id) {
                return NewBoxUnit(desc, transform.InverseTransformPoint(pos));
            }
        }
        throw new System.InvalidOperationException();
    }

    void Reset() {
        phase = Phase.Ended;
        unitSelected = null;
        // Destroy is deferred to the end of the frame, so the marker is detached first to leave
        // the unit at once.
        if (selectionMarker != null) {
            selectionMarker.SetParent(null);
            Destroy(selectionMarker.gameObject);
            selectionMarker = null;
        }
        if (unitBtns != null) {
            foreach (Button btn in unitBtns) {
                btn.interactable = false;
            }
        }
    }
    void Select(Unit unit) {
        unitSelected = unit;
        // Only Roster mode shows a marker and enables the buttons. Other modes just record the
        // unit, which still allows the long-press dialog.
        if (mode == Mode.Roster) {
            if (selectionMarker == null) {
                selectionMarker = Instantiate(preSelection);
            }
            selectionMarker.SetParent(unitSelected.transform);
            selectionMarker.localPosition = Vector3.zero;
            foreach (Button btn in unitBtns) {
                btn.interactable = true;
            }
        }
    }
    void RefreshCountMsg() {
        if (countTxt != null) {
            // The count is of the whole list, including entries left out of the layout.
            countTxt.text = string.Format("{0}/{1}", unitList.Count, 30);
        }
    }
    public void Exit() {
        Global.instance.Back();
    }
    /// <summary>
    /// Parameterless forms used as dialog callbacks. They also switch input in SquadBox and
    /// StageEditor when present.
    /// </summary>
    void EnableInput() {
        EnableInput(true);
        if (squadBox != null) {
            squadBox.EnableInput(true);
        }
        if (stageEditor != null) {
            stageEditor.EnableInput(true);
        }
    }
    void DisableInput() {
        EnableInput(false);
        if (squadBox != null) {
            squadBox.EnableInput(false);
        }
        if (stageEditor != null) {
            stageEditor.EnableInput(false);
        }
    }
    public void ShowUnitDlg() {
        if (unitSelected != null) {
            DisableInput();
            // Input stays off until the dialog calls EnableInput back.
            unitDlg.Show(unitSelected, EnableInput);
        }
    }
    public void Rename() {
        if (unitSelected != null) {
            Lang lang = Global.LoadLang<Lang>();
            string prevName = GetSelectedName();
            DisableInput();
            // Prompts with the current name as the default text; RenameOk receives the answer.
            Global.instance.dialog.Show(lang.rename_prompt, prevName, RenameOk, true);
        }
    }
    void RenameOk(string text) {
        // Example: "  Bob " becomes "Bob". An empty or unchanged name re-enables input without a
        // request.
        text = text.Trim();
        if (!string.IsNullOrEmpty(text)) {
            string prevName = GetSelectedName();
            if (!text.Equals(prevName)) {
                StartCoroutine(NetRename(text));
                return;
            }
        }
        EnableInput();
    }
    string GetSelectedName() {
        // Scans by id; returns null when nothing is selected or no entry matches.
        string name = null;
        if (unitSelected != null) {
            foreach (UnitDesc desc in unitList) {
                if (desc.id == unitSelected.id) {
                    name = desc.name;
                    break;
                }
            }
        }
        return name;
    }
    public void EnableInput(bool enable) {
        // Disabling drops any press or scroll in progress without running OnEndScroll, leaving
        // posToGo as it was.
        if (!enable) {
            phase = Phase.Ended;
        }
        inputEnabled = enable;
    }
    void ReleaseOk() {
        StartCoroutine(NetRelease());
    }
    public void ReleaseUnit() {
        // Refused for units in the saved squad or formation. Otherwise a confirm dialog whose
        // cancel re-enables input.
        if (unitSelected == null) { return; }
        DisableInput();
        Lang lang = Global.LoadLang<Lang>();
        // not in squad
        List<long> squadIdList = DataManager.LoadSquad();
        foreach (long squadId in squadIdList) {
            if (squadId == unitSelected.id) {
                Global.instance.ShowOkDlg(lang.cannot_release, EnableInput, false);
                return;
            }
        }
        // not in formation
        List<IdPt> formationPtList = DataManager.LoadFormation();
        foreach (IdPt formation in formationPtList) {
            if (formation.id == unitSelected.id) {
                Global.instance.ShowOkDlg(lang.cannot_release, EnableInput, false);
                return;
            }
        }
        // The prompt's {0} receives "Lv.<level> <unitName>".
        string msg = string.Format(lang.release_prompt, "Lv." + unitSelected.level + " " + unitSelected.unitName);
        Global.instance.ShowOkCancelDlg(msg, ReleaseOk, EnableInput, true);
    }
    IEnumerator NetRelease() {
        // Shows the network indicator until the reply arrives.
        Global.instance.NetStart();
        DisableInput();
        var form = new WWWForm();
        form.AddField("u0", DataManager.LoadUc());
        form.AddField("i", unitSelected.id.ToString());
        WWW www = new WWW(Global.GetUrl("release"), form);
        yield return www;
        if (www.error == null) {
            // remove from db
            for (int i = 0; i < unitList.Count; i++) {
                if (unitList[i].id == unitSelected.id) {
                    unitList.RemoveAt(i);
                    break;
                }
            }
            DataManager.SaveMonBox(unitList);
            // clear gameObject
            BoxUnit boxUnit = unitSelected.GetComponentInParent<BoxUnit>();
            Reset();
            // Detached before the deferred destroy, then the remaining entries are repacked and
            // the scroll range shrinks.
            boxUnit.transform.SetParent(null);
            Destroy(boxUnit.gameObject);
            ListUnits();
            RefreshCountMsg();
            Global.instance.NetEnd();
            EnableInput();
        } else {
            // On failure, the error is logged and the indicator ended. The error dialog, whose
            // close re-enables input, is shown only when CheckDataError returns true.
            Debug.Log(www.error);
            Global.instance.NetEnd();
            if (Global.CheckDataError(www.error)) {
                Global.instance.ShowNetErrorDlg(EnableInput, false);
            }
        }
    }
    IEnumerator NetRename(string text) {
        Global.instance.NetStart();
        DisableInput();
        var form = new WWWForm();
        form.AddField("u0", DataManager.LoadUc());
        form.AddField("n", text);
        // Posts the new name as "n" and the unit id as "m".
        form.AddField("m", unitSelected.id.ToString());
        WWW www = new WWW(Global.GetUrl("renm"), form);
        yield return www;
        if (www.error == null) {
            // update unitList
            foreach (UnitDesc desc in unitList) {
                if (desc.id == unitSelected.id) {
                    desc.name = text;
                    unitSelected.FromDesc(desc);
                    break;
                }
            }
            DataManager.SaveMonBox(unitList);
            BoxUnit boxUnit = unitSelected.GetComponentInParent<BoxUnit>();
            boxUnit.nameText.text = text;
            Global.instance.NetEnd();
            EnableInput();
        } else {
            Debug.Log(www.error);
            Global.instance.NetEnd();
            if (Global.CheckDataError(www.error)) {
                Global.instance.ShowNetErrorDlg(EnableInput, false);
            }
        }
    }
}
