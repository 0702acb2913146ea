// Stand-in for UnityEngine's PlayerPrefs, Resources, JsonUtility, Application and Debug (plain
// engine stand-in for running the game without Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	// Kept in PlayerPrefs.json in Application.persistentDataPath, written on every change and
	// re-read when the path changes.
	public static class PlayerPrefs {
		static Dictionary<string, object> values;
		static string loadedFrom;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Data {
			get {
				string path = FilePath;
				if (values == null || path != loadedFrom) {
					values = new Dictionary<string, object>();
					loadedFrom = path;
					if (File.Exists(path)) {
						foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(path))) {
							JTokenType t = p.Value.Type;
							values[p.Key] = t == JTokenType.Integer ? (object)p.Value.Value<int>()
								: t == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.Value<string>();
						}
					}
				}
				return values;
			}
		}

		static void Set(string key, object value) {
			Data[key] = value;
			Save();
		}

		static T Get<T>(string key, T defaultValue) {
			return Data.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static void DeleteKey(string key) {
			if (Data.Remove(key)) {
				Save();
			}
		}

		public static void Save() {
			Dictionary<string, object> d = Data;
			Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
			File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(d, Formatting.Indented));
		}

		// Drops the cache so the file is read again.
		internal static void Forget() {
			values = null;
			loadedFrom = null;
		}
	}

	public static class Application {
		static string dataPath;

		// A folder the host takes; created when set.
		public static string persistentDataPath {
			get {
				if (dataPath == null) {
					persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
				}
				return dataPath;
			}
			// The property can be set here, unlike in Unity, where persistentDataPath is
			// read-only.
			set {
				dataPath = value;
				Directory.CreateDirectory(value);
			}
		}

		public static void OpenURL(string url) {
			// The link is only logged, not opened, unlike Unity's OpenURL.
			Engine.log?.Invoke("open " + url);
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Engine.log?.Invoke(message == null ? "null" : message.ToString());
		}

		public static void LogError(object message) {
			// Errors go to the same log as plain messages with no error level, unlike Unity's
			// LogError.
			Log(message);
		}
	}

	// Text resources: <AppContext.BaseDirectory>/Resources/<path>.<any extension>.
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			string file = Path.GetFileName(full);
			// Any type that cannot hold a TextAsset gives null here, while Unity's Resources.Load
			// also loads other asset types.
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) {
				return null;
			}
			string[] found = Directory.GetFiles(dir, file + ".*");
			if (found.Length == 0) {
				return null;
			}
			Array.Sort(found, StringComparer.Ordinal);
			TextAsset t = new TextAsset(File.ReadAllText(found[0]));
			t.name = file;
			return t as T;
		}
	}

	// Public and [SerializeField] fields only, through Newtonsoft.Json.
	public static class JsonUtility {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

		public static T FromJson<T>(string json) {
			return JsonConvert.DeserializeObject<T>(json, settings);
		}

		class FieldResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type type) {
				List<MemberInfo> list = new List<MemberInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) {
							list.Add(f);
						}
					}
				}
				return list;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true;
				p.Writable = true;
				return p;
			}
		}
	}
}
