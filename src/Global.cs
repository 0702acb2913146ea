using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept across scenes: play mode and the units handed to the Game scene, the dialog, the busy
/// indicator, music, unit prefabs and the server address.
/// </summary>
public class Global : MonoBehaviour {
	// The first mode is the default after a launch; the tutorial sets Invade once it ends too.
	public enum PlayMode {
		Invade,
		Tutorial,
		Squad,
		Formation,
		Scan,
		ChallOffence,
		ChallDeffence,
		SimulDefence,
		FbInvade,
	}

	[Serializable]
	public class Lang {
		public string net_error;
	}

	public static int layerDefender = 8;
	static Global _instance;

	public string serverUrl;
	public Dialog dialog;
	public NetIndicator netIndicator;
	public AudioSource audioSource;
	public AudioClip[] bgms;
	public Unit[] preUnits;

	[HideInInspector]
	public PlayMode playMode;
	[HideInInspector]
	public UnitDesc[] invaders;
	[HideInInspector]
	public UnitPt[] defenders;
	[HideInInspector]
	public int stageNo;

	public static Global instance {
		get { return _instance; }
	}

	void Awake() {
		// The Load scene makes a Global each time it opens; only the first one stays.
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void PlayBgm(BGM bgm, bool loop = true) {
		audioSource.clip = bgms[(int)bgm];
		audioSource.loop = loop;
		audioSource.Play();
	}

	public void NetStart() {
		netIndicator.NetStart();
	}

	public void NetEnd() {
		netIndicator.NetEnd();
	}

	public void ShowNetErrorDlg(DialogBase.OnOk onOk = null, bool retry = false) {
		Lang lang = LoadLang<Lang>();
		dialog.Show(lang.net_error, onOk, retry);
	}

	public void ShowOkDlg(string msg, DialogBase.OnOk onOk, bool retry) {
		dialog.Show(msg, onOk, retry);
	}

	public void ShowOkCancelDlg(string msg, DialogBase.OnOk onOk, DialogBase.OnOk onCancel, bool destructive) {
		dialog.Show(msg, onOk, onCancel, destructive);
	}

	public void Back() {
		SceneManager.LoadScene(BackSceneName());
	}

	/// <summary>
	/// A fight goes back to the screen it was chosen on; every other screen goes back to Main.
	/// </summary>
	public string BackSceneName() {
		string scene = SceneManager.GetActiveScene().name;
		if (scene != "Game" && scene != "Result") {
			return "Main";
		}
		switch (playMode) {
		case PlayMode.Invade:
		case PlayMode.SimulDefence:
			return "Lobby";
		case PlayMode.ChallOffence:
		case PlayMode.ChallDeffence:
			return "Challenge";
		case PlayMode.FbInvade:
			return "Visit";
		default:
			return "Main";
		}
	}

	public static string FameText() {
		return FameText(PlayerPrefs.GetInt("fame", 0));
	}

	public static string FameText(int fame) {
		return "Fame " + fame;
	}

	/// <summary>
	/// Strings of a screen's Lang class, from lang/NAME_en where NAME is the class that declares
	/// it, in lower case.
	/// </summary>
	public static T LoadLang<T>() {
		Type t = typeof(T).DeclaringType ?? typeof(T);
		return LoadJson<T>("lang/" + t.Name.ToLower() + "_en");
	}

	public static T LoadTip<T>() {
		return LoadJson<T>("lang/tips_en");
	}

	static T LoadJson<T>(string path) {
		return JsonUtility.FromJson<T>(Resources.Load<TextAsset>(path).text);
	}

	public static string GetUrl(string name) {
		return instance.serverUrl + name;
	}

	/// <summary>
	/// WWW errors start with the HTTP code, as in "409 Conflict"; other failures give 0.
	/// </summary>
	public static int CodeFromError(string error) {
		int code;
		string[] parts = error.Split(' ');
		return int.TryParse(parts[0], out code) ? code : 0;
	}

	/// <summary>
	/// 409: local data is out of step with the server; 412: the app needs an update.
	/// </summary>
	public static bool IsDataError(string error) {
		int code = CodeFromError(error);
		return code == 409 || code == 412;
	}

	/// <summary>
	/// A data error is handed to the Load screen, which resyncs or asks for the update, and
	/// false is returned; for any other error the caller shows the network error dialog.
	/// </summary>
	public static bool CheckDataError(string error) {
		if (IsDataError(error)) {
			PlayerPrefs.SetInt("dataErrorCode", CodeFromError(error));
			SceneManager.LoadScene("Load");
			return false;
		}
		return true;
	}

	public static long UnixTimeInSeconds() {
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public static bool HasIntervalElapsed(long elapsed, long interval) {
		return elapsed >= interval;
	}

	/// <summary>
	/// PlayerPrefs keeps no long, so it is stored as a string.
	/// </summary>
	public static void SetLong(string key, long value) {
		PlayerPrefs.SetString(key, value.ToString());
	}

	public static long GetLong(string key) {
		long value;
		long.TryParse(PlayerPrefs.GetString(key, "0"), out value);
		return value;
	}

	public static bool IsTouched() {
		if (Input.touchSupported) {
			return Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
		}
		return Input.GetMouseButtonDown(0);
	}
}
