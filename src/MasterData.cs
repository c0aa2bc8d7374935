/*
 * The game's master data, read once per download from the encrypted GameData.db files the
 * DataLoader saved: ReadSqlite decrypts and opens them, loadDataFromSqlite copies every table the
 * game needs into memory, and DestroySqlite closes the databases again. The lookups below work on
 * the copies only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using UnityEngine;

/// <summary>
/// A lazily created singleton whose state moves through one order of calls: ReadSqlite fills
/// dic_Sqlite and tempFiles, loadDataFromSqlite reads the GameData.db entry of that dictionary into
/// the in-memory tables and sets isLoaded, and DestroySqlite releases both. Once isLoaded is true,
/// the read and load steps return at once, so a later download is not read again. Each getter then
/// serves those tables. For an unknown key, most return null, getString returns the key itself, and
/// getLevel and getMaxLv return 1.
/// </summary>
public class MasterData
{
	static MasterData _instance;

	public static MasterData instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MasterData();
			}
			return _instance;
		}
	}

	// DataLoader encrypts each downloaded .db file with this key before saving it.
	const string dbKey = "PLACEHOLDER_AES_KEY_32_BYTES_XXX";
	const string gameDataDB = "GameData.db";

	public class StartData
	{
		public string startkey;
		public string startvalue;
	}

	// One row per character grade: breaks allowed, base level cap, levels added per break and the
	// coin cost of each break ("500,1000,2000" = 1st, 2nd, 3rd break).
	public class CharGradeData
	{
		public int tier;
		public int limitcount;
		public int maxlevel;
		public int breaklevel;
		public string breakcost;

		/// <summary>
		/// Break counts are 1-based, and a count past the end of the list reuses the last cost.
		/// With "500,1000,2000", a count of 5 becomes Min(5,3)-1 = 2, giving 2000; a count of 0 or
		/// an empty string gives 0.
		/// </summary>
		public int GetBreakCost(int breakCount)
		{
			if (string.IsNullOrEmpty(breakcost) || breakCount <= 0)
				return 0;
			string[] costs = breakcost.Split(',');
			return Convert.ToInt32(costs[Math.Min(breakCount, costs.Length) - 1].Trim());
		}
	}

	// Total exp a character of a grade needs to reach a level.
	public class CharLevelData
	{
		public int tier;
		public int level;
		public int exp;
	}

	// The skill text of a character at a break count: a string key formatted with the value.
	public class SkillData
	{
		public string charcode;
		public int breakcount;
		public string stringkey;
		public string value;
	}

	public bool isLoaded = false;
	public string gameDataVersion;
	public Dictionary<string, Sqlite> dic_Sqlite = new Dictionary<string, Sqlite>();
	List<string> tempFiles = new List<string>();

	public Dictionary<string, StartData> startTable = new Dictionary<string, StartData>();
	public Dictionary<string, SellData> sellData = new Dictionary<string, SellData>();
	public Dictionary<int, HintData> hintData = new Dictionary<int, HintData>();
	public Dictionary<int, QuestMData> questData = new Dictionary<int, QuestMData>();

	List<CharInfoData> charInfoList = new List<CharInfoData>();
	Dictionary<string, CharInfoData> charInfoData = new Dictionary<string, CharInfoData>();
	Dictionary<int, CharGradeData> charGradeData = new Dictionary<int, CharGradeData>();
	Dictionary<int, List<CharLevelData>> charLevelData = new Dictionary<int, List<CharLevelData>>();
	List<SkillData> skillData = new List<SkillData>();
	Dictionary<int, TutorialData> tutorialData = new Dictionary<int, TutorialData>();
	Dictionary<int, List<TipData>> tipData = new Dictionary<int, List<TipData>>();
	Dictionary<string, PackageData> packageData = new Dictionary<string, PackageData>();
	Dictionary<string, List<PackageData>> packageGroups = new Dictionary<string, List<PackageData>>();
	Dictionary<string, GachaPriceData> gachaPriceData = new Dictionary<string, GachaPriceData>();
	List<SetEffectData> setEffectData = new List<SetEffectData>();
	// language (Localizer.Locale name) -> key -> text
	Dictionary<string, Dictionary<string, string>> stringTables = new Dictionary<string, Dictionary<string, string>>();

	#region Sqlite
	public void ReadSqlite(ServerFileList serverFileList)
	{
		if (isLoaded || serverFileList == null)
			return;

		// Closes any databases and temp copies left from an earlier read before new ones are
		// opened.
		DestroySqlite();
		try
		{
			foreach (ServerFileList.ServerFile file in serverFileList.files)
			{
				if (!file.basename.EndsWith(".db"))
					continue;

				byte[] bytes = File.ReadAllBytes(Application.persistentDataPath + "/" + file.basename);
				bytes = AES.AESDecrypt256(bytes, bytes.Length, dbKey);

				// The GUID prefix gives each decrypted copy its own temp path, so two files of the
				// same name never overwrite each other.
				string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + file.basename);
				File.WriteAllBytes(tempPath, bytes);
				tempFiles.Add(tempPath);
				dic_Sqlite[file.basename] = new Sqlite(tempPath);
			}
		}
		catch (Exception)
		{
			// On any failure, everything opened so far is closed and deleted before the exception
			// goes on to the caller.
			DestroySqlite();
			Debug.LogError("master data loading error");
			throw;
		}
	}

	public void DestroySqlite()
	{
		foreach (KeyValuePair<string, Sqlite> kvp in dic_Sqlite)
		{
			kvp.Value.Close();
		}
		dic_Sqlite.Clear();

		foreach (string path in tempFiles)
		{
			if (File.Exists(path))
				File.Delete(path);
		}
		tempFiles.Clear();
	}

	public void loadDataFromSqlite(Dictionary<string, Sqlite> dic)
	{
		if (isLoaded)
			return;

		Sqlite db;
		// Only GameData.db is read; any other databases in the dictionary are ignored here.
		if (dic == null || !dic.TryGetValue(gameDataDB, out db))
		{
			throw new ArgumentException("master data not read : " + gameDataDB);
		}

		startTable = LoadDictionary<string, StartData>(db, "startdata", "startkey");
		sellData = LoadDictionary<string, SellData>(db, "selldata", "productcode");
		hintData = LoadDictionary<int, HintData>(db, "hintdata", "stage");
		questData = LoadDictionary<int, QuestMData>(db, "questdata", "questid");
		tutorialData = LoadDictionary<int, TutorialData>(db, "tutorialdata", "tutornumber");
		gachaPriceData = LoadDictionary<string, GachaPriceData>(db, "gachaprice", "gachacode");
		packageData = LoadDictionary<string, PackageData>(db, "packagedata", "pg_code");
		setEffectData = LoadList<SetEffectData>(db, "seteffect");
		skillData = LoadList<SkillData>(db, "skilldata");

		charInfoList = LoadList<CharInfoData>(db, "charinfo");
		// The list keeps every row in table order. With a duplicated charcode, the dictionary
		// keeps only the later row.
		charInfoData.Clear();
		foreach (CharInfoData info in charInfoList)
			charInfoData[info.charcode] = info;

		charGradeData = LoadDictionary<int, CharGradeData>(db, "chargrade", "tier");

		charLevelData.Clear();
		foreach (CharLevelData row in LoadList<CharLevelData>(db, "charlevel"))
		{
			if (!charLevelData.ContainsKey(row.tier))
				charLevelData.Add(row.tier, new List<CharLevelData>());
			charLevelData[row.tier].Add(row);
		}
		// Sorting by level is what getLevel depends on: it walks the rows in order and stops at
		// the first one it cannot reach.
		foreach (List<CharLevelData> rows in charLevelData.Values)
			rows.Sort((a, b) => a.level.CompareTo(b.level));

		tipData.Clear();
		foreach (TipData tip in LoadList<TipData>(db, "tipdata"))
		{
			if (!tipData.ContainsKey(tip.episode))
				tipData.Add(tip.episode, new List<TipData>());
			tipData[tip.episode].Add(tip);
		}

		packageGroups.Clear();
		foreach (PackageData package in packageData.Values)
		{
			// A null group is filed under the empty string, so getPackageList("") finds those
			// packages.
			string group = package.pg_group ?? string.Empty;
			if (!packageGroups.ContainsKey(group))
				packageGroups.Add(group, new List<PackageData>());
			packageGroups[group].Add(package);
		}
		foreach (List<PackageData> group in packageGroups.Values)
			group.Sort();

		stringTables.Clear();
		ReadRows(db, "stringtable", reader => {
			string key = Convert.ToString(reader["strkey"]);
			// Every language table gets every key. A cell that is not a string, such as NULL,
			// falls back to the EN column, and if that is empty too, the key itself. The
			// two-character sequence \n in the text becomes a real line break.
			foreach (Localizer.Locale locale in Enum.GetValues(typeof(Localizer.Locale)))
			{
				string lang = locale.ToString();
				if (!stringTables.ContainsKey(lang))
					stringTables.Add(lang, new Dictionary<string, string>());
				object text = reader[lang];
				if (!(text is string))
					text = reader["EN"];
				stringTables[lang][key] = (text is string) ? ((string)text).Replace("\\n", "\n") : key;
			}
		});

		// Set only after every table has loaded, so an exception partway through leaves isLoaded
		// false and a later call retries the whole load.
		isLoaded = true;

		// NGUI's labels read the same table through Localization.
		Singleton<Localizer>.instance.applyStringTable();
	}

	static List<T> LoadList<T>(Sqlite db, string table) where T : new()
	{
		// A null result becomes an empty collection, so the lookups never meet a null table.
		return SqliteHelper.GetTableToList<T>(db, table) ?? new List<T>();
	}

	static Dictionary<TKey, T> LoadDictionary<TKey, T>(Sqlite db, string table, string keyColumn) where T : new()
	{
		return SqliteHelper.GetTableToDictionary<TKey, T>(db, table, keyColumn) ?? new Dictionary<TKey, T>();
	}

	// Hands each row of a table on, for tables read column by column.
	static void ReadRows(Sqlite db, string table, Action<IDataReader> onRow)
	{
		QueryResult qr = db.ExecuteQuery(string.Format("select * from {0}", table));
		try
		{
			foreach (IDataReader reader in qr)
			{
				onRow(reader);
			}
		}
		finally
		{
			// Disposed in finally, so the query is released even when onRow throws.
			qr.Dispose();
		}
	}
	#endregion

	#region String
	public Dictionary<string, string> GetStringTable(string language)
	{
		Dictionary<string, string> table;
		return stringTables.TryGetValue(language, out table) ? table : null;
	}

	// The text of a string-table key in the current language; the key itself when there is none.
	public string getString(string key)
	{
		// A null or empty key gives an empty string, and a key missing from the table is returned
		// unchanged.
		if (string.IsNullOrEmpty(key))
			return string.Empty;

		Dictionary<string, string> table = GetStringTable(Singleton<Localizer>.instance.getCurrentLocale().ToString());
		string text;
		if (table != null && table.TryGetValue(key, out text))
			return text;
		return key;
	}
	#endregion

	#region Character
	public CharInfoData GetCharInfoData(string charCode)
	{
		CharInfoData data;
		if (charCode != null && charInfoData.TryGetValue(charCode, out data))
			return data;
		return null;
	}

	public List<CharInfoData> GetCharInfoDataList()
	{
		return charInfoList;
	}

	public CharGradeData GetCharGradeData(int tier)
	{
		CharGradeData data;
		return charGradeData.TryGetValue(tier, out data) ? data : null;
	}

	// The level an amount of exp reaches, without the grade's level cap.
	public int getLevel(int exp, int tier)
	{
		// Example: if a tier's rows are level 1 at 0 exp, 2 at 100 and 3 at 250, then 180 exp
		// passes the row for level 2 and stops at the row for level 3, giving 2. A tier with no
		// rows gives 1.
		int level = 1;
		List<CharLevelData> rows;
		if (charLevelData.TryGetValue(tier, out rows))
		{
			foreach (CharLevelData row in rows)
			{
				if (row.exp > exp)
					break;
				level = row.level;
			}
		}
		return level;
	}

	// The level cap of a grade after a number of cap breaks.
	public int getMaxLv(int tier, int breakCount)
	{
		CharGradeData grade = GetCharGradeData(tier);
		if (grade == null)
			return 1;
		// Example: a maxlevel of 30 and a breaklevel of 5 with 2 breaks gives 30 + 5*2 = 40.
		return grade.maxlevel + grade.breaklevel * breakCount;
	}

	// Progress (0..1) from the current level to the next; 1 at the last level.
	public float getCurrentExpRatio(int exp, int tier)
	{
		List<CharLevelData> rows;
		if (!charLevelData.TryGetValue(tier, out rows))
			return 0f;

		int level = getLevel(exp, tier);
		CharLevelData cur = rows.Find(r => r.level == level);
		CharLevelData next = rows.Find(r => r.level == level + 1);
		if (next == null)
			return 1f;

		int curExp = (cur != null) ? cur.exp : 0;
		// Guards against a zero or negative span in the division below.
		if (next.exp <= curExp)
			return 1f;
		// Example: with level 2 at 100 exp and level 3 at 250, 180 exp gives (180-100)/150, about
		// 0.53.
		return Mathf.Clamp01((exp - curExp) / (float)(next.exp - curExp));
	}

	public void setSkillData(BTLabel label, string charCode, int breakCount)
	{
		SkillData skill = skillData.Find(s => s.charcode == charCode && s.breakcount == breakCount);
		if (skill == null)
		{
			// With no row for this character and break count, string-table lookup is switched off
			// before the text is cleared.
			label.usingStrTable = false;
			label.text = string.Empty;
			return;
		}
		label.Format(skill.stringkey, skill.value);
	}

	public List<SetEffectData> getSetEffectData()
	{
		return setEffectData;
	}
	#endregion

	#region Shop
	// Fills UIManager.list_GoodsData with the products of a kind ("RUBY", "COIN"), in table order.
	public void GetListSellData(string kind)
	{
		// The shared UIManager list is cleared and refilled in place, so any holder of that list
		// sees the new products.
		List<SellData> list = Singleton<UIManager>.instance.list_GoodsData;
		list.Clear();
		foreach (SellData data in sellData.Values)
		{
			if (data.producttype == kind)
				list.Add(data);
		}
	}

	public PackageData getPackageData(string code)
	{
		PackageData data;
		return (code != null && packageData.TryGetValue(code, out data)) ? data : null;
	}

	public ICollection<PackageData> GetPackageDataList()
	{
		return packageData.Values;
	}

	public List<PackageData> getPackageList(string group)
	{
		List<PackageData> list;
		// A known group returns the cached, sorted list itself, so changing it changes what later
		// calls see. An unknown or null group gives a fresh empty list.
		return (group != null && packageGroups.TryGetValue(group, out list)) ? list : new List<PackageData>();
	}

	public GachaPriceData getGachaPriceData(string code)
	{
		GachaPriceData data;
		return gachaPriceData.TryGetValue(code, out data) ? data : null;
	}
	#endregion

	#region Guide
	public TutorialData getTutorialData(int id)
	{
		TutorialData data;
		return tutorialData.TryGetValue(id, out data) ? data : null;
	}

	// The loading tips of an episode (1-based).
	public List<TipData> getTipData(int episode)
	{
		List<TipData> list;
		// Unlike getPackageList, an episode with no tips gives null.
		return tipData.TryGetValue(episode, out list) ? list : null;
	}
	#endregion
}
