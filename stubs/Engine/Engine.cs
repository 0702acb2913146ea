// Stand-in for Unity's player loop: life cycle messages, coroutines, Invoke, Destroy, scene loads,
// Time and Input (plain engine stand-in for running the game without Unity). Engine holds the
// host's hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal const string DontDestroyScene = "DontDestroyOnLoad";

		// Every Debug.Log line, music change, opened address and scene load.
		public static Action<string> log = Console.WriteLine;
		// Builds the named scene's objects; called when a scene loads.
		public static Action<string> sceneBuilder;
		// Names of the loaded scenes, in load order.
		public static List<string> loadedScenes = new List<string>();
		internal static double time;
		internal static int frame;
		internal static string activeScene;
		internal static List<WWW> requests = new List<WWW>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> live = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static readonly List<PendingLoad> loads = new List<PendingLoad>();
		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		static bool building;
		static string buildingScene;
		static readonly List<Component> awakeQueue = new List<Component>();

		class InvokeEntry {
			public MonoBehaviour target;
			public string method;
			public double at;
			public int frame;
		}

		class PendingLoad {
			public string name;
			public SceneManagement.LoadSceneMode mode;
			public AsyncOperation op;
		}

		// True while a request is in flight or a scene load is pending.
		public static bool Busy { get { return requests.Count > 0 || loads.Count > 0; } }

		// Live objects (not assets) of every loaded scene, active or not.
		public static IEnumerable<GameObject> Objects {
			get {
				for (int i = 0; i < objects.Count; i++) {
					GameObject go = objects[i];
					if (!go.destroyed && !go.isAsset) {
						yield return go;
					}
				}
			}
		}

		internal static string CurrentScene { get { return building ? buildingScene : activeScene; } }

		internal static IEnumerable<Component> LiveComponents() {
			for (int i = 0; i < live.Count; i++) {
				Component c = live[i];
				if (!c.destroyed && !c.go.isAsset) {
					yield return c;
				}
			}
		}

		// Drops all objects, scenes, coroutines, tweens, requests, input and time.
		public static void Reset() {
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components) {
					c.destroyed = true;
				}
			}
			objects.Clear();
			live.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			loads.Clear();
			requests.Clear();
			awakeQueue.Clear();
			loadedScenes.Clear();
			activeScene = null;
			building = false;
			time = 0;
			frame = 0;
			Input.Clear();
			Physics2D.Clear();
			DG.Tweening.DOTween.Clear();
			PlayerPrefs.Forget();
			Facebook.Unity.FB.ClearState();
		}

		// Turns a root object into a prefab: outside every scene, no messages, not found by Find*.
		public static void MakeAsset(GameObject go) {
			go.transform.SetParent(null, false);
			go.scene = null;
			foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) {
				t.gameObject.isAsset = true;
				foreach (Component c in t.gameObject.components) {
					live.Remove(c);
				}
			}
			StopDead();
		}

		// One frame: requests finish, time, input, Start, Update, triggers, coroutines, Invoke,
		// tweens, animators, Destroy, then scene loads.
		public static void Frame() {
			foreach (WWW w in requests.ToArray()) {
				w.Wait();
			}
			requests.Clear();
			frame++;
			// Time comes from the frame count alone, 1/30 second per frame, so frame 90 is time
			// 3.0 however long it really took. In Unity, time follows the real clock.
			time = frame / 30.0;
			Input.BeginFrame();
			EventSystems.EventSystem.Step();
			for (int i = 0; i < live.Count; i++) {
				if (live[i] is MonoBehaviour mb && !mb.started && mb.awoken && mb.enabled && Alive(mb)) {
					mb.started = true;
					Send(mb, "Start");
				}
			}
			int n = live.Count;
			for (int i = 0; i < n && i < live.Count; i++) {
				if (live[i] is MonoBehaviour mb && mb.started && mb.enabled && Alive(mb)) {
					Send(mb, "Update");
				}
			}
			Physics2D.Step();
			StepCoroutines();
			StepInvokes();
			DG.Tweening.DOTween.Tick(Time.deltaTime);
			foreach (Component c in Snapshot()) {
				if (Alive(c)) {
					c.Tick();
				}
			}
			RunDestroys();
			while (loads.Count > 0) {
				PendingLoad l = loads[0];
				loads.RemoveAt(0);
				LoadNow(l);
			}
		}

		// The app goes to the background (true) or comes back (false).
		public static void ApplicationPause(bool paused) {
			foreach (Component c in Snapshot()) {
				if (c is MonoBehaviour mb && Alive(mb)) {
					Send(mb, "OnApplicationPause", paused);
				}
			}
		}

		static bool Alive(Component c) {
			return !c.destroyed && !c.go.isAsset && c.go.activeInHierarchy;
		}

		static Component[] Snapshot() {
			return live.ToArray();
		}

		internal static void Register(GameObject go) {
			objects.Add(go);
			go.scene = CurrentScene;
		}

		internal static void AddLive(Component c) {
			live.Add(c);
		}

		// Awake now, or after the scene builder returns when one is running.
		internal static void Awaken(Component c) {
			if (c.awoken || c.destroyed || c.go.isAsset) {
				return;
			}
			if (building) {
				awakeQueue.Add(c);
				return;
			}
			c.awoken = true;
			if (c is MonoBehaviour mb) {
				Send(mb, "Awake");
			}
		}

		internal static void ActiveChanged(GameObject go, bool was) {
			bool now = go.activeInHierarchy;
			if (!was && now) {
				foreach (Transform t in go.GetComponentsInChildren<Transform>()) {
					foreach (Component c in t.gameObject.components.ToArray()) {
						Awaken(c);
					}
				}
			} else if (was && !now) {
				StopDead();
			}
		}

		static void StopDead() {
			foreach (Coroutine c in coroutines) {
				if (c.owner.destroyed || c.owner.go.isAsset || !c.owner.go.activeInHierarchy) {
					c.done = true;
				}
			}
		}

		internal static void Send(MonoBehaviour mb, string name, params object[] args) {
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null) {
				return;
			}
			try {
				m.Invoke(mb, args.Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException ?? e);
			}
		}

		internal static void LogException(Exception e) {
			log?.Invoke("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		static MethodInfo FindMethod(Type type, string name, int argc) {
			if (messages.TryGetValue((type, name, argc), out MethodInfo found)) {
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length == argc) {
						found = m;
						break;
					}
				}
				if (found != null) {
					break;
				}
			}
			messages[(type, name, argc)] = found;
			return found;
		}

		// Destroy

		internal static void ScheduleDestroy(Object obj, float t) {
			if (obj != null) {
				destroys.Add(new KeyValuePair<Object, double>(obj, time + t));
			}
		}

		static void RunDestroys() {
			List<Object> due = new List<Object>();
			destroys.RemoveAll(e => {
				if (e.Value <= time + 1e-6) {
					due.Add(e.Key);
					return true;
				}
				return false;
			});
			foreach (Object o in due) {
				DestroyNow(o);
			}
			objects.RemoveAll(o => o.destroyed);
			live.RemoveAll(c => c.destroyed);
		}

		internal static void DestroyNow(Object obj) {
			if (obj == null) {
				return;
			}
			if (obj is GameObject go) {
				go.transform.AttachTo(null);
				DestroyTree(go);
				StopDead();
			} else if (obj is Component c && !(c is Transform)) {
				c.destroyed = true;
				c.go.components.Remove(c);
				StopDead();
			} else if (!(obj is Component)) {
				obj.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go) {
			foreach (Transform child in go.transform.children) {
				DestroyTree(child.gameObject);
			}
			go.destroyed = true;
			foreach (Component c in go.components) {
				c.destroyed = true;
			}
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine c = new Coroutine();
			c.owner = owner;
			if (!owner.go.activeInHierarchy || owner.destroyed) {
				log?.Invoke("no coroutine: " + owner.name + " is not active");
				c.done = true;
				return c;
			}
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner) {
			foreach (Coroutine c in coroutines) {
				if (c.owner == owner) {
					c.done = true;
				}
			}
		}

		static void StepCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done) {
					continue;
				}
				if (c.owner.destroyed || !c.owner.go.activeInHierarchy) {
					c.done = true;
				} else if (Ready(c)) {
					Step(c);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		static bool Ready(Coroutine c) {
			if (frame <= c.yieldFrame) {
				return false;
			}
			object w = c.wait;
			if (w is WaitForSeconds) {
				return time >= c.resumeAt - 1e-6;
			}
			if (w is WWW www) {
				return www.isDone;
			}
			if (w is Coroutine other) {
				return other.done;
			}
			if (w is AsyncOperation op) {
				return op.isDone;
			}
			return true;
		}

		static void Step(Coroutine c) {
			while (!c.done) {
				IEnumerator top = c.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					LogException(e);
					c.done = true;
					return;
				}
				if (!moved) {
					c.stack.Pop();
					if (c.stack.Count == 0) {
						c.done = true;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) {
					c.stack.Push(nested);
					continue;
				}
				c.wait = y;
				c.yieldFrame = frame;
				if (y is WaitForSeconds ws) {
					c.resumeAt = time + ws.seconds;
				}
				return;
			}
		}

		// Invoke

		internal static void AddInvoke(MonoBehaviour target, string method, float delay) {
			invokes.Add(new InvokeEntry { target = target, method = method, at = time + delay, frame = frame });
		}

		static void StepInvokes() {
			foreach (InvokeEntry e in invokes.ToArray()) {
				if (e.target.destroyed) {
					invokes.Remove(e);
				} else if (e.frame < frame && time >= e.at - 1e-6 && invokes.Remove(e)) {
					Send(e.target, e.method);
				}
			}
		}

		// Scenes

		internal static AsyncOperation QueueLoad(string name, SceneManagement.LoadSceneMode mode) {
			AsyncOperation op = new AsyncOperation();
			loads.Add(new PendingLoad { name = name, mode = mode, op = op });
			return op;
		}

		static void LoadNow(PendingLoad l) {
			if (l.mode == SceneManagement.LoadSceneMode.Single) {
				foreach (GameObject go in objects.ToArray()) {
					if (!go.destroyed && !go.isAsset && go.transform.parent == null && go.scene != DontDestroyScene) {
						DestroyNow(go);
					}
				}
				objects.RemoveAll(o => o.destroyed);
				live.RemoveAll(c => c.destroyed);
				loadedScenes.Clear();
				activeScene = l.name;
			}
			loadedScenes.Add(l.name);
			log?.Invoke("scene " + l.name);
			building = true;
			buildingScene = l.name;
			try {
				sceneBuilder?.Invoke(l.name);
			} finally {
				building = false;
			}
			Component[] queued = awakeQueue.ToArray();
			awakeQueue.Clear();
			foreach (Component c in queued) {
				if (!c.destroyed && c.go.activeInHierarchy) {
					Awaken(c);
				}
			}
			l.op.done = true;
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double resumeAt;
		internal int yieldFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public static class Time {
		/// <summary>
		/// Always 1/30 in this stub; in Unity, deltaTime is the real duration of the last frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 30f; } }
		public static float time { get { return (float)Engine.time; } }
	}

	public enum TouchPhase {
		Began,
		Moved,
		Ended,
		Canceled
	}

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	// Mouse only; the host sets the pointer before each frame.
	public static class Input {
		static Vector3 mousePos;
		static bool pressed, prevPressed, down, up, held;

		public static void SetMouse(Vector3 screenPos, bool pressed) {
			mousePos = screenPos;
			Input.pressed = pressed;
		}

		internal static void BeginFrame() {
			down = pressed && !prevPressed;
			up = !pressed && prevPressed;
			held = pressed;
			prevPressed = pressed;
		}

		internal static void Clear() {
			mousePos = Vector3.zero;
			pressed = prevPressed = down = up = held = false;
		}

		/// <summary>
		/// These are fixed in this stub: no touch support and a mouse always present. Unity reports
		/// what the device actually has.
		/// </summary>
		public static bool touchSupported { get { return false; } }
		public static bool mousePresent { get { return true; } }
		public static Vector3 mousePosition { get { return mousePos; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		public static Touch GetTouch(int index) {
			throw new ArgumentException("no touch " + index + ": the stand-in has a mouse only");
		}

		public static bool GetMouseButton(int button) {
			// Only the left button (0) is tracked here; Unity also reports the right and middle
			// buttons.
			return button == 0 && held;
		}

		public static bool GetMouseButtonDown(int button) {
			return button == 0 && down;
		}

		public static bool GetMouseButtonUp(int button) {
			return button == 0 && up;
		}
	}
}
