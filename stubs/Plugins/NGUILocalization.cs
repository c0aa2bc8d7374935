// Stand-in for NGUI's Localization and UILocalize: string tables in memory, filled by the game and
// from NGUI's own file in Resources; Get looks keys up in the selected language.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	public delegate void OnLocalizeNotification();

	// Raised when the language changes or a table for the selected language is loaded.
	public static OnLocalizeNotification onLocalize;

	public static bool localizationHasBeenSet = false;

	static readonly Dictionary<string, Dictionary<string, string>> mTables = new Dictionary<string, Dictionary<string, string>>();
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static string[] mLanguages = new string[0];
	static string mLanguage;

	// NGUI's multi-language form: key -> one string per language, the "KEY" row naming the languages.
	public static Dictionary<string, string[]> dictionary
	{
		get { ReadFile(); return mDictionary; }
		set
		{
			mFileRead = true;
			mDictionary = value ?? new Dictionary<string, string[]>();
			string[] langs;
			mLanguages = mDictionary.TryGetValue("KEY", out langs) ? langs : new string[0];
			Changed();
		}
	}

	public static string[] knownLanguages
	{
		get
		{
			List<string> all = new List<string>(mLanguages);
			foreach (string l in mTables.Keys)
				if (!all.Contains(l)) all.Add(l);
			return all.ToArray();
		}
	}

	// The selected language; setting it remembers it in PlayerPrefs "Language" (as NGUI does),
	// marks localization as set and relocalizes the UI.
	public static string language
	{
		get { return mLanguage; }
		set
		{
			mLanguage = value;
			localizationHasBeenSet = true;
			if (!string.IsNullOrEmpty(value)) PlayerPrefs.SetString("Language", value);
			Changed();
		}
	}

	// Loads (or replaces) the single-language table for a language.
	public static void LoadDictionary(string language, Dictionary<string, string> table)
	{
		mTables[language] = new Dictionary<string, string>(table ?? new Dictionary<string, string>());
		if (language == mLanguage) Changed();
	}

	// NGUI's name for the same.
	public static void Set(string language, Dictionary<string, string> table) { LoadDictionary(language, table); }

	// The key's text in the selected language; the key itself when it has none.
	public static string Get(string key)
	{
		string val;
		return TryGet(key, out val) ? val : key;
	}

	public static bool Exists(string key)
	{
		string val;
		return TryGet(key, out val);
	}

	// NGUI's own file, Resources/Localization, read when first asked (as NGUI does): a "KEY" row
	// naming the languages, then a key and its texts a row, comma separated (plainest form: a text
	// holds no comma; \n stands for a new line). The game ships the rows shown before its data loads.
	static bool mFileRead;

	static void ReadFile()
	{
		if (mFileRead) return;
		mFileRead = true;
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		var rows = new Dictionary<string, string[]>();
		foreach (string line in (asset != null ? asset.text : "").Split('\n'))
		{
			string[] cells = line.TrimEnd('\r').Split(',');
			if (cells.Length > 1) rows[cells[0]] = System.Array.ConvertAll(cells[1..], c => c.Replace("\\n", "\n"));
		}
		string[] langs;
		if (rows.TryGetValue("KEY", out langs)) { mDictionary = rows; mLanguages = langs; }
	}

	static bool TryGet(string key, out string val)
	{
		ReadFile();
		val = null;
		if (string.IsNullOrEmpty(key) || mLanguage == null) return false;
		Dictionary<string, string> table;
		if (mTables.TryGetValue(mLanguage, out table) && table.TryGetValue(key, out val)) return true;
		int index = System.Array.IndexOf(mLanguages, mLanguage);
		string[] vals;
		if (index >= 0 && mDictionary.TryGetValue(key, out vals) && index < vals.Length && vals[index] != null)
		{
			val = vals[index];
			return true;
		}
		return false;
	}

	static void Changed()
	{
		if (onLocalize == null) return;
		foreach (OnLocalizeNotification d in onLocalize.GetInvocationList())
		{
			// listeners on destroyed objects are dropped
			if (d.Target is Object && (Object)d.Target == null) onLocalize -= d;
			else d();
		}
	}
}

// Sets the label on its object to the key's text, at start and whenever the language changes.
public class UILocalize : MonoBehaviour
{
	public string key;
	bool mStarted;

	public string value
	{
		set
		{
			UILabel label = GetComponent<UILabel>();
			if (label != null) label.text = value;
		}
	}

	void OnEnable()
	{
		Localization.onLocalize += OnLocalize;
		if (mStarted) OnLocalize();
	}

	void OnDisable() { Localization.onLocalize -= OnLocalize; }

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize()
	{
		if (string.IsNullOrEmpty(key))
		{
			UILabel label = GetComponent<UILabel>();
			if (label != null) key = label.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}
}
