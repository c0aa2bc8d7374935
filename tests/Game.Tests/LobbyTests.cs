/*
 * Runs the Episode scene frame by frame through EngineHost against TestGame's server. Each test
 * signs in a user, edits that user's records, enters the lobby, then checks GlobalDataManager,
 * UIManager and the state of the panels' GameObjects. Clear and EnterLobby supply the shared
 * setup: stars and open stages before entry, then a wait until the push board and top panel exist
 * plus one more second. Most tests finish by asserting EngineHost.Errors is empty, so a logged
 * error fails a test even when the other checks pass. Culture, environment and banner changes are
 * undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

// The Episode scene (the lobby) as PanelEpisode, EpisodeLock and PanelShortCut join it against the
// server stand-in: entering, the map, opening the next episode, the drawer, the post-load
// sequence, the back key and the loading popup.
public class LobbyTests
{
	/// <summary>
	/// Parent of the stage icons and friend piles that the helpers and tests look up.
	/// </summary>
	const string Map = "UI Root/UICam/Panel_Episode/ScrollView/Map";

	// Stars on the stages [1, last] and those stages open, as clears leave them.
	static void Clear(GameServer.User user, int last, int star = 3)
	{
		for (int stage = 1; stage <= last; stage++)
			user.StageRecord(stage).star = star;
		// The open stage is only ever raised, so Clear never closes stages. Clear(user, 5) on a
		// new user opens stage 6; tests that need a lower value set it after calling Clear.
		user.stageMaxOpen = Math.Max(user.stageMaxOpen, last + 1);
	}

	static PanelEpisode EnterLobby()
	{
		EngineHost.LoadScene("Episode");
		// On timeout the failure message lists the logged engine errors. The extra second after
		// the wait lets the steps that follow the load run.
		Assert.True(EngineHost.RunUntil(() => EpisodeManager.pushBoard != null && Singleton<PopupManager>.instance.panelUITop != null
			&& Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf, 5f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(1f);
		return EpisodeManager.episode;
	}

	static StageIcon Icon(int n)
	{
		// The stage number is padded to two digits, so 3 looks up Stage_03.
		return TestGame.Find<StageIcon>(string.Format("{0}/Stage/Stage_{1:00}", Map, n));
	}

	[Fact]
	public void EnteringTheLobbyShowsTheUserState()
	{
		GameServer.User user = TestGame.SignIn();
		user.freeRuby = 12;
		user.chargedRuby = 3;
		user.freeCoin = 2500;
		user.heart = 3;
		// Three stored hearts plus the one regained give the 4 shown, and the user record is
		// updated to 4 as well.
		user.heartTime = DateTime.UtcNow.AddSeconds(-1800 - 60);     // a heart_cooltime and a minute ago: one came back
		Clear(user, 5);

		PanelEpisode episode = EnterLobby();

		// Episodes count from 0, so 0 is the first episode.
		Assert.Equal(5, GlobalDataManager.UserData.userMaxStage);
		Assert.Equal(0, GlobalDataManager.UserData.userMaxEpisode);
		Assert.Equal(0, GlobalDataManager.UserData.userCurEpisode);
		Assert.Equal("C_CH01_001", GlobalDataManager.UserData.userCharCode);
		Assert.Equal(2, GlobalDataManager.maxEpisodeCount);
		Assert.Equal(34, GlobalDataManager.maxStageCount);
		// 17 stage entries per episode, 34 stages over the 2 episodes.
		Assert.Equal(17, Singleton<UIManager>.instance.list_StageData.Count);
		PanelUITop top = Singleton<PopupManager>.instance.panelUITop;
		// Free and charged rubies are shown together: 12 + 3 = 15.
		Assert.Equal("15", top.txt_Ruby.text);
		Assert.Equal("2,500", top.txt_Coin.text);
		Assert.Equal("4", top.txt_Heart.text);
		Assert.Equal(4, user.heart);
		Assert.False(EpisodeManager.uiBottom.obj_MailBoxNew.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheMapShowsStarsOpenStagesAndTheCharacter()
	{
		GameServer.User user = TestGame.SignIn();
		// Stages 1–3 get two stars, stage 4 one star, and stages up to 6 are open. So icons 1–6
		// show open, 7 onward show closed, and stages 5–6 have no stars.
		Clear(user, 3, 2);
		user.StageRecord(4).star = 1;
		user.stageMaxOpen = 6;

		PanelEpisode episode = EnterLobby();

		Assert.Equal(17, episode.list_StageIcon.Count);
		for (int n = 1; n <= 17; n++) {
			StageIcon icon = Icon(n);
			// An icon's index counts from 0, so it is always one less than the stage number on it.
			Assert.Equal(n - 1, icon.index);
			Assert.Equal(n.ToString(), icon.txt_StageNum.text);
			Assert.Equal(STAGEPOSITION.StagePosition.GetStagePosition(n - 1), icon.transform.localPosition);
			Assert.Equal(n <= 6, icon.obj_Open.activeSelf);
			Assert.Equal(n > 6, icon.obj_Close.activeSelf);
		}
		Assert.True(Icon(3).obj_Star2.activeSelf && !Icon(3).obj_Star3.activeSelf);
		Assert.True(Icon(4).obj_Star1.activeSelf && !Icon(4).obj_Star2.activeSelf);
		Assert.False(Icon(6).obj_Star1.activeSelf);
		// The character stands on index 5, the last open stage (6), shifted by its stand offset.
		Assert.Equal(STAGEPOSITION.StagePosition.GetStagePosition(5) + episode.obj_MyCha.standOffset, episode.obj_MyCha.transform.localPosition);
		Assert.Equal("C_CH01_001", episode.obj_MyCha.sp_MyCha.name);
		Assert.True(episode.obj_MyCha.gameObject.activeSelf && episode.obj_MyProfile.gameObject.activeSelf);
		Assert.True(episode.obj_EpisodeLock.obj_WormHoleOff.activeSelf);
		Assert.False(episode.obj_EpisodeLock.obj_WormHoleOn.activeSelf);
		Assert.Equal("IMG_BG_1", episode.episodeBG.name);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AFriendOnAStageShowsOnItsPile()
	{
		GameServer.User user = TestGame.SignIn();
		Clear(user, 5);
		// Both users carry a matching SNS type and id, so the friend entry resolves to the
		// server's friend user.
		user.snsId = "me";
		user.snsType = 1;
		GameServer.User friend = TestGame.Server.CreateUser();
		friend.snsId = "fr" + friend.userId;
		friend.snsType = 1;
		// The friend's open stage 3 puts one profile on pile 03; pile 02 stays hidden.
		friend.stageMaxOpen = 3;
		user.snsFriends.Add(new SNSFriendData { userType = 1, snsId = friend.snsId });

		EnterLobby();

		FriendProfile pile = TestGame.Find<FriendProfile>(Map + "/FriendProfiles/FriendProfile_03");
		Assert.True(pile.gameObject.activeSelf);
		Assert.True(pile.list_Profile[0].gameObject.activeSelf);
		Assert.False(pile.list_Profile[1].gameObject.activeSelf);
		Assert.False(TestGame.Find(Map + "/FriendProfiles/FriendProfile_02").activeSelf);

		// the stage popup lists the stage's friends, a slot each
		PopupGameStart.sendStagePopup(2, null, null);
		Assert.True(EngineHost.RunUntil(() => Singleton<PopupManager>.instance.FindOpenPopup<PopupGameStart>() != null, 3f));
		EngineHost.Run(0.5f);
		StageFriendRank rank = Singleton<PopupManager>.instance.FindOpenPopup<PopupGameStart>().stageFriendRank;
		// One friend fills the first of three rank slots.
		Assert.Equal(new[] { true, false, false }, rank.list_StageFriendRank.Select(f => f.activeSelf));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheClearedEpisodesWormholeOpensTheNextEpisode()
	{
		GameServer.User user = TestGame.SignIn();
		Clear(user, 17, 1);
		// Clear would open stage 18; capping at 17 keeps the next episode shut, so the wormhole is
		// on and the character is hidden.
		user.stageMaxOpen = 17;
		PanelEpisode episode = EnterLobby();
		Assert.True(episode.obj_EpisodeLock.obj_WormHoleOn.activeSelf);
		Assert.False(episode.obj_MyCha.gameObject.activeSelf);

		episode.obj_EpisodeLock.Clicked_EpisodeLock();
		EngineHost.Step();
		// A single step is enough to raise the user's opened episode on the server.
		Assert.Equal(2, user.openedEpisode);
		// The scene reloads, so the wait is for a new PanelEpisode instance and the end of scene
		// loading.
		Assert.True(EngineHost.RunUntil(() => EpisodeManager.episode != null && EpisodeManager.episode != episode
			&& EpisodeManager.pushBoard != null && !Singleton<SceneManager>.instance.b_SceneLoading, 8f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(1f);

		Assert.Equal(1, GlobalDataManager.UserData.userMaxEpisode);
		Assert.Equal(17, GlobalDataManager.UserData.userMaxStage);
		Assert.Equal(1, GlobalDataManager.UserData.userCurEpisode);
		Assert.True(Singleton<UIManager>.instance.b_UnlockFlag);
		// Icons are reused per episode while index stays global: the first icon of episode 2 has
		// index 17 and shows stage 18.
		Assert.Equal(17, Icon(1).index);
		Assert.Equal("18", Icon(1).txt_StageNum.text);
		Assert.True(Icon(1).obj_Open.activeSelf && Icon(2).obj_Close.activeSelf);
		Assert.True(EpisodeManager.episode.obj_EpisodeLock.obj_WormHoleEnd.activeSelf);
		Assert.Equal("IMG_BG_2", EpisodeManager.episode.episodeBG.name);
		Assert.Null(Singleton<PopupManager>.instance.loading);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AFinaleClearShowsTheEpisodesStoryCutsUntilTapped()
	{
		GameServer.User user = TestGame.SignIn();
		Clear(user, 17);
		// Entering with this flag set shows the episode's story cut and clears the flag.
		GlobalDataManager.clearFromFinale = true;
		PanelEpisode episode = EnterLobby();
		Func<List<Transform>> cuts = () => Singleton<PopupManager>.instance.frontPanel.Cast<Transform>().Where(t => t.name.StartsWith("EP_")).ToList();
		Assert.Equal(new[] { "EP_1-1(Clone)" }, cuts().Select(t => t.name));
		Assert.True(cuts()[0].gameObject.activeSelf);
		Assert.False(GlobalDataManager.clearFromFinale);

		// Invoke runs the tap inside the engine. Afterwards the cut is gone and the escape key is
		// no longer blocked.
		EngineHost.Invoke(() => episode.onClickStoryCut());
		EngineHost.Run(0.5f);
		Assert.Empty(cuts());
		Assert.Equal(0, Singleton<PopupManager>.instance.disableEscapeKey);
		Assert.Empty(EngineHost.Errors);
	}

	// The drawer tween's finish calls FinishedCallBack, as the scene layout wires it.
	static PanelShortCut OpenDrawer()
	{
		PanelShortCut drawer = EpisodeManager.shortcut;
		drawer.Clicked_ShortCut();
		// One second lets the drawer tween finish, which is where FinishedCallBack runs.
		EngineHost.Run(1f);
		return drawer;
	}

	static ShortCutItem Cell(PanelShortCut drawer, int n)
	{
		// Cells are found by name; First throws when no cell has that name.
		return drawer.tb_ShortCut.GetCellList().Select(c => c.GetComponent<ShortCutItem>()).First(c => c.name == "SC_Item_" + n);
	}

	[Fact]
	public void TheDrawerListsTheEpisodesAndShowsAnOpenedOne()
	{
		GameServer.User user = TestGame.SignIn();
		// Seventeen stages at two stars give the 34 stars shown for episode 1. Opening episode 2
		// and stage 19 adds a second enabled cell; the third cell is the coming-soon one.
		Clear(user, 17, 2);
		user.openedEpisode = 2;
		user.stageMaxOpen = 19;
		EnterLobby();
		PanelShortCut drawer = OpenDrawer();

		Assert.Equal(3, drawer.tb_ShortCut.GetCellList().Count(c => c.activeSelf));
		ShortCutItem first = Cell(drawer, 1), second = Cell(drawer, 2), soon = Cell(drawer, 3);
		Assert.True(first.obj_Enable.activeSelf);
		Assert.Equal("34", first.txt_EnableCurrStar.text);
		Assert.Equal("1~17", first.txt_EnableStage.text);
		Assert.Equal("Episode 1 Space Station", first.txt_EnableTitle.text);
		Assert.True(second.obj_Current.activeSelf);
		Assert.True(second.obj_FriendProfile.gameObject.activeSelf);
		// The user is in episode 2, so its cell carries the user's own profile frame.
		Assert.True(second.obj_FriendProfile.list_Profile[0].obj_MyFrame.activeSelf);
		Assert.True(soon.obj_CommingSoon.activeSelf && !soon.obj_Enable.activeSelf);

		// Picking episode 1 switches the current episode to 0, rebuilds the map from index 0 and
		// closes the drawer.
		first.Clicked_ShortCutItem();
		EngineHost.Run(3f);
		Assert.Equal(0, GlobalDataManager.UserData.userCurEpisode);
		Assert.Equal(0, Icon(1).index);
		Assert.True(Icon(17).obj_Star2.activeSelf);
		Assert.True(EpisodeManager.episode.obj_EpisodeLock.obj_WormHoleOn.activeSelf);
		Assert.False(drawer.obj_Ta.gameObject.activeSelf);

		EpisodeManager.episode.obj_EpisodeLock.Clicked_EpisodeLock();      // an earlier episode's wormhole leads on
		EngineHost.Run(3f);
		Assert.Equal(1, GlobalDataManager.UserData.userCurEpisode);
		Assert.Equal("18", Icon(1).txt_StageNum.text);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheLockOfTheUsersLastEpisodeStaysShutUntilItsLastStageIsCleared()
	{
		GameServer.User user = TestGame.SignIn();
		// Stage 17 stays uncleared, so the click neither changes episode nor opens one on the
		// server.
		Clear(user, 16);
		PanelEpisode episode = EnterLobby();

		episode.obj_EpisodeLock.Clicked_EpisodeLock();
		EngineHost.Run(3f);
		Assert.Equal(0, GlobalDataManager.UserData.userCurEpisode);
		Assert.Equal("1", Icon(1).txt_StageNum.text);
		Assert.True(episode.obj_EpisodeLock.obj_WormHoleOff.activeSelf);
		Assert.Equal(1, user.openedEpisode);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ATapWhileTheDrawersRequestIsOutOpensItOnce()
	{
		TestGame.SignIn();
		EnterLobby();
		PanelShortCut drawer = EpisodeManager.shortcut;
		drawer.Clicked_ShortCut();
		// The second tap comes while the first request is still out; after one second the drawer
		// is open once, not toggled shut.
		drawer.Clicked_ShortCut();
		EngineHost.Run(1f);
		Assert.True(drawer.obj_Ta.gameObject.activeSelf);
		Assert.False(TestGame.Find<BoxCollider>("PopupManager/FrontPanel/BGCollider").enabled);

		// A later tap closes it. The background collider stays disabled in both states.
		drawer.Clicked_ShortCut();
		EngineHost.Run(1f);
		Assert.False(drawer.obj_Ta.gameObject.activeSelf);
		Assert.False(TestGame.Find<BoxCollider>("PopupManager/FrontPanel/BGCollider").enabled);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ALockedEpisodeHasNoButtonAndTheBackKeyClosesTheDrawer()
	{
		TestGame.SignIn();
		PanelEpisode episode = EnterLobby();
		PanelShortCut drawer = OpenDrawer();
		ShortCutItem locked = Cell(drawer, 2);
		Assert.True(locked.obj_Disable.activeSelf && !locked.obj_Enable.activeSelf && !locked.obj_Current.activeSelf);
		Assert.DoesNotContain(locked.GetComponentsInChildren<UIButton>(), b => b.gameObject.activeInHierarchy);
		// A locked episode still shows its stage range, here 18 to 34.
		Assert.Equal("18~34", locked.txt_DisableStage.text);
		Assert.True(drawer.obj_Ta.gameObject.activeSelf);

		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Run(1f);
		Assert.False(drawer.obj_Ta.gameObject.activeSelf);
		Assert.DoesNotContain(drawer.tb_ShortCut.GetCellList(), c => c.activeSelf);
		// After Escape closes the drawer, the escape action goes back to the episode's handler,
		// and the game does not quit.
		Assert.Equal(episode.onEscape, Singleton<PopupManager>.instance.onEscapeAction);
		Assert.False(EngineHost.QuitRequested);
		Assert.Empty(EngineHost.Errors);
	}

	static T OpenPopup<T>() where T : Component
	{
		// Returns the most recently opened popup that has a T component, or null when none has
		// one.
		return Singleton<PopupManager>.instance.openPopups.Select(p => p.GetComponent<T>()).LastOrDefault(p => p != null);
	}

	[Fact]
	public void AfterLoadingMessagesNoticesAlarmsAndTheReviewFollowEachOther()
	{
		GameServer.User user = TestGame.SignIn();
		Clear(user, 18);
		user.openedEpisode = 2;
		// The environment variable makes the server send one mass message with a string key and
		// 100 coins. The coins are already credited when the message shows.
		Environment.SetEnvironmentVariable("GAME_SERVER_MASS_MESSAGES", "STR_KEY:PUSH_HEART_FULL:COIN::100");
		TestGame.Server.sysBanners.Add(3);
		TestGame.Server.banners.AddRange(new[] { 1, 2 });
		Singleton<UIManager>.instance.list_Alarm.Add(new SnsRegReward { rewardType = "RUBY", rewardCount = 10 });
		try {
			EnterLobby();
			PopupSystem message = OpenPopup<PopupSystem>();
			Assert.Equal("Your hearts are full!", message.txt_Desc.text);
			Assert.Equal(1100, user.freeCoin);
			message.OnClickOk();
			EngineHost.Run(0.5f);

			// After the message comes the system banner's detail, then the banner list paged over
			// its two banners, then the alarm, and last the review popup.
			PopupNotice detail = OpenPopup<PopupNotice>();
			Assert.Equal("banner_3", detail.img_Banner.spriteName);
			detail.Clicked_Close();
			EngineHost.Run(0.5f);
			PopupNotice list = OpenPopup<PopupNotice>();
			Assert.Equal("banner_1", list.img_Banner.spriteName);
			Assert.Equal("1/2", list.txt_Page.text);
			list.Clicked_TodayClose();
			EngineHost.Run(0.5f);

			PopupSystem alarm = OpenPopup<PopupSystem>();
			Assert.Contains("x10", alarm.txt_Desc.text);
			alarm.OnClickOk();
			EngineHost.Run(0.5f);

			// The review prompt is tied to the max stage: after the click, the key for stage 18 is
			// set in PlayerPrefs.
			Assert.Equal(18, GlobalDataManager.UserData.userMaxStage);
			PopupReview review = OpenPopup<PopupReview>();
			Assert.NotNull(review);
			// marketUrl must be set before the click, and the engine log is swapped out to capture
			// the OpenURL line.
			BTBuildHelper.marketUrl = "https://store.example/app";      // as the gateway hands it out
			var log = new StringWriter();
			TextWriter before = EngineHost.Log;
			EngineHost.Log = log;
			try {
				review.Clicked_Review();
			}
			finally {
				EngineHost.Log = before;
			}
			Assert.Contains("OpenURL https://store.example/app", log.ToString());
			Assert.Equal(1, PlayerPrefs.GetInt("ReviewComplete", 0));
			EngineHost.Run(0.5f);
			Assert.Empty(Singleton<PopupManager>.instance.openPopups);
			Assert.Equal(1, PlayerPrefs.GetInt("Review18", 0));
			Assert.Empty(EngineHost.Errors);
			// Entering again brings no message, since the server sent it already.
			EnterLobby();                                       // a message comes once
			Assert.Null(OpenPopup<PopupSystem>());
		}
		finally {
			Environment.SetEnvironmentVariable("GAME_SERVER_MASS_MESSAGES", null);
			TestGame.Server.sysBanners.Clear();
			TestGame.Server.banners.Clear();
		}
	}

	// Once the sequence is over the board is open: cards show one at a time, a newer card of a kind
	// replaces the waiting one, and each goes after its time.
	[Fact]
	public void PushCardsShowOneAfterAnother()
	{
		TestGame.SignIn();
		EnterLobby();
		PushBoard board = EpisodeManager.pushBoard;
		board.addPush(new PushBoard.PushData { pushType = PushBoard.PushType.quest, episodeNum = 1, questCompleteCount = 2 });
		board.addPush(new PushBoard.PushData { pushType = PushBoard.PushType.shooky });
		board.addPush(new PushBoard.PushData { pushType = PushBoard.PushType.misteryBox, mysteryBoxGrade = 0 });
		board.addPush(new PushBoard.PushData { pushType = PushBoard.PushType.misteryBox, mysteryBoxGrade = 1 });
		// Four pushes make three cards: the second mystery box replaces the first while it waits.
		EngineHost.Step();
		Assert.True(board.obj_Board.activeSelf);
		Assert.Equal("Episode 1: 2 quests complete!", board.txt_Push.text);
		// Each step of just over showTime moves to the next card, and after the third the board
		// hides.
		EngineHost.Run(board.showTime + 0.1f);
		Assert.Equal("icon_push_roulette", board.img_Icon.spriteName);
		EngineHost.Run(board.showTime + 0.1f);
		Assert.Equal("icon_push_mysterybox", board.img_Icon.spriteName);
		EngineHost.Run(board.showTime + 0.1f);
		Assert.False(board.obj_Board.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	// Where the short date has no slashes (2024-05-31), a notice closed for today stays closed that day.
	[Fact]
	public void NoticesClosedForTodayStayClosedWhereDatesHaveNoSlashes()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The Swedish culture writes short dates with dashes; the test restores the culture in
		// finally.
		CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
		TestGame.Server.sysBanners.Add(3);
		TestGame.Server.banners.Add(1);
		try {
			TestGame.SignIn();
			Singleton<UIManager>.instance.b_FirstNoticePopup = true;
			EnterLobby();
			OpenPopup<PopupNotice>().Clicked_TodayClose();
			EngineHost.Run(0.5f);
			PopupNotice list = OpenPopup<PopupNotice>();
			Assert.Equal("banner_1", list.img_Banner.spriteName);
			list.Clicked_TodayClose();
			EngineHost.Run(0.5f);
			// The stored day uses the yyyy-MM-dd form, matching today in this culture.
			Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), PlayerPrefs.GetString("TodayNoticeDetail"));

			Singleton<UIManager>.instance.b_FirstNoticePopup = true;        // the game started again that day
			EnterLobby();
			// With today's mark stored, a fresh first notice shows no notice popup.
			Assert.Null(OpenPopup<PopupNotice>());
			Assert.Empty(EngineHost.Errors);
		}
		finally {
			CultureInfo.CurrentCulture = culture;
			TestGame.Server.sysBanners.Clear();
			TestGame.Server.banners.Clear();
		}
	}

	[Fact]
	public void TheBackKeyOnTheMapAsksAndQuits()
	{
		TestGame.SignIn();
		EnterLobby();
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step();
		PopupSystem popup = OpenPopup<PopupSystem>();
		Assert.Equal("Quit the game?", popup.txt_Desc.text);
		Assert.False(EngineHost.QuitRequested);
		// Quitting is requested only after OK; pressing the key alone does not request it.
		popup.OnClickOk();
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void TheLoadingPopupShowsATipOfTheEpisodeAndItsBar()
	{
		TestGame.SignIn();
		EnterLobby();
		Singleton<SceneManager>.instance.ChangeScene("Episode");
		// ChangeScene shows the loading popup at once, before any frame runs.
		PopupLoading loading = Singleton<PopupManager>.instance.loading;
		Transform tip = loading.tipParent.GetChild(0);
		Assert.Contains(tip.name, new[] { "TIP_01(Clone)", "TIP_02(Clone)" });
		string text = tip.Find("Sub_Label").GetComponent<BTLabel>().text;
		Assert.Contains(text, new[] { "Clear a line to burst its blocks.", "Bursting several lines at once scores more." });
		Assert.StartsWith("C_Move_", loading.charObj.name);
		Assert.Equal(0f, loading.progress.value);
		// The bar starts at 0 and reaches 1 within two seconds, and the same popup instance stays
		// in place throughout.
		Assert.True(EngineHost.RunUntil(() => loading.progress.value == 1f, 2f));       // the bar follows the scene load
		Assert.True(Singleton<PopupManager>.instance.loading == loading);
	}
}
