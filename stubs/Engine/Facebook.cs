// Stand-in for the Facebook SDK (Facebook.Unity), plain engine stand-in for running the game
// without Unity: the signed-in user and friends come from the host (FB.SetUser); graph calls
// answer from them, pictures are blank textures. Callbacks run at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity {
	/// <summary>
	/// Signs in and answers graph queries from the user and friends the host gives through SetUser,
	/// so login, profile and friend lists work without a network.
	/// </summary>
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod {
		GET
	}

	public interface IResult {
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult {
	}

	public interface IGraphResult : IResult {
		Texture2D Texture { get; }
	}

	class Result : ILoginResult, IGraphResult {
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
		public Texture2D Texture { get; set; }
	}

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB {
		static string userId;
		static string userName;
		static List<KeyValuePair<string, string>> friends = new List<KeyValuePair<string, string>>();

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; private set; }

		// Stand-in only: "ID:NAME" of the user (null: nobody) and "ID:NAME,ID:NAME,..." friends.
		public static void SetUser(string user, string friendList) {
			friends = new List<KeyValuePair<string, string>>();
			foreach (string f in (friendList ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				friends.Add(Pair(f));
			}
			KeyValuePair<string, string> me = Pair(user ?? "");
			userId = user == null ? null : me.Key;
			userName = me.Value;
			ClearState();
		}

		static KeyValuePair<string, string> Pair(string s) {
			int i = s.IndexOf(':');
			return i < 0 ? new KeyValuePair<string, string>(s.Trim(), s.Trim()) : new KeyValuePair<string, string>(s.Substring(0, i).Trim(), s.Substring(i + 1).Trim());
		}

		internal static void ClearState() {
			IsInitialized = false;
			IsLoggedIn = false;
			AccessToken.CurrentAccessToken = null;
		}

		public static void Init(InitDelegate onInitComplete = null, string authResponse = null) {
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		/// <summary>
		/// Permissions are ignored and no login dialog appears; with no user set the result carries
		/// an error and Cancelled is never set.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
			Result r = new Result();
			if (userId == null) {
				r.Error = "No Facebook user is signed in.";
			} else {
				IsLoggedIn = true;
				AccessToken.CurrentAccessToken = new AccessToken { UserId = userId };
			}
			callback?.Invoke(r);
		}

		// "/me?fields=name", "/me/friends" and "/{id}/picture".
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
			Result r = new Result();
			string path = query.Split('?')[0].Trim('/');
			if (!IsLoggedIn) {
				r.Error = "Not logged in.";
			} else if (path == "me") {
				r.ResultDictionary["id"] = userId;
				r.ResultDictionary["name"] = userName;
			} else if (path == "me/friends") {
				List<object> data = new List<object>();
				foreach (KeyValuePair<string, string> f in friends) {
					data.Add(new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } });
				}
				r.ResultDictionary["data"] = data;
			} else if (path.EndsWith("/picture")) {
				r.Texture = new Texture2D();
			} else {
				r.Error = "Unsupported query: " + query;
			}
			callback?.Invoke(r);
		}
	}
}
