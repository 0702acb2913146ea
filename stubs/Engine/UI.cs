// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: graphics, buttons,
// input fields, toggles, events, taps on buttons, a vertical layout group, canvas render modes and
// the graphic raycaster (plain engine stand-in for running the game without Unity). UI positions
// are screen pixels, or world units on a world-space canvas.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine {
	public enum TextAnchor {
		UpperLeft,
		MiddleCenter
	}

	public enum RenderMode {
		ScreenSpaceOverlay,
		WorldSpace
	}

	// A UI root: on a world-space one, positions are world units seen through the camera.
	public class Canvas : Behaviour {
		public RenderMode renderMode;
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		internal abstract UnityEventBase CloneRemapped(Dictionary<object, object> map);

		// A listener on an object inside a cloned hierarchy is rebound to that object's clone.
		internal static T Remap<T>(T d, Dictionary<object, object> map) where T : Delegate {
			if (d.Target is Object o && map.TryGetValue(o, out object n)) {
				return (T)Delegate.CreateDelegate(typeof(T), n, d.Method);
			}
			return d;
		}
	}

	public class UnityEvent : UnityEventBase {
		List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) {
			calls.Add(call);
		}

		public void Invoke() {
			foreach (UnityAction a in calls.ToArray()) {
				a();
			}
		}

		internal override UnityEventBase CloneRemapped(Dictionary<object, object> map) {
			UnityEvent e = (UnityEvent)Activator.CreateInstance(GetType());
			foreach (UnityAction a in calls) {
				e.calls.Add(Remap(a, map));
			}
			return e;
		}
	}

	public class UnityEvent<T0> : UnityEventBase {
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) {
			calls.Add(call);
		}

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> a in calls.ToArray()) {
				a(arg0);
			}
		}

		internal override UnityEventBase CloneRemapped(Dictionary<object, object> map) {
			UnityEvent<T0> e = (UnityEvent<T0>)Activator.CreateInstance(GetType());
			foreach (UnityAction<T0> a in calls) {
				e.calls.Add(Remap(a, map));
			}
			return e;
		}
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem : MonoBehaviour {
		// How far the pointer may move between press and release for the two to count as a tap.
		const float tapSlop = 10f;
		static Button pressed;
		static Vector3 pressPos;

		// Run each frame after input: a press and a release on one spot over the same shown,
		// interactable button presses it.
		internal static void Step() {
			if (Input.GetMouseButtonDown(0)) {
				pressPos = Input.mousePosition;
				pressed = ButtonAt(pressPos);
			} else if (Input.GetMouseButtonUp(0) && pressed != null) {
				Button b = pressed;
				pressed = null;
				if ((Input.mousePosition - pressPos).magnitude <= tapSlop && ButtonAt(Input.mousePosition) == b && b.interactable) {
					try {
						b.onClick.Invoke();
					} catch (Exception e) {
						Engine.LogException(e);
					}
				}
			}
		}

		// The topmost (last made) shown button whose screen rectangle holds the point.
		static Button ButtonAt(Vector3 p) {
			Button hit = null;
			foreach (Component c in Engine.LiveComponents()) {
				if (c is Button b && b.enabled && b.gameObject.activeInHierarchy && b.transform is RectTransform rt && rt.ScreenRect().Contains(p)) {
					hit = b;
				}
			}
			return hit;
		}
	}

	public class PointerEventData {
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) {
		}
	}

	public struct RaycastResult {
	}
}

namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
		public TextAnchor alignment;
	}

	public class Image : Graphic {
	}

	public class RawImage : Graphic {
		public Texture texture;
	}

	public class Selectable : MonoBehaviour {
		public bool interactable = true;
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable {
		public class OnChangeEvent : UnityEvent<string> {
		}

		public string text = "";
		public OnChangeEvent onValueChanged = new OnChangeEvent();
	}

	public class Toggle : Selectable {
	}

	// Lays its shown children out top to bottom from its top edge, each frame.
	public class VerticalLayoutGroup : MonoBehaviour {
		internal override void Tick() {
			float y = ((RectTransform)transform).sizeDelta.y / 2f;
			foreach (Transform child in transform.children) {
				if (child.gameObject.activeInHierarchy && child is RectTransform rt) {
					y -= rt.sizeDelta.y;
					rt.localPosition = new Vector3(0f, y + rt.sizeDelta.y / 2f, 0f);
				}
			}
		}
	}

	// Hits the active, enabled graphics under this object whose screen rectangle holds the point,
	// topmost (last in the hierarchy) first.
	public class GraphicRaycaster : MonoBehaviour {
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			Graphic[] all = GetComponentsInChildren<Graphic>();
			for (int i = all.Length - 1; i >= 0; i--) {
				Graphic g = all[i];
				if (g.enabled && g.transform is RectTransform rt && rt.ScreenRect().Contains(eventData.position)) {
					resultAppendList.Add(new RaycastResult());
				}
			}
		}
	}
}
