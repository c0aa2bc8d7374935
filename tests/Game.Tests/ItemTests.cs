using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;
using static IngameTests;

// Boosters before a stage and the in-game items, the pocket, the mission intro and the time-limit
// stage, as GameManager runs them against the server stand-in; then the rules they rest on.
public class ItemTests
{
	// A tap on a button: UIButton.current is that button while its handler runs.
	static void Press(string path, Action handler)
	{
		// The button is looked up before the handler runs, so a wrong path fails here and not
		// inside the handler.
		UIButton.current = TestGame.Find<UIButton>(path);
		EngineHost.Invoke(handler);
		// Reset right after the handler, so a later direct handler call in the same test does not
		// see this button as pressed.
		UIButton.current = null;
		// Half a second lets a popup the handler opened, or a server reply it waited on, arrive
		// before the caller asserts.
		EngineHost.Run(0.5f);
	}

	static T Popup<T>() where T : Component
	{
		// Gives null when no popup of that type is open, which the Assert.Null checks below rely
		// on.
		return Singleton<PopupManager>.instance.FindOpenPopup<T>();
	}

	static string Slot(int i, string child)
	{
		// With an empty child the path ends in "/", and callers trim it to reach the slot itself:
		// Slot(2, "") becomes ".../Booster2".
		return "PopupManager/PopupGameStart(Clone)/Boosters/Booster" + i + "/" + child;
	}

	// A stage whose board has one row but its last cell filled, with an item owned and the stage started on the server.
	static GameManager StageWithItem(int[] blocks, int owned, params LevelShapeType[] shapes)
	{
		Level level = Board(20, 5, blocks, shapes);
		GameServer.User user = SignIn(new List<Level> { level });
		// Stock goes on both sides: tapItem reads the client's list, while the server checks its
		// own stock, as the refusal test below shows when the two disagree.
		user.itemStock["IT_MGCBRUSH"] = owned;
		// Stage 1 is set in play on the server because the scene is loaded directly, without the
		// popup's start.
		user.stagePlaying = 1;
		Singleton<UIManager>.instance.list_ItemStateData = new List<ItemStateData> { new ItemStateData { itemCode = "IT_MGCBRUSH", itemAmount = owned } };
		EngineHost.LoadScene("Ingame");
		return WaitForPlay();
	}

	[Fact]
	public void StagePopupOffersBoostersToBuyAndChooseAndTheStartSpendsThem()
	{
		var levels = JsonReader.Deserialize<ThemeFile>(File.ReadAllText(Path.Combine(TestGame.Server.DataFolder, "Episode1.ep"))).levels;
		GameServer.User user = SignIn(levels);
		user.itemStock["BS_DBLBLOCK"] = 2;
		user.freeRuby = 10;
		GlobalDataManager.UserData.userRuby = 10;
		GlobalDataManager.swap = true;                      // left from an earlier popup: dropped
		EngineHost.LoadScene("Episode");
		EngineHost.Run(3f);
		PopupGameStart.sendStagePopup(0);
		EngineHost.Run(0.5f);
		// The list order is also the slot order: slot 0 is BS_ADDTURN with none owned ("+"), and
		// slot 2 is BS_DBLBLOCK showing its 2.
		Assert.Equal(new[] { "BS_ADDTURN", "BS_CTBOMB", "BS_DBLBLOCK", "BS_SWAP" }, Singleton<UIManager>.instance.list_Item.Select(i => i.itemCode));
		Assert.Equal("icon_BS_ADDTURN", TestGame.Find<UISprite>(Slot(0, "Icon")).spriteName);
		Assert.Equal("+", TestGame.Find<UILabel>(Slot(0, "Count")).text);
		Assert.Equal("2", TestGame.Find<UILabel>(Slot(2, "Count")).text);
		Assert.False(GlobalDataManager.swap);

		PopupGameStart popup = Popup<PopupGameStart>();
		Press(Slot(2, "").TrimEnd('/'), popup.Clicked_Booster);      // owned: chosen
		Assert.True(GlobalDataManager.boosterDoubleBlk && TestGame.Find(Slot(2, "Check")).activeSelf);
		Press(Slot(0, "").TrimEnd('/'), popup.Clicked_Booster);      // none: the offers
		PopupBuyItem buy = Popup<PopupBuyItem>();
		Assert.Equal("8", buy.list_BuyItemInfo[1].txt_Price.text);
		Assert.False(buy.list_BuyItemInfo[3].obj_Item.activeSelf);
		// Offer 0 costs 3 rubies (10 before, 7 after); once bought, the booster counts 1 and is
		// chosen at once.
		buy.list_BuyItemInfo[0].Clicked_Item();
		buy.selectBuyItemUI.Clicked_BuyItem();
		EngineHost.Run(1f);
		Assert.Equal(MasterData.instance.getString("POP_BUY_COMPLETE"), Popup<PopupSystem>().txt_Desc.text);
		Popup<PopupSystem>().OnClickOk();
		EngineHost.Run(1f);
		Assert.Null(Popup<PopupBuyItem>());
		Assert.Equal(7, user.freeRuby);
		Assert.True(GlobalDataManager.plus3);
		Assert.Equal("1", TestGame.Find<UILabel>(Slot(0, "Count")).text);
		Assert.True(TestGame.Find(Slot(0, "Check")).activeSelf);

		popup.Clicked_Start();
		GameManager gm = WaitForPlay();
		// The start spends one of each chosen booster: BS_ADDTURN 1 to 0, BS_DBLBLOCK 2 to 1. The
		// client's list follows the server.
		Assert.Equal(0, user.itemStock["BS_ADDTURN"]);
		Assert.Equal(1, user.itemStock["BS_DBLBLOCK"]);
		Assert.Equal(1, Singleton<UIManager>.instance.list_ItemStateData.Single(i => i.itemCode == "BS_DBLBLOCK").itemAmount);
		// The stage's 20 turns plus the 3 from BS_ADDTURN.
		Assert.Equal("23", gm.txt_Turn.text);
		NoErrors();
	}

	[Fact]
	public void AStartWithABoosterNotOwnedIsRefusedWholeAndKeepsTheHeart()
	{
		var levels = JsonReader.Deserialize<ThemeFile>(File.ReadAllText(Path.Combine(TestGame.Server.DataFolder, "Episode1.ep"))).levels;
		GameServer.User user = SignIn(levels);
		user.itemStock["BS_ADDTURN"] = 1;
		EngineHost.LoadScene("Episode");
		EngineHost.Run(3f);
		PopupGameStart.sendStagePopup(0);
		EngineHost.Run(0.5f);
		Press(Slot(0, "").TrimEnd('/'), Popup<PopupGameStart>().Clicked_Booster);
		GlobalDataManager.superBomb = true;                 // chosen but not owned
		Popup<PopupGameStart>().Clicked_Start();
		EngineHost.Run(1f);
		// The whole start is refused, so BS_ADDTURN is not spent even though it was chosen and
		// owned. The heart stays at 5, no play is counted and the scene stays Episode.
		Assert.Equal(MasterData.instance.getString("ERROR_NOT_ENOUGH_ITEM"), Popup<PopupSystem>().txt_Desc.text);
		Assert.Equal(1, user.itemStock["BS_ADDTURN"]);
		Assert.Equal(5, user.heart);
		Assert.Equal(0, user.StageRecord(1).plays);
		Assert.Equal("Episode", SceneManager.GetActiveScene().name);
		// Clears the error the refusal leaves, so later checks start empty.
		EngineHost.Errors.Clear();
	}

	[Fact]
	public void BoostersChosenTakeEffectInTheStageOnce()
	{
		SignIn(new List<Level> { Board(20, 5, Rows(0), LevelShapeType.I2, LevelShapeType.O4) });
		// Setting the four flags directly stands in for choosing them in the popup.
		GlobalDataManager.plus3 = GlobalDataManager.superBomb = GlobalDataManager.boosterDoubleBlk = GlobalDataManager.swap = true;
		EngineHost.LoadScene("Ingame");
		GameManager gm = WaitForPlay();
		// The stage consumes the flags when it starts, so each applies to this stage only.
		Assert.False(GlobalDataManager.plus3 || GlobalDataManager.superBomb || GlobalDataManager.boosterDoubleBlk || GlobalDataManager.swap);
		// 5 turns plus 3 gives 8. The super bomb is put first, which pushes the I2 to next.
		Assert.Equal("8", gm.txt_Turn.text);
		Assert.Equal("block_bomb_super", gm.blockUI.img_Current.spriteName);
		Assert.Equal("block_i2", gm.blockUI.img_Next.spriteName);
		Assert.True(gm.btn_Swap.activeSelf);

		gm.Clicked_Swap();                                  // the swap: no turn used
		Assert.Equal("block_i2", gm.blockUI.img_Current.spriteName);
		Assert.Equal("block_bomb_super", gm.blockUI.img_Next.spriteName);
		Assert.Equal("8", gm.txt_Turn.text);
		Tap(gm, 7, 0);                                      // row 0 bursts: 8 goal blocks, counted twice
		Assert.Equal(16, gm.statistics.MissionCount);
		// With the I2 placed, the bomb that the swap moved to next becomes current again.
		Assert.Equal("block_bomb_super", gm.blockUI.img_Current.spriteName);
		NoErrors();
	}

	[Fact]
	public void BlockChangeItemSwapsTheCurrentShapeForABasicOne()
	{
		GameManager gm = StageWithItem(Rows(0), 1, LevelShapeType.I2, LevelShapeType.O4, LevelShapeType.V3, LevelShapeType.HorizontalBomb);
		EngineHost.Invoke(() => gm.tapItem("IT_MGCBRUSH"));
		EngineHost.Run(0.5f);
		// The tap spends the item on the server (1 to 0), and the button shows "+" for none left.
		Assert.Equal(0, Me().itemStock["IT_MGCBRUSH"]);
		Assert.Equal("+", TestGame.Find<UILabel>("UI Root/Ingame/Items/IT_MGCBRUSH/Count").text);
		Assert.Equal(GameState.GS_CHANGE_BLOCK, gm.gameState);
		Assert.True(gm.blockUI.obj_ItemUse.activeSelf);
		string block = "UI Root/Ingame/BottomItemTipUI/BlockChangeUI/Block";
		// Only the stage's basic shapes fill slots, in level order; the HorizontalBomb is left out
		// and unused slots stay hidden.
		Assert.Equal(new[] { "block_i2", "block_o4", "block_v3" },
			Enumerable.Range(0, 7).Select(i => TestGame.Find(block + i)).Where(b => b.activeSelf).Select(b => b.GetComponent<UISprite>().spriteName));
		Assert.False(gm.placeShape(0, 3));                  // no play while choosing

		// Block1 is the second shown slot, the O4.
		Press(block + "1", gm.blockChangeUI.onBlockSelect);
		Assert.Equal("block_o4", gm.blockUI.img_Current.spriteName);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Tap(gm, 0, 3);                                      // the O4 goes down; the tip closes
		Assert.False(gm.board.isEmpty(1, 4));
		Assert.False(gm.bottomItemTipUI.gameObject.activeSelf || gm.blockUI.obj_ItemUse.activeSelf);
		NoErrors();
	}

	[Fact]
	public void BlockChangeToAShapeThatFitsNowhereIsRefusedAndPlayGoesOn()
	{
		// AlmostFull has no empty 2x2 square, so Block1, the O4, can go nowhere.
		GameManager gm = StageWithItem(AlmostFull(), 2, LevelShapeType.D1, LevelShapeType.O4);
		EngineHost.Invoke(() => gm.tapItem("IT_MGCBRUSH"));
		EngineHost.Run(0.5f);
		Press("UI Root/Ingame/BottomItemTipUI/BlockChangeUI/Block1", gm.blockChangeUI.onBlockSelect);
		Assert.Equal(MasterData.instance.getString("POP_ITEM_UNABLE_DESC"), Popup<PopupSystem>().txt_Desc.text);
		Assert.Equal("block_d1", gm.blockUI.img_Current.spriteName);
		Popup<PopupSystem>().OnClickOk();
		EngineHost.Run(0.5f);
		Assert.False(gm.bottomItemTipUI.gameObject.activeSelf);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Assert.Equal(IN_STAT.READY, gm.shapeManager.inputStatus);
		// The tap spent one of the two owned; the refused choice does not give it back.
		Assert.Equal(1, Me().itemStock["IT_MGCBRUSH"]);
		NoErrors();
	}

	[Fact]
	public void AnItemNotOwnedIsOfferedAndUsedOnceBoughtAndTheServerRefusesAnUnownedUse()
	{
		GameManager gm = StageWithItem(Rows(0), 0, LevelShapeType.I2, LevelShapeType.O4);
		GameServer.User user = Me();
		user.freeCoin = 500;
		GlobalDataManager.UserData.userCoin = 500;
		EngineHost.Invoke(() => gm.tapItem("IT_MGCBRUSH"));
		EngineHost.Run(0.5f);
		PopupBuyItem buy = Popup<PopupBuyItem>();
		// With none owned, the tap opens the buy offers and the game waits in the menu state.
		Assert.Equal(GameState.GS_MENU, gm.gameState);
		buy.list_BuyItemInfo[0].Clicked_Item();
		buy.selectBuyItemUI.Clicked_BuyItem();
		EngineHost.Run(1f);
		Popup<PopupSystem>().OnClickOk();
		EngineHost.Run(1f);
		// Offer 0 costs 200 coins (500 to 300). The bought item is used right away, so the stock
		// is back to 0 and block change is active.
		Assert.Equal(300, user.freeCoin);
		Assert.Equal(0, user.itemStock["IT_MGCBRUSH"]);     // bought one, used it
		Assert.Equal(GameState.GS_CHANGE_BLOCK, gm.gameState);
		gm.closeItemTip();
		Assert.Equal(GameState.GS_PLAY, gm.gameState);

		Singleton<UIManager>.instance.list_ItemStateData[0].itemAmount = 1;     // the client thinks it has one
		EngineHost.Invoke(() => gm.tapItem("IT_MGCBRUSH"));
		EngineHost.Run(0.5f);
		// The server's stock is 0, so it refuses the use and block change never starts.
		Assert.Equal(MasterData.instance.getString("ERROR_NOT_ENOUGH_ITEM"), Popup<PopupSystem>().txt_Desc.text);
		Assert.NotEqual(GameState.GS_CHANGE_BLOCK, gm.gameState);
		EngineHost.Errors.Clear();
	}

	[Fact]
	public void PocketKeepsTheShapeAsideAndGivesItBack()
	{
		GameManager gm = StartStage(Board(20, 5, Rows(0), LevelShapeType.I2, LevelShapeType.O4, LevelShapeType.V3));
		// An empty pocket opens its tip with the screen dimmed; onCloseBtn backs out without
		// keeping anything.
		gm.Clicked_Pocket();
		Assert.Equal(GameState.GS_POCKET_USE, gm.gameState);
		Assert.True(TestGame.Find("UI Root/Ingame/PocketUI/Tip").activeSelf && gm.dimmedUI.activeSelf);
		gm.pocketUI.onCloseBtn();                           // back: nothing kept
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Assert.Equal(EN_CNST.NA, gm.shapeManager.pocketBlock);

		gm.Clicked_Pocket();
		// The current I2 is kept aside and the O4 moves up to current.
		gm.pocketUI.onApplyPocket();
		Assert.Equal(EN_CNST.I2, gm.shapeManager.pocketBlock);
		Assert.Equal("block_o4", gm.blockUI.img_Current.spriteName);
		Assert.Equal("block_i2", TestGame.Find<UISprite>("UI Root/Ingame/PocketUI/PocketBG/Block").spriteName);
		Assert.False(TestGame.Find("UI Root/Ingame/PocketUI/Tip").activeSelf || gm.dimmedUI.activeSelf);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		gm.Clicked_Pocket();                                // full: no tip
		Assert.Equal(GameState.GS_PLAY, gm.gameState);

		Tap(gm, 0, 3);                                      // the O4
		// The pocket gives the I2 back as current. The V3 stays next, the pocket empties and its
		// background hides.
		gm.pocketUI.onPocketClick();
		EngineHost.Run(0.5f);
		Assert.Equal("block_i2", gm.blockUI.img_Current.spriteName);
		Assert.Equal("block_v3", gm.blockUI.img_Next.spriteName);
		Assert.Equal(EN_CNST.NA, gm.shapeManager.pocketBlock);
		Assert.False(TestGame.Find("UI Root/Ingame/PocketUI/PocketBG").activeSelf);
		NoErrors();
	}

	[Fact]
	public void MissionPopupShowsTheGoalAtTheStart()
	{
		Level level = Board(12, 5, Rows(0));
		// A MINERAL goal shows the note icon and the goal count of 12.
		level.goal = (int)EN_CND.MINERAL;
		SignIn(new List<Level> { level });
		EngineHost.LoadScene("Ingame");
		GameManager gm = null;
		// gm is caught in the lambda so the popup can be checked while the stage is still in
		// GS_READY.
		Assert.True(EngineHost.RunUntil(() => (gm = GameManager.instance) != null && gm.gameState == GameState.GS_READY && gm.missionPopup.gameObject.activeSelf, 3f));
		Assert.Equal("note", gm.missionPopup.icon.spriteName);
		Assert.Equal("Burst 12 music notes", gm.missionPopup.desc.text);
		Assert.Equal("X 12", gm.missionPopup.count.text);
		// No shape goes down while the intro is up.
		Assert.False(gm.placeShape(0, 3));
		// Play starts only once the intro has gone.
		WaitForPlay();
		Assert.False(gm.missionPopup.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void TimeLimitStageCountsDownStepsTheSpeedAndEndsWithNoTime()
	{
		Level level = Board(0, 0, Rows(0), LevelShapeType.I2);
		level.optionset = new[] { (int)OptionType.F5, (int)OptionType.S10 };
		// SignIn's map gets a plain board; the time-limit level is written as Challenge.ep beside
		// the episode files SignIn copied.
		SignIn(new List<Level> { Board(20, 5, null), });
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "Challenge.ep"), JsonWriter.Serialize(new ThemeFile { levels = new List<Level> { level } }));
		Singleton<UIManager>.instance.stageType = "TIMELIMIT";
		// challengeStage and stageType are shared state, so the finally block resets them for
		// later tests.
		GameManager.challengeStage = new ChallengeStageInfo { eventTplId = 1, stage = 1, stageType = "TIMELIMIT", timeLimit = 12, score = 500 };
		try {
			EngineHost.LoadScene("Ingame");
			GameManager gm = WaitForPlay();
			Assert.False(gm.missionPopup.gameObject.activeSelf);
			// The 12-second limit shows as "00:12", and the turn counter shows "-".
			Assert.Equal("00:12", gm.timeUI.txt_Time.text);
			Assert.Equal("-", gm.txt_Turn.text);
			Assert.Equal(0.8f, gm.timeMission.getFallingTime(), 3);
			Tap(gm, 7, 0);                                  // no turn counted; the row bursts
			Assert.Equal(1, gm.statistics.BurstCount);
			// Going from 00:12 to 00:06 takes six seconds of engine time.
			Assert.True(EngineHost.RunUntil(() => gm.timeUI.txt_Time.text == "00:06", 6f));
			Assert.Equal(0.73f, gm.timeMission.getFallingTime(), 3);   // a fast step after 5 seconds
			// The remaining six seconds run out, and the stage ends with NoTime.
			Assert.True(EngineHost.RunUntil(() => gm.gameState == GameState.GS_END, 7f));
			Assert.Equal("00:00", gm.timeUI.txt_Time.text);
			Assert.Equal(EndReason.NoTime, gm.endReason);
		}
		finally {
			GameManager.challengeStage = null;
			Singleton<UIManager>.instance.stageType = "normal";
		}
	}
}
