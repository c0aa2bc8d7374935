/*
 * The game's language. It is kept in PlayerPrefs "Language" (the key NGUI's Localization uses too)
 * as the Locale name; with none saved it follows the system language. The texts come from the
 * master data string table, which is handed to NGUI's Localization for the labels.
 */
using System;
using System.Globalization;
using UnityEngine;

public class Localizer : Singleton<Localizer>
{
	public enum Locale
	{
		KR,
		EN,
		JP,
		TW
	}

	const string languageKey = "Language";

	bool localeRead = false;
	Locale currentLocale = Locale.EN;

	public Locale getCurrentLocale()
	{
		if (!localeRead)
		{
			localeRead = true;
			Locale saved;
			if (Enum.TryParse(PlayerPrefs.GetString(languageKey, string.Empty), out saved) && Enum.IsDefined(typeof(Locale), saved))
				currentLocale = saved;
			else
			{
				currentLocale = systemLocale();
				PlayerPrefs.SetString(languageKey, currentLocale.ToString());
			}
		}
		return currentLocale;
	}

	public void setLocale(Locale locale)
	{
		localeRead = true;
		currentLocale = locale;
		PlayerPrefs.SetString(languageKey, locale.ToString());
		PlayerPrefs.Save();
		applyStringTable();
	}

	// Gives NGUI the master data texts of the current language and selects it.
	public void applyStringTable()
	{
		string language = getCurrentLocale().ToString();
		var table = MasterData.instance.GetStringTable(language);
		if (table != null)
			Localization.LoadDictionary(language, table);
		Localization.language = language;
	}

	static Locale systemLocale()
	{
		switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
		{
			case "ko": return Locale.KR;
			case "ja": return Locale.JP;
			case "zh": return Locale.TW;
			default: return Locale.EN;
		}
	}
}
