// Stand-in for the game's data (CDN) server: serves info.json and the files it lists under /cdn/.
// At start it builds GameData.db from data/GameData.sql and then every data/GameData.*.sql in name
// order, takes every data/*.ep episode map as it is, and writes info.json from what it serves:
// each file's name, path, size and git blob SHA-1 (what DataLoader.compareHash checks). The server's
// own rules read the master data through Master(), one connection to that database opened at start.
// Settings: env GAME_SERVER_DATA (the data folder; default: the nearest "data" folder holding
// GameData.sql above the program or the working folder), env GAME_DATA_SERVER_URL (the data server
// address the gateway hands out; default: this server's /cdn/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace GameServer
{
	public partial class Server
	{
		public const string DataPrefix = "cdn/";
		public string DataFolder;
		// Served file name -> bytes; info.json is made once at start, so changing a file here later
		// makes its hash wrong as a broken data server would.
		public readonly SortedDictionary<string, byte[]> dataFiles = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
		public string infoJson;
		public string dataServerUrl;
		SqliteConnection master;

		partial void OnStart()
		{
			DataFolder = Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? FindDataFolder();
			dataServerUrl = Environment.GetEnvironmentVariable("GAME_DATA_SERVER_URL") ?? BaseUrl + DataPrefix;
			dataFiles.Clear();
			dataFiles["GameData.db"] = BuildGameData(DataFolder);
			foreach (string ep in Directory.GetFiles(DataFolder, "*.ep"))
				dataFiles[Path.GetFileName(ep)] = File.ReadAllBytes(ep);
			infoJson = MakeInfo();
			OpenMaster(dataFiles["GameData.db"]);
		}

		// The master database opened from a temporary copy, unlinked once open (the connection keeps it).
		void OpenMaster(byte[] db)
		{
			string temp = Path.Combine(Path.GetTempPath(), "GameServer-" + Guid.NewGuid().ToString("N") + ".db");
			File.WriteAllBytes(temp, db);
			master = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = temp, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
			master.Open();
			File.Delete(temp);
		}

		// Rows of the master data; $0, $1... are the args.
		public List<object[]> Master(string sql, params object[] args)
		{
			var rows = new List<object[]>();
			using (var cmd = master.CreateCommand()) {
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("$" + i, args[i]);
				using (var r = cmd.ExecuteReader())
					while (r.Read()) {
						var row = new object[r.FieldCount];
						r.GetValues(row);
						rows.Add(row);
					}
			}
			return rows;
		}

		partial void ServeDataFile(string path, ref byte[] bytes)
		{
			if (!path.StartsWith(DataPrefix, StringComparison.Ordinal))
				return;
			string name = path.Substring(DataPrefix.Length);
			byte[] file;
			if (name == "info.json")
				bytes = Encoding.UTF8.GetBytes(infoJson);
			else if (dataFiles.TryGetValue(name, out file))
				bytes = file;
		}

		private string MakeInfo()
		{
			var files = dataFiles.Select(kv => new ServerFileList.ServerFile {
				origin = "data/" + kv.Key,
				basename = kv.Key,
				filePath = kv.Key,
				size = kv.Value.Length,
				gitsha = GitBlobSha1(kv.Value),
				cdnUrl = dataServerUrl + kv.Key,
			}).ToArray();
			var info = new ServerFileList {
				files = files,
				gamedata_version = files.First(f => f.basename == "GameData.db").gitsha.Substring(0, 8),
				asset_version = "0",
			};
			return JsonConvert.SerializeObject(info, Formatting.Indented);
		}

		// What `git hash-object` gives: SHA-1 of "blob <size>\0" and the bytes.
		public static string GitBlobSha1(byte[] bytes)
		{
			byte[] header = Encoding.UTF8.GetBytes("blob " + bytes.Length + "\0");
			using (var sha = SHA1.Create()) {
				sha.TransformBlock(header, 0, header.Length, null, 0);
				sha.TransformFinalBlock(bytes, 0, bytes.Length);
				return Convert.ToHexString(sha.Hash).ToLowerInvariant();
			}
		}

		// The master database as file bytes, from GameData.sql and then GameData.*.sql in name order.
		public static byte[] BuildGameData(string folder)
		{
			var scripts = new List<string> { Path.Combine(folder, "GameData.sql") };
			scripts.AddRange(Directory.GetFiles(folder, "GameData.*.sql")
				.Where(f => Path.GetFileName(f) != "GameData.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal));
			string temp = Path.Combine(Path.GetTempPath(), "GameData-" + Guid.NewGuid().ToString("N") + ".db");
			try {
				var cs = new SqliteConnectionStringBuilder { DataSource = temp, Pooling = false }.ToString();
				using (var db = new SqliteConnection(cs)) {
					db.Open();
					foreach (string script in scripts) {
						using (var cmd = db.CreateCommand()) {
							cmd.CommandText = File.ReadAllText(script);
							try { cmd.ExecuteNonQuery(); }
							catch (SqliteException e) { throw new InvalidDataException(Path.GetFileName(script) + ": " + e.Message, e); }
						}
					}
				}
				return File.ReadAllBytes(temp);
			}
			finally {
				File.Delete(temp);
			}
		}

		private static string FindDataFolder()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
					string data = Path.Combine(dir.FullName, "data");
					if (File.Exists(Path.Combine(data, "GameData.sql")))
						return data;
				}
			}
			throw new DirectoryNotFoundException("no data folder with GameData.sql; set GAME_SERVER_DATA");
		}
	}
}
