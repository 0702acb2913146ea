/*
 * Builds a decorative backdrop of random sprites and idle unit figures over one screen-sized
 * segment, widened by a one-unit margin on each side. With a scroll speed set, the board slides
 * sideways. Each time the view passes the current segment's base, a new segment is generated one
 * full width ahead. The previous segment's objects survive one more generation, so two segments
 * are always present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Plane : MonoBehaviour {
    public enum Mode {
        Basic, MonBox
    }

    private const float extraMargin = 1f;

    public Mode mode;

    public SpriteRenderer[] bgObjs;
    public SpriteRenderer[] bgSmallObjs;
    public float scrollSpeed;

    /// <summary>
    /// In MonBox mode this holds the saved units and is drained as figures are placed, so each
    /// saved unit appears at most once. Basic mode reuses two fixed entries.
    /// </summary>
    private List<UnitDesc> unitList;
    private Vector3 posBase = Vector3.zero;
    private List<GameObject> oldObjs = new List<GameObject>();
    private List<GameObject> objs = new List<GameObject>();
    /// <summary>
    /// Half the segment's width and height, as a Vector2 stored with z 0.
    /// </summary>
    private Vector3 segHalf;

    void Start() {
        if (mode == Mode.MonBox) {
            unitList = DataManager.LoadMonBox();
        } else {
            unitList = new List<UnitDesc>();
            UnitDesc desc = new UnitDesc();
            desc.id = 1;
            desc.unitId = 2;
            unitList.Add(desc);
            desc = new UnitDesc();
            desc.id = 2;
            desc.unitId = 15;
            unitList.Add(desc);
        }
        Camera cam = Camera.main;
        Vector3 scrTopRight = new Vector3(cam.pixelWidth, cam.pixelHeight, 0f);
        Vector3 scrBottomLeft = new Vector3(0f, 0f, 0f);
        Vector3 posTopRight = cam.ScreenToWorldPoint(scrTopRight);
        Vector3 posBottomLeft = cam.ScreenToWorldPoint(scrBottomLeft);
        Vector3 extraSeg = new Vector3(extraMargin, extraMargin);
        posBottomLeft -= extraSeg;
        posTopRight += extraSeg;
        segHalf = new Vector2(posTopRight.x - posBottomLeft.x, posTopRight.y - posBottomLeft.y);
        segHalf /= 2f;
        InitBoard();
    }

    void Update() {
        if (scrollSpeed != 0f) {
            Vector3 pos = transform.localPosition;
            pos.x += scrollSpeed * Time.deltaTime;
            transform.localPosition = pos;
            if (scrollSpeed < 0f) {
                // Example: scrollSpeed -1 and segHalf.x 10. As soon as the board moves left, the
                // base jumps to 20, and it jumps again after 20 more units of travel.
                if (posBase.x < -transform.localPosition.x) {
                    posBase.x += segHalf.x * 2;
                    InitBoard();
                }
            } else {
                if (posBase.x > -transform.localPosition.x) {
                    posBase.x -= segHalf.x * 2;
                    InitBoard();
                }
            }
        }
    }

    void InitBoard() {
        // Destroys the segment from two generations ago, then swaps the lists. The current objects
        // become old, and new ones go into the emptied list.
        foreach (GameObject obj in oldObjs) {
            Destroy(obj);
        }
        oldObjs.Clear();
        List<GameObject> l = objs;
        objs = oldObjs;
        oldObjs = l;
        // Counts scale with segHalf.x × segHalf.y, a quarter of the segment area. Example: 60
        // gives 3–6 large and 7–14 small sprites, as the integer Range excludes its upper bound.
        int bgCount = (int)(segHalf.x * segHalf.y / 8f);
        int smallCount = (int)(segHalf.x * segHalf.y / 4f);
        bgCount = UnityEngine.Random.Range(bgCount / 2, bgCount);
        smallCount = UnityEngine.Random.Range(smallCount / 2, smallCount);
        for (int i = 0; i < smallCount; i++) {
            Vector3 pos = new Vector3(
                UnityEngine.Random.Range(posBase.x - segHalf.x, posBase.x + segHalf.x),
                UnityEngine.Random.Range(posBase.y - segHalf.y, posBase.y + segHalf.y));
            CreateSmallObj(pos);
        }
        for (int i = 0; i < bgCount; i++) {
            Vector3 pos = new Vector3(
                UnityEngine.Random.Range(posBase.x - segHalf.x, posBase.x + segHalf.x),
                UnityEngine.Random.Range(posBase.y - segHalf.y, posBase.y + segHalf.y));
            CreateBgObj(pos);
        }
        // Example: with area 60, Basic allows 1–5 figures and MonBox 1–11. Placement stops early
        // once a MonBox list is empty.
        int max = (int)(
            segHalf.x * segHalf.y /
            (mode == Mode.Basic ? 10f : 5f));
        int n = UnityEngine.Random.Range(1, max);
        for (int i = 0; i < n && unitList.Count > 0; i++) {
            Vector3 pos = new Vector3(
                UnityEngine.Random.Range(posBase.x - segHalf.x, posBase.x + segHalf.x),
                UnityEngine.Random.Range(posBase.y - segHalf.y, posBase.y + segHalf.y));
            CreateUnit(pos);
        }
    }

    void CreateBgObj(Vector3 pos) {
        // Depth follows y. Large sprites are offset 0.4 and small ones 0.1 past a unit at the same
        // height.
        pos.z = pos.y + 0.4f;
        SpriteRenderer sr = Instantiate(bgObjs[UnityEngine.Random.Range(0, bgObjs.Length)], transform);
        sr.transform.localPosition = pos;
        objs.Add(sr.gameObject);
    }
    void CreateSmallObj(Vector3 pos) {
        pos.z = pos.y + 0.1f;
        SpriteRenderer sr = Instantiate(bgSmallObjs[UnityEngine.Random.Range(0, bgSmallObjs.Length)], transform);
        sr.transform.localPosition = pos;
        objs.Add(sr.gameObject);
    }
    void CreateUnit(Vector3 pos) {
        pos.z = pos.y;
        int i = UnityEngine.Random.Range(0, unitList.Count);
        Unit unit = Instantiate(Global.instance.preUnits[unitList[i].unitId], transform);
        if (mode == Mode.MonBox) {
            unitList.RemoveAt(i);
        }
        unit.transform.localPosition = pos;
        // The figure's Unit component is disabled, and a coin flip decides whether it faces the
        // other way.
        unit.enabled = false;
        if (UnityEngine.Random.Range(0, 2) == 0) {
            unit.Flip();
        }
        objs.Add(unit.gameObject);
    }
}
