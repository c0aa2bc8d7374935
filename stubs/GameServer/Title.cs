// Stand-in for the game's server: the gateway (endpoint), guest and SNS login, the SNS friend
// list and the heartbeat. Settings: env GAME_SERVER_STATE=maintenance answers the gateway with
// serverState 0, env GAME_SERVER_UPDATE=1 with versionUpdate 1.
// A guest is known by its device key (mid), an SNS user by type and id; a key or SNS id the server
// does not know starts a new account.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class User
	{
		public bool prologDone;                         // ToC_*login.prologFlag
		public List<SNSFriendData> snsFriends = new List<SNSFriendData>();
	}

	public partial class Server
	{
		public int serverState = Environment.GetEnvironmentVariable("GAME_SERVER_STATE") == "maintenance" ? 0 : 1;
		public int versionUpdate = Environment.GetEnvironmentVariable("GAME_SERVER_UPDATE") == "1" ? 1 : 0;

		public ToC_bt21endpoint bt21endpoint(ToS_bt21endpoint req)
		{
			return new ToC_bt21endpoint {
				serverState = serverState,
				versionUpdate = versionUpdate,
				noticeUrl = BaseUrl + "notice",
				marketUrl = BaseUrl + "market",
				serverUrl = GatewayUrl,
				dataLoaderUrl = dataServerUrl,
				infoFilePath = "info.json",
			};
		}

		public ToC_guestlogin guestlogin(ToS_guestlogin req)
		{
			User user = string.IsNullOrEmpty(req.mid) ? null : users.Values.FirstOrDefault(u => u.guestKey == req.mid);
			if (user == null) {
				user = CreateUser();
				user.guestKey = string.IsNullOrEmpty(req.mid) ? Guid.NewGuid().ToString("N") : req.mid;
				user.userName = "Guest" + user.userId;
			}
			return StartSession<ToC_guestlogin>(user);
		}

		// A new session of the user (fresh token and HMAC key) and the reply that hands it over:
		// ToC_guestlogin and ToC_login carry the same session fields.
		T StartSession<T>(User user) where T : ToC_Base
		{
			user.NewSession();
			return JObject.FromObject(new {
				userId = user.userId,
				accessToken = user.accessToken,
				gameId = "G" + user.userId,
				mid = user.guestKey,
				hmacKey = Convert.ToBase64String(user.hmacKey),
				prologFlag = user.prologDone ? 1 : 0,
			}).ToObject<T>();
		}

		// SNS login: the account of the SNS id (a new one for an unknown id); with guestInfo, the
		// account linking of Accounts.cs decides which account it is.
		public ToC_login login(ToS_login req)
		{
			if (string.IsNullOrEmpty(req.snsId))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_SOCIAL_LOGIN_FAIL");
			User user = req.guestInfo != null ? LinkAccount(req) : SnsUser(req.userType, req.snsId);
			if (user == null) {
				user = CreateUser();
				user.guestKey = Guid.NewGuid().ToString("N");
			}
			user.snsType = req.userType;
			user.snsId = req.snsId;
			if (!string.IsNullOrEmpty(req.snsUserName))
				user.userName = req.snsUserName;
			var res = StartSession<ToC_login>(user);
			res.snsRegReward = FirstLinkReward(user);
			return res;
		}

		public ToC_friendlist friendlist(User user, ToS_friendlist req)
		{
			user.snsFriends = req.friends ?? new List<SNSFriendData>();
			return new ToC_friendlist();
		}

		public ToC_heartbeat heartbeat(User user, ToS_heartbeat req)
		{
			return new ToC_heartbeat();
		}
	}
}
