// Stand-in for UnityEngine's Object, GameObject, Component, Behaviour, MonoBehaviour and
// ScriptableObject (plain engine stand-in for running the game without Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Keeps Unity's object model on top of the host Engine: objects register with it, destroyed
	/// objects compare equal to null, and Instantiate copies a hierarchy, points inner references
	/// at the copies, then registers and wakes the new components.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenuAttribute : Attribute {
		public string menuName;
		public int order;
	}

	public class Object {
		static int nextId;
		[NonSerialized] internal int id = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName;

		public virtual string name {
			get { return objName; }
			set { objName = value; }
		}

		static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) {
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		public override bool Equals(object other) {
			return other is Object o ? this == o : (other == null && destroyed);
		}

		public override int GetHashCode() {
			return id;
		}

		public override string ToString() {
			return name + " (" + GetType().Name + ")";
		}

		public static T Instantiate<T>(T original) where T : Object {
			return Cloner.Clone(original, null, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return Cloner.Clone(original, parent, false, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return Cloner.Clone(original, null, true, new Pose(position, rotation));
		}

		public static void Destroy(Object obj) {
			Engine.ScheduleDestroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t) {
			Engine.ScheduleDestroy(obj, t);
		}

		/// <summary>
		/// On a child object this moves its whole root hierarchy here, whereas Unity's
		/// DontDestroyOnLoad works only on root objects and just warns for a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) {
				go.transform.root.gameObject.scene = Engine.DontDestroyScene;
			}
		}

		public static T FindObjectOfType<T>() where T : Object {
			foreach (Component c in Engine.LiveComponents()) {
				if (c is T t && c.gameObject.activeInHierarchy) {
					return t;
				}
			}
			return null;
		}

	}

	public class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool active = true;
		[NonSerialized] internal bool isAsset;
		[NonSerialized] internal string scene;
		[NonSerialized] Transform tr;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) : this(name, new Type[0]) {
		}

		public GameObject(string name, params Type[] components) {
			this.name = name;
			Engine.Register(this);
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			AddComponent(rect ? typeof(RectTransform) : typeof(Transform));
			foreach (Type t in components) {
				if (t != typeof(RectTransform) && t != typeof(Transform)) {
					AddComponent(t);
				}
			}
		}

		// For the cloner: a bare object with the given transform type, not yet registered.
		internal GameObject(string name, Type transformType, bool unregistered) {
			this.name = name;
			Component c = (Component)Activator.CreateInstance(transformType, true);
			Attach(c);
		}

		internal void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
			if (c is Transform t) {
				tr = t;
			}
		}

		public Transform transform { get { return tr; } }
		public bool activeInHierarchy { get { return active && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) {
			if (value == active) {
				return;
			}
			bool was = activeInHierarchy;
			active = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (!isAsset) {
				Engine.AddLive(c);
				if (activeInHierarchy) {
					Engine.Awaken(c);
				}
			}
			return c;
		}

		public T GetComponent<T>() {
			foreach (Component c in components) {
				if (c is T t && !c.destroyed) {
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>() {
			List<T> list = new List<T>();
			foreach (Component c in components) {
				if (c is T t && !c.destroyed) {
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
			if (!includeInactive && !go.activeInHierarchy) {
				return;
			}
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.tr.children) {
				Collect(child.gameObject, includeInactive, list);
			}
		}

		public T GetComponentInParent<T>() {
			for (Transform t = tr; t != null; t = t.parent) {
				if (t.gameObject.activeInHierarchy) {
					T c = t.gameObject.GetComponent<T>();
					if (c != null) {
						return c;
					}
				}
			}
			return default(T);
		}

		public static GameObject FindWithTag(string tag) {
			foreach (GameObject go in Engine.Objects) {
				if (go.tag == tag && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

	}

	public class Component : Object {
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken;

		public GameObject gameObject {
			get { return go; }
			internal set { go = value; }
		}

		public Transform transform { get { return go.transform; } }

		public override string name {
			get { return go.name; }
			set { go.name = value; }
		}

		public T GetComponent<T>() {
			return go.GetComponent<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			return go.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>() {
			return go.GetComponentInParent<T>();
		}

		/// <summary>
		/// A plain string comparison, so an undefined tag simply gives false here, while Unity's
		/// CompareTag reports an error for it.
		/// </summary>
		public bool CompareTag(string t) {
			return go.tag == t;
		}

		// Per-frame work of built-in components (animator states, particles, layout groups).
		internal virtual void Tick() {
		}
	}

	public class Behaviour : Component {
		[SerializeField] bool isEnabled = true;

		/// <summary>
		/// The setter only stores the flag; Unity's enabled setter also runs OnEnable or OnDisable
		/// on the spot.
		/// </summary>
		public bool enabled {
			get { return isEnabled; }
			set { isEnabled = value; }
		}

	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines() {
			Engine.StopCoroutines(this);
		}

		public void Invoke(string methodName, float time) {
			Engine.AddInvoke(this, methodName, time);
		}

	}

	public class ScriptableObject : Object {
		/// <summary>
		/// Only constructs the object and names it after its type; Unity's CreateInstance also runs
		/// the new object's Awake and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject {
			T so = (T)Activator.CreateInstance(typeof(T), true);
			so.name = typeof(T).Name;
			return so;
		}
	}

	struct Pose {
		public Vector3 position;
		public Quaternion rotation;

		public Pose(Vector3 p, Quaternion r) {
			position = p;
			rotation = r;
		}
	}

	// Instantiate: copies a hierarchy and its serialized fields, pointing inner references at the copies.
	static class Cloner {
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		public static T Clone<T>(T original, Transform parent, bool worldStays, Pose? pose) where T : Object {
			if (original == null) {
				throw new ArgumentException("Instantiate: nothing to copy");
			}
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) {
				return (T)CloneAsset(original);
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> made = new List<GameObject>();
			GameObject root = CopyTree(src, map, made);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> e in map) {
				if (e.Key is Component sc) {
					CopyFields(sc, e.Value, map);
				}
			}
			Transform rt = root.transform;
			if (pose.HasValue) {
				rt.SetParent(parent, true);
				rt.position = pose.Value.position;
				rt.rotation = pose.Value.rotation;
			} else {
				rt.SetParent(parent, worldStays);
			}
			foreach (GameObject go in made) {
				Engine.Register(go);
				foreach (Component c in go.components) {
					Engine.AddLive(c);
				}
			}
			foreach (GameObject go in made) {
				if (go.activeInHierarchy) {
					foreach (Component c in go.components.ToArray()) {
						Engine.Awaken(c);
					}
				}
			}
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<GameObject> made) {
			GameObject go = new GameObject(src.name, src.transform.GetType(), true);
			go.active = src.active;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			made.Add(go);
			foreach (Component c in src.components) {
				if (c.destroyed) {
					continue;
				}
				Component n = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
				if (!(c is Transform)) {
					go.Attach(n);
				}
				map[c] = n;
			}
			foreach (Transform child in src.transform.children) {
				GameObject cc = CopyTree(child.gameObject, map, made);
				cc.transform.AttachTo(go.transform);
			}
			return go;
		}

		static Object CloneAsset(Object original) {
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static List<FieldInfo> Fields(Type type) {
			if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) {
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) {
						continue;
					}
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) {
						list.Add(f);
					}
				}
			}
			fieldCache[type] = list;
			return list;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map) {
			foreach (FieldInfo f in Fields(src.GetType())) {
				if (TryCopy(f.GetValue(src), f.FieldType, map, out object v)) {
					f.SetValue(dst, v);
				}
			}
		}

		// False when the value is not one Unity would serialize (the copy keeps its fresh value).
		static bool TryCopy(object v, Type declared, Dictionary<object, object> map, out object result) {
			result = v;
			// A null field stays null in the copy, while Unity's serializer fills a null field of
			// a serializable class type with a new instance.
			if (v == null) {
				return true;
			}
			Type t = v.GetType();
			if (v is Object o) {
				if (map.TryGetValue(o, out object m)) {
					result = m;
				}
				return true;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) {
				return true;
			}
			if (v is Events.UnityEventBase ev) {
				result = ev.CloneRemapped(map);
				return true;
			}
			if (t.IsArray) {
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					TryCopy(a.GetValue(i), t.GetElementType(), map, out object e);
					n.SetValue(e, i);
				}
				result = n;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList l = (IList)v;
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object x in l) {
					TryCopy(x, t.GetGenericArguments()[0], map, out object e);
					n.Add(e);
				}
				result = n;
				return true;
			}
			// The copy is built from the value's runtime type, so a subclass survives here;
			// Unity's default serializer rebuilds the field as its declared type.
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)) {
				object n = Activator.CreateInstance(t, true);
				CopyFields(v, n, map);
				result = n;
				return true;
			}
			return false;
		}
	}
}
