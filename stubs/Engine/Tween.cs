// Stand-in for DOTween (DG.Tweening): transform tweens, sequences, eases, loops, delays and
// callbacks that run on the engine's frame loop (plain engine stand-in for running the game
// without Unity).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
	public delegate void TweenCallback();

	public enum Ease {
		Linear,
		OutQuad,
		OutQuint,
		InBack,
		OutElastic,
		OutBounce
	}

	public enum LoopType {
		Restart,
		Yoyo
	}

	public abstract class Tween {
		internal object target;
		internal float duration;
		internal float delay;
		internal float elapsed;
		internal Ease ease = Ease.OutQuad;
		internal int loops = 1;
		internal LoopType loopType;
		internal TweenCallback onComplete;
		internal bool begun;
		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }
		internal virtual bool TargetGone { get { return target is UnityEngine.Object o && o == null; } }

		internal virtual void Begin() {
		}

		internal abstract void Apply(float e);

		// Moves to time t past the delay; true once every loop is over.
		internal bool Goto(float t) {
			if (!begun) {
				begun = true;
				Begin();
			}
			bool done = loops >= 0 && t >= FullDuration;
			float p = 1f;
			bool back = false;
			if (duration > 0f) {
				if (done) {
					back = loopType == LoopType.Yoyo && loops % 2 == 0;
				} else {
					int loop = (int)(t / duration);
					p = (t - loop * duration) / duration;
					back = loopType == LoopType.Yoyo && loop % 2 == 1;
				}
			}
			Apply(Eases.Eval(ease, back ? 1f - p : p));
			return done;
		}
	}

	public class Tweener : Tween {
		Func<Vector3> getter;
		Action<Vector3> setter;
		Vector3 start;
		Vector3 end;
		bool[] mask;

		internal Tweener(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration, bool[] mask) {
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.end = end;
			this.duration = duration;
			this.mask = mask;
			DOTween.active.Add(this);
		}

		internal override void Begin() {
			start = getter();
		}

		internal override void Apply(float e) {
			Vector3 v = start + (end - start) * e;
			Vector3 cur = getter();
			setter(new Vector3(mask[0] ? v.x : cur.x, mask[1] ? v.y : cur.y, mask[2] ? v.z : cur.z));
		}
	}

	public class Sequence : Tween {
		List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

		internal Sequence() {
			ease = Ease.Linear;
		}

		internal void Add(Tween t) {
			DOTween.active.Remove(t);
			items.Add(new KeyValuePair<float, Tween>(duration, t));
			duration += t.delay + t.FullDuration;
		}

		internal void AddInterval(float interval) {
			duration += interval;
		}

		internal override bool TargetGone { get { return items.Exists(i => i.Value.TargetGone); } }

		internal override void Apply(float e) {
			float t = e * duration;
			foreach (KeyValuePair<float, Tween> i in items) {
				float rel = t - i.Key - i.Value.delay;
				if (rel >= 0f) {
					// A nested tween's onComplete never runs here, because only DOTween.Tick calls
					// Complete, and it never steps tweens inside a sequence. DOTween does run
					// callbacks on nested tweens.
					i.Value.Goto(Math.Min(rel, i.Value.FullDuration));
				}
			}
		}
	}

	public static class DOTween {
		internal static List<Tween> active = new List<Tween>();

		public static Sequence Sequence() {
			Sequence s = new Sequence();
			active.Add(s);
			return s;
		}

		internal static void Tick(float dt) {
			foreach (Tween t in active.ToArray()) {
				if (!active.Contains(t)) {
					continue;
				}
				if (t.TargetGone) {
					active.Remove(t);
					continue;
				}
				t.elapsed += dt;
				if (t.elapsed >= t.delay && t.Goto(t.elapsed - t.delay)) {
					active.Remove(t);
					Complete(t);
				}
			}
		}

		static void Complete(Tween t) {
			try {
				t.onComplete?.Invoke();
			} catch (Exception e) {
				Engine.LogException(e);
			}
		}

		public static int Kill(object target) {
			return active.RemoveAll(t => ReferenceEquals(t.target, target));
		}

		internal static void Clear() {
			active.Clear();
		}
	}

	public static class ShortcutExtensions {
		static readonly bool[] all = { true, true, true };
		static readonly bool[] onlyY = { false, true, false };

		public static Tweener DOScale(this Transform target, float endValue, float duration) {
			return DOScale(target, Vector3.one * endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
			return new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration, all);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration) {
			return new Tweener(target, () => target.position, v => target.position = v, new Vector3(0f, endValue, 0f), duration, onlyY);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) {
			return new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, all);
		}

		// Stand-in only: complete is never true in the game, so killed tweens just stop.
		public static int DOKill(this Component target, bool complete = false) {
			return DOTween.Kill(target);
		}
	}

	public static class TweenSettingsExtensions {
		public static T SetEase<T>(this T t, Ease ease) where T : Tween {
			t.ease = ease;
			return t;
		}

		// loops -1: forever.
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween {
			t.delay = delay;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
			t.onComplete = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t) {
			s.Add(t);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval) {
			s.AddInterval(interval);
			return s;
		}
	}

	static class Eases {
		const float c1 = 1.70158f;
		const float c3 = c1 + 1f;

		internal static float Eval(Ease ease, float p) {
			double x = p;
			switch (ease) {
			case Ease.Linear:
				return p;
			case Ease.OutQuad:
				return (float)(1 - (1 - x) * (1 - x));
			case Ease.OutQuint:
				return (float)(1 - Math.Pow(1 - x, 5));
			case Ease.InBack:
				return (float)(c3 * x * x * x - c1 * x * x);
			case Ease.OutElastic:
				return p <= 0f ? 0f : p >= 1f ? 1f : (float)(Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
			case Ease.OutBounce:
				return OutBounce(x);
			default:
				return (float)(1 - (1 - x) * (1 - x));
			}
		}

		static float OutBounce(double x) {
			const double n = 7.5625, d = 2.75;
			if (x < 1 / d) {
				return (float)(n * x * x);
			}
			if (x < 2 / d) {
				x -= 1.5 / d;
				return (float)(n * x * x + 0.75);
			}
			if (x < 2.5 / d) {
				x -= 2.25 / d;
				return (float)(n * x * x + 0.9375);
			}
			x -= 2.625 / d;
			return (float)(n * x * x + 0.984375);
		}
	}
}
