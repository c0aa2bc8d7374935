// Stand-in for the game's server: answers each RequestPacketFrame { code, data } posted to /gateway
// with the reply class of the same suffix, computed from a small in-memory state per user, and
// failures as ToC_Error. Handlers are methods of this partial class named after the code:
//   ToC_xxx xxx(ToS_xxx req)             for requests made before a session (ToS_Base)
//   ToC_xxx xxx(User user, ToS_xxx req)  for a signed-in user's requests (ToS_UBase; token and HMAC checked)
// A handler refuses with `throw new ServerError(code, stringKey)`: a refusal of the game's rules that a
// player can meet (too few coins, a cool-down, a locked episode...) with RuleRefused, a code outside
// ServerResultCode, so that the game shows the message and the player stays where they are; a
// malformed request with ServerResultCode.INVALID_REQUEST_VALUES, after which the game signs in anew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class ServerError : Exception
	{
		public readonly int errCode;
		public readonly string errMsgEx;

		public ServerError(int errCode, string errMsg, string errMsgEx = null) : base(errMsg)
		{
			this.errCode = errCode;
			this.errMsgEx = errMsgEx;
		}
	}

	public partial class Server
	{
		public const int RuleRefused = 100;
		private HttpListener listener;
		private Thread thread;
		private readonly object gate = new object();
		public readonly Dictionary<long, User> users = new Dictionary<long, User>();
		public long nextUserId = 1001;
		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
		public string GatewayUrl { get { return BaseUrl + "gateway"; } }

		public static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
			NullValueHandling = NullValueHandling.Include,
			MissingMemberHandling = MissingMemberHandling.Ignore,
		};

		// Port 0 picks a free one.
		public void Start(int port)
		{
			if (port == 0) {
				var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			OnStart();
			listener = new HttpListener();
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Stop()
		{
			try { listener.Stop(); listener.Close(); } catch (Exception) { }
		}

		partial void OnStart();

		private void Serve()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(context); }
				catch (Exception e) { Console.Error.WriteLine("[GameServer] " + e); }
				finally { try { context.Response.Close(); } catch (Exception) { } }
			}
		}

		private void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimStart('/');
			if (path == "gateway" && context.Request.HttpMethod == "POST") {
				byte[] body;
				using (var ms = new MemoryStream()) {
					context.Request.InputStream.CopyTo(ms);
					body = ms.ToArray();
				}
				string reply;
				lock (gate) {
					reply = Dispatch(body, context.Request.Headers["X-Access-Token"], context.Request.Headers["X-Hmac"]);
					SaveUsers();
				}
				Write(context, 200, "application/json", Encoding.UTF8.GetBytes(reply));
				return;
			}
			byte[] file = ServeFile(path);
			if (file == null)
				Write(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			else
				Write(context, 200, "application/octet-stream", file);
		}

		private static void Write(HttpListenerContext context, int status, string type, byte[] bytes)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		// The data server's files (see DataFiles.cs); null when there is none of that name.
		private byte[] ServeFile(string path)
		{
			byte[] bytes = null;
			ServeDataFile(path, ref bytes);
			return bytes;
		}

		partial void ServeDataFile(string path, ref byte[] bytes);

		// Answers one frame; public so that tests can call it without HTTP.
		public string Dispatch(byte[] body, string accessToken, string hmac)
		{
			try {
				JObject frame = JObject.Parse(Encoding.UTF8.GetString(body));
				string code = (string)frame["code"];
				MethodInfo handler = GetType().GetMethod(code ?? "", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				Type request = typeof(ToS_Base).Assembly.GetType("ToS_" + code);
				if (handler == null || request == null)
					throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_UNKNOWN_PACKET", code);
				object data = (frame["data"] ?? new JObject()).ToObject(request, JsonSerializer.Create(jsonSettings));
				object[] args;
				if (handler.GetParameters().Length == 2) {
					User user = Authorize((ToS_UBase)data, accessToken, hmac, body);
					RefillHearts(user);
					args = new object[] { user, data };
				}
				else {
					args = new object[] { data };
				}
				object reply;
				try { reply = handler.Invoke(this, args); }
				catch (TargetInvocationException e) { throw e.InnerException; }
				if (reply is ToC_UBase common && args[0] is User owner)
					owner.FillCommon(common);
				return JsonConvert.SerializeObject(reply, jsonSettings);
			}
			catch (ServerError e) {
				return JsonConvert.SerializeObject(new ToC_Error { errCode = e.errCode, errMsg = e.Message, errMsgEx = e.errMsgEx }, jsonSettings);
			}
			catch (JsonException e) {
				return JsonConvert.SerializeObject(new ToC_Error { errCode = (int)ServerResultCode.INVALID_REQUEST_VALUES, errMsg = "ERROR_INVALID_REQUEST", errMsgEx = e.Message }, jsonSettings);
			}
		}

		private User Authorize(ToS_UBase req, string accessToken, string hmac, byte[] body)
		{
			User user;
			if (req == null || !users.TryGetValue(req.userId, out user))
				throw new ServerError((int)ServerResultCode.NO_EXIST_USER, "ERROR_NO_EXIST_USER");
			if ((accessToken ?? req.accessToken) != user.accessToken)
				throw new ServerError((int)ServerResultCode.INVALID_ACCESS_TOKEN, "ERROR_INVALID_ACCESS_TOKEN");
			if (hmac != null) {
				using (var sha = new HMACSHA256(user.hmacKey)) {
					if (Convert.ToBase64String(sha.ComputeHash(body)) != hmac)
						throw new ServerError((int)ServerResultCode.AUTHORIZE_FAILED, "ERROR_AUTHORIZE_FAILED");
				}
			}
			return user;
		}

		// A new user with a fresh token and HMAC key.
		public User CreateUser()
		{
			var user = new User { userId = nextUserId++ };
			user.NewSession();
			users.Add(user.userId, user);
			return user;
		}
	}
}
