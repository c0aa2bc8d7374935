// Stand-in for the game's server: a console program on 127.0.0.1 (port: env GAME_SERVER_PORT, default 8021),
// its users kept in the file of env GAME_SERVER_USERS (default run/users.json).
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8021");
			var server = new Server();
			server.LoadUsers(Environment.GetEnvironmentVariable("GAME_SERVER_USERS") ?? Path.Combine("run", "users.json"));
			server.Start(port);
			Console.WriteLine("game server stand-in on " + server.BaseUrl);
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
