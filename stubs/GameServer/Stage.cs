// Stand-in for the game's server: normal stages (popup, start, end, paid continue, friend ranking) and the user's stage progress.
// Rules: a start spends a heart (none while unlimited hearts run). A clear keeps the best score and
// stars, opens the next stage, gives 10 coins a star, the key boxes burst and 30 exp to the
// character played (its CharacterData, as the Character scene shows it). A continue costs 5 rubies, free ones first. Stages are 1-based over all episodes.
// Below heart_max, a heart comes back each heart_cooltime seconds (start data), counted from when the
// count fell below the maximum or unlimited hearts ran out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class StageRecord
	{
		public int star;
		public int bestScore;
		public int plays;
		public int fails;
		public int continues;
	}

	public partial class User
	{
		public Dictionary<int, StageRecord> stageRecords = new Dictionary<int, StageRecord>();
		public int stageMaxOpen = 1;                            // highest open stage
		public int stageKeys;
		public int stagePlaying;                                // stage started and not ended, 0: none
		public string stagePlayChar;

		public StageRecord StageRecord(int stage)
		{
			StageRecord rec;
			if (!stageRecords.TryGetValue(stage, out rec))
				stageRecords[stage] = rec = new StageRecord();
			return rec;
		}
	}

	public partial class Server
	{
		public int StagesPerEpisode => StartValue("episode_maxstage");
		public const int ContinueRuby = 5;

		// Adds the hearts come back since the user's last request.
		void RefillHearts(User user)
		{
			int cool = StartValue("heart_cooltime");
			DateTime now = DateTime.UtcNow, from = user.heartTime > user.infHeartEnd ? user.heartTime : user.infHeartEnd;
			if (user.heart >= HeartMax || cool <= 0) {
				user.heartTime = now;
				return;
			}
			if (from >= now)
				return;
			int back = (int)((now - from).TotalSeconds / cool);
			user.heart = Math.Min(HeartMax, user.heart + back);
			user.heartTime = user.heart >= HeartMax ? now : from.AddSeconds((double)back * cool);
		}

		// The stage's level in its episode's map file, or null.
		JObject StageLevel(int stage)
		{
			int episode = (stage - 1) / StagesPerEpisode + 1;
			byte[] file = ServeFile(DataPrefix + "Episode" + episode + ".ep");
			if (file == null)
				return null;
			var levels = JObject.Parse(Encoding.UTF8.GetString(file))["levels"] as JArray;
			int idx = (stage - 1) % StagesPerEpisode;
			return (levels != null && idx < levels.Count) ? levels[idx] as JObject : null;
		}

		void CheckStage(User user, int stage)
		{
			if (stage < 1 || stage > user.stageMaxOpen)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_STAGE_LOCKED", "stage " + stage);
		}

		// The user and the user's SNS friends who scored on the stage, best first.
		List<StageRankData> StageRanking(User user, int stage)
		{
			var list = users.Values
				.Where(u => u == user || IsFriend(user, u))
				.Where(u => u.stageRecords.ContainsKey(stage) && u.stageRecords[stage].bestScore > 0)
				.OrderByDescending(u => u.stageRecords[stage].bestScore)
				.Select(u => new StageRankData { score = u.stageRecords[stage].bestScore, userId = u.userId, userName = u.userName, userType = u.snsType, snsId = u.snsId, charCode = u.curCharCode })
				.ToList();
			for (int i = 0; i < list.Count; i++)
				list[i].rank = i + 1;
			return list;
		}

		ToC_stagepopup stagepopup(User user, ToS_stagepopup req)
		{
			CheckStage(user, req.stage);
			StageRecord rec = user.StageRecord(req.stage);
			JObject level = StageLevel(req.stage);
			return new ToC_stagepopup {
				stage = req.stage,
				stageType = (req.stage % StagesPerEpisode == 0) ? "finale" : "normal",
				goal = level != null ? (int?)level["goal"] ?? 0 : 0,
				goalCount = level != null ? (int?)level["goalCount"] ?? 0 : 0,
				bestScore = rec.bestScore,
				star = rec.star,
				ranking = StageRanking(user, req.stage),
				items = BoosterOffer(user),
			};
		}

		ToC_stagestart stagestart(User user, ToS_stagestart req)
		{
			CheckStage(user, req.stage);
			SpendBoosters(user, req.boosters, false);
			if (user.infHeartEnd <= DateTime.UtcNow) {
				if (user.heart <= 0)
					throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_HEART");
				user.heart--;
			}
			List<ItemInfo> boosters = SpendBoosters(user, req.boosters, true);
			user.StageRecord(req.stage).plays++;
			user.stagePlaying = req.stage;
			user.stagePlayChar = string.IsNullOrEmpty(req.charCode) ? user.curCharCode : req.charCode;
			return new ToC_stagestart { stage = req.stage, boosters = boosters, items = ItemStates(user) };
		}

		ToC_stageend stageend(User user, ToS_stageend req)
		{
			CheckStage(user, req.stage);
			StageRecord rec = user.StageRecord(req.stage);
			CharacterData buddy;
			if (user.stagePlayChar == null || !user.characters.TryGetValue(user.stagePlayChar, out buddy))
				buddy = user.characters[user.curCharCode];
			var res = new ToC_stageend { stage = req.stage, score = req.score, star = req.star, flag = req.flag, prevExp = buddy.exp, curExp = buddy.exp };
			user.stagePlaying = 0;

			if (req.flag == 2) {
				int star = Math.Max(1, Math.Min(3, req.star));
				rec.star = Math.Max(rec.star, star);
				rec.bestScore = Math.Max(rec.bestScore, req.score);
				res.coin = 10 * star;
				res.key = Math.Max(0, req.key);
				res.curExp = buddy.exp += 30;
				user.freeCoin += res.coin;
				user.stageKeys += res.key;
				res.stageClearEvent = StageEventReward(user, req.stage);
				if (req.stage == user.stageMaxOpen) {
					user.stageMaxOpen++;
					bool newEpisode = req.stage % StagesPerEpisode == 0;   // the lobby's episodeopen enters it
					res.nextStageOpenFlag = newEpisode ? 0 : 1;
					res.firstEpisodeOpenFlag = newEpisode ? 1 : 0;
				}
			}
			else {
				rec.fails++;
			}

			res.maxStage = MaxStage(user);
			res.maxEpisode = MaxEpisode(user);
			res.myBuddy = Packet(user, buddy, null);
			return res;
		}

		ToC_stagecontinue stagecontinue(User user, ToS_stagecontinue req)
		{
			CheckStage(user, req.stage);
			if (!user.PayRubies(ContinueRuby))
				throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_RUBY");
			user.StageRecord(req.stage).continues++;
			return new ToC_stagecontinue();
		}

		ToC_stageranking stageranking(User user, ToS_stageranking req)
		{
			return new ToC_stageranking { ranking = StageRanking(user, req.stage) };
		}
	}
}
