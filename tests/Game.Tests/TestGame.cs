// Shared by the tests: the server stand-in started in this process, a fresh data folder per test,
// and lookups of scene objects by path without creating anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
	private static GameServer.Server server;

	public static GameServer.Server Server {
		get {
			if (server == null) {
				server = new GameServer.Server();
				server.Start(0);
			}
			return server;
		}
	}

	// A new player: an empty data folder, the engine emptied, the gateway pointing at the server stand-in.
	public static string NewPlayer()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		BTBuildHelper.serverUrl = Server.GatewayUrl;
		EngineHost.Reset();
		return dir;
	}

	// The same player starting the game again: the engine emptied, the data folder kept.
	public static void Restart()
	{
		BTBuildHelper.serverUrl = Server.GatewayUrl;
		EngineHost.Reset();
	}

	// The master data the title's data loader would have read, from the server's GameData.db.
	public static void LoadMasterData()
	{
		if (MasterData.instance.isLoaded)
			return;
		string path = Path.Combine(Path.GetTempPath(), "game-tests", "GameData.db");
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		SqliteConnection.ClearAllPools();
		File.WriteAllBytes(path, Server.dataFiles["GameData.db"]);
		MasterData.instance.loadDataFromSqlite(new Dictionary<string, Sqlite> { { "GameData.db", new Sqlite(path) } });
	}

	// A new user signed in as the title leaves a login past the prologue: master data read, the
	// episode maps downloaded, the session's id, token and hmac key taken, no tutorial pending.
	public static GameServer.User SignIn()
	{
		string dir = NewPlayer();
		LoadMasterData();
		foreach (var file in Server.dataFiles.Where(f => f.Key.EndsWith(".ep")))
			File.WriteAllBytes(Path.Combine(dir, file.Key), file.Value);
		GameServer.User user = Server.CreateUser();
		user.prologDone = true;
		GlobalDataManager.ClearUserData();
		GlobalDataManager.UserData.userID = user.userId;
		GlobalDataManager.UserData.accessToken = user.accessToken;
		Singleton<NetworkManager>.instance.hmac = user.hmacKey;
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		UIManager ui = Singleton<UIManager>.instance;
		ui.b_FirstEnterEpisodeScene = true;
		ui.lastClearStageIndex = -1;
		ui.list_Alarm.Clear();
		return user;
	}

	public static GameObject Find(string path)
	{
		string[] names = path.Split('/');
		Transform current = EngineHost.RootObjects().Where(r => r != null && r.name == names[0]).Select(r => r.transform).FirstOrDefault();
		for (int i = 1; current != null && i < names.Length; i++) {
			Transform next = null;
			foreach (Transform child in current)
				if (child.name == names[i] && next == null)
					next = child;
			current = next;
		}
		return current != null ? current.gameObject : null;
	}

	public static T Find<T>(string path) where T : Component
	{
		GameObject go = Find(path);
		return go != null ? go.GetComponents<Component>().OfType<T>().FirstOrDefault() : null;
	}
}
