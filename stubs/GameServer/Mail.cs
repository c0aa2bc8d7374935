// Stand-in for the game's server: the mailbox (gifts kept MailDays, taken one by one or all at once).
// Taking a gift puts it in the user's state up to the caps (hearts the shop's HeartMax, items and tickets
// StockMax); what does not fit stays in the mail. A character gift gives that character (Characters.cs), an episode
// pass opens the next episode. Setting: env GAME_SERVER_MAIL gives every new user these gifts,
// comma separated ATTACH_TYPE name:code:count[:MAIL_TYPE name, default MT_SYSTEM] (e.g.
// AT_RUBY::10,AT_ITEM:BS_SWAP:2,AT_EP_PASS::1:MT_EVENT). Env GAME_SERVER_MASS_MESSAGES gives each
// user these messages once, on their next lounge, with their rewards: comma separated
// msgType:message[:rewardType:rewardCode:count] (msgType STR_KEY: the message is a string key; else
// its text; rewardType COIN, RUBY, HEART, ITEM...). Env
// GAME_SERVER_NOTICES / GAME_SERVER_BANNERS (comma separated banner ids) put up notices shown one
// by one, and the notice list (the lobby's sysBanners / banners), from the first lounge on.
// Env GAME_SERVER_STAGE_EVENT runs a stage-clear event for StageEventDays: comma separated
// stage:rewardType:rewardCode:count (rewardType COIN, RUBY, HEART, ITEM, BOOST, CHAR); a star on an
// event stage sends its reward to the mailbox (the stage end's reply names it; else the next lounge).
// Env GAME_SERVER_ROULETTE runs the login roulette: comma separated rewardCode:count entries (COIN,
// RUBY, HEART, TICKET_RG...); one spin each RouletteCoolTime seconds, and RouletteMax spins earn
// rouletteReward once.
using System;
using System.Collections.Generic;
using System.Linq;
using MultiLanguage;
using TMDefine;

namespace GameServer
{
	public class Mail
	{
		public MailBoxData data;
		public DateTime expires;
	}

	public partial class User
	{
		public List<Mail> mails;                                 // null until first looked at
		public HashSet<int> questsCollected = new HashSet<int>();
		public DateTime rouletteNext = DateTime.MinValue;         // the next spin allowed
		public int rouletteSpins;
		public bool rouletteCollected;
		public HashSet<int> stageEventDone = new HashSet<int>();   // event stages whose reward was sent
		public HashSet<string> massMessagesGiven = new HashSet<string>();   // GAME_SERVER_MASS_MESSAGES entries handed over
	}

	public partial class Server
	{
		public const int MailDays = 7;
		public const int StockMax = 99;
		public long nextMailId = 1;

		// The user's gifts still valid, oldest last.
		public List<Mail> Mails(User user)
		{
			if (user.mails == null) {
				user.mails = new List<Mail>();
				foreach (string gift in (Environment.GetEnvironmentVariable("GAME_SERVER_MAIL") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
					string[] p = gift.Split(':');
					SendMail(user, p.Length > 3 ? Enum.Parse<MAIL_TYPE>(p[3]) : MAIL_TYPE.MT_SYSTEM, Enum.Parse<ATTACH_TYPE>(p[0]), p.Length > 1 ? p[1] : "", p.Length > 2 ? int.Parse(p[2]) : 1, "MAIL_WELCOME");
				}
			}
			user.mails.RemoveAll(m => m.expires <= DateTime.UtcNow);
			return user.mails;
		}

		public MailBoxData SendMail(User user, MAIL_TYPE mailType, ATTACH_TYPE type, string code, int count, string messageKey, string message = "", User from = null)
		{
			var data = new MailBoxData {
				mailId = nextMailId++, mailType = (int)mailType, messageKey = messageKey, message = message,
				userName = from != null ? from.userName : "", snsId = from != null && from.snsId != null ? from.snsId : "",
				attachType = (int)type, attachCode = code ?? "", attachCount = count,
			};
			Mails(user).Insert(0, new Mail { data = data, expires = DateTime.UtcNow.AddDays(MailDays) });
			return data;
		}

		List<MailBoxData> MailList(User user)
		{
			foreach (Mail m in Mails(user))
				m.data.rmnTime = (int)(m.expires - DateTime.UtcNow).TotalSeconds;
			return Mails(user).Select(m => m.data).ToList();
		}

		List<ItemStateData> ItemStock(User user)
		{
			return Enum.GetNames(typeof(ITEM_CODE)).Where(c => c != "LOCK")
				.Select(c => new ItemStateData { itemCode = c, itemAmount = user.itemStock.TryGetValue(c, out int n) ? n : 0 }).ToList();
		}

		bool settingsRead;
		public const int StageEventDays = 7;
		public readonly List<EventStageClearData> stageEvent = new List<EventStageClearData>();
		public DateTime stageEventEnd = DateTime.UtcNow.AddDays(StageEventDays);

		void LoungeMail(User user, ToC_lounge res)
		{
			if (!settingsRead) {
				settingsRead = true;
				foreach (string row in (Environment.GetEnvironmentVariable("GAME_SERVER_STAGE_EVENT") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
					string[] p = row.Split(':');
					stageEvent.Add(new EventStageClearData { stage = int.Parse(p[0]), rewardType = p[1], rewardCode = p[2], rewardCount = int.Parse(p[3]) });
				}
				foreach (string row in (Environment.GetEnvironmentVariable("GAME_SERVER_ROULETTE") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
					string[] p = row.Split(':');
					roulette.Add(new Roulette { resultCode = p[0], resultCount = int.Parse(p[1]), icon = p[0] });
				}
				sysBanners.AddRange((Environment.GetEnvironmentVariable("GAME_SERVER_NOTICES") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
				banners.AddRange((Environment.GetEnvironmentVariable("GAME_SERVER_BANNERS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
				res.sysBannerEvents = new List<int>(sysBanners);
				res.bannerEvents = new List<int>(banners);
			}
			StageEvent(user, res);
			if (roulette.Count > 0 && rouletteEnd > DateTime.UtcNow)
				res.loginEvent = new LoginEvent { rmnTime = RouletteLeft(), cooltime = RouletteCool(user), completeFlag = user.rouletteCollected ? 1 : 0 };
			res.mailCount = Mails(user).Count;
		}

		// The mass messages of the setting that the user has not had yet, their rewards given.
		void LoungeMassMessages(User user, ToC_lounge res)
		{
			foreach (string row in (Environment.GetEnvironmentVariable("GAME_SERVER_MASS_MESSAGES") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				if (!user.massMessagesGiven.Add(row))
					continue;
				string[] p = row.Split(':');
				var message = new MassMessage { msgType = p[0], msgKey = p[1], msgInput = p[1] };
				if (p.Length > 4) {
					message.rewardType = p[2];
					message.rewardCode = p[3];
					message.rewardCount = int.Parse(p[4]);
					Give(user, p[2], p[3], message.rewardCount);
				}
				res.massMessage.Add(message);
			}
		}

		// The stage-clear event: its stages, each one's reward sent to the mailbox once it has a star.
		void StageEvent(User user, ToC_lounge res)
		{
			if (stageEvent.Count == 0 || stageEventEnd <= DateTime.UtcNow)
				return;
			res.eventList.Add(new EventInfoData { eventId = 1, eventType = "EV_STAGE_CLEAR", rmnTime = (long)(stageEventEnd - DateTime.UtcNow).TotalSeconds, updTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
			foreach (EventStageClearData ev in stageEvent) {
				StageEventReward(user, ev.stage);
				res.stageClearEvent.Add(new EventStageClearData { stage = ev.stage, clearFlag = user.stageEventDone.Contains(ev.stage) ? TM_CLEAR_FLAG.CLEARED : 0,
					rewardType = ev.rewardType, rewardCode = ev.rewardCode, rewardCount = ev.rewardCount });
			}
		}

		// An event stage with a star, its reward not sent yet: sends it to the mailbox and returns it
		// (the stage end's reply shows it); else null.
		public EventStageClearData StageEventReward(User user, int stage)
		{
			EventStageClearData ev = stageEventEnd > DateTime.UtcNow ? stageEvent.Find(e => e.stage == stage) : null;
			if (ev == null || user.stageEventDone.Contains(stage) || !user.stageRecords.TryGetValue(stage, out StageRecord rec) || rec.star == 0)
				return null;
			user.stageEventDone.Add(stage);
			ATTACH_TYPE type = ev.rewardType == "CHAR" ? ATTACH_TYPE.AT_CHARACTER : ev.rewardType == "ITEM" || ev.rewardType == "BOOST" ? ATTACH_TYPE.AT_ITEM
				: Enum.Parse<ATTACH_TYPE>("AT_" + ev.rewardType);
			SendMail(user, MAIL_TYPE.MT_EVENT, type, ev.rewardCode, ev.rewardCount, "MAIL_EVENT_REWARD");
			return new EventStageClearData { stage = stage, clearFlag = TM_CLEAR_FLAG.CLEARED, rewardType = ev.rewardType, rewardCode = ev.rewardCode, rewardCount = ev.rewardCount };
		}

		ToC_mailbox mailbox(User user, ToS_mailbox req)
		{
			return new ToC_mailbox { gift = MailList(user), items = ItemStock(user) };
		}

		// Puts as much of the gift as fits in the user's state; returns what is left in the mail.
		int Take(User user, MailBoxData m, ToC_gettingmailitem res)
		{
			int fit;
			switch ((ATTACH_TYPE)m.attachType) {
			case ATTACH_TYPE.AT_RUBY: user.freeRuby += m.attachCount; return 0;
			case ATTACH_TYPE.AT_COIN: user.freeCoin += m.attachCount; return 0;
			case ATTACH_TYPE.AT_HEART:
				fit = Math.Min(m.attachCount, Math.Max(0, HeartMax - user.heart));
				user.heart += fit;
				if (fit < m.attachCount && res != null)
					res.noMoreHeartMsg = "POP_ACCEPT_STR_13";
				return m.attachCount - fit;
			case ATTACH_TYPE.AT_TICKET_RG:
				fit = Math.Min(m.attachCount, StockMax - user.gachaTicket);
				user.gachaTicket += fit;
				return m.attachCount - fit;
			case ATTACH_TYPE.AT_TICKET_CG:
				fit = Math.Min(m.attachCount, StockMax - user.coinGachaTicket);
				user.coinGachaTicket += fit;
				return m.attachCount - fit;
			case ATTACH_TYPE.AT_ITEM:
				if (!Enum.TryParse<ITEM_CODE>(m.attachCode, out _))
					throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "POP_ACCEPT_STR_11", m.attachCode);
				user.itemStock.TryGetValue(m.attachCode, out int have);
				fit = Math.Min(m.attachCount, StockMax - have);
				user.itemStock[m.attachCode] = have + fit;
				return m.attachCount - fit;
			case ATTACH_TYPE.AT_HEART_FREE:
				DateTime from = user.infHeartEnd > DateTime.UtcNow ? user.infHeartEnd : DateTime.UtcNow;
				user.infHeartEnd = from.AddSeconds(GiftBoxItem.Get_HeartInfTime(m.attachCode) * m.attachCount);
				return 0;
			case ATTACH_TYPE.AT_CHARACTER:
				CharacterData buddy = GiveCharacter(user, m.attachCode);
				if (res != null)
					res.myBuddy = buddy;
				return 0;
			case ATTACH_TYPE.AT_EP_PASS:
				if (MaxEpisode(user) < EpisodeCount()) {
					user.openedEpisode = MaxEpisode(user) + 1;
					user.stageMaxOpen = Math.Max(user.stageMaxOpen, (user.openedEpisode - 1) * StagesPerEpisode + 1);
				}
				return 0;
			}
			return 0;
		}

		ToC_gettingmailitem gettingmailitem(User user, ToS_gettingmailitem req)
		{
			Mail mail = Mails(user).FirstOrDefault(m => m.data.mailId == req.mailId);
			if (mail == null)
				throw new ServerError(RuleRefused, "ERROR_NO_MAIL", req.mailId.ToString());
			if (AnswerHeartRequest(user, mail.data)) {
				user.mails.Remove(mail);
				return new ToC_gettingmailitem();
			}
			var res = new ToC_gettingmailitem();
			res.rmnCount = Take(user, mail.data, res);
			mail.data.attachCount = res.rmnCount;
			if (res.rmnCount <= 0 && req.delFlag == 1)
				user.mails.Remove(mail);
			return res;
		}

		// The gifts accept-all takes (PopupMailBoxList.CheckAllAccept's kinds).
		static readonly ATTACH_TYPE[] TakenByAll = { ATTACH_TYPE.AT_COIN, ATTACH_TYPE.AT_EQUIP, ATTACH_TYPE.AT_ITEM, ATTACH_TYPE.AT_HEART, ATTACH_TYPE.AT_RUBY, ATTACH_TYPE.AT_EP_PASS };

		ToC_gettingmailall gettingmailall(User user, ToS_gettingmailall req)
		{
			var res = new ToC_gettingmailall { mailbox = new List<GiftRemainCount>() };
			foreach (Mail mail in Mails(user).Where(m => m.data.mailType != (int)MAIL_TYPE.MT_REQ_HEART && TakenByAll.Contains((ATTACH_TYPE)m.data.attachType)).ToList()) {
				int rmn;
				try { rmn = Take(user, mail.data, null); }
				catch (ServerError) { continue; }
				res.mailbox.Add(new GiftRemainCount { mailId = mail.data.mailId, rmnCount = rmn });
				mail.data.attachCount = rmn;
				if (rmn <= 0)
					user.mails.Remove(mail);
			}
			res.gift = MailList(user);
			return res;
		}

		// Episode quests: the questdata rows (CLEARSTAGE_NUM: a star on stage value2) of the episode
		// value2 is in; the n-th quest of an episode gives QuestRewards[n].
		public const int QuestAchieved = 1;                     // between CANT_CLEAR and FINISH_DELIVERY
		static readonly (string type, string code, int count)[] QuestRewards = {
			("COIN", "", 500), ("TICKET_CG", "", 1), ("HEART_FREE", "HEART_1H", 1),
		};

		List<QuestData> Quests(User user, int episode)
		{
			var quests = new List<QuestData>();
			foreach (object[] row in Master("SELECT questid, value2 FROM questdata WHERE (value2 - 1) / $0 + 1 = $1 ORDER BY value2", StagesPerEpisode, episode)) {
				int id = Convert.ToInt32(row[0]), stage = Convert.ToInt32(row[1]);
				var reward = QuestRewards[Math.Min(quests.Count, QuestRewards.Length - 1)];
				bool achieved = user.stageRecords.TryGetValue(stage, out StageRecord rec) && rec.star > 0;
				quests.Add(new QuestData {
					questId = id, questType = QUEST_TYPE.CLEARSTAGE_NUM.ToString(), curValue = achieved ? 1 : 0, maxValue = 1,
					completeFlag = user.questsCollected.Contains(id) ? (int)COMPLETE_TYPE.FINISH_DELIVERY : achieved ? QuestAchieved : (int)COMPLETE_TYPE.CANT_CLEAR,
					rewardType = reward.type, rewardCode = reward.code, rewardCount = reward.count,
				});
			}
			return quests;
		}

		List<QuestData> QuestsToCollect(User user)
		{
			return Enumerable.Range(1, EpisodeCount()).SelectMany(e => Quests(user, e)).Where(q => q.completeFlag == QuestAchieved).ToList();
		}

		void LoungeQuest(User user, ToC_lounge res)
		{
			res.quest = QuestsToCollect(user);
			res.epQuestRwdCount = res.quest.Count;
		}

		ToC_episodequest episodequest(User user, ToS_episodequest req)
		{
			if (req.episode < 1 || req.episode > EpisodeCount())
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "episode " + req.episode);
			return new ToC_episodequest { episode = req.episode, quest = Quests(user, req.episode) };
		}

		ToC_questreward questreward(User user, ToS_questreward req)
		{
			var row = Master("SELECT value2 FROM questdata WHERE questid = $0", req.questId);
			if (row.Count == 0)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "quest " + req.questId);
			int episode = (Convert.ToInt32(row[0][0]) - 1) / StagesPerEpisode + 1;
			QuestData quest = Quests(user, episode).Single(q => q.questId == req.questId);
			if (quest.completeFlag != QuestAchieved)
				throw new ServerError(RuleRefused, "ERROR_QUEST_NOT_ACHIEVED", "quest " + req.questId);

			if (quest.rewardType == "COIN")
				user.freeCoin += quest.rewardCount;
			else if (quest.rewardType == "TICKET_CG")
				user.coinGachaTicket += quest.rewardCount;
			else if (quest.rewardType == "HEART_FREE") {
				DateTime from = user.infHeartEnd > DateTime.UtcNow ? user.infHeartEnd : DateTime.UtcNow;
				user.infHeartEnd = from.AddSeconds(GiftBoxItem.Get_HeartInfTime(quest.rewardCode) * quest.rewardCount);
			}
			user.questsCollected.Add(quest.questId);
			return new ToC_questreward { reward = quest, episode = episode, quest = Quests(user, episode), epQuestRwdCount = QuestsToCollect(user).Count };
		}

		// The login roulette.
		public int RouletteMax = 7;
		public int RouletteCoolTime = 24 * 3600;
		public readonly List<Roulette> roulette = new List<Roulette>();
		public Roulette rouletteReward = new Roulette { resultCode = "RUBY", resultCount = 10 };
		public DateTime rouletteEnd = DateTime.UtcNow.AddDays(StageEventDays);

		long RouletteLeft() { return Math.Max(0, (long)(rouletteEnd - DateTime.UtcNow).TotalSeconds); }
		long RouletteCool(User user) { return Math.Max(0, (long)Math.Ceiling((user.rouletteNext - DateTime.UtcNow).TotalSeconds)); }

		EventProc RouletteProc(User user)
		{
			return new EventProc { procCount = Math.Min(user.rouletteSpins, RouletteMax), max = RouletteMax, rewardType = rouletteReward.resultCode,
				rewardCount = rouletteReward.resultCount, completeFlag = user.rouletteCollected ? 1 : 0 };
		}

		void RouletteOn()
		{
			if (roulette.Count == 0 || rouletteEnd <= DateTime.UtcNow)
				throw new ServerError(RuleRefused, "ERROR_NO_EVENT");
		}

		// Gives a reward (type COIN, RUBY, HEART, ITEM, TICKET_RG...); what does not fit (hearts, items,
		// tickets over their caps) goes to the mailbox.
		void Give(User user, string rewardType, string code, int count)
		{
			ATTACH_TYPE type = Enum.Parse<ATTACH_TYPE>("AT_" + rewardType);
			int rmn = Take(user, new MailBoxData { attachType = (int)type, attachCode = code ?? "", attachCount = count }, null);
			if (rmn > 0)
				SendMail(user, MAIL_TYPE.MT_EVENT, type, code, rmn, "MAIL_EVENT_REWARD");
		}

		ToC_logineventscene logineventscene(User user, ToS_logineventscene req)
		{
			RouletteOn();
			return new ToC_logineventscene { cooltime = RouletteCool(user), rmnTime = RouletteLeft(), roulette = roulette, eventProc = RouletteProc(user) };
		}

		ToC_logineventproc logineventproc(User user, ToS_logineventproc req)
		{
			RouletteOn();
			if (RouletteCool(user) > 0)
				throw new ServerError(RuleRefused, "ERROR_ROULETTE_COOLTIME");
			int result = Random.Shared.Next(roulette.Count);
			Give(user, roulette[result].resultCode, "", roulette[result].resultCount);
			user.rouletteSpins++;
			user.rouletteNext = DateTime.UtcNow.AddSeconds(RouletteCoolTime);
			return new ToC_logineventproc { cooltime = RouletteCool(user), rmnTime = RouletteLeft(), resultOfRoulette = result, eventProc = RouletteProc(user) };
		}

		ToC_logineventreward logineventreward(User user, ToS_logineventreward req)
		{
			RouletteOn();
			if (user.rouletteCollected || user.rouletteSpins < RouletteMax)
				throw new ServerError(RuleRefused, "ERROR_ROULETTE_NOT_COMPLETE");
			Give(user, rouletteReward.resultCode, "", rouletteReward.resultCount);
			user.rouletteCollected = true;
			return new ToC_logineventreward { cooltime = RouletteCool(user), rmnTime = RouletteLeft(), eventProc = RouletteProc(user) };
		}
	}
}
