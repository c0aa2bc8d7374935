// Stand-in for the Facebook SDK for Unity (Facebook.Unity): signs in as a local user named by settings, no Facebook host is contacted.
// Settings (environment): FB_USER (user id, default "fbuser1"; "none" = the login is cancelled), FB_NAME (default: the id),
// FB_FRIENDS (comma separated friend ids), FB_APPREQUEST ("cancel" or "error" to answer app requests so), FB_APPLINK (the link the app was opened with).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
	/// <summary>
	/// Imitates the Facebook SDK's login, Graph, share, app-request and app-link calls with results
	/// built from environment settings; only Graph answers are deferred, through StandInDriver.
	/// </summary>
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { }
	public interface IShareResult : IResult { string PostId { get; } }
	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}
	public interface IAppLinkResult : IResult { string Url { get; } }
	public interface IAppInviteResult : IResult { }

	class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IAppLinkResult, IAppInviteResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string PostId { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }
		public string Url { get; set; }

		public IDictionary<string, object> ResultDictionary
		{
			get { return string.IsNullOrEmpty(RawResult) ? null : PlainJson.ToPlain(JToken.Parse(RawResult), true) as IDictionary<string, object>; }
		}

		public static Result Of(object json) { return new Result { RawResult = JsonConvert.SerializeObject(json) }; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}
	}

	public sealed class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		static string Setting(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		static string UserId { get { return Setting("FB_USER", "fbuser1"); } }

		static object Picture(string id)
		{
			return new { data = new { is_silhouette = false, url = SnsPictures.Url(id).AbsoluteUri } };
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>
		/// Empty here; the SDK's ActivateApp logs an app activation event to Facebook.
		/// </summary>
		public static void ActivateApp() { }

		// Signs in as FB_USER at once; FB_USER=none cancels.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			// No login dialog is shown and permissions go unchecked; the callback runs before this
			// returns, unlike the SDK, which answers after its dialog.
			string id = UserId;
			Result r;
			if (id == "none")
				r = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken("fbtoken-" + id, id, DateTime.UtcNow.AddDays(60), permissions ?? new List<string>());
				r = Result.Of(new { user_id = id, access_token = AccessToken.CurrentAccessToken.TokenString });
				r.AccessToken = AccessToken.CurrentAccessToken;
			}
			if (callback != null) callback(r);
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }

		// Answers "me" (id, name, picture) and "me/friends" (data: the FB_FRIENDS ids with name and picture).
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// The HTTP method and formData are ignored, and only me and me/friends are answered,
			// unlike the SDK, which sends any Graph request.
			string path = (query ?? "").Split('?')[0].Trim('/');
			Result r;
			if (!IsLoggedIn)
				r = new Result { Error = "An active access token must be used to query information about the current user." };
			else if (path == "me")
			{
				string id = AccessToken.CurrentAccessToken.UserId;
				r = Result.Of(new { id = id, name = Setting("FB_NAME", id), picture = Picture(id) });
			}
			else if (path == "me/friends")
			{
				List<object> data = new List<object>();
				foreach (string f in Setting("FB_FRIENDS", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					data.Add(new { id = f.Trim(), name = f.Trim(), picture = Picture(f.Trim()) });
				r = Result.Of(new { data = data, paging = new { }, summary = new { total_count = data.Count } });
			}
			else
				r = new Result { Error = "Unsupported get request: " + query };
			// Graph answers arrive later, as from the network.
			if (callback != null) StandInDriver.Later(() => callback(r));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			string mode = Setting("FB_APPREQUEST", "");
			Result r;
			if (mode == "cancel") r = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
			else if (mode == "error") r = new Result { Error = "The app request failed." };
			else
			{
				List<string> ids = to != null ? new List<string>(to) : new List<string>(Setting("FB_FRIENDS", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
				string requestId = Guid.NewGuid().ToString("N");
				r = Result.Of(new { request = requestId, to = ids });
				r.RequestID = requestId;
				r.To = ids;
			}
			if (callback != null) callback(r);
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			// No share dialog opens and every argument is ignored, so sharing always succeeds.
			string postId = Guid.NewGuid().ToString("N");
			Result r = Result.Of(new { id = postId });
			r.PostId = postId;
			if (callback != null) callback(r);
		}

		// The link the app was opened with: FB_APPLINK, none by default.
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			string url = Setting("FB_APPLINK", "");
			Result r = Result.Of(new { url = url });
			r.Url = url;
			if (callback != null) callback(r);
		}

		public sealed class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				if (callback != null) callback(Result.Of(new { didComplete = true }));
			}
		}
	}
}
