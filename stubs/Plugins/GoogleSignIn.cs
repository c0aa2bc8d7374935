// Stand-in for Google Sign-In for Unity (namespace Google): signs in as a local user named by settings, no Google host is contacted.
// Settings (environment): GOOGLE_USER (user id, default "guser1"; "none" = the sign-in is cancelled), GOOGLE_NAME (default: the id).
using System;
using System.Threading.Tasks;

namespace Google
{
	public enum GoogleSignInStatusCode
	{
		SuccessCache = -1, Success = 0, ApiNotConnected = 1, Canceled = 2, Interrupted = 3, InvalidAccount = 4,
		Timeout = 5, DeveloperError = 6, InternalError = 7, NetworkError = 8, Error = 9
	}

	public class GoogleSignInConfiguration
	{
		public string WebClientId;
		public bool RequestIdToken;
		public bool UseGameSignIn;
	}

	public class GoogleSignInUser
	{
		public string UserId { get; internal set; }
		public string DisplayName { get; internal set; }
		public string Email { get; internal set; }
		public string IdToken { get; internal set; }
		public Uri ImageUrl { get; internal set; }
	}

	public class GoogleSignIn
	{
		public class SignInException : Exception
		{
			public GoogleSignInStatusCode Status { get; private set; }

			public SignInException(GoogleSignInStatusCode status, string message) : base(message) { Status = status; }
		}

		static GoogleSignIn instance;

		public static GoogleSignInConfiguration Configuration { get; set; }
		public static GoogleSignIn DefaultInstance { get { return instance ?? (instance = new GoogleSignIn()); } }

		// An already completed task: the GOOGLE_USER user, or a SignInException(Canceled) when it is "none".
		public Task<GoogleSignInUser> SignIn()
		{
			string id = Environment.GetEnvironmentVariable("GOOGLE_USER");
			if (string.IsNullOrEmpty(id)) id = "guser1";
			if (id == "none")
				return Task.FromException<GoogleSignInUser>(new SignInException(GoogleSignInStatusCode.Canceled, "The user canceled the sign-in."));
			string name = Environment.GetEnvironmentVariable("GOOGLE_NAME");
			return Task.FromResult(new GoogleSignInUser {
				UserId = id,
				DisplayName = string.IsNullOrEmpty(name) ? id : name,
				Email = id + "@example.com",
				IdToken = Configuration != null && Configuration.RequestIdToken ? "gtoken-" + id : null,
				ImageUrl = SnsPictures.Url(id)
			});
		}

		// No session is kept: each SignIn answers anew.
		public void SignOut() { }
	}
}
