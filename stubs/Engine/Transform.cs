// Stand-in for UnityEngine's Transform and RectTransform (plain engine stand-in for running the
// game without Unity). World = parent world + parent lossy scale * local; rotation is only a value.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component {
		[SerializeField] Vector3 localPos;
		[SerializeField] Vector3 localScl = Vector3.one;
		[SerializeField] Quaternion localRot = Quaternion.identity;
		[NonSerialized] Transform parentTr;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition {
			get { return localPos; }
			set { localPos = value; }
		}

		public Vector3 localScale {
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 lossyScale { get { return parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl); } }

		public Vector3 position {
			get { return parentTr == null ? localPos : parentTr.TransformPoint(localPos); }
			set { localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTr == null ? localRot : parentTr.rotation * localRot; }
			set { localRot = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
		}

		public Transform parent {
			get { return parentTr; }
			set { SetParent(value, true); }
		}

		public Transform root { get { return parentTr == null ? this : parentTr.root; } }
		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) {
			return children[index];
		}

		public void SetParent(Transform p) {
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentTr) {
				return;
			}
			if (p != null && p.IsChildOf(this)) {
				throw new InvalidOperationException("A transform cannot be its own parent.");
			}
			Vector3 wp = position;
			Vector3 ws = lossyScale;
			Quaternion wr = rotation;
			bool was = gameObject.activeInHierarchy;
			string scene = root.gameObject.scene;
			AttachTo(p);
			if (p == null) {
				gameObject.scene = scene;
			}
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			Engine.ActiveChanged(gameObject, was);
		}

		// Links without any position maths (the cloner and SetParent use it).
		internal void AttachTo(Transform p) {
			if (parentTr != null) {
				parentTr.children.Remove(this);
			}
			parentTr = p;
			if (p != null) {
				p.children.Add(this);
			}
		}

		static float Div(float a, float b) {
			return b == 0f ? a : a / b;
		}

		// Direct children by name; a path "a/b" goes down one level per part.
		public Transform Find(string n) {
			Transform cur = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform c in cur.children) {
					if (c.name == part) {
						next = c;
						break;
					}
				}
				if (next == null) {
					return null;
				}
				cur = next;
			}
			return cur;
		}

		public Transform FindChild(string n) {
			return Find(n);
		}

		public bool IsChildOf(Transform p) {
			for (Transform t = this; t != null; t = t.parentTr) {
				if (t == p) {
					return true;
				}
			}
			return false;
		}

		public Vector3 TransformPoint(Vector3 local) {
			// Rotation plays no part here, unlike in Unity, which rotates the scaled point before
			// adding the position.
			return position + Vector3.Scale(lossyScale, local);
		}

		public Vector3 InverseTransformPoint(Vector3 world) {
			Vector3 s = lossyScale;
			Vector3 d = world - position;
			return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
		}

		public void Rotate(Vector3 eulers) {
			localRot = localRot * Quaternion.Euler(eulers);
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

		public bool Contains(Vector2 p) {
			return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
		}
	}

	// UI objects: position in screen pixels, size from sizeDelta (centred on the position).
	public class RectTransform : Transform {
		[SerializeField] Vector2 size = new Vector2(100f, 100f);

		public Vector2 sizeDelta {
			get { return size; }
			set { size = value; }
		}

		/// <summary>
		/// The pivot is always the centre here, whereas Unity's rect moves with the pivot setting.
		/// </summary>
		public Rect rect { get { return new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y); } }

		// Stand-in only: the screen rectangle of this object in pixels; on a world-space canvas the
		// camera turns its world rectangle into pixels.
		public Rect ScreenRect() {
			Vector3 p = position;
			Vector3 s = lossyScale;
			float w = size.x * Math.Abs(s.x), h = size.y * Math.Abs(s.y);
			Canvas canvas = GetComponentInParent<Canvas>();
			if (canvas != null && canvas.renderMode == RenderMode.WorldSpace) {
				Vector3 a = Camera.main.WorldToScreenPoint(new Vector3(p.x - w / 2f, p.y - h / 2f, 0f));
				Vector3 b = Camera.main.WorldToScreenPoint(new Vector3(p.x + w / 2f, p.y + h / 2f, 0f));
				return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
			}
			return new Rect(p.x - w / 2f, p.y - h / 2f, w, h);
		}
	}
}
