using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;

// The Ingame scene as GameManager runs it against the server stand-in: stage popup and start,
// play, clear, fail with continue, pause, the character; then the board rules they rest on.
public class IngameTests
{
	internal const int N = -1;   // no block

	// A signed-in user (as a login and the lobby leave it) with the master data read and the
	// given levels as the episode map.
	internal static GameServer.User SignIn(List<Level> levels, string charCode = "C_CH01_001")
	{
		TestGame.NewPlayer();
		GameServer.User user = TestGame.Server.CreateUser();
		GlobalDataManager.ClearUserData();
		GlobalDataManager.UserData.userID = user.userId;
		GlobalDataManager.UserData.accessToken = user.accessToken;
		GlobalDataManager.UserData.userCharCode = charCode;
		GlobalDataManager.UserData.playChaData = new CharacterData { charCode = charCode, tierNo = 1, level = 1 };
		GlobalDataManager.UserData.userHeart = user.heart;
		Singleton<NetworkManager>.instance.hmac = user.hmacKey;
		Singleton<UIManager>.instance.mapData = new ThemeFile { levels = levels };
		Singleton<UIManager>.instance.stageType = "normal";
		foreach (string ep in Directory.GetFiles(TestGame.Server.DataFolder, "*.ep"))      // as the data loader leaves them
			File.Copy(ep, Path.Combine(Application.persistentDataPath, Path.GetFileName(ep)), true);
		TestGame.LoadMasterData();
		return user;
	}

	internal static GameManager WaitForPlay()
	{
		Assert.True(EngineHost.RunUntil(() => GameManager.instance != null && GameManager.instance.gameState == GameState.GS_PLAY
			&& GameManager.instance.shapeManager.inputStatus == IN_STAT.READY, 5f), string.Join("\n", EngineHost.Errors));
		return GameManager.instance;
	}

	internal static GameManager StartStage(Level level, string charCode = "C_CH01_001")
	{
		SignIn(new List<Level> { level }, charCode);
		EngineHost.LoadScene("Ingame");
		return WaitForPlay();
	}

	internal static GameServer.User Me()
	{
		return TestGame.Server.users[GlobalDataManager.UserData.userID];
	}

	internal static Level Board(int goalCount, int turns, int[] blocks, params LevelShapeType[] shapes)
	{
		return new Level { goal = (int)EN_CND.NORMAL, goalCount = goalCount, turn = turns, star3Score = 2000, blocks = blocks,
			shapes = shapes.Select(s => (int)s).DefaultIfEmpty((int)LevelShapeType.D1).ToArray() };
	}

	// Blocks on the rows given, on every cell but the last column's.
	internal static int[] Rows(params int[] rows)
	{
		int[] blocks = Enumerable.Repeat(N, IngameDefines.xSize * IngameDefines.ySize).ToArray();
		foreach (int y in rows)
			for (int x = 0; x < IngameDefines.xSize - 1; x++)
				blocks[y * IngameDefines.xSize + x] = (int)EN_DOL.NORMAL;
		return blocks;
	}

	// No row is full and no 2x2 square is empty: each row misses its first (even rows) or last
	// (odd rows) cell; row 0 misses (6, 0) too.
	internal static int[] AlmostFull()
	{
		int[] blocks = Enumerable.Repeat((int)EN_DOL.NORMAL, IngameDefines.xSize * IngameDefines.ySize).ToArray();
		for (int y = 0; y < IngameDefines.ySize; y++)
			blocks[y * IngameDefines.xSize + (y % 2 == 0 ? 0 : IngameDefines.xSize - 1)] = N;
		blocks[6] = N;
		return blocks;
	}

	internal static void Tap(GameManager gm, int x, int y)
	{
		gm.tapCell(x + "," + y);
		EngineHost.Run(1f);
	}

	internal static void NoErrors()
	{
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	[Fact]
	public void StagePopupStartSpendsAHeartAndLoadsTheStage()
	{
		var levels = JsonReader.Deserialize<ThemeFile>(File.ReadAllText(Path.Combine(TestGame.Server.DataFolder, "Episode1.ep"))).levels;
		GameServer.User user = SignIn(levels);
		user.StageRecord(1).bestScore = 900;
		user.StageRecord(1).star = 2;
		bool opened = false, closed = false;
		EngineHost.LoadScene("Episode");
		EngineHost.Run(3f);
		NoErrors();

		PopupGameStart.sendStagePopup(0, () => opened = true, () => closed = true);
		EngineHost.Run(0.5f);
		PopupGameStart popup = Singleton<PopupManager>.instance.FindOpenPopup<PopupGameStart>();
		Assert.True(opened && popup != null);
		Assert.Equal("900", popup.txt_BestScore.text);
		Assert.Equal(2, popup.list_Star.Count(s => s.activeSelf));
		Assert.Equal(900, GlobalDataManager.bestScore);
		Assert.Equal(900, Singleton<UIManager>.instance.list_StageRankData.Single().score);

		popup.Clicked_Close();
		EngineHost.Run(0.5f);
		Assert.True(closed);

		TestGame.Find<StageIcon>("UI Root/UICam/Panel_Episode/ScrollView/Map/Stage/Stage_01").Clicked_Stage();
		EngineHost.Run(0.5f);
		GlobalDataManager.UserData.userHeart = 0;
		Singleton<PopupManager>.instance.FindOpenPopup<PopupGameStart>().Clicked_Start();
		EngineHost.Run(0.5f);
		Assert.NotNull(Singleton<PopupManager>.instance.FindOpenPopup<PopupGoods>());
		Assert.Equal(5, user.heart);

		GlobalDataManager.UserData.userHeart = 5;
		user.heartTime = DateTime.UtcNow.AddHours(-1);           // full since long ago: the refill counts from the start
		Singleton<PopupManager>.instance.FindOpenPopup<PopupGameStart>().Clicked_Start();
		GameManager gm = WaitForPlay();
		EngineHost.Invoke(() => EngineHost.SendApplicationPause(false));     // a heartbeat
		EngineHost.Run(0.5f);
		Assert.Equal(4, user.heart);
		Assert.Equal(4, GlobalDataManager.UserData.userHeart);
		Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
		Assert.Null(Singleton<PopupManager>.instance.loading);
		Assert.Equal("20", gm.txt_Turn.text);
		Assert.Equal(10, gm.statistics.MissionGoalCount);
		NoErrors();
	}

	[Fact]
	public void PlayBurstsFullRowsAndMovesMissionScoreAndStars()
	{
		GameManager gm = StartStage(Board(20, 5, Rows(0, 1), LevelShapeType.I2, LevelShapeType.O4));
		Assert.Equal("5", gm.txt_Turn.text);
		Assert.Equal("block_i2", gm.blockUI.img_Current.spriteName);
		Assert.Equal("block_o4", gm.blockUI.img_Next.spriteName);
		Tap(gm, 7, 0);                                      // the I2 fills (7,0) and (7,1)
		Assert.Equal("4", gm.txt_Turn.text);
		Assert.Equal("block_o4", gm.blockUI.img_Current.spriteName);
		Assert.True(gm.board.isEmpty(0, 0) && gm.board.isEmpty(7, 1));
		Assert.Equal(16, gm.statistics.MissionCount);
		Assert.Equal(2, gm.statistics.BurstCount);
		Assert.Equal("16", gm.missionUI.txt_Current.text);
		Assert.Equal(16 * 10 + 100 * 2 * 2, gm.statistics.Score);
		Assert.Equal("560", gm.scoreUI.txt_Score.text);
		Assert.True(gm.scoreUI.list_Star[0].transform.GetChild(0).gameObject.activeSelf);    // past 19% of the bar
		Assert.False(gm.scoreUI.list_Star[1].transform.GetChild(0).gameObject.activeSelf);
		Assert.Empty(TestGame.Find("GameManager/Board/Blocks").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf));
		NoErrors();
	}

	[Fact]
	public void ClearRecordsTheStageAndShowsTheClearUI()
	{
		GameManager gm = StartStage(Board(8, 6, Rows(0)));
		Tap(gm, 7, 0);
		EngineHost.Run(1f);
		GameServer.User user = Me();
		Assert.Equal(GameState.GS_ENDUI, gm.gameState);
		Assert.Equal(180 + 5 * 300, user.StageRecord(1).bestScore);
		Assert.Equal(2, user.StageRecord(1).star);
		Assert.Equal(2, user.stageMaxOpen);
		Assert.Equal(1000 + 20, user.freeCoin);
		Assert.Equal(30, user.characters["C_CH01_001"].exp);
		Assert.True(gm.CFScreen.clearScreen.activeSelf);
		Assert.Equal(0, Singleton<UIManager>.instance.lastClearStageIndex);
		Assert.Equal(1, Singleton<UIManager>.instance.nextStageOpenFlag);

		gm.CFScreen.onClick();
		EngineHost.Run(2f);
		Assert.True(gm.clearUI.gameObject.activeSelf);
		Assert.Equal("x20", gm.clearUI.txt_RewardNum.text);
		Assert.Equal("1,680", gm.clearUI.txt_ScoreNum.text);
		Assert.Equal(2, gm.clearUI.list_Star.Count(s => s.activeSelf));
		Assert.True(gm.clearUI.obj_BestScore.activeSelf);
		NoErrors();

		Assert.False(gm.rankUpUI.gameObject.activeSelf);     // no friend on the stage
		gm.clearUI.Clicked_NextStage();
		EngineHost.Run(0.5f);
		Assert.Equal(1, Singleton<UIManager>.instance.lastOpenStageIndex);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Episode", 5f));

		PlayerPrefs.SetInt("t3char", 1);                     // the clear's exp, as the Character scene shows it
		CharacterTests.EnterCharacterScene();
		Assert.Equal(string.Format("{0:P0}", 0.3f), CharacterTests.Text("obj_MyChaInfo/txt_Exp"));
	}

	[Fact]
	public void FailOnTurnEndContinuesForFiveRubiesOrOpensTheRubyShop()
	{
		GameManager gm = StartStage(Board(20, 1, Rows(0)));
		GameServer.User user = Me();
		Tap(gm, 0, 5);
		Assert.Equal(EndReason.TurnEnd, gm.endReason);
		Assert.True(gm.CFScreen.obj_NoTurn.activeSelf);
		gm.CFScreen.onClick();
		EngineHost.Run(0.5f);
		Assert.True(gm.failUI.continuePopup.activeInHierarchy);
		Assert.Equal(MasterData.instance.getString("ITEM_RESULT_5_TITLE"), gm.failUI.txt_HelpItemName.text);

		gm.failUI.Clicked_Continue();                       // no rubies: the shop
		EngineHost.Run(1f);
		PopupGoods shop = Singleton<PopupManager>.instance.FindOpenPopup<PopupGoods>();
		Assert.NotNull(shop);
		shop.Clicked_Close();
		EngineHost.Run(0.5f);
		EngineHost.Errors.Clear();                          // the shop's own table (PopupGoods) is not this part's

		user.freeRuby = 7;
		GlobalDataManager.UserData.userRuby = 7;           // as the last reply would have it
		gm.failUI.Clicked_Continue();
		EngineHost.Run(2f);
		NoErrors();
		Assert.Equal(2, user.freeRuby);
		Assert.Equal(1, user.StageRecord(1).continues);
		Assert.False(gm.failUI.gameObject.activeSelf);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Assert.Equal("5", gm.txt_Turn.text);
		Tap(gm, 7, 0);
		Assert.Equal("4", gm.txt_Turn.text);
	}

	[Fact]
	public void FailOnNoRoomContinuesWithTheKingHammerOnThreeRows()
	{
		GameManager gm = StartStage(Board(100, 9, AlmostFull(), LevelShapeType.D1, LevelShapeType.O4));
		GameServer.User user = Me();
		user.freeRuby = 5;
		GlobalDataManager.UserData.userRuby = 5;
		Tap(gm, 6, 0);                                      // no row is full; the O4 fits nowhere
		Assert.Equal(EndReason.NoRoom, gm.endReason);
		Assert.True(gm.board.getCellInfo(0, 0).tile.spaceTile.gameObject.activeSelf);  // the empty cells lit
		gm.CFScreen.onClick();
		EngineHost.Run(0.5f);
		Assert.Equal(MasterData.instance.getString("ITEM_RESULT_HAM_TITLE"), gm.failUI.txt_HelpItemName.text);

		gm.failUI.Clicked_Continue();
		EngineHost.Run(1f);
		Assert.Equal(0, user.freeRuby);
		Assert.Equal(GameState.GS_BIGKINGHAMMER, gm.gameState);
		Assert.True(gm.hammerUI.gameObject.activeSelf);

		Tap(gm, 2, 6);                                      // the hammer's row: 5..7 burst
		gm.hammerUI.onOkayBtn();
		EngineHost.Run(2f);
		NoErrors();
		for (int y = 5; y <= 7; y++)
			Assert.Equal(IngameDefines.xSize, Enumerable.Range(0, IngameDefines.xSize).Count(x => gm.board.isEmpty(x, y)));
		Assert.False(gm.board.isEmpty(1, 4));
		Assert.False(gm.board.isEmpty(1, 8));
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Assert.Equal(IN_STAT.READY, gm.shapeManager.inputStatus);
	}

	[Fact]
	public void DecliningTheContinueShowsTheRankingThenLeaves()
	{
		GameManager gm = StartStage(Board(20, 1, Rows(0)));
		GameServer.User user = Me();
		user.StageRecord(1).bestScore = 700;
		Tap(gm, 0, 5);
		gm.CFScreen.onClick();
		EngineHost.Run(0.5f);
		gm.failUI.Clicked_ContinuePopupClose();
		EngineHost.Run(1f);
		Assert.True(gm.failUI.tryagainPopup.activeSelf);
		Assert.False(gm.failUI.continuePopup.activeSelf);
		Assert.True(gm.failUI.BottomFriendRank.obj_Guest.activeSelf);
		Assert.Equal(700, Singleton<UIManager>.instance.list_StageRankData.Single().score);

		gm.failUI.Clicked_TryAgain();                       // the stage popup for the same stage
		EngineHost.Run(1f);
		NoErrors();
		Assert.Equal(1, user.StageRecord(1).fails);
		Assert.NotNull(Singleton<PopupManager>.instance.FindOpenPopup<PopupGameStart>());
	}

	// A continue tapped after the decline, while the ranking is still on its way, is ignored:
	// the ranking's reply shows the retry panel and no continue is bought.
	[Fact]
	public void ContinueTappedWhileTheRankingLoadsIsIgnored()
	{
		GameManager gm = StartStage(Board(20, 1, Rows(0)));
		GameServer.User user = Me();
		user.freeRuby = 5;
		GlobalDataManager.UserData.userRuby = 5;
		Tap(gm, 0, 5);
		gm.CFScreen.onClick();
		EngineHost.Run(0.5f);
		gm.failUI.Clicked_ContinuePopupClose();
		Assert.True(EngineHost.RunUntil(() => TestGame.Find("PopupManager/FrontPanel/PopupWait(Clone)")?.activeSelf == true, 1f));
		gm.failUI.Clicked_Continue();
		EngineHost.Run(2f);
		NoErrors();
		Assert.True(gm.failUI.tryagainPopup.activeInHierarchy);
		Assert.Equal(0, user.StageRecord(1).continues);
		Assert.Equal(5, user.freeRuby);
	}

	// Rows chosen again for the king hammer keep its marker's particle boxes as the first showing made them.
	[Fact]
	public void HammerRowsChosenAgainKeepTheMarkersParticleWidth()
	{
		GameManager gm = StartStage(Board(100, 9, AlmostFull(), LevelShapeType.D1, LevelShapeType.O4));
		Me().freeRuby = 5;
		GlobalDataManager.UserData.userRuby = 5;
		Tap(gm, 6, 0);
		gm.CFScreen.onClick();
		EngineHost.Run(0.5f);
		gm.failUI.Clicked_Continue();
		EngineHost.Run(1f);
		ParticleSystem violet = TestGame.Find<ParticleSystem>("UI Root/Ingame/HammerUI/Item_hamer_square/Particle_violet");
		Assert.Equal(0.8f, violet.shape.box.x, 3);          // the full board: 0.2 off
		Tap(gm, 2, 6);
		Tap(gm, 3, 4);
		Assert.Equal(0.8f, violet.shape.box.x, 3);
	}

	[Fact]
	public void PauseTogglesSoundResumesAndGivesUp()
	{
		GameManager gm = StartStage(Board(20, 5, Rows(0)));
		gm.Clicked_Pause();
		EngineHost.Run(0.5f);
		PauseUI pause = Singleton<PopupManager>.instance.FindOpenPopup<PauseUI>();
		Assert.NotNull(pause);
		Assert.True(gm.pause);
		Assert.False(gm.placeShape(7, 0));
		Assert.Equal(MasterData.instance.getString("HINT_01"), pause.txt_HintDesc.text);
		bool bgm = Singleton<SoundManager>.instance.bgmEnable;
		pause.onSoundToggle();
		Assert.Equal(!bgm, Singleton<SoundManager>.instance.bgmEnable);
		Assert.Equal(!bgm, pause.soundButton.transform.Find("On").gameObject.activeSelf);
		pause.onSoundToggle();

		pause.Clicked_Close();
		EngineHost.Run(0.5f);
		Assert.False(gm.pause);
		Assert.Null(Singleton<PopupManager>.instance.FindOpenPopup<PauseUI>());
		Assert.True(gm.placeShape(7, 0));
		EngineHost.Run(1f);

		gm.Clicked_Pause();
		EngineHost.Run(0.5f);
		Singleton<PopupManager>.instance.FindOpenPopup<PauseUI>().Clicked_Main();
		EngineHost.Run(0.5f);
		NoErrors();
		Singleton<PopupManager>.instance.FindOpenPopup<PopupSystem>().OnClickOk();
		EngineHost.Run(0.5f);
		Assert.Equal(1, Me().StageRecord(1).fails);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Episode", 5f));
	}

	[Fact]
	public void TouchingTheCharacterShowsItsSkillBalloon()
	{
		GameManager gm = StartStage(Board(20, 5, Rows(0)), "C_CH02_001");
		Assert.False(gm.skillDescBalloon.activeSelf);
		gm.touchCharacter.Clicked_Character();
		Assert.True(gm.skillDescBalloon.activeSelf);
		Assert.Equal("+10% score for each line cleared", gm.skillDescBalloon.GetComponentInChildren<BTLabel>().text);
		EngineHost.Run(2f);
		Assert.False(gm.skillDescBalloon.activeSelf);       // it hides again after it has shown
		NoErrors();

		gm = StartStage(Board(20, 5, Rows(0)));             // NONE_SKILL: no balloon
		gm.touchCharacter.Clicked_Character();
		Assert.False(gm.skillDescBalloon.activeSelf);
	}

	// The mission counter changed again while its last change still plays: it goes on from the
	// last value and ends at its own scale.
	[Fact]
	public void MissionCountChangedTwiceInARowEndsAtItsScale()
	{
		GameManager gm = StartStage(Board(20, 5, Rows(0)));
		Transform counter = gm.missionUI.parentCurrent.transform;
		Vector3 scale = counter.localScale;
		gm.missionUI.setMissionCount(3, 20);
		EngineHost.Run(0.1f);
		gm.missionUI.setMissionCount(5, 20);
		Assert.Equal("3", gm.missionUI.txt_Current.text);
		EngineHost.Run(1f);
		Assert.Equal("5", gm.missionUI.txt_Current.text);
		Assert.Equal(scale, counter.localScale);
	}

	// Seven basic shapes: the block change item lays all seven out on one row.
	[Fact]
	public void BlockChangeLaysSevenShapesOnOneRow()
	{
		GameServer.User user = SignIn(new List<Level> { Board(20, 5, Rows(0), LevelShapeType.I2, LevelShapeType.I3, LevelShapeType.V3,
			LevelShapeType.O4, LevelShapeType.S4, LevelShapeType.Z4, LevelShapeType.J4) });
		user.itemStock["IT_MGCBRUSH"] = 1;
		user.stagePlaying = 1;
		Singleton<UIManager>.instance.list_ItemStateData = new List<ItemStateData> { new ItemStateData { itemCode = "IT_MGCBRUSH", itemAmount = 1 } };
		EngineHost.LoadScene("Ingame");
		GameManager gm = WaitForPlay();
		EngineHost.Invoke(() => gm.tapItem("IT_MGCBRUSH"));
		EngineHost.Run(0.5f);
		Assert.Equal(Enumerable.Repeat(65f, 7), Enumerable.Range(0, 7)
			.Select(i => TestGame.Find("UI Root/Ingame/BottomItemTipUI/BlockChangeUI/Block" + i).transform.localPosition.y));
		NoErrors();
	}

	// A block's passing animation, which runs on GameManager, stops when the block stops it.
	[Fact]
	public void StoppingAPassingBlockStopsItsAnimation()
	{
		GameManager gm = StartStage(Board(100, 9, Rows(5)));
		Block block = gm.board.getCellInfo(0, 5).block;
		block.doPassingAnimation(global::Board.idxToPosition(0, 2));
		block.stopPassingAnimation();
		EngineHost.Run(0.15f);
		Assert.Equal(Vector3.one, block.transform.localScale);
		NoErrors();
	}

	// Board rules: a shape goes only on empty cells, a full row bursts, blocks with vitality take
	// damage first, a shape that fits nowhere (nor the pocket's) ends the stage.
	[Fact]
	public void BoardRules()
	{
		GameManager gm = StartStage(Board(100, 9, Rows(0, 1), LevelShapeType.I2));
		Assert.False(gm.placeShape(0, 0));                  // taken
		Assert.False(gm.placeShape(7, 9));                  // sticks out of the board
		Assert.True(gm.placeShape(7, 0));                   // I2 fills (7,0) and (7,1): both rows burst
		EngineHost.Run(1f);
		Assert.Equal(2, gm.statistics.BurstCount);
		Assert.Equal(16 * 10 + 400, gm.statistics.Score);
		Assert.Empty(Enumerable.Range(0, 8).Where(x => !gm.board.isEmpty(x, 0) || !gm.board.isEmpty(x, 1)));

		int[] junk = Rows(0);
		junk[0] = (int)EN_DOL.JUNK;
		gm = StartStage(Board(100, 9, junk));
		Tap(gm, 7, 0);
		Assert.False(gm.board.isEmpty(0, 0));               // the brick took a hit and stays
		Assert.Equal(EN_DOL.JUNK, gm.board.getCellInfo(0, 0).block.dolKind);

		SignIn(new List<Level> { Board(100, 9, AlmostFull(), LevelShapeType.O4) });
		EngineHost.LoadScene("Ingame");
		Assert.True(EngineHost.RunUntil(() => GameManager.instance.endReason == EndReason.NoRoom, 5f));
		Assert.Equal(GameState.GS_END, GameManager.instance.gameState);
	}

	// A clear whose score passes a friend's shows RankUpUI with that friend.
	[Fact]
	public void ClearPassingAFriendShowsRankUp()
	{
		GameServer.User friend = TestGame.Server.CreateUser();
		friend.snsId = "fb-friend";
		friend.snsType = 1;
		friend.userName = "Friend";
		friend.StageRecord(1).bestScore = 1000;
		GameManager gm = StartStage(Board(8, 6, Rows(0)));
		Me().snsFriends.Add(new SNSFriendData { snsId = "fb-friend", userType = 1 });
		Tap(gm, 7, 0);
		EngineHost.Run(1f);
		gm.CFScreen.onClick();
		EngineHost.Run(1f);
		NoErrors();
		Assert.True(gm.rankUpUI.gameObject.activeSelf);
		Assert.Equal("Friend", gm.rankUpUI.otherRankData.txt_Name.text);
		Assert.Equal("1,680", gm.clearUI.BottomFriendRank.txt_GuestMyScore.text);    // a guest sees the top entry
	}
}
