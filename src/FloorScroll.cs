/*
 * Pans the floor sideways by touch or mouse drag, then eases it toward a target point after
 * release. A press starts either a unit touch (in edit mode, over a Unit collider) or a scroll.
 * Later frames follow only the captured finger until it lifts. The x position stays within
 * ±scrollMaxX, which Start derives from the floor width and the camera's right edge.
 */
using UnityEngine;

public class FloorScroll : MonoBehaviour
{
	private enum Phase
	{
		Began, Dragging, Ended, Scrolling
	}
	public MonBox monBox;
	Phase phase = Phase.Ended;
	float scrollMaxX;
	Vector3 scrollStartPos;
	Vector3 scrollStartTouchPos;
	int fingerId;
    Vector3 velocity = Vector3.zero;
	Vector3 posToGo;
	bool editMode;

	void Start() 
	{
		GameFloor gf = FindObjectOfType<GameFloor>();
		Camera cam = Camera.main;
		Vector3 camMax = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, 0));

		// Half the floor width minus the visible half-width. For example, 14 columns with the
		// right edge at x=5 give 2, so the floor moves between -2 and 2. The value is clamped to
		// zero when the view is wider than the floor.
		scrollMaxX = gf.cellCols / 2.0f - camMax.x;
		if (scrollMaxX < 0f) {
			scrollMaxX = 0;
		}

		editMode = Global.instance.playMode == Global.PlayMode.Formation;
		if (Global.instance.playMode == Global.PlayMode.Tutorial) {
			Tutorial t = FindObjectOfType<Tutorial>();
			if (t.phase >= Tutorial.Phase.Formation) {
				editMode = true;
			}
		}

		posToGo = transform.position;
		// Without input, the floor starts by easing to its leftmost allowed x.
		posToGo.x = -scrollMaxX;
	}

	void Update ()
	{
		if (Input.touchSupported) {
			if (Input.touchCount > 0) {
				// Once a press is captured, only the touch with the stored fingerId is read. A
				// release that was not a scroll just sets the phase back to Ended.
				if (phase != Phase.Ended) {
					Touch[] touches = Input.touches;
					foreach (var t in touches) {
						if (t.fingerId != fingerId) {
							continue;
						}
						Vector3 wp = Camera.main.ScreenToWorldPoint(t.position);
						if (t.phase == TouchPhase.Moved) {
							if (phase == Phase.Scrolling) {
								OnScroll(wp);
							}
						} else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
							if (phase == Phase.Scrolling) {
								OnEndScroll(wp);
							} else {
								OnEndTouch();
							}
						}
						break;
					}
				} else {
					// Only the first touch can begin an interaction. CheckTouch runs first, so a
					// unit under the finger wins over scrolling.
					Touch t = Input.GetTouch(0);
					if (t.phase == TouchPhase.Began) {
						Vector3 sp = t.position;
						if (CheckTouch(sp) || CheckScroll(sp)) {
							fingerId = t.fingerId;
						}
					}
				}
			}
		} else if (Input.mousePresent) {
			if (phase != Phase.Ended) {
				Vector3 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				if (Input.GetMouseButton(0)) {
					if (phase == Phase.Scrolling) {
						OnScroll(wp);
					}
				} else {
					if (phase == Phase.Scrolling) {
						OnEndScroll(wp);
					} else {
						OnEndTouch();
					}
				}
			} else if (Input.GetMouseButtonDown(0)) {
				Vector3 sp = Input.mousePosition;
				if (CheckTouch(sp) || CheckScroll(sp)) {
					fingerId = 0;
				}
			}
		}
		// Glides only while idle, so the easing never competes with a drag.
		if (phase == Phase.Ended && transform.position != posToGo) {
			transform.position = Vector3.SmoothDamp(transform.position, posToGo, ref velocity, 0.09f);
		}
	}

	bool CheckTouch(Vector3 sp) 
	{
		if (!editMode) {
			return false;
		}
		Vector3 wp = Camera.main.ScreenToWorldPoint(sp);
		Collider2D c2d = Physics2D.OverlapPoint(wp);
		if (c2d) {
			Unit unit = c2d.GetComponent<Unit>();
			if (unit != null) {
				OnBeginTouch();
				return true;
			}
		}
		return false;
	}

	bool CheckScroll(Vector3 sp) 
	{
		// Outside edit mode any press scrolls. In edit mode only presses outside the monBox area
		// scroll.
		if (!editMode || !monBox.IsScrInside(sp)) {
			OnBeginScroll(Camera.main.ScreenToWorldPoint(sp));
            return true;
		}
		return false;
	}

	void OnBeginTouch()
	{
		phase = Phase.Began;
	}

    void OnEndTouch()
    {
        phase = Phase.Ended;
    }

    public void OnBeginScroll(Vector3 pos)
    {
        if (phase != Phase.Ended)
        {
            return;
        }
        phase = Phase.Scrolling;
        scrollStartTouchPos = pos;
        scrollStartPos = transform.position;
        velocity = Vector3.zero;
    }

    public void OnScroll(Vector3 pos)
    {
        if (phase != Phase.Scrolling)
        {
            return;
        }
        Vector3 newPos = scrollStartPos + (pos - scrollStartTouchPos);
        newPos.y = scrollStartPos.y;
        if (newPos.x < -scrollMaxX)
        {
            newPos.x = -scrollMaxX;
        }
        else if (newPos.x > scrollMaxX)
        {
            newPos.x = scrollMaxX;
        }
        // Halves the old velocity and adds this frame's movement, a decaying sum that OnEndScroll
        // uses as the fling distance.
        velocity = (velocity / 2) + (newPos - transform.position);
        transform.position = newPos;
    }

    public void OnEndScroll(Vector3 pos)
    {
        OnScroll(pos);
        // Adds the accumulated velocity once, clamped to the same bounds, which gives a short
        // coast after release.
        posToGo = transform.position + velocity;
		if (posToGo.x < -scrollMaxX) {
			posToGo.x = -scrollMaxX;
        }
        else if (posToGo.x > scrollMaxX)
        {
            posToGo.x = scrollMaxX;
        }
        phase = Phase.Ended;
	}
}
