using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The tutorials as GameManager, PrologueUI, TutorialManager and TutorType2 run them against the
// server stand-in: the first play's guided stage (type 1) and a stage's type-2 tutorials.
public class TutorialTests
{
	const string Prologue = "PopupManager/PrologueUI(Clone)";
	const string Type2 = "PopupManager/TutorType2(Clone)";

	static PopupManager Popups { get { return Singleton<PopupManager>.instance; } }

	static bool InScene(string name)
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name && !Singleton<SceneManager>.instance.b_SceneLoading;
	}

	// Lets the bubble type out, then taps the background (the next bubble or step).
	static void TapPrologue()
	{
		EngineHost.Run(3f);
		EngineHost.Invoke(() => Popups.FindOpenPopup<PrologueUI>().onClick());
		EngineHost.Run(0.5f);
	}

	static void TapCell(GameManager gm, int x, int y)
	{
		EngineHost.Invoke(() => gm.tapCell(x + "," + y));
		EngineHost.Run(1.5f);
	}

	static bool Front(GameManager gm, int x, int y)
	{
		return gm.board.getCellInfo(x, y).tile.gameObject.layer == LayerMask.NameToLayer("IngameFront");
	}

	static string Bubble(int step, int sub)
	{
		return TestGame.Find<UILabel>(Prologue + "/Type" + step + "/" + sub + "/TextBG/text").text;
	}

	[Fact]
	public void GuidedStageWalksTheStepsAndTheGiftReturnsToTheMapsPrologue()
	{
		GameServer.User user = TestGame.SignIn();
		user.prologDone = false;
		TutorialManager.type1Step = TutorialManager.Type1Step.ingameBlockFocusFirst;     // as the map's intro step leaves it
		GlobalDataManager.episodeFilename = "Episode0";
		GlobalDataManager.mapIndex = 1;
		EngineHost.LoadScene("Ingame");
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PrologueUI>() != null, 5f), string.Join("\n", EngineHost.Errors));
		GameManager gm = GameManager.instance;
		PrologueUI ui = Popups.FindOpenPopup<PrologueUI>();
		EngineHost.Run(3f);

		// Block focus: the board dims, then the UI too with the block highlighted; the board takes no shape.
		Assert.Equal(MasterData.instance.getString("TUTORIAL_TYPE1_02_00"), Bubble(1, 0));
		Assert.True(gm.dimmed.activeSelf && !gm.dimmedUI.activeSelf);
		Assert.Equal("block_i2", ui.blockSprite.spriteName);
		TapCell(gm, 3, 0);
		Assert.Null(gm.board.getCellInfo(3, 0).block);
		TapPrologue();
		Assert.True(gm.dimmedUI.activeSelf && ui.blockHighlight.activeSelf);

		// Draw I2: the bottom two rows come over the dimmed board; placing it bursts them and moves on.
		TapPrologue();
		Assert.Equal(TutorialManager.Type1Step.ingameDrawFirst, TutorialManager.type1Step);
		Assert.True(ui.drawI2.activeSelf && !ui.bgBtn.enabled);
		Assert.True(Front(gm, 0, 0) && Front(gm, 7, 1) && !Front(gm, 0, 2));
		TapCell(gm, 3, 0);
		Assert.Equal(TutorialManager.Type1Step.ingameExplainBurstFirst, TutorialManager.type1Step);
		Assert.Null(gm.board.getCellInfo(0, 0).block);
		Assert.True(Front(gm, 0, 9) && !ui.drawI2.activeSelf);

		// Burst (2 bubbles), focus (2), draw O4; burst, focus, draw V3; burst: one bubble each.
		for (int i = 0; i < 4; i++)
			TapPrologue();
		Assert.Equal("block_o4", ui.blockSprite.spriteName);
		TapCell(gm, 3, 2);
		TapPrologue();
		TapPrologue();
		Assert.Equal(TutorialManager.Type1Step.ingameDrawThird, TutorialManager.type1Step);
		Assert.Equal("block_v3", ui.blockSprite.spriteName);
		TapCell(gm, 3, 4);
		Assert.Null(gm.board.getCellInfo(0, 5).block);
		Assert.False(ui.drawO4.activeSelf || ui.drawV3.activeSelf);
		TapPrologue();

		// The gift: the second bubble hands the choice to the buddies and OK; the stage never ended.
		Assert.Equal(TutorialManager.Type1Step.ingameGift, TutorialManager.type1Step);
		TapPrologue();
		EngineHost.Run(3f);
		Assert.Equal(MasterData.instance.getString("TUTORIAL_TYPE1_11_01"), Bubble(10, 1));
		Assert.True(ui.okayBtn.enabled && ui.characterTrans.Length == 3 && !ui.bgBtn.enabled);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		EngineHost.Invoke(() => ui.onCharSelOkay());
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupGacha>() != null, 3f));
		EngineHost.Run(3f);
		Assert.True(user.prologDone);
		EngineHost.Invoke(() => Popups.FindOpenPopup<PopupGacha>().Clicked_Ok());
		Assert.True(EngineHost.RunUntil(() => InScene("Episode") && Popups.FindOpenPopup<PrologueUI>() != null, 8f), string.Join("\n", EngineHost.Errors));
		Assert.Equal(TutorialManager.Type1Step.episodeLast, TutorialManager.type1Step);
		EngineHost.Run(3f);
		Assert.Equal(MasterData.instance.getString("TUTORIAL_TYPE1_12_00"), Bubble(11, 0));
		Assert.Empty(EngineHost.Errors);
	}

	// A signed-in user playing one stage of the given level.
	static GameManager StartStage(Level level)
	{
		TestGame.SignIn();
		Singleton<UIManager>.instance.mapData = new ThemeFile { levels = new List<Level> { level } };
		Singleton<UIManager>.instance.stageType = "normal";
		EngineHost.LoadScene("Ingame");
		Assert.True(EngineHost.RunUntil(() => GameManager.instance != null && GameManager.instance.gameState != GameState.GS_BEGIN, 5f));
		return GameManager.instance;
	}

	static Level Stage(int turns, params int[] tutorials)
	{
		return new Level { goal = (int)EN_CND.NORMAL, goalCount = 7, turn = turns, star3Score = 1000, shapes = new[] { (int)LevelShapeType.O4 }, tutorials = tutorials };
	}

	[Fact]
	public void StageTutorialsTypeOutWithTheirHighlightAndClosingReleasesTheBackKey()
	{
		TutorialManager.showCompleteTutorials.Clear();
		GameManager gm = StartStage(Stage(20, 1, 2, 99));      // 99: no such tutorial
		Assert.True(EngineHost.RunUntil(() => TestGame.Find(Type2) != null, 5f), string.Join("\n", EngineHost.Errors));
		Assert.Equal(new[] { 1, 2 }, TutorialManager.type2Tutorials);
		Assert.Equal(1, Popups.disableEscapeKey);
		GameObject mission = TestGame.Find("UI Root/Ingame/MissionUI");
		Assert.Equal(LayerMask.NameToLayer("PopupLayer"), mission.layer);

		// Typed out letter by letter, {0} being the goal count; a tap shows it all, the next goes on.
		string first = MasterData.instance.getString("TUTORIAL_TYPE2_01").Split('\t')[0];
		first = first.Substring(first.IndexOf(')') + 1).Replace("{0}", "7");
		UILabel text = TestGame.Find<UILabel>(Type2 + "/Center/Right/TextBG/text");
		EngineHost.Run(1f);
		Assert.True(text.text.Length > 0 && text.text.Length < first.Length && first.StartsWith(text.text));
		EngineHost.Invoke(() => TestGame.Find<TutorType2>(Type2).onClick());
		Assert.Equal(first, text.text);
		Assert.NotEqual(GameState.GS_PLAY, gm.gameState);

		// Every step of both tutorials, then the stage plays; the highlight went back.
		for (int i = 0; i < 8 && TestGame.Find(Type2) != null; i++) {
			EngineHost.Invoke(() => TestGame.Find<TutorType2>(Type2).onClick());
			EngineHost.Run(5f);
		}
		EngineHost.Run(0.5f);
		Assert.Null(TestGame.Find(Type2));
		Assert.Equal(0, Popups.disableEscapeKey);
		Assert.NotEqual(LayerMask.NameToLayer("PopupLayer"), mission.layer);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Assert.Equal(new[] { 1, 2 }, TutorialManager.showCompleteTutorials.OrderBy(i => i));

		// Shown ones are not shown again; the fail moment shows its own.
		gm = StartStage(Stage(1, 1, 4));
		Assert.Equal(new[] { 4 }, TutorialManager.type2Tutorials);
		Assert.Null(TestGame.Find(Type2));
		Assert.Null(TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.SUCCESS_OPEN, null));
		Assert.True(EngineHost.RunUntil(() => gm.gameState == GameState.GS_PLAY && gm.shapeManager.inputStatus == IN_STAT.READY, 5f));
		EngineHost.Invoke(() => gm.tapCell("0,0"));
		Assert.True(EngineHost.RunUntil(() => gm.endReason == EndReason.TurnEnd && gm.CFScreen.gameObject.activeSelf, 5f));
		Assert.Null(TestGame.Find(Type2));
		EngineHost.Invoke(() => gm.CFScreen.onClick());          // the fail screen's tap opens the fail popup
		Assert.True(EngineHost.RunUntil(() => TestGame.Find(Type2) != null, 8f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(5f);
		Assert.Equal(MasterData.instance.getString("TUTORIAL_TYPE2_04").Substring(7), TestGame.Find<UILabel>(Type2 + "/Center/Right/TextBG/text").text);
		Assert.Empty(EngineHost.Errors);
	}
	// The next tutorial's first bubble is typed out once, at the bubbles' own pace.
	[Fact]
	public void TheNextTutorialsFirstBubbleTypesOutOnce()
	{
		TutorialManager.showCompleteTutorials.Clear();
		StartStage(Stage(20, 1, 2));
		Assert.True(EngineHost.RunUntil(() => TestGame.Find(Type2) != null, 5f), string.Join("\n", EngineHost.Errors));
		for (int i = 0; i < 4; i++)                           // the first tutorial's two bubbles: shown whole, then on
			EngineHost.Invoke(() => TestGame.Find<TutorType2>(Type2).onClick());
		EngineHost.Run(1f);
		string first = MasterData.instance.getString("TUTORIAL_TYPE2_02").Split('\t')[0];
		string typed = TestGame.Find<UILabel>(Type2 + "/Bottom/Left/TextBG/text").text;
		Assert.StartsWith(typed, first.Substring(first.IndexOf(')') + 1));
		Assert.InRange(typed.Count(c => c != ' '), 1, 7);    // 0.5 s in, one letter each 0.1 s
		Assert.Empty(EngineHost.Errors);
	}

	// Waits for the tutorial, checks its first step's text (typed out fully by a tap), then taps it through.
	static void TapThrough(string key)
	{
		Assert.True(EngineHost.RunUntil(() => TestGame.Find(Type2) != null, 8f), key + string.Join("\n", EngineHost.Errors));
		EngineHost.Invoke(() => TestGame.Find<TutorType2>(Type2).onClick());
		string first = MasterData.instance.getString(key).Split('\t')[0];
		Assert.Equal(first.Substring(first.IndexOf(')') + 1), TestGame.Find<UILabel>(Type2 + "/Center/Right/TextBG/text").text);
		for (int i = 0; i < 6 && TestGame.Find(Type2) != null; i++) {
			EngineHost.Invoke(() => TestGame.Find<TutorType2>(Type2).onClick());
			EngineHost.Run(4f);
		}
		Assert.Null(TestGame.Find(Type2));
		Assert.Equal(0, Popups.disableEscapeKey);
	}

	[Fact]
	public void StagePopupClearKeyBoxAndGachaShowTheStagesTutorialsOnce()
	{
		Level level = IngameTests.Board(8, 6, IngameTests.Rows(0));
		level.tutorials = new[] { 6, 7, 8, 9 };
		IngameTests.SignIn(new List<Level> { level });
		TutorialManager.showCompleteTutorials.Clear();
		EngineHost.LoadScene("Episode");
		EngineHost.Run(3f);
		Singleton<UIManager>.instance.mapData = new ThemeFile { levels = new List<Level> { level } };
		GlobalDataManager.keyBlockGen = true;

		// Before the start: the +3 turns slot is highlighted while its tutorial is up.
		EngineHost.Invoke(() => PopupGameStart.sendStagePopup(0));
		Assert.True(EngineHost.RunUntil(() => TestGame.Find(Type2) != null, 5f), string.Join("\n", EngineHost.Errors));
		PopupGameStart popup = Popups.FindOpenPopup<PopupGameStart>();
		GameObject highlight = popup.list_Booster[0].transform.Find("Highlight").gameObject;
		Assert.True(highlight.activeSelf);
		TapThrough("TUTORIAL_TYPE2_06");
		Assert.False(highlight.activeSelf);

		// The clear screen's key, over the dimmed UI.
		EngineHost.Invoke(() => popup.Clicked_Start());
		GameManager gm = IngameTests.WaitForPlay();
		EngineHost.Invoke(() => gm.tapCell("7,0"));
		Assert.True(EngineHost.RunUntil(() => gm.gameState == GameState.GS_ENDUI, 5f));
		EngineHost.Invoke(() => gm.CFScreen.onClick());
		Assert.True(EngineHost.RunUntil(() => TestGame.Find(Type2) != null, 5f), string.Join("\n", EngineHost.Errors));
		Assert.Equal(LayerMask.NameToLayer("PopupLayer"), gm.clearUI.objKey.layer);
		TapThrough("TUTORIAL_TYPE2_07");

		// The mystery box's reward and the draw machine; shown ones are not shown again.
		EngineHost.Invoke(() => Popups.Open<PopupReward>().setReward(0, new BTBoxReward { resultType = "COIN", resultCount = 5 }, null));
		TapThrough("TUTORIAL_TYPE2_08");
		EngineHost.Invoke(() => Popups.Open<PopupGacha>().SetGachaInfo(null));
		TapThrough("TUTORIAL_TYPE2_09");
		EngineHost.Invoke(() => Popups.Open<PopupReward>().setReward(0, new BTBoxReward { resultType = "COIN", resultCount = 5 }, null));
		EngineHost.Run(1f);
		Assert.Null(TestGame.Find(Type2));
		TutorialManager.type2Tutorials.Clear();
		IngameTests.NoErrors();
	}
}
