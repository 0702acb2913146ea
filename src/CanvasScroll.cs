/*
 * Scrolls a UI canvas horizontally with a touch or mouse drag. It clamps the canvas between bounds
 * taken from the camera view, and lets a flick glide to a clamped target afterwards. A press first
 * goes through a UI raycast. A press on a graphic enters Began, where moves are ignored and
 * release just ends the press. Any other press enters Scrolling, where the canvas follows the
 * pointer with a rubber-band past the bounds. Only the finger that started the gesture is tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CanvasScroll : MonoBehaviour
{
	enum Phase
	{
		Began,
		Dragging,
		Ended,
		Scrolling
	}
	/// <summary>
	/// Ended means idle; only in this phase does Update ease the canvas toward posToGo.
	/// </summary>
	Phase phase = Phase.Ended;
	float scrollMaxX;
	float scrollMinX;
	Vector3 scrollStartPos;
	Vector3 scrollStartTouchPos;
	/// <summary>
	/// Pointer-motion estimate built up while dragging; OnEndScroll uses it as the fling distance.
	/// </summary>
	Vector3 velocity = Vector3.zero;
	int fingerId;

	Vector3 posToGo;
	GraphicRaycaster gr;

	void Start()
	{
		gr = GetComponent<GraphicRaycaster>();

		Camera c = Camera.main;
		Vector3 topRight = c.ScreenToWorldPoint(new Vector3(c.pixelWidth, c.pixelHeight, 0f));
		Vector3 bottomLeft = c.ScreenToWorldPoint(Vector3.zero);
		RectTransform t = GetComponent<RectTransform>();
		scrollMaxX = bottomLeft.x;
		// Bounds example: screen spans world x -5 to 5 and the content is 30 wide, so min = 10 -
		// 30 = -20, then -25 after the offset, with max -5. Narrower content is clamped to 0,
		// making min equal max, so there is no scroll range.
		scrollMinX = topRight.x - bottomLeft.x - t.sizeDelta.x * t.localScale.x;
		if (scrollMinX > 0f)
		{
			scrollMinX = 0f;
		}

		scrollMinX += scrollMaxX;

		Vector3 pos = transform.position;
		pos.x = scrollMaxX;
		transform.position = pos;
		posToGo = transform.position;
	}

	void Update()
	{
		if (Input.touchSupported)
		{
			if (Input.touchCount > 0)
			{
				// While a gesture is active, only the touch whose fingerId was captured at the
				// start drives it.
				if (phase != Phase.Ended)
				{
					Touch[] touches = Input.touches;
					foreach (Touch t in touches)
					{
						if (t.fingerId == fingerId)
						{
							Vector3 sp = Camera.main.ScreenToWorldPoint(t.position);
							if (t.phase == TouchPhase.Moved)
							{
								if (phase == Phase.Scrolling)
								{
									OnScroll(sp);
								}
							}
							else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
							{
								if (phase == Phase.Scrolling)
								{
									OnEndScroll(sp);
								}
								else
								{
									OnEndTouch();
								}
							}
							// The tracked finger has been handled, so the other touches need not
							// be checked.
							break;
						}
					}
				}
				else
				{
					Touch t = Input.GetTouch(0);
					if (t.phase == TouchPhase.Began)
					{
						// This stays in screen pixels because the UI raycast needs screen
						// coordinates; CheckScroll converts it to world space itself.
						Vector3 sp = t.position;
						// CheckScroll always returns true, so the finger is always captured. When
						// CheckTouch hits a graphic, the short-circuit skips scrolling.
						if (CheckTouch(sp) || CheckScroll(sp))
						{
							fingerId = t.fingerId;
						}
					}
				}
			}
		}
		else if (Input.mousePresent)
		{
			// With a mouse, holding button 0 continues the gesture and releasing it ends it;
			// fingerId 0 is only a placeholder here.
			if (phase != Phase.Ended)
			{
				Vector3 sp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				if (Input.GetMouseButton(0))
				{
					if (phase == Phase.Scrolling)
					{
						OnScroll(sp);
					}
				}
				else
				{
					if (phase == Phase.Scrolling)
					{
						OnEndScroll(sp);
					}
					else
					{
						OnEndTouch();
					}
				}
			}
			else if (Input.GetMouseButtonDown(0))
			{
				Vector3 sp = Input.mousePosition;
				if (CheckTouch(sp) || CheckScroll(sp))
				{
					fingerId = 0;
				}
			}
		}

		if (phase == Phase.Ended)
		{
			if (transform.position != posToGo)
			{
				// Eases toward the fling target with a 0.09 s smooth time after release.
				transform.position = Vector3.SmoothDamp(transform.position, posToGo, ref velocity, 0.09f);
			}
		}
	}

	/// <summary>
	/// Raycasts the canvas's graphics at a screen point; any hit starts a tap (Began) instead of a
	/// scroll.
	/// </summary>
	bool CheckTouch(Vector3 sp)
	{
		PointerEventData pointerEventData = new PointerEventData(null);
		pointerEventData.position = sp;
		List<RaycastResult> results = new List<RaycastResult>();
		gr.Raycast(pointerEventData, results);
		if (results.Count > 0)
		{
			OnBeginTouch();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Starts a scroll from the world position of the press. It returns true even when
	/// OnBeginScroll rejects the start because a gesture is already active.
	/// </summary>
	bool CheckScroll(Vector3 sp)
	{
		OnBeginScroll(Camera.main.ScreenToWorldPoint(sp));

		return true;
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

		// Only the x offset since the press is applied; y is pinned to where the drag began.
		Vector3 p = scrollStartPos + (pos - scrollStartTouchPos);
		p.y = scrollStartPos.y;
		if (p.x < scrollMinX)
		{
			// Past a bound the overshoot is halved, e.g. min -10 with a raw x of -14 gives -12.
			p.x = scrollMinX - (scrollMinX - p.x) / 2f;
		}

		if (p.x > scrollMaxX)
		{
			p.x = scrollMaxX + (p.x - scrollMaxX) / 2f;
		}

		// The velocity is half the previous value plus this frame's move, so recent motion counts
		// most.
		velocity = velocity / 2f + (p - transform.position);
		transform.position = p;
	}

	public void OnEndScroll(Vector3 pos)
	{
		OnScroll(pos);

		// The fling target is the current position plus the accumulated velocity, clamped back
		// inside the bounds.
		posToGo = transform.position + velocity;
		if (posToGo.x < scrollMinX)
		{
			posToGo.x = scrollMinX;
		}

		if (posToGo.x > scrollMaxX)
		{
			posToGo.x = scrollMaxX;
		}

		phase = Phase.Ended;
	}
}
