// Stand-in for the game's server: the lobby (lounge, the episode drawer's map, opening the next episode).
// Rules: episodes have 17 stages; the game has as many episodes as episode map files are served.
// Clearing an episode's last stage does not enter the next episode: episodeopen does, once that
// stage has a star, and opens the next episode's first stage. The lounge lists every stage of the
// asked episode with its stars and the friends standing on it, the notices up now, and hands the
// user's waiting mass messages over once. Other parts add what they keep (quests, mail, events,
// packages...) to the lounge reply with methods named Lounge<Part>(User, ToC_lounge) in their files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GameServer
{
	public partial class User
	{
		public int openedEpisode = 1;                           // highest episode opened by episodeopen
		public string curCharCode = "C_CH01_001";               // the character shown in the lobby
		public List<MassMessage> massMessages = new List<MassMessage>();    // shown by the next lounge
	}

	public partial class Server
	{
		// The notices up now (banner ids of the notice master data): shown one by one, then as a list.
		public readonly List<int> sysBanners = new List<int>();
		public readonly List<int> banners = new List<int>();

		public int EpisodeCount()
		{
			int count = 0;
			while (ServeFile(DataPrefix + "Episode" + (count + 1) + ".ep") != null)
				count++;
			return count;
		}

		// The user's furthest episode: the one opened last, or the open stage's own one when the stage
		// before it is in the same episode (stages opened all at once).
		public int MaxEpisode(User user)
		{
			return Math.Max(user.openedEpisode, (user.stageMaxOpen - 2) / StagesPerEpisode + 1);
		}

		// The user's furthest open stage, within the furthest episode.
		public int MaxStage(User user)
		{
			return Math.Min(user.stageMaxOpen, MaxEpisode(user) * StagesPerEpisode);
		}

		public const int FriendsShown = 5;                      // the pictures a pile on the map holds

		// The users of the user's SNS friend list (and the user, with self) whose furthest stage is in [first, last].
		List<StageFriendData> FriendsBetween(User user, int first, int last, bool self)
		{
			var friends = users.Values.Where(u => u == user ? self : IsFriend(user, u));
			return friends.Where(f => MaxStage(f) >= first && MaxStage(f) <= last)
				.Select(f => new StageFriendData { userId = f.userId, userType = f.snsType, snsId = f.snsId, curCharCode = f.curCharCode })
				.Take(FriendsShown).ToList();
		}

		ToC_lounge lounge(User user, ToS_lounge req)
		{
			int episodes = EpisodeCount();
			int episode = req.episode <= 0 ? MaxEpisode(user) : req.episode;
			if (episode > episodes)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "episode " + req.episode);

			var res = new ToC_lounge {
				maxEpisode = MaxEpisode(user),
				maxStage = MaxStage(user),
				maxEpOfGame = episodes,
				curCharCode = user.curCharCode,
				chargedRuby = user.chargedRuby,
				freeRuby = user.freeRuby,
				chargedCoin = user.chargedCoin,
				freeCoin = user.freeCoin,
				stages = new List<StageData>(),
				quest = new List<QuestData>(),
				sysBannerEvents = new List<int>(sysBanners),
				bannerEvents = new List<int>(banners),
				eventList = new List<EventInfoData>(),
				stageClearEvent = new List<EventStageClearData>(),
				sellInfo = new List<SellInfoCoolTime>(),
				massMessage = user.massMessages,
				packageInfo = new List<PackageInfo>(),
			};
			user.massMessages = new List<MassMessage>();
			int first = (episode - 1) * StagesPerEpisode + 1;
			for (int stage = first; stage < first + StagesPerEpisode; stage++) {
				StageRecord rec;
				user.stageRecords.TryGetValue(stage, out rec);
				res.stages.Add(new StageData {
					stage = stage,
					star = rec != null ? rec.star : 0,
					friends = FriendsBetween(user, stage, stage, false),
				});
			}

			foreach (MethodInfo part in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				ParameterInfo[] ps = part.GetParameters();
				if (part.Name.StartsWith("Lounge", StringComparison.Ordinal) && ps.Length == 2 && ps[0].ParameterType == typeof(User) && ps[1].ParameterType == typeof(ToC_lounge))
					part.Invoke(this, new object[] { user, res });
			}
			return res;
		}

		ToC_episodemap episodemap(User user, ToS_episodemap req)
		{
			var res = new ToC_episodemap { episodes = new List<EpisodeData>() };
			for (int episode = 1; episode <= EpisodeCount(); episode++) {
				int first = (episode - 1) * StagesPerEpisode + 1, last = episode * StagesPerEpisode;
				res.episodes.Add(new EpisodeData {
					episode = episode,
					star = user.stageRecords.Where(kv => kv.Key >= first && kv.Key <= last).Sum(kv => kv.Value.star),
					friends = FriendsBetween(user, first, last, true),
				});
			}
			return res;
		}

		ToC_episodeopen episodeopen(User user, ToS_episodeopen req)
		{
			int episode = MaxEpisode(user);
			int last = episode * StagesPerEpisode;
			if (episode >= EpisodeCount())
				throw new ServerError(RuleRefused, "ERROR_LAST_EPISODE");
			StageRecord rec;
			if (MaxStage(user) < last || !user.stageRecords.TryGetValue(last, out rec) || rec.star <= 0)
				throw new ServerError(RuleRefused, "ERROR_EPISODE_LOCKED");

			user.openedEpisode = episode + 1;
			user.stageMaxOpen = Math.Max(user.stageMaxOpen, last + 1);
			return new ToC_episodeopen { maxEpisode = MaxEpisode(user), maxStage = MaxStage(user) };
		}
	}
}
