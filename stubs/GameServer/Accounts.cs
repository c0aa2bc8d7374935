// Stand-in for the game's server: linking a guest account to a Facebook or Google id.
// Rules: snsusercheck tells whether another account already has the SNS id (and how far it got).
// A login with guestInfo links: trType 0 keeps the guest's account, which takes the SNS id (an
// account that had the id loses it); trType 1 loads the SNS id's account, the guest's stays behind.
// An account's first Facebook link gives the start table's facebookloginrwd rubies (snsRegReward).
using System;
using System.Linq;

namespace GameServer
{
	public partial class User
	{
		public bool snsRewarded;                        // the first Facebook link's reward was given
	}

	public partial class Server
	{
		public User SnsUser(int type, string snsId)
		{
			return users.Values.FirstOrDefault(u => u.snsType == type && u.snsId == snsId);
		}

		ToC_snsusercheck snsusercheck(User user, ToS_snsusercheck req)
		{
			if (string.IsNullOrEmpty(req.snsId))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_SOCIAL_LOGIN_FAIL");
			User owner = SnsUser(req.userType, req.snsId);
			if (owner == null || owner == user)
				return new ToC_snsusercheck();
			return new ToC_snsusercheck { existFlag = 1, maxEpisode = MaxEpisode(owner), maxStage = MaxStage(owner) };
		}

		// The account a login with guestInfo signs in to (null: a new one).
		User LinkAccount(ToS_login req)
		{
			User guest, owner = SnsUser(req.userType, req.snsId);
			if (!users.TryGetValue(req.guestInfo.userId, out guest))
				throw new ServerError((int)ServerResultCode.NO_EXIST_USER, "ERROR_NO_EXIST_USER");
			if (req.guestInfo.trType != 0)
				return owner;
			if (owner != null && owner != guest) {
				owner.snsId = null;
				owner.snsType = SNSTYPE.Local;
			}
			return guest;
		}

		SnsRegReward FirstLinkReward(User user)
		{
			if (user.snsType != (int)LOGINTYPE.FACEBOOK || user.snsRewarded)
				return null;
			user.snsRewarded = true;
			var reward = new SnsRegReward { rewardType = "RUBY", rewardCount = StartValue("facebookloginrwd") };
			user.freeRuby += reward.rewardCount;
			return reward;
		}
	}
}
