/*
 * Manages a scrollable grid of squad members drawn from a separate unit box. The player can
 * reorder units, drag them into or out of the squad, or toggle the selected unit with a button.
 * Start drops loaded ids that no longer match a box unit and fixes the on-screen area and column
 * count. Update then runs a small gesture state machine over touch or mouse input and hands off to
 * the touch, drag and scroll handlers. During a drag a temporary id list drives the layout as a
 * preview, and the real list changes only on drop. Exit sends the list to the server only when it
 * differs from the copy taken at start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SquadBox : MonoBehaviour {
    /// <summary>
    /// Fill derives cols from the available width; Specified keeps the set cols and narrows the
    /// area's right edge to fit them.
    /// </summary>
    public enum ColType {
        Fill = 0,
        Specified = 1
    }

    /// <summary>
    /// Began is a touch on a unit that has not yet moved far enough to drag; Ended means no
    /// gesture, which is when the content eases toward posToGo.
    /// </summary>
    enum Phase {
        Began = 0,
        Dragging = 1,
        Ended = 2,
        Scrolling = 3
    }

    public ColType colType;

    public float paddingHor = 0.3f;

    public float paddingVer = 0.2f;

    public float marginLeft = 0.0f;

    /// <summary>
    /// In Fill mode Start overwrites this with the number of whole cells that fit.
    /// </summary>
    public int cols = 2;

    /// <summary>
    /// Width and height of one grid cell in world units; layout, drop-slot maths and scroll limits
    /// all step by these.
    /// </summary>
    public float unitWidth = 1.5f;

    public float unitHeight = 1.8f;

    public BoxUnit preBoxUnit;

    public Transform preSelection;

    public Button backBtn;

    public Button switchBtn;

    public Text countTxt;

    Unit unitSelected;

    /// <summary>
    /// Update ignores all input while this is false; EnableInput sets it.
    /// </summary>
    public bool inputEnabled = true;

    Phase phase = Phase.Ended;

    /// <summary>
    /// Finger that started the current gesture; touches from other fingers are ignored until it
    /// ends. Mouse input uses 0.
    /// </summary>
    int fingerId;

    BoxUnit boxUnit;

    /// <summary>
    /// World point where the current touch on a unit began; drags move the unit by the offset from
    /// here.
    /// </summary>
    Vector3 touchPos;

    /// <summary>
    /// World position of the touched unit at touch start, the base for the drag offset and the
    /// place it returns to on cancel.
    /// </summary>
    Vector3 originalPos;

    MonBox monBox;

    Transform selectionMarker;

    /// <summary>
    /// Local position of the first cell's centre, at the top-left of the grid.
    /// </summary>
    Vector3 basePos;

    /// <summary>
    /// How far the content may be scrolled up; 0 when everything fits.
    /// </summary>
    float scrollMaxY;

    /// <summary>
    /// Local y of the visible area's bottom edge, compared with the content's bottom edge in
    /// ListUnits.
    /// </summary>
    float visibleMaxY;

    /// <summary>
    /// Visible area as screen-space corners, used to accept scroll gestures.
    /// </summary>
    Vector3 scrTopRight;

    Vector3 scrBottomLeft;

    /// <summary>
    /// The same area as world-space corners, used for drop tests and grid offsets.
    /// </summary>
    Vector3 posTopRight;

    Vector3 posBottomLeft;

    Vector3 scrollStartPos;

    Vector3 scrollStartTouchPos;

    /// <summary>
    /// Position the content eases to whenever no gesture is active; a fling sets it, and it is kept
    /// between 0 and scrollMaxY.
    /// </summary>
    Vector3 posToGo;

    /// <summary>
    /// Shared by scrolling, where it accumulates per-frame motion, and by SmoothDamp, which updates
    /// it while easing.
    /// </summary>
    Vector3 velocity = Vector3.zero;

    [HideInInspector]
    public List<long> squadIdList;

    /// <summary>
    /// Copy taken in Start; Exit compares against it to decide whether a save is needed.
    /// </summary>
    List<long> squadIdListBackup;

    /// <summary>
    /// Preview order while dragging. It is non-null only between OnBeginDrag and OnEndTouch, and
    /// during that time ListUnits lays out from it instead of squadIdList.
    /// </summary>
    List<long> tempList;

    /// <summary>
    /// Squad slot under the dragged unit, or -1 when it is outside the area.
    /// </summary>
    int draggingIdx = -1;

    void Awake() {
        squadIdList = DataManager.LoadSquad();
    }

    // Use this for initialization
    void Start () {
        monBox = FindObjectOfType<MonBox>();
        // The index advances only when an id is kept, because RemoveAt shifts the remaining ids
        // down.
        for (int i=0; i<squadIdList.Count; ) {
            bool exist = false;
            foreach (UnitDesc desc in monBox.unitList) {
                if (desc.id == squadIdList[i]) {
                    exist = true;
                    break;
                }
            }
            if (!exist) {
                squadIdList.RemoveAt(i);
            } else {
                i++;
            }
        }

        squadIdListBackup = new List<long>(squadIdList);

        switchBtn.interactable = false;
        Camera cam = Camera.main;
        scrTopRight = new Vector3(cam.pixelWidth, cam.pixelHeight, 0.0f);
        scrBottomLeft = new Vector3(0.0f, 0.0f, 0.0f);
        if (backBtn != null) {
            // Raises the area's bottom edge to twice the back button's y position.
            scrBottomLeft.y = backBtn.transform.position.y * 2;
        }

        posTopRight = cam.ScreenToWorldPoint(scrTopRight);
        posBottomLeft = cam.ScreenToWorldPoint(scrBottomLeft);
        // The margin is applied in world space, and then the screen corner is recomputed so both
        // rectangles describe the same area.
        posBottomLeft.x += marginLeft;
        scrBottomLeft = cam.WorldToScreenPoint(posBottomLeft);

        if (colType == ColType.Fill) {
            float w = posTopRight.x - posBottomLeft.x;
            w -= paddingHor * 2;
            // For example, 6.0 world units across minus 0.6 of padding leaves 5.4, and 5.4 / 1.5
            // floors to 3 columns.
            cols = Mathf.FloorToInt(w / unitWidth);
        } else {
            // With cols 2, padding 0.3 and width 1.5, the right edge sits 3.6 units to the right
            // of the left edge.
            posTopRight.x = posBottomLeft.x + paddingHor*2 + cols*unitWidth;
            scrTopRight = cam.WorldToScreenPoint(posTopRight);
        }

        Vector3 lp = transform.InverseTransformPoint(posBottomLeft);
        visibleMaxY = lp.y;

        // Starts as the top-left corner in local space, then moves in by the padding and half a
        // cell so it marks the centre of the first cell.
        basePos = new Vector3(posBottomLeft.x, posTopRight.y, 0.0f);
        basePos = transform.InverseTransformPoint(basePos);
        basePos.z = 0.0f;
        basePos.x += paddingHor + unitWidth/2;
        basePos.y -= paddingVer + unitHeight/2;
        posToGo = Vector3.zero;

        ListUnits();
        RefreshCountMsg();
    }

    void Update() {
        if (!inputEnabled) {
            return;
        }

        // The touch and mouse paths mirror each other: an active gesture is fed moves and ends,
        // otherwise a fresh press may start a new one.
        if (Input.touchSupported) {
            if (Input.touchCount > 0) {
                if (phase != Phase.Ended) {
                    foreach (Touch t in Input.touches) {
                        if (t.fingerId == fingerId) {
                            Vector3 pos = Camera.main.ScreenToWorldPoint(t.position);
                            if (t.phase == TouchPhase.Moved) {
                                if (phase == Phase.Began) {
                                    // A move counts as a drag only once the squared distance
                                    // passes 0.1, about 0.32 world units; smaller moves leave the
                                    // unit only selected.
                                    if ((pos - touchPos).sqrMagnitude > 0.1f) {
                                        OnBeginDrag(pos);
                                    }
                                } else if (phase == Phase.Scrolling) {
                                    OnScroll(pos);
                                } else if (phase == Phase.Dragging) {
                                    OnDrag(pos);
                                }
                            } else if (t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended) {
                                if (phase == Phase.Scrolling) {
                                    OnEndScroll(pos);
                                } else {
                                    OnEndTouch(pos);
                                }
                            }
                            // Only the tracked finger matters, so the search stops once it is
                            // found.
                            break;
                        }
                    }
                } else {
                    // A new gesture starts only from the first touch. A unit under the finger
                    // takes priority; otherwise a press inside the area starts a scroll.
                    Touch t = Input.GetTouch(0);
                    if (t.phase == TouchPhase.Began) {
                        Vector3 pos = t.position;
                        if (IsValidTouch(pos)) {
                            if (CheckTouch(pos) || CheckScroll(pos)) {
                                fingerId = t.fingerId;
                            }
                        }
                    }
                }
            }
        } else if (Input.mousePresent) {
            if (phase != Phase.Ended) {
                Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Holding the button counts as a move each frame, and releasing it ends the
                // gesture.
                if (Input.GetMouseButton(0)) {
                    if (phase == Phase.Began) {
                        if ((pos - touchPos).sqrMagnitude > 0.1f) {
                            OnBeginDrag(pos);
                        }
                    } else if (phase == Phase.Scrolling) {
                        OnScroll(pos);
                    } else if (phase == Phase.Dragging) {
                        OnDrag(pos);
                    }
                } else {
                    if (phase == Phase.Scrolling) {
                        OnEndScroll(pos);
                    } else {
                        OnEndTouch(pos);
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

        // Snap back
        if (phase == Phase.Ended && transform.position != posToGo) {
            // Eases with a 0.09 second smoothing time and uses the fling velocity as SmoothDamp's
            // starting speed.
            transform.position = Vector3.SmoothDamp(transform.position, posToGo,
                    ref velocity, 0.09f);
        }
    }

    /// <summary>
    /// Screen-space test against the visible area, edges included.
    /// </summary>
    public bool IsScrInside(Vector3 pos) {
        return (pos.x >= scrBottomLeft.x && pos.x <= scrTopRight.x &&
                pos.y >= scrBottomLeft.y && pos.y <= scrTopRight.y);
    }

    public bool IsPosInside(Vector3 pos) {
        return (pos.x >= posBottomLeft.x && pos.x <= posTopRight.x &&
                pos.y >= posBottomLeft.y && pos.y <= posTopRight.y);
    }

    /// <summary>
    /// Maps a world point to a squad slot stored in draggingIdx; for a point outside the area it
    /// stores -1 and returns false.
    /// </summary>
    bool CheckDropPos(Vector3 pos) {
        if (IsPosInside(pos)) {

            // To local position
            pos.x -= posBottomLeft.x + paddingHor;
            // Distance below the top padding, plus the content's current scroll offset, so rows
            // count from the top of the content rather than from the top of the screen.
            pos.y = (posTopRight.y - pos.y - paddingVer) + transform.position.y;
            int col = pos.x < 0 ? 0 : Mathf.FloorToInt(pos.x / unitWidth);
            if (col > cols) {
                col = cols;
            }
            int row = pos.y < 0 ? 0 : Mathf.FloorToInt(pos.y / unitHeight);
            // Row-major index. With cols 2, width 1.5 and height 1.8, offsets of (2.0, 2.0) give
            // col 1, row 1 and index 3.
            draggingIdx = col + row*cols;
            return true;
        }

        draggingIdx = -1;

        return false;
    }

    /// <summary>
    /// Rejects presses in a bottom-left region next to the switch button. For a button at (100,
    /// 50), points with x at most 150 and y at most 100 are refused.
    /// </summary>
    bool IsValidTouch(Vector3 pos) {
        Vector3 p = switchBtn.transform.position;
        p.x += p.y;  // To make shape of a triangle
        p.y *= 2;
        return (pos.x > p.x || pos.y > p.y);
    }

    /// <summary>
    /// Takes a screen point and succeeds only when the collider under it has a Unit component.
    /// </summary>
    bool CheckTouch(Vector3 sp) {
        Vector3 pos = Camera.main.ScreenToWorldPoint(sp);
        Collider2D collider = Physics2D.OverlapPoint(pos);
        if (collider) {
            Unit unit = collider.GetComponent<Unit>();
            if (unit != null) {
                touchPos = pos;
                OnBeginTouch(unit);
                return true;
            }
        }

        return false;
    }
  
    bool CheckScroll(Vector3 pos) {
        // Clears any selection first, so a press that hits no unit also deselects.
        Reset();
        if (IsScrInside(pos)) {
            OnBeginScroll(Camera.main.ScreenToWorldPoint(pos));
            return true;
        }
        return false;
    }

    void OnBeginTouch(Unit unit) {
        Reset();
        phase = Phase.Began;
        Select(unit);
        originalPos = unitSelected.transform.position;
    }

    void OnBeginDrag(Vector3 pos) {
        phase = Phase.Dragging;
        // A unit shown in a grid cell is not moved itself. Its cell is hidden, the marker is
        // detached from it, and a clone is selected and dragged instead.
        boxUnit = unitSelected.GetComponentInParent<BoxUnit>();
        if (boxUnit != null) {
            boxUnit.gameObject.SetActive(false);
            selectionMarker.SetParent(null);
            Select(Instantiate(unitSelected, unitSelected.transform.position,
                    unitSelected.transform.rotation));
        }

        // The preview starts from the current squad order.
        tempList = new List<long>(squadIdList);

        OnDrag(pos);
    }

    void OnDrag(Vector3 pos) {
        if (phase != Phase.Dragging) {
            return;
        } 
        unitSelected.transform.position = originalPos + (pos - touchPos);

        // The preview is rebuilt only when the slot under the pointer changes, not on every move.
        int idx = draggingIdx;
        CheckDropPos(pos);

        if (idx != draggingIdx) {
            // Removing the id first lets the unit move to its new slot. For a unit dragged in from
            // the box, the id is not in the list yet, so nothing is removed.
            tempList.Remove(unitSelected.id);
            if (draggingIdx >= 0) {
                // Slots past the end become appends, so the index is always a valid insert
                // position.
                if (draggingIdx > tempList.Count) {
                    draggingIdx = tempList.Count;
                }
                tempList.Insert(draggingIdx, unitSelected.id);
            }
            ListUnits();
        }
    }

    void OnEndTouch(Vector3 pos) {
        // Cleared first so that later layouts use the committed list.
        tempList = null;

        if (phase == Phase.Dragging) {
            int idxOrig = squadIdList.IndexOf(unitSelected.id);
            bool dropped = false;

            // Dropping on the slot the unit already holds, or dropping a box unit back outside the
            // area (both -1), is treated as a cancel.
            if (idxOrig != draggingIdx) {
                // Allowed when removing, when reordering a member, or when adding while there is
                // room.
                if (draggingIdx < 0 || idxOrig >= 0 || CanAddToSquad()) {
                    if (idxOrig >= 0) {
                        squadIdList.RemoveAt(idxOrig);
                    }

                    // draggingIdx was clamped against the list without this id, which matches
                    // squadIdList after the removal, so the insert index is in range.
                    if (draggingIdx >= 0) {
                        squadIdList.Insert(draggingIdx, unitSelected.id);
                        // The new parent decides which container's ListUnits will place the cell.
                        boxUnit.transform.SetParent(transform);
                    } else {
                        boxUnit.transform.SetParent(monBox.transform);
                    }

                    // The real cell takes over at the drop point; then the clone is destroyed and
                    // the selection moves to the cell's own unit.
                    boxUnit.transform.position = unitSelected.transform.position;
                    boxUnit.gameObject.SetActive(true);
                    ListUnits();
                    monBox.ListUnits();
                    Destroy(unitSelected.gameObject);
                    Select(boxUnit.GetComponentInChildren<Unit>());
                    RefreshCountMsg();

                    dropped = true;
                }
            }

            if (!dropped) {
                CancelDrag();
            }
        }

        phase = Phase.Ended;
    }

    void CancelDrag() {
        if (boxUnit != null) {
            Unit dragUnit = unitSelected;
            // The box is still inactive, so inactive children must be included to find its unit.
            Select(boxUnit.GetComponentInChildren<Unit>(true));
            boxUnit.transform.position = dragUnit.transform.position;
            dragUnit.transform.SetParent(null);
            Destroy(dragUnit.gameObject);
            boxUnit.gameObject.SetActive(true);
        } else {
            // A unit without a cell was dragged directly, so only its position is restored.
            unitSelected.transform.position = originalPos;
        }

        // Both layouts are rebuilt so that any shifts from the preview are undone.
        ListUnits();
        monBox.ListUnits();
    }

    /// <summary>
    /// Clears all gesture and selection state; the marker is destroyed, not just hidden.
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
        switchBtn.interactable = false;
        draggingIdx = -1;
    }

    /// <summary>
    /// The single marker is created on first use and then moved from unit to unit.
    /// </summary>
    void Select(Unit unit) {
        unitSelected = unit;
        if (selectionMarker == null) {
            selectionMarker = Instantiate<Transform>(preSelection);
        }
        selectionMarker.SetParent(unitSelected.transform);
        selectionMarker.localPosition = Vector3.zero;

        switchBtn.interactable = true;
    }

    /** Scrolling **/
    public void OnBeginScroll(Vector3 pos) {
        // A scroll cannot start while another gesture is active.
        if (phase != Phase.Ended) {
            return;
        }

        phase = Phase.Scrolling;
        scrollStartTouchPos = pos;
        scrollStartPos = transform.position;
        // Zeroed so that an earlier fling does not carry over into this scroll's speed.
        velocity = Vector3.zero;
    }

    public void OnScroll(Vector3 pos) {
        if (phase != Phase.Scrolling) {
            return;
        }

        Vector3 toPos = scrollStartPos + (pos - scrollStartTouchPos);

        // Scrolling is vertical only.
        toPos.x = scrollStartPos.x;

        // Past either limit only half of the overshoot applies: with scrollMaxY 3, a raw y of 5
        // becomes 4, and a raw y of -2 becomes -1.
        if (toPos.y < 0){
            toPos.y = toPos.y / 2;
        } else if (toPos.y > scrollMaxY) {
            toPos.y = toPos.y - (toPos.y - scrollMaxY) / 2;
        }

        // A running blend of recent per-frame motion, so the latest moves weigh most in the fling.
        velocity = (velocity / 2.0f) + (toPos - transform.position);
        transform.position = toPos;
    }

    public void OnEndScroll(Vector3 pos) {
        OnScroll(pos);

        // Flings ahead by the blended velocity, clamped to the scroll range; Update eases there
        // once the phase is Ended.
        posToGo = transform.position + velocity;

        if (posToGo.y < 0) {
            posToGo.y = 0;
        } else if (posToGo.y > scrollMaxY) {
            posToGo.y = scrollMaxY;
        }

        phase = Phase.Ended;
    }

    void ListUnits() {
        // Lays out the ids row by row from basePos, reusing existing cells and creating missing
        // ones from the box's descriptions.
        Vector3 pos = basePos;
        scrollMaxY = 0.0f;
        float posY = pos.y;

        int col = 0;

        List<long> idList = tempList != null ? tempList : squadIdList;

        for (int i=0; i<idList.Count; i++) {
            long id = idList[i];
            string name = id.ToString();
            // A cell is found by a child whose name equals the id's decimal text.
            Transform t = transform.FindChild(name);
            if (t != null) {
                t.GetComponent<BoxUnit>().SetPos(pos);
            } else if (tempList == null || draggingIdx != i) {
                foreach (UnitDesc d in monBox.unitList) {
                    if (d.id == id) {
                        NewBoxUnit(d, pos);
                        break;
                    }
                }
            }

            // Remembers the row of the cell just placed, before pos moves on.
            posY = pos.y;

            col++;

            if (col < cols) {
                pos.x += unitWidth;
            } else {
                pos.x = basePos.x;
                pos.y -= unitHeight;
                col = 0;
            }
        }

        // posY is the last row's centre. The padding and half-height below give the content's
        // bottom edge.
        // Content below the visible area allows scrolling by the overhang. Otherwise scrollMaxY
        // stays 0.
        if (posY != basePos.y) {
            posY -= paddingVer + unitHeight/2;
            if (posY < visibleMaxY) {
                scrollMaxY = visibleMaxY - posY;
            }
        }

        // Keeps a pending target inside the new limit when the content gets shorter.
        if (posToGo.y > scrollMaxY) {
            posToGo.y = scrollMaxY;
        }
    }

    BoxUnit NewBoxUnit(UnitDesc desc, Vector3 pos) {
        BoxUnit boxUnit = Instantiate<BoxUnit>(preBoxUnit);
        boxUnit.transform.SetParent(transform);
        boxUnit.transform.localPosition = pos;

        // The cell is filled from the description and then placed through SetPos at the same
        // position.
        boxUnit.FromDesc(desc, false);
        boxUnit.SetPos(pos);

        return boxUnit;
    }

    public void Exit() {
        // Order matters: the same ids in a different order count as a change.
        bool diff = false;
        if (squadIdList.Count == squadIdListBackup.Count) {
            for (int i=0; i<squadIdList.Count; i++) {
                if (squadIdList[i] != squadIdListBackup[i]) {
                    diff = true;
                    break;
                }
            }
        } else {
            diff = true;
        }
        
        if (diff) {
            Debug.Log("Saving Squad");
            // Going back waits until the save succeeds.
            StartCoroutine(NetSave());
            return;
        } 

        Global.instance.Back();
    }

    /// <summary>
    /// Both boxes stop taking input while a request is in progress.
    /// </summary>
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

    IEnumerator NetSave() {
        NetStart();

        WWWForm form = new WWWForm();
        // Posts the u0 value and the ids as comma-separated text, for example "12,7,30".
        form.AddField("u0", DataManager.LoadUc());
        form.AddField("ids", string.Join(",", squadIdList.ConvertAll<string>(i => i.ToString()).ToArray()));

        WWW www = new WWW(Global.GetUrl("squad"), form);

        yield return www;

        if (www.error == null) {
            // The local copy is saved only after the server accepts the request.
            DataManager.SaveSquad(squadIdList);
            NetEnd();
            Global.instance.Back();
        } else {
            Debug.Log(www.error);
            // On failure only the global indicator is ended here; NetEnd is passed to the error
            // dialog only when CheckDataError returns true.
            Global.instance.NetEnd();
            if (Global.CheckDataError(www.error)) {
                Global.instance.ShowNetErrorDlg(NetEnd, false);
            }
        }
    }

    /// <summary>
    /// Toggles the selected unit. A member is removed and its cell returns to the box; a non-member
    /// is added at the end if there is room.
    /// </summary>
    public void Switch() {
        if (unitSelected != null) {
            boxUnit = unitSelected.GetComponentInParent<BoxUnit>();

            if (squadIdList.Contains(unitSelected.id)) {
                squadIdList.Remove(unitSelected.id);
                boxUnit.transform.SetParent(monBox.transform);
            } else {
                if (!CanAddToSquad()) {
                    return;
                }
                squadIdList.Add(unitSelected.id);
                boxUnit.transform.SetParent(transform);
            }

            ListUnits();
            monBox.ListUnits();
            RefreshCountMsg();
        }
    }

    bool CanAddToSquad() {
        // Squad capacity is 20, the same figure RefreshCountMsg shows.
        return squadIdList.Count < 20;
    }

    void RefreshCountMsg() {
        // For example "7/20".
        countTxt.text = string.Format("{0}/{1}", squadIdList.Count, 20);
    }

    public void EnableInput(bool enable) {
        // Disabling input drops any gesture in progress by forcing Ended, which also lets the
        // snap-back run.
        if (!enable) {
            phase = Phase.Ended;
        }
        inputEnabled = enable;
    }
}
