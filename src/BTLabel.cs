/*
 * The game's label. With usingStrTable on (the default), text set on it is a string-table key: the
 * label shows the key's text in the current language, from the master data's string table or,
 * before that is loaded, NGUI's Localization; a key neither knows is shown as it is, so raw text
 * (numbers, names) can be set either way. Format fills a key's {0}.. with arguments. The key and
 * arguments are kept, so the label follows a language change.
 */
using System;
using UnityEngine;

public class BTLabel : UILabel
{
	public bool usingStrTable = true;

	// The font family forceFont picked for the script of the text: KR, JP, TW or EN.
	public string fontName = "EN";

	string key;
	object[] args;

	public new string text
	{
		get { return base.text; }
		set
		{
			if (usingStrTable)
			{
				key = value;
				args = null;
				base.text = GetString(value);
			}
			else
			{
				key = null;
				base.text = value;
			}
		}
	}

	// The key's text in the current language; the key itself when no table has it.
	public static string GetString(string key)
	{
		if (string.IsNullOrEmpty(key))
			return string.Empty;

		string str = MasterData.instance.getString(key);
		if (str == key && Localization.Exists(key))
			str = Localization.Get(key);
		return str;
	}

	// The key's text with {0}.. filled in. An empty key shows the arguments alone, one a line; a
	// text whose placeholders do not match the arguments is shown unfilled.
	public static string FormatString(string key, params object[] args)
	{
		if (args == null || args.Length == 0)
			return GetString(key);

		if (string.IsNullOrEmpty(key))
			return string.Join("\n", Array.ConvertAll(args, a => Convert.ToString(a)));

		string format = GetString(key);
		try
		{
			return string.Format(format, args);
		}
		catch (FormatException)
		{
			return format;
		}
	}

	public void Format(string _key, params object[] _args)
	{
		key = _key;
		args = _args;
		base.text = FormatString(_key, _args);
	}

	// Shows the text as given, never looked up.
	public void applyText(string str)
	{
		key = null;
		args = null;
		base.text = str;
	}

	// Picks the font family that can draw the text's script; the text itself is not shown.
	public void forceFont(string str)
	{
		fontName = "EN";
		if (string.IsNullOrEmpty(str))
			return;

		foreach (char c in str)
		{
			if (c >= '\uAC00' && c <= '\uD7A3') { fontName = "KR"; return; }
			if (c >= '\u3040' && c <= '\u30FF') { fontName = "JP"; return; }
			if (c >= '\u4E00' && c <= '\u9FFF') fontName = "TW";
		}
	}

	void OnEnable()
	{
		Localization.onLocalize += Relocalize;
	}

	void OnDisable()
	{
		Localization.onLocalize -= Relocalize;
	}

	// Shows the kept key again in the language just chosen.
	void Relocalize()
	{
		if (!string.IsNullOrEmpty(key))
			base.text = FormatString(key, args);
	}
}
