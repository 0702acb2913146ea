// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: graphics, buttons,
// input fields, toggles, events and the graphic raycaster (plain engine stand-in for running the
// game without Unity). UI positions are screen pixels.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum TextAnchor {
		UpperLeft,
		MiddleCenter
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
