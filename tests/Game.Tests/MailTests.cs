/*
 * Drives the game client through clicks in the lobby and in play, then checks both the labels on
 * screen and the server's User record. Each test signs a user in and seeds mail, user fields or
 * server event lists before the lobby scene loads. It acts through Invoke and advances time with
 * Run or RunUntil, and most tests finish by asserting that Errors stayed empty. The server's
 * stageEvent, banners, roulette and mysteryBox settings outlive a test, so each test that changes
 * them restores them in a finally block. Call reaches server handlers directly by reflection, and
 * Refused expects such a call to throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using MultiLanguage;
using UnityEngine;
using Xunit;
using static MultiLanguage.ATTACH_TYPE;
using static UnityEngine.EngineHost;

// The mailbox, gifts, notices, quests and events (stage clear, roulette, mystery box) as the lobby
// and the stage clear join them against the server stand-in; then the server's rules they rest on.
public class MailTests
{
	/// <summary>
	/// Scene path of the table under the mailbox popup that holds the gift rows; Rows reads its
	/// children.
	/// </summary>
	const string Table = "PopupManager/PopupMailBoxList(Clone)/obj_Gift/obj_GiftTable";
	/// <summary>
	/// Expression-bodied properties, so every use reads the singleton's current instance rather
	/// than one cached when the class loaded.
	/// </summary>
	static UIManager UI => Singleton<UIManager>.instance;
	static PopupManager Popups => Singleton<PopupManager>.instance;

	// A new user past the prologue, in the lobby, with the master data of the server's GameData.db.
	static User InLobby(Action<User> before = null)
	{
		User user = TestGame.SignIn();
		// Empty the client's cached gift and item-state lists before the lobby loads, so counts
		// asserted later start from zero.
		UI.list_GiftData.Clear();
		UI.list_ItemStateData.Clear();
		// The callback runs after sign-in but before the lobby scene loads, so mail and user
		// fields it sets are already in place when the lobby starts; the first test sees its three
		// gifts counted right after this returns.
		if (before != null)
			before(user);
		LoadScene("Episode");
		// Waits up to five seconds for the board and the visible top panel; on timeout the failure
		// message lists every collected error, one per line.
		Assert.True(RunUntil(() => EpisodeManager.pushBoard != null && Popups.panelUITop != null && Popups.panelUITop.gameObject.activeSelf, 5f), string.Join("\n", Errors));
		// One more second lets the lobby's opening requests and popups settle before the test
		// acts.
		Run(1f);
		return user;
	}

	/// <summary>
	/// ev picks an MT_EVENT mail with the event reward text; otherwise it sends an MT_SYSTEM
	/// welcome mail. code names the item or character and stays empty for currencies.
	/// </summary>
	static void Mail(User u, ATTACH_TYPE type, int count, string code = "", bool ev = false) =>
		TestGame.Server.SendMail(u, ev ? MAIL_TYPE.MT_EVENT : MAIL_TYPE.MT_SYSTEM, type, code, count, ev ? "MAIL_EVENT_REWARD" : "MAIL_WELCOME");

	static EventStageClearData Ev(int stage, string type, string code, int count) =>
		new EventStageClearData { stage = stage, rewardType = type, rewardCode = code, rewardCount = count };

	/// <summary>
	/// Polls until a popup of type T is open or the time runs out, then looks once more and returns
	/// it. It returns null when none opened, which is why callers assert on the result.
	/// </summary>
	static T Wait<T>(float seconds = 3f) where T : class
	{
		RunUntil(() => Popups.FindOpenPopup<T>() != null, seconds);
		return Popups.FindOpenPopup<T>();
	}

	static PopupMailBoxList OpenMailbox()
	{
		// Presses the lobby's gift box button through its handler, as a tap on it would.
		Invoke(() => EpisodeManager.uiBottom.Clicked_GiftBox());
		PopupMailBoxList box = Wait<PopupMailBoxList>();
		Assert.NotNull(box);
		// A short run lets the table build its rows before Rows reads them.
		Run(0.1f);
		return box;
	}

	static List<GiftBoxItem> Rows()
	{
		// Keeps only active children whose names start with GiftBoxItem_, so hidden rows and other
		// children are skipped, and returns them in child order.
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
		Invoke(() => popup.OnClickOk());
		Run(0.5f);
		return text;
	}

	[Fact]
	public void TheMailboxListsTheGiftsCountsDownAndEmptiesOnClose()
	{
		// Three gifts of different kinds, so each row shows a different icon: coin, item image or
		// ruby.
		User user = InLobby(u => {
			Mail(u, AT_RUBY, 10);
			Mail(u, AT_ITEM, 2, "BS_SWAP", true);
			Mail(u, AT_COIN, 300);
		});
		Assert.Equal(3, UI.newGiftCount);
		Assert.True(EpisodeManager.uiBottom.obj_MailBoxNew.gameObject.activeSelf);
		// The expiry is two seconds ahead and the Run(3.5f) below passes it, so the coin gift
		// leaves both the data list and the table while the box is still open.
		user.mails[0].expires = DateTime.UtcNow.AddSeconds(2); // the coin gift, listed first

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
		// Opening the mailbox loads one item state for every ITEM_CODE name but one.
		Assert.Equal(Enum.GetNames(typeof(ITEM_CODE)).Length - 1, UI.list_ItemStateData.Count);

		Run(3.5f);
		// After the coin gift expires, 3 gifts become 2, and the item gift moves up to the first
		// row.
		Assert.Equal(2, UI.list_GiftData.Count);
		Assert.Equal(2, Rows().Count);
		Assert.Equal((int)AT_ITEM, Rows()[0].mailData.attachType);

		// Closing the box empties the gift and item-state lists it filled, the same lists InLobby
		// empties before each run.
		Invoke(() => box.Clicked_Close());
		Run(0.5f);
		Assert.Null(Popups.FindOpenPopup<PopupMailBoxList>());
		Assert.Empty(UI.list_GiftData);
		Assert.Empty(UI.list_ItemStateData);
		Assert.Empty(Errors);
	}

	static void Accept(ATTACH_TYPE type)
	{
		// Takes the first visible row of that attach type and accepts it; the 0.3 s run gives the
		// server's answer time to reach the popup.
		GiftBoxItem row = Rows().First(r => r.mailData.attachType == (int)type);
		Invoke(() => row.Clicked_Accept());
		Run(0.3f);
	}

	[Fact]
	public void AcceptingAGiftPutsItInTheUserStateAndDropsTheRow()
	{
		User user = InLobby(u => {
			// While this setting is set, the mail sent gives the user an extra AT_EP_PASS gift.
			// That makes six rows from five sends, which is why one accept leaves five below. It
			// is cleared at once so the other mails stay plain.
			Environment.SetEnvironmentVariable("GAME_SERVER_MAIL", "AT_EP_PASS::1:MT_EVENT");     // the server's gift setting
			Mail(u, AT_CHARACTER, 1, "C_CH04_001", true);
			Environment.SetEnvironmentVariable("GAME_SERVER_MAIL", null);
			Mail(u, AT_TICKET_RG, 2);
			Mail(u, AT_HEART, 3);
			Mail(u, AT_ITEM, 2, "BS_SWAP", true);
			Mail(u, AT_RUBY, 10);
		});
		OpenMailbox();

		Accept(AT_RUBY);
		Assert.Equal(10, user.freeRuby);
		Assert.Contains("x10", SystemText());
		// Six rows before the ruby, five after it.
		Assert.Equal(5, Rows().Count);
		Assert.Equal("10", Popups.panelUITop.txt_Ruby.text);

		Accept(AT_HEART); // hearts full: nothing sent
		Assert.Equal("Your hearts are full.", SystemText());
		Assert.Equal(5, Rows().Count);
		// The refused heart gift stays in the mail at its full count of 3.
		Assert.Equal(3, user.mails.Single(m => m.data.attachType == (int)AT_HEART).data.attachCount);

		Accept(AT_ITEM);
		Assert.Equal(2, user.itemStock["BS_SWAP"]);
		Assert.Equal(2, UI.list_ItemStateData.Single(i => i.itemCode == "BS_SWAP").itemAmount);
		Assert.Contains("Swap x2", SystemText());

		Accept(AT_TICKET_RG);
		Assert.Equal(2, user.gachaTicket);
		SystemText();
		// Item and ticket taken: 5 − 2 = 3 rows, and the new-gift count follows the rows that are
		// left.
		Assert.Equal(3, Rows().Count);
		Assert.Equal(3, UI.newGiftCount);

		Accept(AT_CHARACTER);
		// A character gift opens the gacha popup and adds the character to the user.
		Assert.NotNull(Wait<PopupGacha>());
		Assert.True(user.characters.ContainsKey("C_CH04_001"));
		Assert.Equal(2, Rows().Count);

		Accept(AT_EP_PASS); // an episode pass clears the list and closes
		Assert.Equal(2, user.openedEpisode);
		Assert.Empty(UI.list_GiftData);
		Run(0.5f);
		Assert.Null(Popups.FindOpenPopup<PopupMailBoxList>());

		PopupGameStart.sendStagePopup(0);                   // the gifted boosters are offered before a stage
		Run(0.5f);
		// The two swap boosters taken from the mail show as the count of the third booster slot.
		Assert.Equal("2", TestGame.Find<UILabel>("PopupManager/PopupGameStart(Clone)/Boosters/Booster3/Count").text);
		Assert.Empty(Errors);
	}

	[Fact]
	public void GiftsTheUserCannotHoldStayInTheMail()
	{
		Server server = TestGame.Server;
		User user = InLobby(u => {
			Mail(u, AT_ITEM, 1, "IT_UNKNOWN");
			Mail(u, AT_ITEM, 5, "BS_SWAP");
			u.itemStock["BS_SWAP"] = 96;
			u.heart = 3;
		});
		OpenMailbox();

		// Refused on the client: no request is sent, and both rows stay.
		Accept(AT_ITEM); // the unknown item: the client refuses
		Assert.Equal("You cannot hold any more of this.", SystemText());
		Assert.Equal(2, Rows().Count);

		// The server keeps what does not fit: 3 of 5 items, 2 of 4 hearts.
		server.SendMail(user, MAIL_TYPE.MT_GIFT_HEART, AT_HEART, "", 4, "MAIL_WELCOME");
		// Worked example: 96 in stock plus 5 gifted goes over the cap, so 3 are given, which
		// brings the stock to 99 and leaves 2 in the mail.
		var res = (ToC_gettingmailitem)Call(user, new ToS_gettingmailitem { mailId = user.mails.Single(m => m.data.attachCode == "BS_SWAP").data.mailId, delFlag = 1 });
		Assert.Equal(2, res.rmnCount);
		Assert.Equal(99, user.itemStock["BS_SWAP"]);
		// mails[0] is the newest mail, the heart gift: 3 hearts plus 4 stops at 5, leaving 2 and
		// the full-hearts message key.
		res = (ToC_gettingmailitem)Call(user, new ToS_gettingmailitem { mailId = user.mails[0].data.mailId, delFlag = 1 });
		Assert.Equal(2, res.rmnCount);
		Assert.Equal("POP_ACCEPT_STR_13", res.noMoreHeartMsg);
		Assert.Equal(5, user.heart);
		// With delFlag set, a partly taken mail still stays: the unknown item, the swap gift and
		// the heart gift remain.
		Assert.Equal(3, user.mails.Count);
	}

	[Fact]
	public void AcceptAllTakesTheGiftsAndListsWhatIsLeft()
	{
		User user = InLobby(u => {
			Mail(u, AT_CHARACTER, 1, "C_CH02_001", true);
			Mail(u, AT_COIN, 100);
			Mail(u, AT_ITEM, 2, "BS_SWAP");
			Mail(u, AT_RUBY, 5);
		});
		PopupMailBoxList box = OpenMailbox();

		Invoke(() => box.Clicked_AllAccept());
		Assert.Equal("All gifts received.", SystemText());
		Assert.Equal(5, user.freeRuby);
		// The user starts with 1000 coins: 1000 + 100 = 1100.
		Assert.Equal(1100, user.freeCoin);
		Assert.Equal(2, user.itemStock["BS_SWAP"]);
		Assert.Equal((int)AT_CHARACTER, Rows().Single().mailData.attachType);
		Assert.Equal(1, UI.newGiftCount);
		// The one character gift is left, so the accept-all button stays visible.
		Assert.True(box.btn_AllAccept.activeSelf);
		GiftBoxItem left = Rows().Single();
		int remain = left.remainTime;
		Run(5f); // one countdown, a second a second
		// Five seconds of play should take about five seconds off the remaining time. The 4 to 6
		// range allows for frame timing, and a second timer would take off about twice as much.
		Assert.InRange(remain - left.remainTime, 4, 6);

		Invoke(() => box.Clicked_AllAccept()); // a character only: nothing sent
		Assert.Equal("There is nothing to receive.", SystemText());
		Assert.Single(user.mails);
		Assert.Empty(Errors);
	}

	[Fact]
	public void TheClearsRewardNoticeOpensTheMailbox()
	{
		try {
			// A ruby reward on stage 1; ClearStageOne adds it to the server's stage events, and
			// finally removes it again.
			ClearStageOne(Ev(1, "RUBY", "", 10));
			Invoke(() => Wait<PopupEventStageClear>().Clicked_Okay());
			PopupGiftBox notice = Wait<PopupGiftBox>();
			Assert.Equal("Ruby x10", notice.rewardName.text);
			Invoke(() => notice.onGiftBoxBtn());
			PopupMailBoxList box = Wait<PopupMailBoxList>();
			// The notice's button opens the mailbox and closes the notice itself.
			Assert.Null(Popups.FindOpenPopup<PopupGiftBox>());
			Run(0.1f);
			Assert.Equal("10 rubies", Rows().Single().txt_Amount.text);
			Assert.NotEmpty(UI.list_ItemStateData);

			Invoke(() => box.Clicked_Close());
			Run(0.5f);
			Assert.Empty(UI.list_GiftData);
			Assert.Empty(UI.list_ItemStateData);
			Assert.Empty(Errors);
		}
		finally {
			TestGame.Server.stageEvent.Clear();
		}
	}

	[Fact]
	public void TheLobbyShowsTheNoticesOneByOneThenTheirList()
	{
		Server server = TestGame.Server;
		// One system banner and two listed banners. The system banner shows first on its own, then
		// the list opens on page 1 of 2.
		server.sysBanners.Add(3);
		server.banners.AddRange(new[] { 1, 2 });
		try {
			// Setting the flag before the lobby loads makes the notices open when the lobby
			// starts.
			InLobby(u => UI.b_FirstNoticePopup = true);
			PopupNotice notice = Wait<PopupNotice>();
			Assert.Equal("A new episode is open", notice.txt_Notice.text);
			Assert.Equal("banner_3", notice.img_Banner.spriteName);
			Invoke(() => notice.Clicked_Close());
			Run(0.5f);

			notice = Wait<PopupNotice>(); // then the list, from the first
			Assert.Equal("Maintenance every Thursday from 4:00 for two hours", notice.txt_Notice.text);
			Assert.Equal("1/2", notice.txt_Page.text);
			Assert.False(notice.btn_Prev.activeSelf);
			Invoke(() => notice.Clicked_Next());
			Assert.Equal("Weekend event: stage clear rewards doubled", notice.txt_Notice.text);
			Assert.Equal("2/2", notice.txt_Page.text);
			Assert.False(notice.btn_Next.activeSelf);
			Invoke(() => notice.Clicked_TodayClose());
			Run(0.5f);
			Assert.Null(Popups.FindOpenPopup<PopupNotice>());
			// Closing for today stores the local short date under TodayNotice in PlayerPrefs.
			Assert.Equal(DateTime.Now.ToShortDateString(), PlayerPrefs.GetString("TodayNotice"));

			// The settings popup is opened and set up directly; its notice button opens the list
			// again at the first page.
			Invoke(() => Popups.Open<PopupSetting>().Init()); // the settings' notice button: the list
			Invoke(() => Popups.FindOpenPopup<PopupSetting>().Clicked_Notice());
			notice = Wait<PopupNotice>();
			Assert.Equal("1/2", notice.txt_Page.text);
			Assert.Empty(Errors);
		}
		finally {
			server.sysBanners.Clear();
			server.banners.Clear();
		}
	}

	[Fact]
	public void TheQuestListShowsTheEpisodeQuestsAndCollectsAnAchievedOne()
	{
		// Ten stages cleared with two stars and stage 11 open, so the stage 5 quest is achieved
		// and the stage 17 one is not.
		User user = InLobby(u => {
			for (int stage = 1; stage <= 10; stage++)
				u.StageRecord(stage).star = 2;
			u.stageMaxOpen = 11;
		});
		Assert.True(EpisodeManager.uiLeft.obj_QuestNew.gameObject.activeSelf);

		Invoke(() => EpisodeManager.uiLeft.onQuestBtnClick());
		PopupQuestList list = Wait<PopupQuestList>();
		Run(0.1f);
		QuestItem[] rows = Enumerable.Range(0, 3).Select(i => TestGame.Find<QuestItem>("PopupManager/PopupQuestList(Clone)/tb_Quest/QuestItem_" + i)).ToArray();
		Assert.Equal("Episode 1", list.txt_Title.text);
		Assert.Equal("Clear stage 5", rows[0].txt_Desc.text);
		Assert.Equal("1/1", rows[0].inCompleteProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>().text);
		Assert.True(rows[0].receiveAvailable.activeSelf);
		Assert.Equal("500", rows[0].receiveAvailable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>().text);
		Assert.True(rows[0].receiveAvailable.transform.Find("IMG_RewardCoin").gameObject.activeSelf);
		Assert.True(rows[2].receiveDisable.activeSelf); // stage 17: not yet, its reward shown
		Assert.Equal("1H", rows[2].receiveDisable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>().text);
		Assert.True(rows[2].receiveDisable.transform.Find("IMG_RewardHeartfree").gameObject.activeSelf);
		Assert.Equal("0/1", rows[2].inCompleteProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>().text);

		// UIButton.current is set to the row's button, as a tap would set it, so the handler can
		// tell which row was pressed.
		Invoke(() => { UIButton.current = rows[0].receiveBtn; list.Clicked_Receive(); });
		Assert.Equal("You received Coin x500.", SystemText());
		// 1000 starting coins plus the 500 reward gives 1500, shown with a group separator in the
		// top panel.
		Assert.Equal(1500, user.freeCoin);
		Assert.True(rows[0].completeMark.activeSelf);
		Assert.Equal("1,500", Popups.panelUITop.txt_Coin.text);
		Assert.True(EpisodeManager.uiLeft.obj_QuestNew.gameObject.activeSelf); // quest 2 still to collect

		Invoke(() => { UIButton.current = rows[1].receiveBtn; list.Clicked_Receive(); });
		SystemText();
		Assert.Equal(1, user.coinGachaTicket);
		// Both direct requests must be turned down by the server: quest 2 is already collected,
		// quest 3 is not yet achieved.
		Refused(user, new ToS_questreward { questId = 2 }); // collected once
		Refused(user, new ToS_questreward { questId = 3 }); // not achieved
		Assert.Empty(Errors);
	}

	[Fact]
	public void TheStageClearEventListsItsStagesAndMailsTheRewards()
	{
		Server server = TestGame.Server;
		// Event stages 3, 5 and 20 with coin, item and character rewards.
		server.stageEvent.AddRange(new[] { Ev(3, "COIN", "", 500), Ev(5, "ITEM", "BS_SWAP", 2), Ev(20, "CHAR", "C_CH04_001", 1) });
		try {
			User user = InLobby(u => {
				for (int stage = 1; stage <= 3; stage++)
					u.StageRecord(stage).star = 3;
				u.stageMaxOpen = 4;
			});
			// The user has already cleared stage 3, so its reward is mailed on entering the lobby,
			// and 1 of the 3 event stages counts as cleared.
			Assert.Equal(500, user.mails.Single().data.attachCount); // stage 3's reward, in the mailbox
			Assert.Equal(1, UI.newGiftCount);
			PanelUIRight right = EpisodeManager.uiRight;
			Assert.True(right.stageClearBtn.activeSelf);
			Assert.Equal("1/3", right.stageClearTimeTxt.text);

			Invoke(() => right.onStageClearEventBtn());
			PopupEventStageClearList list = Wait<PopupEventStageClearList>();
			Run(0.1f);
			StageClearEventItem[] rows = Enumerable.Range(0, 3).Select(i => TestGame.Find<StageClearEventItem>("PopupManager/PopupEventStageClearList(Clone)/obj_TableView/StageClearEventItem_" + i)).ToArray();
			// The list's timer label starts with "06d".
			Assert.StartsWith("06d", list.txt_Timer.text);
			Assert.True(rows[0].obj_Clear.activeSelf);
			Assert.Equal("x 500", rows[0].txt_RewardCnt.text);
			Assert.True(rows[1].obj_Go.activeSelf); // the next event stage
			Assert.Equal("5", rows[1].txt_stageOnNum.text);
			Assert.True(rows[2].obj_Disable.activeSelf);
			Assert.True(rows[2].img_RewardChar.gameObject.activeSelf);
			// The visible rows are redrawn in place, and each must keep the state it had.
			list.obj_TableView.UpdateCellItemAtRange(1, 3); // a scroll redraws rows: the next stage keeps its mark
			Assert.True(rows[1].obj_Go.activeSelf);
			Assert.True(rows[2].obj_Disable.activeSelf);

			Invoke(() => rows[1].Clicked_Go()); // stage 5 is not open: go to the furthest one
			PopupSystem confirm = Wait<PopupSystem>();
			Invoke(() => confirm.OnClickOk());
			Assert.NotNull(Wait<PopupGameStart>());
			// Stage 5 is beyond the open stages, so after the confirm the start popup opens for
			// stage 3, the current stage.
			Assert.Equal(3, GlobalDataManager.UserData.userCurStage);
			Assert.Null(Popups.FindOpenPopup<PopupEventStageClearList>());
			Assert.Empty(Errors);
		}
		finally {
			server.stageEvent.Clear();
		}
	}

	[Fact]
	public void TheLoginRouletteSpinsToTheServersResultAndCollectsTheCompletion()
	{
		Server server = TestGame.Server;
		// Three wheel slots of 100, 200 and 300 coins, two spins in all, one already used.
		server.roulette.AddRange(new[] { 100, 200, 300 }.Select(n => new Roulette { resultCode = "COIN", resultCount = n }));
		server.RouletteMax = 2;
		try {
			User user = InLobby(u => u.rouletteSpins = 1);
			PanelUIRight right = EpisodeManager.uiRight;
			Assert.True(right.rouletteBtn.activeSelf);

			Invoke(() => right.onRouletteBtn());
			PopupSpinEvent spin = Wait<PopupSpinEvent>();
			Assert.Equal("Coin x200", spin.obj_Wheel.Find("Slot1").GetComponent<UILabel>().text);
			Assert.Equal("1/2", spin.txt_Progress.text);
			Assert.Equal("Ruby x10", spin.txt_CompleteReward.text);
			Assert.True(spin.btn_Spin.activeSelf);
			Assert.False(spin.btn_Reward.activeSelf);

			Invoke(() => spin.Clicked_Spin());
			Run(2.5f);
			int won = user.freeCoin - 1000;
			// The coin win is mapped back to its slot index: for a win of 200, 200 / 100 − 1 = 1.
			int result = won / 100 - 1;
			// Each of the three slots takes 120 degrees, so slot 1 stops the wheel at z = 120,
			// checked to two decimal places.
			Assert.Equal(new Vector3(0f, 0f, 360f * result / 3f).z, spin.obj_Wheel.localEulerAngles.z, 2);
			Assert.Equal(string.Format("Coin x{0}", won), SystemText());
			Assert.Equal("2/2", spin.txt_Progress.text);
			Assert.False(spin.btn_Spin.activeSelf); // the cool-down runs
			Assert.NotEmpty(spin.txt_CoolTime.text);
			// Both spins are used, so the server turns down a third one.
			Refused(user, new ToS_logineventproc());

			Assert.True(spin.btn_Reward.activeSelf);
			Invoke(() => spin.Clicked_Reward());
			Assert.Equal("Ruby x10", SystemText());
			Assert.Equal(10, user.freeRuby);
			Assert.False(spin.btn_Reward.activeSelf);
			Assert.Empty(Errors);
		}
		finally {
			server.roulette.Clear();
			// Puts back the spin count other tests expect.
			server.RouletteMax = 7;
		}
	}

	// Stage 1, an event stage, in play with a key box: row 9 holds six blocks and the key box drops on
	// (7, 9); a block on (6, 9) bursts the row (7 blocks, the goal) and clears it. Ends at the clear UI.
	static User ClearStageOne(EventStageClearData ev)
	{
		// Adds the event to the server's list; callers clear it in their finally blocks.
		TestGame.Server.stageEvent.Add(ev);
		User user = TestGame.SignIn();
		GlobalDataManager.UserData.userCharCode = "C_CH01_001";
		GlobalDataManager.UserData.playChaData = new CharacterData { charCode = "C_CH01_001", tierNo = 1, level = 1 };
		GlobalDataManager.keyBlockGen = true;
		// An 8 by 10 grid: indices 72 to 77 are row 9, columns 0 to 5, and every other cell is
		// empty.
		int[] blocks = Enumerable.Range(0, 80).Select(i => i >= 72 && i < 78 ? (int)EN_DOL.NORMAL : -1).ToArray();   // 8 x 10
		UI.mapData = new ThemeFile { levels = new List<Level> { new Level { goal = (int)EN_CND.NORMAL, goalCount = 7, turn = 3, star3Score = 2000,
			blocks = blocks, shapes = new[] { (int)LevelShapeType.D1 } } } };
		UI.stageType = "normal";
		LoadScene("Ingame");
		GameManager gm = null;
		// Waits for the game manager to exist and for shape input to be ready before tapping the
		// board.
		Assert.True(RunUntil(() => (gm = GameManager.instance) != null && gm.shapeManager.inputStatus == IN_STAT.READY, 5f));
		Invoke(() => gm.tapCell("6,9"));
		Assert.True(RunUntil(() => gm.gameState == GameState.GS_ENDUI, 5f));
		// Taps the screen at the end state so that the clear UI opens.
		Invoke(() => gm.CFScreen.onClick());
		Run(1f);
		Assert.True(gm.clearUI.gameObject.activeSelf);
		return user;
	}

	[Fact]
	public void ClearingAnEventStageShowsItsRewardThenTheMailNotice()
	{
		try {
			User user = ClearStageOne(Ev(1, "ITEM", "BS_SWAP", 2));
			// The key box that dropped in the cleared row gave the user one key.
			Assert.Equal(1, user.stageKeys); // the key box burst
			Assert.Equal("BS_SWAP", user.mails.Single().data.attachCode); // the reward is in the mailbox
			PopupEventStageClear reward = Wait<PopupEventStageClear>();
			Assert.Equal("Stage 1 cleared during the event!", reward.txt_Comment.text);
			Assert.True(reward.obj_RewardItem.activeSelf);
			Assert.Equal("Swap", reward.txt_ItemName.text);
			Assert.Equal("X 2", reward.txt_ItemCount.text);

			Invoke(() => reward.Clicked_Okay()); // okay: the mail notice
			PopupGiftBox notice = Wait<PopupGiftBox>();
			Assert.Null(Popups.FindOpenPopup<PopupEventStageClear>());
			Assert.Equal("Swap x2", notice.rewardName.text);

			// given once: clearing the stage again earns none
			Assert.Null(((ToC_stageend)Call(user, new ToS_stageend { episode = 1, stage = 1, flag = 2, star = 1, score = 100 })).stageClearEvent);
			Assert.Single(user.mails);
			Assert.Empty(Errors);
		}
		finally {
			TestGame.Server.stageEvent.Clear();
		}
	}

	/// <summary>
	/// Reads the text label under the right panel's mystery box panel.
	/// </summary>
	static string BoxLabel() => EpisodeManager.uiRight.ingPanel.transform.Find("Txt").GetComponent<BTLabel>().text;

	[Fact]
	public void TheMysteryBoxOpensWithTheKeysOfClearedStages()
	{
		Server server = TestGame.Server;
		server.mysteryBox = true;
		try {
			// One key is enough for the first box.
			User user = InLobby(u => u.stageKeys = 1);
			PanelUIRight right = EpisodeManager.uiRight;
			Assert.True(GlobalDataManager.keyBlockGen); // stages drop key boxes
			Assert.Equal("Tap to see the quests.", BoxLabel()); // enough keys: tap to open
			Assert.True(right.mysteryBoxParticle.activeSelf);

			Invoke(() => right.onBtBoxClick());
			PopupReward reward = Wait<PopupReward>();
			Assert.Equal("Mystery Box 1", reward.txt_Title.text);
			Assert.Equal("Coin x300", reward.txt_RewardName.text);
			// 1000 starting coins plus the 300 reward gives 1300.
			Assert.Equal(1300, user.freeCoin);
			Invoke(() => reward.Clicked_Okay()); // okay: the next box
			Run(0.5f);
			// The second box needs three keys and the user has none.
			Assert.Equal("0/3", BoxLabel());
			Assert.True(right.btBtn.Find("box/Today_box02").gameObject.activeSelf);

			Invoke(() => right.onBtBoxClick()); // too few keys
			PopupBtBoxIncomplete incomplete = Wait<PopupBtBoxIncomplete>();
			Assert.Equal("Mystery Box 2", incomplete.title.text);
			Assert.Equal("0/ 3", incomplete.current.text + incomplete.max.text);
			// The server also turns down opening a box without enough keys.
			Refused(user, new ToS_btboxreward());
			Invoke(() => incomplete.onOnKay());
			Run(0.5f);

			user.boxGrade = 5; // the day's boxes all taken
			Refused(user, new ToS_btboxreward());
			// Feeds the client a finished box state directly, so the label and the complete popup
			// can be checked.
			Invoke(() => right.showMysteryBox(new MysteryBoxEvent { boxGrade = 5, rmnTime = 100 }));
			Assert.Equal("Today's box is complete.", BoxLabel());
			Invoke(() => right.onBtBoxClick());
			Assert.NotNull(Wait<PopupBtBoxComplete>());
			Assert.Empty(Errors);
		}
		finally {
			server.mysteryBox = false;
		}
	}

	/// <summary>
	/// Server handlers run through MethodInfo.Invoke, so any exception they throw arrives wrapped
	/// in TargetInvocationException.
	/// </summary>
	static void Refused(User user, ToS_UBase req) => Assert.Throws<TargetInvocationException>(() => Call(user, req));

	static object Call(User user, ToS_UBase req)
	{
		// The request type's name without its first four characters names a non-public instance
		// method on Server. For example, ToS_questreward calls questreward(user, req), and its
		// result is the ToC_ response callers cast.
		MethodInfo m = typeof(Server).GetMethod(req.GetType().Name.Substring(4), BindingFlags.Instance | BindingFlags.NonPublic);
		return m.Invoke(TestGame.Server, new object[] { user, req });
	}
}
