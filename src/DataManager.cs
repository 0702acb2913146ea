/*
 * Stores game data as encrypted files under the persistent data path. The uc file is encrypted
 * with a random password kept in PlayerPrefs under "uk". Every other file uses the decrypted uc
 * text as its passphrase, so SaveUc must run before any other save or load. Replacing uc leaves
 * the earlier files unreadable with the new passphrase. A missing optional file loads as an empty
 * object, while a missing roster, squad or formation is logged and returned as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DataManager
{
	/// <summary>
	/// 86,400 seconds, so fight and visit entries expire after one day.
	/// </summary>
	private const long removeAfterInSec = 24 * 3600;

	private const string ucFile = "/uc.lc";
	private const string monBoxFile = "/roster.lc";
	private const string squadFile = "/squad.lc";
	private const string formationFile = "/team.lc";
	private const string scanFile = "/scan.lc";
	private const string lobbyFile = "/lobby.lc";
	private const string histFile = "/hist.lc";
	private const string fightsFile = "/fights.lc";
	private const string fbUsersFile = "/fbusers.lc";
	private const string visitsFile = "/visits.lc";
	private const string oppsFile = "/opps.lc";

	private static string GetPath(string fileName)
	{
		return Application.persistentDataPath + fileName;
	}

	public static void ClearOld()
	{
		// Example: at time 100000 the limit is 13600, and an entry stamped 13600 or earlier is
		// removed.
		long limit = Global.UnixTimeInSeconds() - removeAfterInSec;

		// Keys are collected first and removed afterwards, because removing from a Dictionary
		// while enumerating it throws.
		List<string> list = new List<string>();
		var fights = LoadFights();
		foreach (var e in fights)
		{
			if (e.Value <= limit)
			{
				list.Add(e.Key);
			}
		}

		foreach (string s in list)
		{
			fights.Remove(s);
		}

		// The file is rewritten only when something expired.
		if (list.Count > 0)
		{
			SaveFights(fights);
		}

		list.Clear();
		var visits = LoadVisits();
		foreach (var e in visits)
		{
			if (e.Value <= limit)
			{
				list.Add(e.Key);
			}
		}

		foreach (string s in list)
		{
			visits.Remove(s);
		}

		if (list.Count > 0)
		{
			SaveVisits(visits);
		}

		list.Clear();
	}

	public static bool IsUcAvailable()
	{
		// Checks only that the file exists, not that it can be decrypted.
		string path = GetPath(ucFile);
		return File.Exists(path);
	}

	public static void SaveUc(string uc)
	{
		// A new 16-byte random password, Base64-encoded, replaces any previous one on each call.
		string passwd = Convert.ToBase64String(Cipher.GenerateRandomEntropy());
		PlayerPrefs.SetString("uk", passwd);
		Encrypt(uc, passwd, ucFile);
	}

	public static string LoadUc()
	{
		return Decrypt<string>(PlayerPrefs.GetString("uk"), ucFile);
	}

	public static void SaveScan(ScanData dat)
	{
		Encrypt(dat, scanFile);
	}

	public static ScanData LoadScan()
	{
		ScanData r = Decrypt<ScanData>(scanFile);
		// A missing file gives default(T), which is null here, so the caller gets an empty
		// ScanData.
		return r ?? (new ScanData());
	}

	public static void SaveLobby(Lobby.LobbyRes dat)
	{
		Encrypt(dat, lobbyFile);
	}

	public static Lobby.LobbyRes LoadLobby()
	{
		Lobby.LobbyRes r = Decrypt<Lobby.LobbyRes>(lobbyFile);
		return r ?? (new Lobby.LobbyRes());
	}

	public static void SaveFights(Dictionary<string, long> dic)
	{
		Encrypt(dic, fightsFile);
	}

	public static Dictionary<string, long> LoadFights()
	{
		Dictionary<string, long> r = Decrypt<Dictionary<string, long>>(fightsFile);
		return r ?? (new Dictionary<string, long>());
	}

	public static void SaveFbUsers(Dictionary<string, Visit.User> dic)
	{
		Encrypt(dic, fbUsersFile);
	}

	public static Dictionary<string, Visit.User> LoadFbUsers()
	{
		Dictionary<string, Visit.User> r = Decrypt<Dictionary<string, Visit.User>>(fbUsersFile);
		return r ?? (new Dictionary<string, Visit.User>());
	}

	public static void SaveVisits(Dictionary<string, long> dic)
	{
		Encrypt(dic, visitsFile);
	}

	public static Dictionary<string, long> LoadVisits()
	{
		Dictionary<string, long> r = Decrypt<Dictionary<string, long>>(visitsFile);
		return r ?? (new Dictionary<string, long>());
	}

	public static void ClearOpps()
	{
		// Overwrites the stored opponents with an empty dictionary instead of deleting the file.
		SaveOpps(new Dictionary<string, Lobby.InvadeRes>());
	}

	public static void SaveOpps(Dictionary<string, Lobby.InvadeRes> dic)
	{
		Encrypt(dic, oppsFile);
	}

	public static Dictionary<string, Lobby.InvadeRes> LoadOpps()
	{
		Dictionary<string, Lobby.InvadeRes> r = Decrypt<Dictionary<string, Lobby.InvadeRes>>(oppsFile);
		return r ?? (new Dictionary<string, Lobby.InvadeRes>());
	}

	public static void SaveMonBox(List<UnitDesc> list)
	{
		Encrypt(list, monBoxFile);
	}

	public static List<UnitDesc> LoadMonBox()
	{
		List<UnitDesc> r = Decrypt<List<UnitDesc>>(monBoxFile);
		// The roster has no empty default, so callers must handle null themselves.
		if (r == null)
		{
			HandleDataError();
		}

		return r;
	}

	public static void SaveSquad(List<long> idList)
	{
		Encrypt(idList, squadFile);
	}

	public static List<long> LoadSquad()
	{
		List<long> r = Decrypt<List<long>>(squadFile);
		if (r == null)
		{
			HandleDataError();
		}

		return r;
	}

	public static void SaveFormation(List<IdPt> idList)
	{
		Encrypt(idList, formationFile);
	}

	public static List<IdPt> LoadFormation()
	{
		List<IdPt> r = Decrypt<List<IdPt>>(formationFile);
		if (r == null)
		{
			HandleDataError();
		}

		return r;
	}

	private static void Encrypt(object t, string passwd, string fileName)
	{
		// OpenWrite does not truncate an existing file; Cipher.Encrypt trims the tail after
		// writing.
		using (FileStream s = File.OpenWrite(GetPath(fileName)))
		{
			Cipher.Encrypt(t, passwd, s);
		}
	}

	private static void Encrypt(object t, string fileName)
	{
		// Every call decrypts uc again to get the passphrase.
		Encrypt(t, LoadUc(), fileName);
	}

	private static T Decrypt<T>(string passwd, string fileName)
	{
		string path = GetPath(fileName);
		if (File.Exists(path))
		{
			using (FileStream s = File.OpenRead(path))
			{
				// The cast throws if the file holds a different type than T.
				return (T)Cipher.Decrypt(s, passwd);
			}
		}

		// Null for reference types, which the loaders above test for.
		return default(T);
	}

	private static T Decrypt<T>(string fileName)
	{
		return Decrypt<T>(LoadUc(), fileName);
	}

	private static void HandleDataError()
	{
		Debug.Log("Cannot load a crucial data file.");
	}
}
