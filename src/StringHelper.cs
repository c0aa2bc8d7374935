/*
 * Static text helpers covering number and time formatting, bracket-tag markup, regex character
 * checks, Base64 and Unix-time conversion, and fixed messages chosen by the current locale. Each
 * method stands alone. The locale messages return an empty string for any locale other than the
 * four handled cases.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class StringHelper {
	public StringHelper () {
	}

	public static string toMonetaryString(int targetNumber) {
		// N0 groups thousands using the current culture's separator and shows no decimals, e.g.
		// 1234567 gives 1,234,567 under an English culture.
		return String.Format("{0:N0}", targetNumber);
	}
	public static string makeRichString(string str, bool bold, bool italic) {
		// Bold is applied first, so setting both gives [i][b]text[/b][/i].
		if(bold) str = "[b]" + str + "[/b]";
		if(italic) str = "[i]" + str + "[/i]";
		return str;
	}
	public static string limitStringCount(string str, int max) {
		string resultStr = str;
		// A string longer than max is cut to max characters and .. is appended, so the result can
		// be max+2 long, e.g. abcdef with max 4 gives abcd.. and shorter strings come back
		// unchanged.
		if(str.Length > max) {
			resultStr = str.Substring(0, max);
			resultStr += "..";
		}
		return resultStr;
	}

	public static bool IsAlpha(string input)
	{
		// The pattern is anchored and uses +, so an empty string returns false.
		return Regex.IsMatch(input, @"^[a-zA-Z]+$");
	}

	public static bool IsAlphaNumeric(string input)
	{
		return Regex.IsMatch(input, @"^[a-zA-Z0-9]+$");
	}

	public static bool isSpecialAlpha(string input)
	{
		// Allows ASCII letters, digits, space, square brackets, CR, LF and the listed punctuation.
		// An empty string fails.
		return Regex.IsMatch(input, @"^[\[\]\r\na-zA-Z0-9 _$&%,.~!?()<>+:'/-]+$");
	}

	/// <summary>
	/// Shows only the largest non-zero unit and the one below it, each padded to two digits, e.g.
	/// day 1 and hour 3 give 01d 03h and drop the minutes and seconds.
	/// </summary>
	public static string convertTimeToStrDHMS(MathHelper.CustomTime ct) {
		
		if(ct.day != 0)
		{
			return string.Format("{0:D2}d {1:D2}h", ct.day, ct.hour);
		}
		else if(ct.hour != 0)
		{
			return string.Format("{0:D2}h {1:D2}m", ct.hour, ct.min);
		}
		else if(ct.min != 0)
		{
			return string.Format("{0:D2}m {1:D2}s", ct.min, ct.sec);
		}
		else
		{
			return string.Format("{0:D2}s", ct.sec);
		}
	}

    public static string convertSecToMSstr(int totalSec) {
        // Splits the total into whole minutes and leftover seconds using MathHelper.minInSec.
        // Seconds are padded to two digits and minutes are not.
        int min = totalSec / MathHelper.minInSec;
        int sec = totalSec % MathHelper.minInSec;

        return string.Format ("{0}:{1:D2}", min, sec);
    }
    /// <summary>
    /// Defaults to UTF-8; Base64Decoding needs the same encoding for the text to round-trip.
    /// </summary>
    public static string Base64Encoding(string EncodingText, Encoding oEncoding = null)
    {
        if (oEncoding == null)
            oEncoding = Encoding.UTF8;

        byte[] bytes = oEncoding.GetBytes(EncodingText);
        return Convert.ToBase64String(bytes);
    }
    /// <summary>
    /// string(Base64) -> string
    /// </summary>
    public static string Base64Decoding(string DecodingText, Encoding oEncoding = null)
    {
        if (oEncoding == null)
            oEncoding = Encoding.UTF8;

        byte[] bytes = Convert.FromBase64String(DecodingText);
        return oEncoding.GetString(bytes);
    }

    /// <summary>
    /// string(Base64) -> byte[]
    /// </summary>
    public static byte[] Base64DecodingToBytes(String DecodingText)
    {
        return Convert.FromBase64String(DecodingText);
    }
    /// <summary>
    /// DateTime to unix timestamp.
    /// </summary>
    public static int ToUnixTimestamp(DateTime value)
    {
        // ToUniversalTime treats Local and Unspecified values as local time before the epoch is
        // subtracted. Truncate drops fractional seconds before the cast to int.
        return (int)Math.Truncate(value.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
    }
    public static int UnixTimestamp()
    {
        return (int)Math.Truncate(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
    }

	public static string GetStringMaintainance()
	{
		string result = string.Empty;

		// 사용할 언어에 따라 처리.
		Localizer.Locale language = Singleton<Localizer>.instance.getCurrentLocale();
		// A locale outside these four cases leaves result as the empty string.
		switch (language)
		{
			case Localizer.Locale.KR:
				result = "\n점검 중 입니다!\n";
				break;
			case Localizer.Locale.EN:
				result = "\nUnder maintenance.\n";
				break;
			case Localizer.Locale.JP:
				result = "\n  メンテナンス中です！\n";
				break;
			case Localizer.Locale.TW:
				result = "\n   維護中！\n";
				break;
		}

		return result;
	}

	public static string GetStringMaintainanceClose()
	{
		string result = string.Empty;

		// 사용할 언어에 따라 처리.
		Localizer.Locale language = Singleton<Localizer>.instance.getCurrentLocale();
		// The spaces padding some labels are part of the returned text.
		switch (language)
		{
			case Localizer.Locale.KR:
				result = "      닫기      ";
				break;
			case Localizer.Locale.EN:
				result = "CLOSE";
				break;
			case Localizer.Locale.JP:
				result = "    閉じる    ";
				break;
			case Localizer.Locale.TW:
				result = "      關閉      ";
				break;
		}

		return result;
	}


	public static string GetStringMaintainanceGoNotice()
	{
		string result = string.Empty;

		// 사용할 언어에 따라 처리.
		Localizer.Locale language = Singleton<Localizer>.instance.getCurrentLocale();
		switch (language)
		{
			case Localizer.Locale.KR:
				result = "   공지사항   ";
				break;
			case Localizer.Locale.EN:
				result = "NOTICE";
				break;
			case Localizer.Locale.JP:
				result = "   お知らせ   ";
				break;
			case Localizer.Locale.TW:
				result = "   查看公告   ";
				break;
		}

		return result;
	}

	public static string GetStringNeedAppUpdate()
	{
		string result = string.Empty;

		// 사용할 언어에 따라 처리.
		Localizer.Locale language = Singleton<Localizer>.instance.getCurrentLocale();
		switch (language)
		{
			case Localizer.Locale.KR:
				result = "최신 버전으로 업데이트가 필요해요.";
				break;
			case Localizer.Locale.EN:
				result = "BT21 must be updated\nto the latest version";
				break;
			case Localizer.Locale.JP:
				result = "最新バージョンにアップデートしてください。";
				break;
			case Localizer.Locale.TW:
				result = "必須更新至最新版本。";
				break;
		}

		return result;
	}

	public static string GetStringUnknownMsg()
	{
		string result = string.Empty;

		// 사용할 언어에 따라 처리.
		Localizer.Locale language = Singleton<Localizer>.instance.getCurrentLocale();
		switch (language)
		{
			case Localizer.Locale.KR:
				result = "알 수 없는 오류가 발생했어요.\n게임 종료 후 다시 접속해주세요!";
				break;
			case Localizer.Locale.EN:
				result = "Unknown error occurred.\nPlease close the game,\nand then try again.";
				break;
			case Localizer.Locale.JP:
				result = "不明なエラーが発生しました。\nゲームを終了してから再アクセスしください！";
				break;
			case Localizer.Locale.TW:
				result = "發生未知的錯誤。\n請在遊戲結束後重新連線！";
				break;
		}

		return result;
	}
}
