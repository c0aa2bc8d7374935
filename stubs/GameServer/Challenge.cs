// Stand-in for the game's server: the challenge event (time-limit stages ranked over every player).
// Rules: while the event runs (env GAME_SERVER_CHALLENGE=1, or Server.challenge, until challengeEnd)
// the lounge sends challengeEvent (the user's rank, 0 before a first play, and the time left) and
// challengescene lists challengeStages (TIMELIMIT, each with its time limit and target score; their
// boards are the levels of data/Challenge.ep in order), the top ChallengeRanked players, the
// user's rank and the items the user owns. A player's event score is the sum of the best score of
// each stage, ties by the earlier player. challengestart takes one of each booster chosen (one not
// owned refuses the start and takes none); challengeproc takes the in-game item used in that play;
// challengeend keeps the play's score if it is the stage's best and ends the play. Proc and end of
// a stage not being played, and any request of another event or after the end, are refused.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class User
	{
		public Dictionary<int, int> challengeBest = new Dictionary<int, int>();     // stage -> best score
		public int challengePlaying;                                                // stage started and not ended, 0: none
	}

	public partial class Server
	{
		public bool challenge = Environment.GetEnvironmentVariable("GAME_SERVER_CHALLENGE") == "1";
		public DateTime challengeEnd = DateTime.UtcNow.AddDays(7);
		public const int ChallengeTplId = 1;
		public const int ChallengeRanked = 10;
		public (int timeLimit, int score)[] challengeStages = { (60, 800), (90, 1500), (120, 2500) };

		long ChallengeRemain()
		{
			return (long)(challengeEnd - DateTime.UtcNow).TotalSeconds;
		}

		void CheckChallenge(int eventTplId, int stage)
		{
			if (!challenge || ChallengeRemain() <= 0 || eventTplId != ChallengeTplId)
				throw new ServerError(RuleRefused, "ERROR_NO_EVENT", "event " + eventTplId);
			if (stage < 1 || stage > challengeStages.Length)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "stage " + stage);
		}

		void CheckChallengePlay(User user, int eventTplId, int stage)
		{
			CheckChallenge(eventTplId, stage);
			if (user.challengePlaying != stage)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "not playing challenge stage " + stage);
		}

		List<StageRankData> ChallengeRanking()
		{
			var list = users.Values.Where(u => u.challengeBest.Count > 0)
				.OrderByDescending(u => u.challengeBest.Values.Sum()).ThenBy(u => u.userId)
				.Select(u => new StageRankData { score = u.challengeBest.Values.Sum(), userId = u.userId, userName = u.userName, userType = u.snsType, snsId = u.snsId, charCode = u.curCharCode })
				.ToList();
			for (int i = 0; i < list.Count; i++)
				list[i].rank = i + 1;
			return list;
		}

		StageRankData ChallengeRank(User user)
		{
			return ChallengeRanking().Find(r => r.userId == user.userId)
				?? new StageRankData { userId = user.userId, userName = user.userName, userType = user.snsType, snsId = user.snsId, charCode = user.curCharCode };
		}

		void LoungeChallenge(User user, ToC_lounge res)
		{
			if (challenge && ChallengeRemain() > 0)
				res.challengeEvent = new ChallengeEvent { rank = ChallengeRank(user).rank, rmnTime = ChallengeRemain() };
		}

		ToC_challengescene challengescene(User user, ToS_challengescene req)
		{
			CheckChallenge(ChallengeTplId, 1);
			var stages = challengeStages.Select((s, i) => new ChallengeStageInfo { eventTplId = ChallengeTplId, stage = i + 1, stageType = "TIMELIMIT", timeLimit = s.timeLimit, score = s.score });
			return new ToC_challengescene {
				rmnTime = ChallengeRemain(),
				challengeInfo = new ChallengeInfo { ranking = ChallengeRanking().Take(ChallengeRanked).ToList(), myRank = ChallengeRank(user), stages = stages.ToList() },
				items = ItemStates(user),
			};
		}

		ToC_challengestart challengestart(User user, ToS_challengestart req)
		{
			CheckChallenge(req.eventTplId, req.stage);
			List<ItemInfo> boosters = SpendBoosters(user, req.boosters, true);
			user.challengePlaying = req.stage;
			return new ToC_challengestart { boosters = boosters };
		}

		ToC_challengeproc challengeproc(User user, ToS_challengeproc req)
		{
			CheckChallengePlay(user, req.eventTplId, req.stage);
			if (req.item == null || BoosterCodes.Contains(req.item.itemCode))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "item " + req.item?.itemCode);
			TakeItem(user, req.item.itemCode);
			return new ToC_challengeproc();
		}

		ToC_challengeend challengeend(User user, ToS_challengeend req)
		{
			CheckChallengePlay(user, req.eventTplId, req.stage);
			user.challengePlaying = 0;
			int best;
			user.challengeBest.TryGetValue(req.stage, out best);
			user.challengeBest[req.stage] = Math.Max(best, Math.Max(0, req.score));
			return new ToC_challengeend { stopFlag = req.stopFlag, score = req.score, myRank = ChallengeRank(user) };
		}
	}
}
