using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using Microsoft.Data.Sqlite;
using MultiLanguage;
using UnityEngine;
using Xunit;

// The mailbox, gifts and reward notices as PanelUIBottom, PopupMailBoxList, GiftBoxItem and
// PopupGiftBox join them in the lobby against the server stand-in; then the server's mail rules.
public class MailTests
{
	const string Table = "PopupManager/PopupMailBoxList(Clone)/obj_Gift/obj_GiftTable";
	static UIManager UI { get { return Singleton<UIManager>.instance; } }
	static PopupManager Popups { get { return Singleton<PopupManager>.instance; } }

	// A new user past the prologue, in the lobby, with the master data of the server's GameData.db.
	static User InLobby(Action<User> before = null)
	{
		string dir = TestGame.NewPlayer();
		TestGame.LoadMasterData();
		foreach (var file in TestGame.Server.dataFiles.Where(f => f.Key.EndsWith(".ep")))
			File.WriteAllBytes(Path.Combine(dir, file.Key), file.Value);
		User user = TestGame.Server.CreateUser();
		user.prologDone = true;
		GlobalDataManager.ClearUserData();
		GlobalDataManager.UserData.userID = user.userId;
		GlobalDataManager.UserData.accessToken = user.accessToken;
		Singleton<NetworkManager>.instance.hmac = user.hmacKey;
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		UI.b_FirstEnterEpisodeScene = true;
		UI.lastClearStageIndex = -1;
		UI.list_Alarm.Clear();
		UI.list_GiftData.Clear();
		UI.list_ItemStateData.Clear();
		if (before != null)
			before(user);
		EngineHost.LoadScene("Episode");
		Assert.True(EngineHost.RunUntil(() => EpisodeManager.pushBoard != null && Popups.panelUITop != null && Popups.panelUITop.gameObject.activeSelf, 5f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(1f);
		return user;
	}

	static T Wait<T>(float seconds = 3f) where T : class
	{
		EngineHost.RunUntil(() => Popups.FindOpenPopup<T>() != null, seconds);
		return Popups.FindOpenPopup<T>();
	}

	static PopupMailBoxList OpenMailbox()
	{
		EngineHost.Invoke(() => EpisodeManager.uiBottom.Clicked_GiftBox());
		PopupMailBoxList box = Wait<PopupMailBoxList>();
		Assert.NotNull(box);
		EngineHost.Run(0.1f);
		return box;
	}

	static List<GiftBoxItem> Rows()
	{
		GameObject table = TestGame.Find(Table);
		return Enumerable.Range(0, table.transform.childCount).Select(i => table.transform.GetChild(i).gameObject)
			.Where(g => g.activeSelf && g.name.StartsWith("GiftBoxItem_")).Select(g => g.GetComponent<GiftBoxItem>()).ToList();
	}

	// The open system popup's text; okay closes it.
	static string SystemText()
	{
		PopupSystem popup = Wait<PopupSystem>();
		Assert.NotNull(popup);
		string text = popup.txt_Desc.text;
		EngineHost.Invoke(() => popup.OnClickOk());
		EngineHost.Run(0.5f);
		return text;
	}

	[Fact]
	public void TheMailboxListsTheGiftsCountsDownAndEmptiesOnClose()
	{
		User user = InLobby(u => {
			TestGame.Server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_RUBY, "", 10, "MAIL_WELCOME");
			TestGame.Server.SendMail(u, MAIL_TYPE.MT_EVENT, ATTACH_TYPE.AT_ITEM, "BS_SWAP", 2, "MAIL_EVENT_REWARD");
			TestGame.Server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_COIN, "", 300, "MAIL_WELCOME");
		});
		Assert.True(3 == UI.newGiftCount, string.Join("\n", EngineHost.Errors));
		Assert.True(EpisodeManager.uiBottom.obj_MailBoxNew.gameObject.activeSelf);
		user.mails[0].expires = DateTime.UtcNow.AddSeconds(2);    // the coin gift, listed first

		PopupMailBoxList box = OpenMailbox();

		List<GiftBoxItem> rows = Rows();
		Assert.Equal(3, rows.Count);
		Assert.Equal("300 coins", rows[0].txt_Amount.text);
		Assert.True(rows[0].obj_Coin.activeSelf);
		Assert.Equal("A welcome gift", rows[2].txt_Desc.text);
		Assert.Contains("Swap", rows[1].txt_Amount.text);
		Assert.True(rows[1].img_Item.gameObject.activeSelf);
		Assert.True(rows[2].obj_Ruby.activeSelf);
		Assert.NotEqual("", rows[2].txt_RemainTime.text);
		Assert.Equal(Enum.GetNames(typeof(ITEM_CODE)).Length - 1, UI.list_ItemStateData.Count);

		EngineHost.Run(3.5f);
		Assert.Equal(2, UI.list_GiftData.Count);
		Assert.Equal(2, Rows().Count);
		Assert.Equal((int)ATTACH_TYPE.AT_ITEM, Rows()[0].mailData.attachType);

		EngineHost.Invoke(() => box.Clicked_Close());
		EngineHost.Run(0.5f);
		Assert.Null(Popups.FindOpenPopup<PopupMailBoxList>());
		Assert.Empty(UI.list_GiftData);
		Assert.Empty(UI.list_ItemStateData);
		Assert.Empty(EngineHost.Errors);
	}

	static GiftBoxItem Row(ATTACH_TYPE type)
	{
		return Rows().First(r => r.mailData.attachType == (int)type);
	}

	static void Accept(ATTACH_TYPE type)
	{
		GiftBoxItem row = Row(type);
		EngineHost.Invoke(() => row.Clicked_Accept());
		EngineHost.Run(0.3f);
	}

	[Fact]
	public void AcceptingAGiftPutsItInTheUserStateAndDropsTheRow()
	{
		Server server = TestGame.Server;
		User user = InLobby(u => {
			server.SendMail(u, MAIL_TYPE.MT_EVENT, ATTACH_TYPE.AT_EP_PASS, "", 1, "MAIL_EVENT_REWARD");
			server.SendMail(u, MAIL_TYPE.MT_EVENT, ATTACH_TYPE.AT_CHARACTER, "C_CH04_001", 1, "MAIL_EVENT_REWARD");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_TICKET_RG, "", 2, "MAIL_WELCOME");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_HEART, "", 3, "MAIL_WELCOME");
			server.SendMail(u, MAIL_TYPE.MT_EVENT, ATTACH_TYPE.AT_ITEM, "BS_SWAP", 2, "MAIL_EVENT_REWARD");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_RUBY, "", 10, "MAIL_WELCOME");
		});
		OpenMailbox();

		Accept(ATTACH_TYPE.AT_RUBY);
		Assert.Equal(10, user.freeRuby);
		Assert.Contains("x10", SystemText());
		Assert.Equal(5, Rows().Count);
		Assert.Equal("10", Popups.panelUITop.txt_Ruby.text);

		Accept(ATTACH_TYPE.AT_HEART);                               // hearts full: nothing sent
		Assert.Equal("Your hearts are full.", SystemText());
		Assert.Equal(5, Rows().Count);
		Assert.Equal(3, user.mails.Single(m => m.data.attachType == (int)ATTACH_TYPE.AT_HEART).data.attachCount);

		Accept(ATTACH_TYPE.AT_ITEM);
		Assert.Equal(2, user.itemStock["BS_SWAP"]);
		Assert.Equal(2, UI.list_ItemStateData.Single(i => i.itemCode == "BS_SWAP").itemAmount);
		Assert.Contains("Swap x2", SystemText());

		Accept(ATTACH_TYPE.AT_TICKET_RG);
		Assert.Equal(2, user.gachaTicket);
		SystemText();
		Assert.Equal(3, Rows().Count);
		Assert.Equal(3, UI.newGiftCount);

		Accept(ATTACH_TYPE.AT_CHARACTER);
		Assert.NotNull(Wait<PopupGacha>());
		Assert.True(user.characters.ContainsKey("C_CH04_001"));
		Assert.Equal(2, Rows().Count);

		Accept(ATTACH_TYPE.AT_EP_PASS);                             // an episode pass clears the list and closes
		Assert.Equal(2, user.openedEpisode);
		Assert.Empty(UI.list_GiftData);
		EngineHost.Run(0.5f);
		Assert.Null(Popups.FindOpenPopup<PopupMailBoxList>());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void GiftsTheUserCannotHoldStayInTheMail()
	{
		Server server = TestGame.Server;
		User user = InLobby(u => {
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_ITEM, "IT_UNKNOWN", 1, "MAIL_WELCOME");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_ITEM, "BS_SWAP", 5, "MAIL_WELCOME");
			u.itemStock["BS_SWAP"] = 96;
			u.heart = 3;
		});
		OpenMailbox();

		Accept(ATTACH_TYPE.AT_ITEM);                                // the unknown item: the client refuses
		Assert.Equal("You cannot hold any more of this.", SystemText());
		Assert.Equal(2, Rows().Count);

		// The server keeps what does not fit: 3 of 5 items, 2 of 4 hearts.
		server.SendMail(user, MAIL_TYPE.MT_GIFT_HEART, ATTACH_TYPE.AT_HEART, "", 4, "MAIL_WELCOME");
		var res = (ToC_gettingmailitem)Call(user, new ToS_gettingmailitem { mailId = user.mails.Single(m => m.data.attachCode == "BS_SWAP").data.mailId, delFlag = 1 });
		Assert.Equal(2, res.rmnCount);
		Assert.Equal(99, user.itemStock["BS_SWAP"]);
		res = (ToC_gettingmailitem)Call(user, new ToS_gettingmailitem { mailId = user.mails[0].data.mailId, delFlag = 1 });
		Assert.Equal(2, res.rmnCount);
		Assert.Equal("POP_ACCEPT_STR_13", res.noMoreHeartMsg);
		Assert.Equal(5, user.heart);
		Assert.Equal(3, user.mails.Count);
	}

	[Fact]
	public void AcceptAllTakesTheGiftsAndListsWhatIsLeft()
	{
		Server server = TestGame.Server;
		User user = InLobby(u => {
			server.SendMail(u, MAIL_TYPE.MT_EVENT, ATTACH_TYPE.AT_CHARACTER, "C_CH02_001", 1, "MAIL_EVENT_REWARD");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_COIN, "", 100, "MAIL_WELCOME");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_ITEM, "BS_SWAP", 2, "MAIL_WELCOME");
			server.SendMail(u, MAIL_TYPE.MT_SYSTEM, ATTACH_TYPE.AT_RUBY, "", 5, "MAIL_WELCOME");
		});
		PopupMailBoxList box = OpenMailbox();

		EngineHost.Invoke(() => box.Clicked_AllAccept());
		Assert.Equal("All gifts received.", SystemText());
		Assert.Equal(5, user.freeRuby);
		Assert.Equal(1100, user.freeCoin);
		Assert.Equal(2, user.itemStock["BS_SWAP"]);
		Assert.Equal((int)ATTACH_TYPE.AT_CHARACTER, Rows().Single().mailData.attachType);
		Assert.Equal(1, UI.newGiftCount);
		Assert.True(box.btn_AllAccept.activeSelf);

		EngineHost.Invoke(() => box.Clicked_AllAccept());           // a character only: nothing sent
		Assert.Equal("There is nothing to receive.", SystemText());
		Assert.Single(user.mails);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheRewardNoticeOkaysOrOpensTheMailbox()
	{
		Server server = TestGame.Server;
		User user = InLobby(u => server.SendMail(u, MAIL_TYPE.MT_EVENT, ATTACH_TYPE.AT_RUBY, "", 10, "MAIL_EVENT_REWARD"));
		int okays = 0, giftBoxes = 0;
		PopupGiftBox notice = null;
		EngineHost.Invoke(() => {
			notice = Popups.Open<PopupGiftBox>();
			notice.initGiftBoxPopup("RUBY", 10, () => okays++, () => giftBoxes++);
		});
		Assert.Equal("Ruby x10", notice.rewardName.text);
		EngineHost.Invoke(() => notice.onOkayBtn());
		EngineHost.Run(0.5f);
		Assert.Equal(1, okays);
		Assert.Null(Popups.FindOpenPopup<PopupGiftBox>());

		EngineHost.Invoke(() => {
			notice = Popups.Open<PopupGiftBox>();
			notice.initGiftBoxPopup("RUBY", 10, () => okays++, () => giftBoxes++);
		});
		EngineHost.Invoke(() => notice.onGiftBoxBtn());
		PopupMailBoxList box = Wait<PopupMailBoxList>();
		Assert.Equal(1, giftBoxes);
		Assert.Null(Popups.FindOpenPopup<PopupGiftBox>());
		EngineHost.Run(0.1f);
		Assert.Equal("10 rubies", Rows().Single().txt_Amount.text);
		Assert.NotEmpty(UI.list_ItemStateData);

		EngineHost.Invoke(() => box.Clicked_Close());
		EngineHost.Run(0.5f);
		Assert.Empty(UI.list_GiftData);
		Assert.Empty(UI.list_ItemStateData);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheLobbyShowsTheNoticesOneByOneThenTheirList()
	{
		Server server = TestGame.Server;
		server.sysBanners.Add(3);
		server.banners.AddRange(new[] { 1, 2 });
		try {
			InLobby(u => UI.b_FirstNoticePopup = true);
			PopupNotice notice = Wait<PopupNotice>();
			Assert.Equal("A new episode is open", notice.txt_Notice.text);
			Assert.Equal("banner_3", notice.img_Banner.spriteName);
			EngineHost.Invoke(() => notice.Clicked_Close());
			EngineHost.Run(0.5f);

			notice = Wait<PopupNotice>();                            // then the list, from the first
			Assert.Equal("Maintenance every Thursday from 4:00 for two hours", notice.txt_Notice.text);
			Assert.Equal("1/2", notice.txt_Page.text);
			Assert.False(notice.btn_Prev.activeSelf);
			EngineHost.Invoke(() => notice.Clicked_Next());
			Assert.Equal("Weekend event: stage clear rewards doubled", notice.txt_Notice.text);
			Assert.Equal("2/2", notice.txt_Page.text);
			Assert.False(notice.btn_Next.activeSelf);
			EngineHost.Invoke(() => notice.Clicked_TodayClose());
			EngineHost.Run(0.5f);
			Assert.Null(Popups.FindOpenPopup<PopupNotice>());
			Assert.Equal(DateTime.Now.ToShortDateString(), PlayerPrefs.GetString("TodayNotice"));

			EngineHost.Invoke(() => Popups.Open<PopupSetting>().Init());     // the settings' notice button: the list
			EngineHost.Invoke(() => Popups.FindOpenPopup<PopupSetting>().Clicked_Notice());
			notice = Wait<PopupNotice>();
			Assert.Equal("1/2", notice.txt_Page.text);
			Assert.Empty(EngineHost.Errors);
		}
		finally {
			server.sysBanners.Clear();
			server.banners.Clear();
		}
	}

	[Fact]
	public void TheQuestListShowsTheEpisodeQuestsAndCollectsAnAchievedOne()
	{
		User user = InLobby(u => {
			for (int stage = 1; stage <= 10; stage++)
				u.StageRecord(stage).star = 2;
			u.stageMaxOpen = 11;
		});
		Assert.True(EpisodeManager.uiLeft.obj_QuestNew.gameObject.activeSelf);

		EngineHost.Invoke(() => EpisodeManager.uiLeft.onQuestBtnClick());
		PopupQuestList list = Wait<PopupQuestList>();
		EngineHost.Run(0.1f);
		QuestItem[] rows = Enumerable.Range(0, 3).Select(i => TestGame.Find<QuestItem>("PopupManager/PopupQuestList(Clone)/tb_Quest/QuestItem_" + i)).ToArray();
		Assert.Equal("Episode 1", list.txt_Title.text);
		Assert.Equal("Clear stage 5", rows[0].txt_Desc.text);
		Assert.Equal("1/1", rows[0].inCompleteProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>().text);
		Assert.True(rows[0].receiveAvailable.activeSelf);
		Assert.Equal("500", rows[0].receiveAvailable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>().text);
		Assert.True(rows[0].receiveAvailable.transform.Find("IMG_RewardCoin").gameObject.activeSelf);
		Assert.True(rows[2].receiveDisable.activeSelf);                 // stage 17: not yet
		Assert.Equal("0/1", rows[2].inCompleteProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>().text);

		EngineHost.Invoke(() => { UIButton.current = rows[0].receiveBtn; list.Clicked_Receive(); });
		Assert.Equal("You received Coin x500.", SystemText());
		Assert.Equal(1500, user.freeCoin);
		Assert.True(rows[0].completeMark.activeSelf);
		Assert.Equal("1,500", Popups.panelUITop.txt_Coin.text);
		Assert.True(EpisodeManager.uiLeft.obj_QuestNew.gameObject.activeSelf);    // quest 2 still to collect

		EngineHost.Invoke(() => { UIButton.current = rows[1].receiveBtn; list.Clicked_Receive(); });
		SystemText();
		Assert.Equal(1, user.coinGachaTicket);
		Assert.Throws<System.Reflection.TargetInvocationException>(() => Call(user, new ToS_questreward { questId = 2 }));   // collected once
		Assert.Throws<System.Reflection.TargetInvocationException>(() => Call(user, new ToS_questreward { questId = 3 }));   // not achieved
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheStageClearEventListsItsStagesAndMailsTheRewards()
	{
		Server server = TestGame.Server;
		server.stageEvent.Add(new EventStageClearData { stage = 3, rewardType = "COIN", rewardCode = "", rewardCount = 500 });
		server.stageEvent.Add(new EventStageClearData { stage = 5, rewardType = "ITEM", rewardCode = "BS_SWAP", rewardCount = 2 });
		server.stageEvent.Add(new EventStageClearData { stage = 20, rewardType = "CHAR", rewardCode = "C_CH04_001", rewardCount = 1 });
		try {
			User user = InLobby(u => {
				for (int stage = 1; stage <= 3; stage++)
					u.StageRecord(stage).star = 3;
				u.stageMaxOpen = 4;
			});
			Assert.Equal(500, user.mails.Single().data.attachCount);        // stage 3's reward, in the mailbox
			Assert.Equal(1, UI.newGiftCount);
			PanelUIRight right = EpisodeManager.uiRight;
			Assert.True(right.stageClearBtn.activeSelf);
			Assert.Equal("1/3", right.stageClearTimeTxt.text);

			EngineHost.Invoke(() => right.onStageClearEventBtn());
			PopupEventStageClearList list = Wait<PopupEventStageClearList>();
			EngineHost.Run(0.1f);
			StageClearEventItem[] rows = Enumerable.Range(0, 3).Select(i => TestGame.Find<StageClearEventItem>("PopupManager/PopupEventStageClearList(Clone)/obj_TableView/StageClearEventItem_" + i)).ToArray();
			Assert.StartsWith("06d", list.txt_Timer.text);
			Assert.True(rows[0].obj_Clear.activeSelf);
			Assert.Equal("x 500", rows[0].txt_RewardCnt.text);
			Assert.True(rows[1].obj_Go.activeSelf);                         // the next event stage
			Assert.Equal("5", rows[1].txt_stageOnNum.text);
			Assert.True(rows[2].obj_Disable.activeSelf);
			Assert.True(rows[2].img_RewardChar.gameObject.activeSelf);

			EngineHost.Invoke(() => rows[1].Clicked_Go());                  // stage 5 is not open: go to the furthest one
			PopupSystem confirm = Wait<PopupSystem>();
			EngineHost.Invoke(() => confirm.OnClickOk());
			Assert.NotNull(Wait<PopupGameStart>());
			Assert.Equal(3, GlobalDataManager.UserData.userCurStage);
			Assert.Null(Popups.FindOpenPopup<PopupEventStageClearList>());

			int okays = 0;                                                  // the reward of a cleared event stage
			PopupEventStageClear reward = null;
			EngineHost.Invoke(() => {
				reward = Popups.Open<PopupEventStageClear>();
				reward.SetReward(UI.list_EventStageClearData[1], () => okays++);
			});
			Assert.True(reward.obj_RewardItem.activeSelf);
			Assert.False(reward.obj_RewardCharacter.activeSelf);
			Assert.Equal("Swap", reward.txt_ItemName.text);
			Assert.Equal("X 2", reward.txt_ItemCount.text);
			EngineHost.Invoke(() => reward.Clicked_Okay());
			EngineHost.Run(0.5f);
			Assert.Equal(1, okays);
			Assert.Null(Popups.FindOpenPopup<PopupEventStageClear>());
			Assert.Empty(EngineHost.Errors);
		}
		finally {
			server.stageEvent.Clear();
		}
	}

	[Fact]
	public void TheLoginRouletteSpinsToTheServersResultAndCollectsTheCompletion()
	{
		Server server = TestGame.Server;
		server.roulette.Add(new Roulette { resultCode = "COIN", resultCount = 100 });
		server.roulette.Add(new Roulette { resultCode = "COIN", resultCount = 200 });
		server.roulette.Add(new Roulette { resultCode = "COIN", resultCount = 300 });
		server.RouletteMax = 2;
		try {
			User user = InLobby(u => u.rouletteSpins = 1);
			PanelUIRight right = EpisodeManager.uiRight;
			Assert.True(right.rouletteBtn.activeSelf);

			EngineHost.Invoke(() => right.onRouletteBtn());
			PopupSpinEvent spin = Wait<PopupSpinEvent>();
			Assert.Equal("Coin x200", spin.obj_Wheel.Find("Slot1").GetComponent<UILabel>().text);
			Assert.Equal("1/2", spin.txt_Progress.text);
			Assert.Equal("Ruby x10", spin.txt_CompleteReward.text);
			Assert.True(spin.btn_Spin.activeSelf);
			Assert.False(spin.btn_Reward.activeSelf);

			EngineHost.Invoke(() => spin.Clicked_Spin());
			EngineHost.Run(2.5f);
			int won = user.freeCoin - 1000;
			int result = won / 100 - 1;
			Assert.Equal(new Vector3(0f, 0f, 360f * result / 3f).z, spin.obj_Wheel.localEulerAngles.z, 2);
			Assert.Equal(string.Format("Coin x{0}", won), SystemText());
			Assert.Equal("2/2", spin.txt_Progress.text);
			Assert.False(spin.btn_Spin.activeSelf);                       // the cool-down runs
			Assert.NotEmpty(spin.txt_CoolTime.text);
			Assert.Throws<System.Reflection.TargetInvocationException>(() => Call(user, new ToS_logineventproc()));

			Assert.True(spin.btn_Reward.activeSelf);
			EngineHost.Invoke(() => spin.Clicked_Reward());
			Assert.Equal("Ruby x10", SystemText());
			Assert.Equal(10, user.freeRuby);
			Assert.False(spin.btn_Reward.activeSelf);
			Assert.Empty(EngineHost.Errors);
		}
		finally {
			server.roulette.Clear();
			server.RouletteMax = 7;
		}
	}

	static object Call(User user, ToS_UBase req)
	{
		System.Reflection.MethodInfo m = typeof(Server).GetMethod(req.GetType().Name.Substring(4), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		return m.Invoke(TestGame.Server, new object[] { user, req });
	}
}
