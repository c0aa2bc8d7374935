// Stand-in for the game's server: keeps its users in a file between starts. Program reads the file
// named by env GAME_SERVER_USERS (default run/users.json under the working folder) at start; the
// users, the next ids and the friends' open heart requests are written there as JSON after each
// request that changed them. A server with no file (the tests') keeps its users in memory only.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameServer
{
	public partial class Server
	{
		public string usersFile;
		string savedUsers;

		class SavedState
		{
			public long nextUserId;
			public long nextMailId;
			public Dictionary<long, User> users;
			public Dictionary<long, long> heartRequests;
		}

		public void LoadUsers(string file)
		{
			usersFile = file;
			if (!File.Exists(file))
				return;
			savedUsers = File.ReadAllText(file);
			var state = JsonConvert.DeserializeObject<SavedState>(savedUsers, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
			nextUserId = state.nextUserId;
			nextMailId = state.nextMailId;
			foreach (var kv in state.users)
				users[kv.Key] = kv.Value;
			foreach (var kv in state.heartRequests)
				heartRequests[kv.Key] = kv.Value;
		}

		void SaveUsers()
		{
			if (usersFile == null)
				return;
			string json = JsonConvert.SerializeObject(new SavedState { nextUserId = nextUserId, nextMailId = nextMailId, users = users, heartRequests = heartRequests });
			if (json == savedUsers)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(usersFile)));
			File.WriteAllText(usersFile, json);
			savedUsers = json;
		}
	}
}
