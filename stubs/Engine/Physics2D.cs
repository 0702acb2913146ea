// Stand-in for UnityEngine's 2D physics: box and circle colliders in world space, point queries and
// OnTriggerEnter2D (plain engine stand-in for running the game without Unity). No rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider2D : Behaviour {
		internal Vector2 Center { get { return transform.position; } }

		internal virtual bool Contains(Vector2 p) {
			return false;
		}

		// World-space box (min, max); circles use their bounding box for box tests.
		internal virtual void Box(out Vector2 min, out Vector2 max) {
			min = max = Center;
		}

		internal bool Usable { get { return enabled && !destroyed && !gameObject.isAsset && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1f, 1f);

		internal override void Box(out Vector2 min, out Vector2 max) {
			Vector3 s = transform.lossyScale;
			Vector2 half = new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
			Vector2 c = Center;
			min = c - half;
			max = c + half;
		}

		internal override bool Contains(Vector2 p) {
			Box(out Vector2 min, out Vector2 max);
			return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
		}
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;

		internal float WorldRadius {
			get {
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		internal override void Box(out Vector2 min, out Vector2 max) {
			Vector2 r = new Vector2(WorldRadius, WorldRadius);
			min = Center - r;
			max = Center + r;
		}

		internal override bool Contains(Vector2 p) {
			return (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
		}
	}

	public static class Physics2D {
		static HashSet<(int, int)> touching = new HashSet<(int, int)>();

		static List<Collider2D> Colliders() {
			List<Collider2D> list = new List<Collider2D>();
			foreach (Component c in Engine.LiveComponents()) {
				if (c is Collider2D col && col.Usable) {
					list.Add(col);
				}
			}
			return list;
		}

		// The collider nearest the camera (smallest world z) containing the point; ties go to the
		// latest created.
		public static Collider2D OverlapPoint(Vector2 point) {
			Collider2D best = null;
			float bestZ = 0f;
			foreach (Collider2D c in Colliders()) {
				if (!c.Contains(point)) {
					continue;
				}
				float z = c.transform.position.z;
				if (best == null || z < bestZ || (z == bestZ && c.id > best.id)) {
					best = c;
					bestZ = z;
				}
			}
			return best;
		}

		static bool Overlap(Collider2D a, Collider2D b) {
			if (a is CircleCollider2D ca && b is CircleCollider2D cb) {
				float r = ca.WorldRadius + cb.WorldRadius;
				return (ca.Center - cb.Center).sqrMagnitude <= r * r;
			}
			if (b is CircleCollider2D) {
				Collider2D t = a;
				a = b;
				b = t;
			}
			b.Box(out Vector2 min, out Vector2 max);
			if (a is CircleCollider2D c) {
				Vector2 p = c.Center;
				Vector2 q = new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));
				return (p - q).sqrMagnitude <= c.WorldRadius * c.WorldRadius;
			}
			a.Box(out Vector2 amin, out Vector2 amax);
			return amin.x <= max.x && amax.x >= min.x && amin.y <= max.y && amax.y >= min.y;
		}

		// After Update: OnTriggerEnter2D to both objects for each pair that starts to overlap.
		internal static void Step() {
			List<Collider2D> cols = Colliders();
			HashSet<(int, int)> now = new HashSet<(int, int)>();
			List<Collider2D[]> entered = new List<Collider2D[]>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Collider2D a = cols[i], b = cols[j];
					// Every overlapping pair on different objects counts here, with no isTrigger
					// or Rigidbody2D check. Unity sends OnTriggerEnter2D only when one of the
					// colliders is a trigger and a Rigidbody2D is involved.
					if (a.gameObject == b.gameObject || !Overlap(a, b)) {
						continue;
					}
					(int, int) key = (Math.Min(a.id, b.id), Math.Max(a.id, b.id));
					now.Add(key);
					if (!touching.Contains(key)) {
						entered.Add(new[] { a, b });
					}
				}
			}
			touching = now;
			foreach (Collider2D[] p in entered) {
				Send(p[0], p[1]);
				Send(p[1], p[0]);
			}
		}

		static void Send(Collider2D self, Collider2D other) {
			if (self.destroyed || other.destroyed) {
				return;
			}
			foreach (MonoBehaviour mb in self.gameObject.GetComponents<MonoBehaviour>()) {
				Engine.Send(mb, "OnTriggerEnter2D", other);
			}
		}

		internal static void Clear() {
			touching.Clear();
		}
	}
}
