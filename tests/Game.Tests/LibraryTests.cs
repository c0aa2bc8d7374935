// Library pieces of the first commit: SqliteHelper tables, the stored deflate block, asset bundles,
// the logo's animation events, UIRotator and the string/vector helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Unity.IO.Compression;
using UnityEngine;
using Xunit;

public class LibraryTests
{
	/// <summary>
	/// Row type that SqliteHelper maps field by field onto columns of a table named after the
	/// class, which is why the checks use "LibRow". The big value always exceeds the Int32 range
	/// (5000000000 + id), so reading it back shows 64-bit values survive. ratio is id / 2.0, so odd
	/// ids give a fraction, for example 3 gives 1.5.
	/// </summary>
	public class LibRow
	{
		public int id;
		public string name;
		public long big;
		public double ratio;
	}

	/// <summary>
	/// The field order is bool, int, double. The raw inserts in
	/// SqliteHelperSavesBoolsAndNumbersAndRefusesWrongTypes give their values by position in that
	/// order (shown, id, rate), so reordering these fields breaks those inserts.
	/// </summary>
	public class FlagRow
	{
		public bool shown;
		public int id;
		public double rate;
	}

	/// <summary>
	/// Each call opens a new database file with a GUID name in the temp "game-tests" folder, so no
	/// two tests share tables. The folder must already exist, which is why each SQLite test creates
	/// it first.
	/// </summary>
	static Sqlite NewDb() => new Sqlite(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N") + ".db"));

	/// <summary>
	/// Derives every column from id so each one can be checked. For example, Row(2, ...) gives big
	/// 5000000002 and ratio 1.0.
	/// </summary>
	static LibRow Row(int id, string name) => new LibRow { id = id, name = name, big = 5000000000L + id, ratio = id / 2.0 };

	// ---- 1. SqliteHelper ----

	[Fact]
	public void SqliteHelperStoresAndReadsClassTables()
	{
		Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests"));
		using (Sqlite db = NewDb()) {
			SqliteHelper.CreateTable(db, typeof(LibRow), false);
			Assert.True(SqliteHelper.checkTableExist(db, "LibRow"));
			SqliteHelper.InsertRow(db, Row(1, "apple"));
			// The name holds an apostrophe and a backslash followed by n as two plain characters.
			// Reading the row back yields a real newline, yet lookups that pass the same backslash
			// text still find the row.
			SqliteHelper.InsertRow(db, Row(2, "it's\\nbanana"));
			SqliteHelper.InsertOrReplace(db, Row(3, "avocado"));

			// Rows come back in insertion order, so all[1] is id 2 (big 5000000002) and all[2] is
			// avocado with ratio 3 / 2.0 = 1.5.
			List<LibRow> all = SqliteHelper.GetTableToList<LibRow>(db, "LibRow");
			Assert.Equal(new[] { 1, 2, 3 }, all.Select(r => r.id));
			Assert.Equal("it's\nbanana", all[1].name);
			Assert.Equal(5000000002L, all[1].big);
			Assert.Equal(1.5, all[2].ratio);

			// Each row is keyed by the value of the named column, converted to TKey, so an int
			// column and a string column both work as keys.
			Dictionary<int, LibRow> byId = SqliteHelper.GetTableToDictionary<int, LibRow>(db, "LibRow", "id");
			Assert.Equal("avocado", byId[3].name);
			Dictionary<string, LibRow> byName = SqliteHelper.GetTableToDictionary<string, LibRow>(db, "LibRow", "name");
			Assert.Equal(1, byName["apple"].id);

			Assert.Equal("apple", SqliteHelper.GetRow<LibRow>(db, "LibRow", "id", 1).name);
			Assert.Equal(2, SqliteHelper.GetRow<LibRow>(db, "LibRow", "name", "it's\\nbanana").id);
			Assert.Single(SqliteHelper.GetRows<LibRow>(db, "LibRow", "id", 3));
			// The LIKE pattern "a%" matches names that begin with a: apple (id 1) and avocado (id
			// 3), but not the name that starts with it's.
			Assert.Equal(new[] { 1, 3 }, SqliteHelper.GetRowsByLike<LibRow>(db, "LibRow", "name", "a%").Select(r => r.id));
			// GetInt finds the row whose name column matches, then reads its id column, giving 2.
			Assert.Equal(2, SqliteHelper.GetInt(db, "LibRow", "name", "it's\\nbanana", "id"));

			// No table name is passed: SaveData and LoadData work from the row type. LoadData
			// returns only the row just saved, not rows 1 to 3 inserted earlier.
			SqliteHelper.SaveData(db, new List<LibRow> { Row(7, "seven") });
			List<LibRow> saved = SqliteHelper.LoadData<LibRow>(db);
			Assert.Equal(7, Assert.Single(saved).id);

			SqliteHelper.DropTable(db, "LibRow");
			Assert.False(SqliteHelper.checkTableExist(db, "LibRow"));
		}
	}

	[Fact]
	public void SqliteHelperMissingRowsTablesAndKeys()
	{
		Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests"));
		using (Sqlite db = NewDb()) {
			Assert.False(SqliteHelper.checkTableExist(db, "LibRow"));
			// Three different failures: a missing table throws from the query, a null database
			// throws ArgumentNullException, and an empty table name throws ArgumentException.
			Assert.ThrowsAny<Exception>(() => SqliteHelper.GetTableToList<LibRow>(db, "LibRow"));
			Assert.Throws<ArgumentNullException>(() => SqliteHelper.GetTableToList<LibRow>(null, "LibRow"));
			Assert.Throws<ArgumentException>(() => SqliteHelper.GetTableToList<LibRow>(db, ""));

			// An empty table gives null lists, a missing row the default, a missing value -1.
			SqliteHelper.CreateTable(db, typeof(LibRow), false);
			Assert.Null(SqliteHelper.GetTableToList<LibRow>(db, "LibRow"));
			Assert.Null(SqliteHelper.GetRow<LibRow>(db, "LibRow", "id", 9));
			Assert.Null(SqliteHelper.GetRows<LibRow>(db, "LibRow", "id", 9));
			Assert.Equal(-1, SqliteHelper.GetInt(db, "LibRow", "id", 9, "big"));
			// An empty key column is refused with ArgumentException even when the table has no
			// rows to key.
			Assert.Throws<ArgumentException>(() => SqliteHelper.GetTableToDictionary<int, LibRow>(db, "LibRow", ""));

			// Creating again without force keeps the rows; with force starts empty.
			SqliteHelper.InsertRow(db, Row(1, "a"));
			// With force false, an existing table and its one row are left as they were.
			SqliteHelper.CreateTable(db, typeof(LibRow), false);
			Assert.Single(SqliteHelper.GetTableToList<LibRow>(db, "LibRow"));
			SqliteHelper.CreateTable(db, typeof(LibRow), true);
			Assert.Null(SqliteHelper.GetTableToList<LibRow>(db, "LibRow"));

			// A key seen twice is refused; InsertOrReplace replaces the row with the same primary key.
			SqliteHelper.InsertRow(db, Row(1, "a"));
			// Both inserts with id 1 succeed, so the table CreateTable builds does not make id
			// unique. Keying by id then meets the duplicate and throws.
			SqliteHelper.InsertRow(db, Row(1, "b"));
			Assert.Throws<ArgumentException>(() => SqliteHelper.GetTableToDictionary<int, LibRow>(db, "LibRow", "id"));
			SqliteHelper.DropTable(db, "LibRow");
			// The table is rebuilt by hand with id as INTEGER PRIMARY KEY so InsertOrReplace has a
			// key to replace on. The columns follow LibRow's field order.
			db.ExecuteNonQuery("create table LibRow (id INTEGER PRIMARY KEY, name TEXT, big INTEGER, ratio REAL)");
			SqliteHelper.InsertOrReplace(db, Row(1, "a"));
			SqliteHelper.InsertOrReplace(db, Row(1, "b"));
			Assert.Equal("b", Assert.Single(SqliteHelper.GetTableToList<LibRow>(db, "LibRow")).name);
			// With the primary key in place, a plain InsertRow of an existing id fails instead of
			// adding a row.
			Assert.ThrowsAny<Exception>(() => SqliteHelper.InsertRow(db, Row(1, "c")));
		}
	}

	// SaveData on a comma-decimal device with a bool first: every field gets its column, the number
	// its point. A NULL keeps the field's default; a value of another type is not dropped unseen.
	[Fact]
	public void SqliteHelperSavesBoolsAndNumbersAndRefusesWrongTypes()
	{
		Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests"));
		// The current culture is saved here and restored in the finally block, so later tests keep
		// it. de-DE uses a comma as its decimal separator.
		CultureInfo culture = CultureInfo.CurrentCulture;
		using (Sqlite db = NewDb()) {
			try {
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				// Only SaveData runs under the German culture. The later load runs after the
				// culture is restored, so reading back 1.5 shows the value was stored with a
				// point.
				SqliteHelper.SaveData(db, new List<FlagRow> { new FlagRow { shown = true, id = 1, rate = 1.5 } });
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
			FlagRow row = Assert.Single(SqliteHelper.LoadData<FlagRow>(db));
			Assert.True(row.shown);
			Assert.Equal(1, row.id);
			Assert.Equal(1.5, row.rate);

			// NULL in the id position leaves the int field at its default 0. Rows load in insert
			// order, giving ids 1 then 0.
			db.ExecuteNonQuery("insert into FlagRow values (0, NULL, 2.5)");
			Assert.Equal(new[] { 1, 0 }, SqliteHelper.LoadData<FlagRow>(db).Select(r => r.id));
			// Text in the int column makes the whole LoadData call throw InvalidCastException
			// rather than skip or zero that row.
			db.ExecuteNonQuery("insert into FlagRow values (0, 'three', 3.5)");
			Assert.Throws<InvalidCastException>(() => SqliteHelper.LoadData<FlagRow>(db));
		}
	}

	// ---- 2. CopyEncoder: stored deflate blocks ----

	static byte[] Bytes(int n)
	{
		// The generator is seeded with n, so a given length always yields the same bytes and a
		// failing case repeats.
		var rnd = new System.Random(n);
		byte[] b = new byte[n];
		rnd.NextBytes(b);
		return b;
	}

	static byte[] Inflate(byte[] data)
	{
		// The framework's System.IO.Compression.DeflateStream decodes what Unity.IO.Compression's
		// CopyEncoder wrote.
		using (var s = new System.IO.Compression.DeflateStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
		using (var o = new MemoryStream()) {
			s.CopyTo(o);
			return o.ToArray();
		}
	}

	// Encodes the whole input in blocks, a new output buffer of bufferSize bytes for each block.
	static byte[] Encode(byte[] data, int bufferSize, List<int> blockSizes = null)
	{
		var input = new DeflateInput { Buffer = data, StartIndex = 0, Count = data.Length };
		var output = new OutputBuffer();
		var encoder = new CopyEncoder();
		var all = new MemoryStream();
		do {
			byte[] buffer = new byte[bufferSize];
			output.UpdateBuffer(buffer);
			int before = input.Count;
			// Predicts whether this block takes all remaining input. A block holds at most
			// bufferSize - 5 bytes (after the 5 header bytes) and at most 65531, and only then is
			// it marked final. For example, 500 bytes with a 100-byte buffer gives 405 left on the
			// first pass; on the last pass 25 - min(25, 95) = 0, so that block is final.
			int bytesLeft = before - Math.Min(before, Math.Min(bufferSize - 5, 65531));
			encoder.GetBlock(input, output, bytesLeft == 0);
			// Records how many input bytes this GetBlock consumed, read from the drop in
			// input.Count.
			blockSizes?.Add(before - input.Count);
			// Only the first BytesWritten bytes of each block's buffer are real output; the rest
			// of the buffer is zero fill.
			all.Write(buffer, 0, output.BytesWritten);
		} while (input.Count > 0);
		return all.ToArray();
	}

	[Fact]
	public void CopyEncoderFinalStoredBlockInflatesToInput()
	{
		byte[] data = Bytes(1000);
		var input = new DeflateInput { Buffer = data, StartIndex = 0, Count = data.Length };
		var output = new OutputBuffer();
		byte[] buffer = new byte[2000];
		output.UpdateBuffer(buffer);
		new CopyEncoder().GetBlock(input, output, true);

		// 1000 input bytes plus the 5 header bytes give 1005. GetBlock advances StartIndex and
		// lowers Count by the bytes it consumed.
		Assert.Equal(1005, output.BytesWritten);
		Assert.Equal(0, input.Count);
		Assert.Equal(1000, input.StartIndex);
		Assert.Equal(data, Inflate(buffer.Take(output.BytesWritten).ToArray()));
	}

	[Fact]
	public void CopyEncoderBlockLimits()
	{
		// A block holds at most 65531 bytes; the rest follows in the next block.
		var sizes = new List<int>();
		byte[] big = Bytes(70000);
		Assert.Equal(big, Inflate(Encode(big, 140000, sizes)));
		// A 140000-byte buffer is not the limit here: the first block stops at 65531 and the
		// second takes the remaining 4469.
		Assert.Equal(new[] { 65531, 70000 - 65531 }, sizes);

		// A buffer smaller than the input takes what fits after the 5 header bytes.
		sizes.Clear();
		byte[] data = Bytes(500);
		Assert.Equal(data, Inflate(Encode(data, 100, sizes)));
		// Five full blocks of 100 - 5 = 95 bytes take 475, leaving 25 for the final block.
		Assert.Equal(new[] { 95, 95, 95, 95, 95, 25 }, sizes);

		// Pending bits take room too: 100 free bytes, 2 bits pending, 500 input bytes -> 93 bytes.
		var input = new DeflateInput { Buffer = data, StartIndex = 0, Count = data.Length };
		var output = new OutputBuffer();
		output.UpdateBuffer(new byte[100]);
		// Leaves two bits pending in the output before the block is written. The block then takes
		// 93 bytes, two fewer than the 95 it takes without pending bits.
		output.WriteBits(2, 0);
		new CopyEncoder().GetBlock(input, output, false);
		Assert.Equal(500 - 93, input.Count);
		Assert.Equal(93, input.StartIndex);

		// No input: an empty final block (LEN 0, NLEN 0xFFFF).
		byte[] empty = new byte[8];
		output.UpdateBuffer(empty);
		// Null input is accepted. The first byte, 1, has only the deflate BFINAL bit set with
		// block type 00 (stored).
		new CopyEncoder().GetBlock(null, output, true);
		Assert.Equal(new byte[] { 1, 0, 0, 0xFF, 0xFF }, empty.Take(output.BytesWritten));
		Assert.Empty(Inflate(empty.Take(output.BytesWritten).ToArray()));
	}

	// ---- 3. Asset bundles ----

	const string Origin = "download/data/";   // the 14 characters AddAssetBundle cuts off

	/// <summary>
	/// Folder of the latest NewBundles call, kept so a test can delete one of its bundle files
	/// afterwards.
	/// </summary>
	static string dataDir;

	// A fresh data folder and engine, bundle files written there, AssetBundleData emptied.
	static void NewBundles(bool high, params (string name, string assets)[] files)
	{
		dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		// GAME_DATA_DIR points at the new folder before EngineHost.Reset runs, the same order
		// every test here keeps when it resets the engine.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		EngineHost.Reset();
		// Bundles are only used with local assets off. b_HighFlag picks the quality: high
		// registers .cab and .hab files, low registers .cab and .ab files.
		BTBuildHelper.b_UsingLocalAsset = false;
		BTBuildHelper.b_HighFlag = high;
		// AssetBundleData is a shared instance, so its state from an earlier test is cleared
		// before a new list is read.
		AssetBundleData.instance.isLoaded = false;
		AssetBundleData.instance.dic_AssetBundle.Clear();
		AssetBundleData.instance.platformBundle = null;
		var list = new ServerFileList { files = new ServerFileList.ServerFile[files.Length] };
		for (int i = 0; i < files.Length; i++) {
			string path = Path.Combine(dataDir, files[i].name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// A '|' in the test text becomes a line break, so one argument can hold several lines;
			// "later.prefab|tex.png" becomes two.
			File.WriteAllText(path, files[i].assets.Replace('|', '\n'));
			// origin carries the Origin prefix in front of the relative name, and basename keeps
			// only the file name.
			list.files[i] = new ServerFileList.ServerFile { origin = Origin + files[i].name, basename = Path.GetFileName(files[i].name) };
		}
		AssetBundleData.instance.ReadAssetBundle(list);
	}

	// Back to the defaults the other tests run with: local assets, low quality, nothing registered.
	static void EndBundles()
	{
		// Runs from finally blocks, so a failed assertion still leaves the shared settings as
		// other tests expect them.
		BTBuildHelper.b_UsingLocalAsset = true;
		BTBuildHelper.b_HighFlag = false;
		AssetBundleData.instance.isLoaded = false;
		AssetBundleData.instance.dic_AssetBundle.Clear();
		AssetBundleData.instance.platformBundle = null;
	}

	/// <summary>
	/// Indexing throws for a key that was never registered. A registered bundle that is not loaded
	/// compares equal to null, which is why the checks use == null and != null.
	/// </summary>
	static AssetBundle Bundle(string key) => AssetBundleData.instance.dic_AssetBundle[key];

	[Fact]
	public void AssetBundlesLoadThroughResourceManager()
	{
		try {
			NewBundles(false, ("atlas.cab", "assets/atlas/common.prefab"), ("episodebg.ab", "assets/bg/ep1.png"), ("episodebg.hab", "assets/bg/ep1.png"));
			// Low quality registers atlas.cab and episodebg.ab and leaves episodebg.hab out.
			Assert.Equal(new[] { "atlas.cab", "episodebg.ab" }, AssetBundleData.instance.dic_AssetBundle.Keys.OrderBy(k => k));

			Texture tex = Singleton<ResourceManager>.instance.Load<Texture>("episodebg", "ep1", true);
			Assert.NotNull(tex);
			// Not being the Resources asset shows the texture came from the bundle.
			Assert.NotSame(Resources.Load<Texture>("episodebg/ep1"), tex);
			Assert.Equal(new[] { "ep1" }, Bundle("episodebg.ab").GetAllAssetNames().Select(Path.GetFileNameWithoutExtension));
			Assert.True(Bundle("atlas.cab") == null);
			// Unloading a bundle that was never loaded must log no error; the final Errors check
			// covers this.
			AssetBundleData.instance.unloadAssetBundle("atlas.cab");     // registered, never loaded

			// "Atlas" finds atlas.cab, so bundle lookup here ignores case; "EpisodeBG" further
			// down relies on the same.
			GameObject common = Singleton<ResourceManager>.instance.Load<GameObject>("Atlas", "common");
			Assert.Equal("common", common.name);
			Assert.True(Bundle("atlas.cab") != null);

			// Not in the bundle, or no such bundle: from Resources.
			Assert.Same(Resources.Load<GameObject>("Atlas/other"), Singleton<ResourceManager>.instance.Load<GameObject>("Atlas", "other"));
			Assert.Same(Resources.Load<GameObject>("nothing/x"), Singleton<ResourceManager>.instance.Load<GameObject>("nothing", "x"));

			AssetBundleData.instance.unloadAssetBundle("atlas.cab");
			// The unload only shows after a frame has run.
			EngineHost.Step();
			Assert.True(Bundle("atlas.cab") == null);
			// loadAsset loads the bundle again from its file.
			Assert.NotNull(AssetBundleData.instance.loadAsset<GameObject>("atlas.cab", "common"));
			Assert.True(Bundle("atlas.cab") != null);
			Assert.Empty(EngineHost.Errors);
		} finally {
			EndBundles();
		}
	}

	[Fact]
	public void AssetBundleQualityManifestAndAsyncLoads()
	{
		try {
			// High quality: .cab and .hab, not .ab; the platform manifest gives the dependencies.
			NewBundles(true, ("Android", "episodebg.hab: shared.cab|shared.cab: deep.cab"), ("episodebg.ab", "ep1.png"), ("episodebg.hab", "ep1.png"),
				("shared.cab", "shared.prefab"), ("deep.cab", "deep.prefab"), ("later.cab", "later.prefab|tex.png"));
			Assert.Equal(new[] { "deep.cab", "episodebg.hab", "later.cab", "shared.cab" }, AssetBundleData.instance.dic_AssetBundle.Keys.OrderBy(k => k));
			// The dependency chain comes back in the order it is followed: shared.cab first, then
			// deep.cab.
			Assert.Equal(new[] { "shared.cab", "deep.cab" }, AssetBundleData.instance.LoadAssetBundleDependencies("episodebg.hab"));
			// Loading an asset from episodebg.hab loads both of its dependencies too.
			Assert.NotNull(Singleton<ResourceManager>.instance.Load<Texture>("EpisodeBG", "ep1", true));
			Assert.True(Bundle("shared.cab") != null && Bundle("deep.cab") != null);

			// Low quality: .ab; no manifest.
			NewBundles(false, ("Android", "episodebg.hab: shared.cab"), ("episodebg.ab", "ep1.png"), ("episodebg.hab", "ep1.png"));
			Assert.Equal(new[] { "episodebg.ab" }, AssetBundleData.instance.dic_AssetBundle.Keys);
			// At low quality there are no dependencies: null, not an empty list.
			Assert.Null(AssetBundleData.instance.LoadAssetBundleDependencies("episodebg.ab"));

			// Asynchronous loads run in the scene's frames.
			NewBundles(false, ("later.cab", "later.prefab|tex.png"), ("gone.cab", "x.png"));
			// gone.cab stays registered but its file is removed, so loading it must take the
			// failure path.
			File.Delete(Path.Combine(dataDir, "gone.cab"));
			// Asynchronous loads advance with scene frames, so a scene is loaded first.
			EngineHost.LoadScene("Title");
			UnityEngine.Object asset = null;
			bool failed = false;
			AssetBundleData.instance.loadAssetAsync("later.cab", "tex", o => asset = o, () => failed = true);
			Assert.True(EngineHost.RunUntil(() => asset != null, 1f));
			Assert.IsAssignableFrom<Texture2D>(asset);
			Assert.True(Bundle("later.cab") != null);
			asset = null;
			AssetBundleData.instance.loadAssetAsync("later.cab", "later", o => asset = o, () => failed = true);
			Assert.True(EngineHost.RunUntil(() => asset != null, 1f));
			Assert.IsAssignableFrom<GameObject>(asset);

			// For a bundle that is already loaded, the success callback runs before any frame,
			// which is why asset is checked right away.
			AssetBundleData.instance.loadAssetBundleAsync("later.cab", o => asset = o, () => failed = true);
			Assert.IsAssignableFrom<AssetBundle>(asset);
			Assert.False(failed);
			// An unregistered name reaches the failure callback after frames have run. A null
			// success callback is accepted.
			AssetBundleData.instance.loadAssetBundleAsync("unknown.cab", null, () => failed = true);
			EngineHost.Run(0.2f);
			Assert.True(failed);
			failed = false;
			AssetBundleData.instance.loadAssetAsync("unknown.cab", "x", o => asset = o, () => failed = true);
			Assert.True(EngineHost.RunUntil(() => failed, 1f));
			failed = false;
			AssetBundleData.instance.loadAssetAsync("gone.cab", "x", o => asset = o, () => failed = true);
			Assert.True(EngineHost.RunUntil(() => failed, 1f));

			// destroyAssetBundle unloads every bundle; they load again from their files.
			Singleton<PopupManager>.instance.StartCoroutine(AssetBundleData.instance.destroyAssetBundle(true));
			EngineHost.Run(0.1f);
			Assert.True(Bundle("later.cab") == null);
			Assert.NotNull(AssetBundleData.instance.loadAsset<GameObject>("later.cab", "later"));
			Assert.Empty(EngineHost.Errors);
		} finally {
			EndBundles();
		}
	}

	// ---- 4. Logo ----

	[Fact]
	public void LogoEndFrameEndsTheLogoOneSecondLater()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		EngineHost.Reset();
		EngineHost.LoadScene("Title");
		Func<bool> langOpen = () => TestGame.Find<PopupSettingLang>("PopupManager/PopupSettingLang(Clone)") != null
			&& TestGame.Find("PopupManager/PopupSettingLang(Clone)").activeInHierarchy;
		// The Title scene opens the language popup on its own; the test waits for that before
		// closing it.
		Assert.True(EngineHost.RunUntil(langOpen, 2f));
		// Closing the popup first lets the test see EndFrame open it again.
		Singleton<PopupManager>.instance.Close<PopupSettingLang>();
		EngineHost.Run(0.5f);
		Assert.False(langOpen());

		Logo logo = TestGame.Find<Logo>("UI Root/Logo");
		Assert.Same(TestGame.Find<PopupTitle>("TitleManager"), logo.popupTitle);
		// An extra sibling is added under the logo's parent so SetSallyZ has to move the logo to
		// the last index.
		new GameObject("Other").transform.SetParent(logo.m_logoSallyTr.parent);
		logo.SetSallyZ();
		Assert.Equal(logo.m_logoSallyTr.parent.childCount - 1, logo.m_logoSallyTr.GetSiblingIndex());

		logo.EndFrame();
		// The popup is still closed after 0.9 s and open by 1.1 s, which bounds the delay from
		// both sides.
		EngineHost.Run(0.9f);
		Assert.False(langOpen());
		EngineHost.Run(0.2f);
		Assert.True(langOpen());
	}

	// ---- 5. UIRotator, VectorHelper, StringHelper ----

	[Fact]
	public void RotatorTurnsToItsMovement()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		EngineHost.Reset();
		GameObject go = new GameObject("Icon");
		go.AddComponent<UIRotator>();
		// The first Step runs with the object still at the origin.
		EngineHost.Step();
		go.transform.position = new Vector3(1f, 0f, 0f);
		EngineHost.Step();
		// The angle is the heading of the movement minus 90 degrees, wrapped to 0–360. Moving
		// along +x gives 0 - 90 = -90, shown as 270; +y gives 0; -x gives 180 - 90 = 90.
		Assert.Equal(270f, go.transform.eulerAngles.z, 3);
		go.transform.position = new Vector3(1f, 1f, 0f);
		EngineHost.Step();
		Assert.Equal(0f, go.transform.eulerAngles.z, 3);
		EngineHost.Step();   // not moving keeps the angle
		Assert.Equal(0f, go.transform.eulerAngles.z, 3);
		go.transform.position = new Vector3(0f, 1f, 0f);
		EngineHost.Step();
		Assert.Equal(90f, go.transform.eulerAngles.z, 3);

		Vector2 v = new Vector2(2f, 1f);
		// Left turns (x, y) into (-y, x), right into (y, -x), and back negates both parts. For (2,
		// 1) that gives (-1, 2), (1, -2) and (-2, -1).
		Assert.Equal(new Vector2(-1f, 2f), VectorHelper.GetLeft(v));
		Assert.Equal(new Vector2(1f, -2f), VectorHelper.GetRight(v));
		Assert.Equal(new Vector2(-2f, -1f), VectorHelper.GetBack(v));
		// Three points: the last is always the end point, and the middle one lies inside the box
		// spanned by start and end.
		Vector3[] path = VectorHelper.GetRandomPath(new Vector3(0f, 0f, 0f), new Vector3(10f, 4f, 0f));
		Assert.Equal(3, path.Length);
		Assert.Equal(new Vector3(10f, 4f, 0f), path[2]);
		Assert.InRange(path[1].x, 0f, 10f);
		Assert.InRange(path[1].y, 0f, 4f);
	}

	[Fact]
	public void StringHelperTimesMoneyTextsAndBase64()
	{
		// Thousands are separated by commas; zero stays "0".
		Assert.Equal("1,234,567", StringHelper.toMonetaryString(1234567));
		Assert.Equal("0", StringHelper.toMonetaryString(0));
		// Only the two largest units are shown, each padded to two digits. One day, 2 hours and 5
		// seconds gives "01d 02h" and drops the seconds; 306 seconds is 5 minutes 6 seconds.
		Assert.Equal("01d 02h", StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime(MathHelper.dayInSec + 2 * MathHelper.hourInSec + 5)));
		Assert.Equal("03h 04m", StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime(3 * MathHelper.hourInSec + 4 * 60 + 9)));
		Assert.Equal("05m 06s", StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime(306)));
		Assert.Equal("07s", StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime(7)));
		// Minutes are not padded and seconds are: 125 seconds gives 2:05.
		Assert.Equal("2:05", StringHelper.convertSecToMSstr(125));
		// A string longer than the limit keeps its first 8 characters and gets "..", while a
		// shorter one is returned unchanged.
		Assert.Equal("abcdefgh..", StringHelper.limitStringCount("abcdefghij", 8));
		Assert.Equal("abc", StringHelper.limitStringCount("abc", 8));

		Assert.Equal("7Lmc6rWs", StringHelper.Base64Encoding("친구"));
		Assert.Equal("친구", StringHelper.Base64Decoding("7Lmc6rWs"));
		Assert.Equal(new byte[] { 1, 2, 255 }, StringHelper.Base64DecodingToBytes("AQL/"));
		// Bad input throws FormatException rather than returning null or empty.
		Assert.Throws<FormatException>(() => StringHelper.Base64DecodingToBytes("not base64!"));

		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		EngineHost.Reset();
		// Each text depends on the Localizer locale set just before it. The JP and TW texts keep
		// their padding spaces, so the comparisons are exact.
		Singleton<Localizer>.instance.setLocale(Localizer.Locale.EN);
		Assert.Equal("\nUnder maintenance.\n", StringHelper.GetStringMaintainance());
		Assert.Equal("CLOSE", StringHelper.GetStringMaintainanceClose());
		Assert.Equal("NOTICE", StringHelper.GetStringMaintainanceGoNotice());
		Assert.StartsWith("Unknown error occurred.", StringHelper.GetStringUnknownMsg());
		Singleton<Localizer>.instance.setLocale(Localizer.Locale.KR);
		Assert.Equal("최신 버전으로 업데이트가 필요해요.", StringHelper.GetStringNeedAppUpdate());
		Singleton<Localizer>.instance.setLocale(Localizer.Locale.JP);
		Assert.Equal("    閉じる    ", StringHelper.GetStringMaintainanceClose());
		Singleton<Localizer>.instance.setLocale(Localizer.Locale.TW);
		Assert.Equal("   查看公告   ", StringHelper.GetStringMaintainanceGoNotice());
	}
}
