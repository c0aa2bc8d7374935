// Stand-in for the game's server: the friend ranking and friends' hearts.
// A user's friends are the accounts whose SNS id is in the user's SNS friend list (ToS_friendlist).
// The ranking lists the user and the friends: furthest stage, the time the server first saw them
// reach it (lounge or ranking), stars. A heart sent to a friend goes to the friend's mailbox
// (MT_GIFT_HEART) and can be sent to that friend again after HeartSendCool seconds; asking a friend
// for a heart puts a request (MT_REQ_HEART) in the friend's mailbox, again after HeartAskCool.
// Either one during its cool-down, or to someone who is not a friend, is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using MultiLanguage;

namespace GameServer
{
	public partial class User
	{
		public Dictionary<long, DateTime> heartSent = new Dictionary<long, DateTime>();     // friend id -> when
		public Dictionary<long, DateTime> heartAsked = new Dictionary<long, DateTime>();
		public int reachedStage;                                // furthest stage and when it was first seen (unix ms)
		public long reachedTime;
	}

	public partial class Server
	{
		public int HeartSendCool = 24 * 3600;
		public int HeartAskCool = 24 * 3600;
		readonly Dictionary<long, long> heartRequests = new Dictionary<long, long>();   // request mail id -> asking user id

		public List<User> Friends(User user)
		{
			return users.Values.Where(u => u != user && IsFriend(user, u)).ToList();
		}

		// u is on the user's SNS friend list.
		static bool IsFriend(User user, User u)
		{
			return u.snsId != null && user.snsFriends.Any(f => f.userType == u.snsType && f.snsId == u.snsId);
		}

		void Reached(User user)
		{
			int stage = MaxStage(user);
			if (stage != user.reachedStage) {
				user.reachedStage = stage;
				user.reachedTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			}
		}

		void LoungeFriends(User user, ToC_lounge res)
		{
			Reached(user);
		}

		static int CoolLeft(Dictionary<long, DateTime> times, long id, int cool)
		{
			DateTime at;
			return times.TryGetValue(id, out at) ? Math.Max(0, (int)Math.Ceiling(cool - (DateTime.UtcNow - at).TotalSeconds)) : 0;
		}

		// One ranking row as the user sees it: heartFlag 0 for the user, 2 while a sent heart cools down, else 1.
		RankFriendData RankRow(User user, User f)
		{
			Reached(f);
			int send = CoolLeft(user.heartSent, f.userId, HeartSendCool);
			return new RankFriendData {
				userId = f.userId, userName = f.userName, userType = f.snsType, snsId = f.snsId ?? "", charCode = f.curCharCode,
				maxStage = MaxStage(f), star = f.stageRecords.Values.Sum(r => r.star), firstClearTime = f.reachedTime,
				heartFlag = f == user ? 0 : send > 0 ? 2 : 1, cooltime = send,
				reqCooltime = CoolLeft(user.heartAsked, f.userId, HeartAskCool), updtime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
			};
		}

		ToC_friendranking friendranking(User user, ToS_friendranking req)
		{
			var res = new ToC_friendranking { me = RankRow(user, user), friends = new List<RankFriendData>() };
			res.friends.Add(res.me);
			res.friends.AddRange(Friends(user).Select(f => RankRow(user, f)));
			return res;
		}

		User Friend(User user, long id)
		{
			User f = Friends(user).FirstOrDefault(u => u.userId == id);
			if (f == null)
				throw new ServerError(RuleRefused, "ERROR_NOT_FRIEND", "user " + id);
			return f;
		}

		ToC_sendingheart sendingheart(User user, ToS_sendingheart req)
		{
			User f = Friend(user, req.friendId);
			if (CoolLeft(user.heartSent, f.userId, HeartSendCool) > 0)
				throw new ServerError(RuleRefused, "ERROR_HEART_COOLTIME", "user " + f.userId);
			SendMail(f, MAIL_TYPE.MT_GIFT_HEART, ATTACH_TYPE.AT_HEART, "", 1, "MAIL_FRIEND_HEART", user.userName, user);
			user.heartSent[f.userId] = DateTime.UtcNow;
			return new ToC_sendingheart { friend = RankRow(user, f) };
		}

		ToC_requestingheart requestingheart(User user, ToS_requestingheart req)
		{
			User f = Friend(user, req.friendId);
			if (CoolLeft(user.heartAsked, f.userId, HeartAskCool) > 0)
				throw new ServerError(RuleRefused, "ERROR_HEART_COOLTIME", "user " + f.userId);
			MailBoxData mail = SendMail(f, MAIL_TYPE.MT_REQ_HEART, ATTACH_TYPE.AT_HEART, "", 1, "MT_FRIEND_REQUESTHEART", "", user);
			heartRequests[mail.mailId] = user.userId;
			user.heartAsked[f.userId] = DateTime.UtcNow;
			return new ToC_requestingheart { friend = RankRow(user, f) };
		}

		// Accepting a heart request (GiftBoxItem: "send a heart?") sends the asking friend a heart
		// instead of giving one. True when the mail was such a request (the mailbox then takes nothing).
		public bool AnswerHeartRequest(User user, MailBoxData mail)
		{
			long asker;
			if (mail.mailType != (int)MAIL_TYPE.MT_REQ_HEART || !heartRequests.TryGetValue(mail.mailId, out asker))
				return false;
			heartRequests.Remove(mail.mailId);
			User f;
			if (users.TryGetValue(asker, out f))
				SendMail(f, MAIL_TYPE.MT_GIFT_HEART, ATTACH_TYPE.AT_HEART, "", 1, "MAIL_FRIEND_HEART", user.userName, user);
			return true;
		}
	}
}
