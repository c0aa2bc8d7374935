/*
 * Drives challenge mode end to end through the shared test server. Each test turns the event on
 * with every best score cleared, signs a user in, enters the Challenge scene and plays a stage
 * until it ends: by the clock, by a give-up from the pause menu, or on a board with no room. The
 * private helpers hold the common waits: WaitFor blocks until a scene is active and done loading,
 * Play blocks until the GameManager takes input, and Tap sets UIButton.current before calling a
 * handler. Each test turns the event flag off again in finally, because the server outlives the
 * test.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// Challenge mode against the server stand-in: the lobby's challenge button, the Challenge scene, a
// time-limit stage started with a booster and ended by the time, then the other ends (the pause's
// give-up after an item use, no room).
public class ChallengeTests
{
	const string Panel = "UI Root/UICam/Panel_Challenge";

	// The event on, with no scores yet (the server is shared by the tests).
	static Server Event()
	{
		// Every user's challengeBest is cleared because the rankings read back later would
		// otherwise still hold scores left by earlier tests on the same server.
		Server server = TestGame.Server;
		foreach (User u in server.users.Values)
			u.challengeBest.Clear();
		server.challenge = true;
		return server;
	}

	static User SignIn()
	{
		User user = TestGame.SignIn();
		// The character code is set on the client's user data after sign-in, not on the server's
		// User object.
		GlobalDataManager.UserData.userCharCode = "C_CH01_001";
		return user;
	}

	static bool InScene(string name)
	{
		// Both checks are needed: the name alone could already match while the SceneManager
		// singleton still reports b_SceneLoading.
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name && !Singleton<SceneManager>.instance.b_SceneLoading;
	}

	static void WaitFor(string scene)
	{
		// Waits up to 10 seconds; on a timeout the message gives the scene name and every error
		// the engine host collected. The extra half second lets the scene's start-up run before
		// its UI is read.
		Assert.True(EngineHost.RunUntil(() => InScene(scene), 10f), scene + "\n" + string.Join("\n", EngineHost.Errors));
		EngineHost.Run(0.5f);
	}

	static void Tap(string path, Action<GameObject> handler)
	{
		GameObject go = TestGame.Find(path);
		// UIButton.current is set inside the same Invoke as the handler, so the handler runs as a
		// click of that button and can read which button was pressed.
		EngineHost.Invoke(() => { UIButton.current = go.GetComponent<UIButton>(); handler(go); });
		EngineHost.Run(0.5f);
	}

	static string Text(string path)
	{
		return TestGame.Find<UILabel>(path).text;
	}

	static GameManager Play()
	{
		// The null check comes first so the reads of gameState and shapeManager that follow never
		// touch a missing instance; the stage counts as playable only once input is READY.
		Assert.True(EngineHost.RunUntil(() => GameManager.instance != null && GameManager.instance.gameState == GameState.GS_PLAY
			&& GameManager.instance.shapeManager.inputStatus == IN_STAT.READY, 10f), string.Join("\n", EngineHost.Errors));
		return GameManager.instance;
	}

	static ChallengeScene Scene()
	{
		return TestGame.Find<ChallengeScene>(Panel);
	}

	[Fact]
	public void ChallengeFromTheLobbyPlaysATimeLimitStageAndReturns()
	{
		Server server = Event();
		try {
			User rival = server.CreateUser();
			rival.userName = "Rival";
			// The rival's only best score is under key 2, worth 1200.
			rival.challengeBest[2] = 1200;
			User user = SignIn();
			user.itemStock["BS_CTBOMB"] = 1;
			// Stage 1's limit is cut to 3 seconds so that the 4-second run below outlasts it;
			// finally sets it back to 60.
			server.challengeStages[0].timeLimit = 3;

			EngineHost.LoadScene("Episode");
			WaitFor("Episode");
			Singleton<PopupManager>.instance.closeAllPopup();
			GameObject btn = TestGame.Find("UI Root/UICam/Panel_UIRight/obj_Btns/ChallengeBtn");
			Assert.True(btn.activeSelf);
			Tap("UI Root/UICam/Panel_UIRight/obj_Btns/ChallengeBtn", go => go.GetComponentInParent<PanelUIRight>().onChallengeBtn());
			WaitFor("Challenge");

			Assert.Equal("00:03", Text(Panel + "/Stages/Stage1/txt_Time"));
			Assert.Equal("2,500", Text(Panel + "/Stages/Stage3/txt_Score"));
			Assert.Equal("1. Rival 1,200", Text(Panel + "/txt_Ranking"));
			// "-" is the own-rank text before the user has any score; after one play it becomes
			// "2. 0".
			Assert.Equal("-", Text(Panel + "/txt_MyRank"));
			Assert.Equal("1", Text(Panel + "/Boosters/BS_CTBOMB/Count"));

			Tap(Panel + "/Boosters/BS_SWAP", go => Scene().Clicked_Booster());        // not owned: stays unchosen
			Tap(Panel + "/Boosters/BS_CTBOMB", go => Scene().Clicked_Booster());
			Assert.False(TestGame.Find(Panel + "/Boosters/BS_SWAP/Check").activeSelf);
			Assert.True(TestGame.Find(Panel + "/Boosters/BS_CTBOMB/Check").activeSelf);
			Tap(Panel + "/Stages/Stage1", go => Scene().Clicked_Stage());
			GameManager gm = Play();
			// Starting the stage spends the chosen booster (1 to 0) and sets challengePlaying to 1
			// on the server.
			Assert.Equal(0, user.itemStock["BS_CTBOMB"]);
			Assert.Equal(1, user.challengePlaying);
			Assert.Equal("TIMELIMIT", Singleton<UIManager>.instance.stageType);
			Assert.Equal("00:03", gm.timeUI.txt_Time.text);

			// Four seconds against a three-second limit: the play must end with NoTime, show the
			// try-again popup and set challengePlaying back to 0.
			EngineHost.Run(4f);
			Assert.Equal(EndReason.NoTime, gm.endReason);
			Assert.True(gm.challengeTryAgain.gameObject.activeSelf);
			Assert.Equal(0, user.challengePlaying);
			Assert.Equal("2", gm.challengeTryAgain.txt_Rank.text);      // 0 points, behind the rival

			EngineHost.Invoke(() => gm.challengeTryAgain.Clicked_Close());
			WaitFor("Challenge");
			// The user's 0 now has its own ranking row, shown under the userId because this user
			// has no name set.
			Assert.Equal("1. Rival 1,200\n2. " + user.userId + " 0", Text(Panel + "/txt_Ranking"));
			Assert.Equal("2. 0", Text(Panel + "/txt_MyRank"));
			Assert.Empty(EngineHost.Errors);

			Tap(Panel + "/BTN_Back", go => Scene().Clicked_Back());
			WaitFor("Episode");
			// Going back to the lobby clears the static GameManager.challengeStage.
			Assert.Null(GameManager.challengeStage);
		}
		finally {
			server.challenge = false;
			server.challengeStages[0].timeLimit = 60;
		}
	}

	// An in-game item used in a challenge stage goes as challengeproc; the pause's give-up ends the
	// play (challengeend) and returns to the Challenge scene.
	[Fact]
	public void AnItemUsedAndTheGiveUpOfAChallengeStageGoToTheServer()
	{
		Server server = Event();
		try {
			User user = SignIn();
			user.itemStock["IT_MGCBRUSH"] = 2;
			EngineHost.LoadScene("Challenge");
			WaitFor("Challenge");
			Tap(Panel + "/Stages/Stage2", go => Scene().Clicked_Stage());
			GameManager gm = Play();
			// Stage 2's clock starts at 01:30.
			Assert.Equal("01:30", gm.timeUI.txt_Time.text);

			// tapItem spends one brush on the server (2 to 1) and puts the game into
			// GS_CHANGE_BLOCK; the tip is closed and two seconds run before the pause.
			EngineHost.Invoke(() => gm.tapItem("IT_MGCBRUSH"));
			EngineHost.Run(0.5f);
			Assert.Equal(1, user.itemStock["IT_MGCBRUSH"]);
			Assert.Equal(GameState.GS_CHANGE_BLOCK, gm.gameState);
			EngineHost.Invoke(() => gm.closeItemTip());
			EngineHost.Run(2f);

			// Pause, then the pause menu's main button, then OK on the system popup is the give-up
			// path. It must clear challengePlaying and store a best score under key 2.
			EngineHost.Invoke(() => gm.setPause(true));
			EngineHost.Run(0.5f);
			PauseUI pause = Singleton<PopupManager>.instance.FindOpenPopup<PauseUI>();
			EngineHost.Invoke(() => pause.Clicked_Main());
			EngineHost.Run(0.5f);
			EngineHost.Invoke(() => Singleton<PopupManager>.instance.FindOpenPopup<PopupSystem>().OnClickOk());
			WaitFor("Challenge");
			Assert.Equal(0, user.challengePlaying);
			Assert.True(user.challengeBest.ContainsKey(2));
			// The own-rank line is "1. " plus that best score with thousand separators, whatever
			// score the play left.
			Assert.Equal("1. " + StringHelper.toMonetaryString(user.challengeBest[2]), Text(Panel + "/txt_MyRank"));
			Assert.Empty(EngineHost.Errors);
		}
		finally {
			server.challenge = false;
		}
	}

	// A challenge stage whose shape fits nowhere ends through the fail screen's TIMELIMIT branch:
	// challengeend, the try-again popup, back to the Challenge scene.
	[Fact]
	public void NoRoomInAChallengeStageEndsItWithTheTryAgainPopup()
	{
		Server server = Event();
		try {
			User user = SignIn();
			// Every cell of the board is NORMAL and O4 is the only shape, so no placement exists
			// from the start.
			int[] full = Enumerable.Repeat((int)EN_DOL.NORMAL, IngameDefines.xSize * IngameDefines.ySize).ToArray();
			var map = new ThemeFile { levels = { new Level { star3Score = 800, blocks = full, shapes = new[] { (int)LevelShapeType.O4 }, optionset = new[] { 20 } } } };
			// The level file goes to Challenge.ep under persistentDataPath; the NoRoom end
			// asserted below shows that stage 1 plays this board.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Challenge.ep"), Newtonsoft.Json.JsonConvert.SerializeObject(map));
			EngineHost.LoadScene("Challenge");
			WaitFor("Challenge");
			Tap(Panel + "/Stages/Stage1", go => Scene().Clicked_Stage());
			// Play is not called here because the stage ends without input, so the test waits for
			// the try-again popup instead.
			Assert.True(EngineHost.RunUntil(() => GameManager.instance != null && GameManager.instance.challengeTryAgain.gameObject.activeSelf, 10f));
			Assert.Equal(EndReason.NoRoom, GameManager.instance.endReason);
			Assert.Equal(0, user.challengePlaying);
			// Rank 1, because Event cleared every other score.
			Assert.Equal("1", GameManager.instance.challengeTryAgain.txt_Rank.text);

			EngineHost.Invoke(() => GameManager.instance.challengeTryAgain.Clicked_Close());
			WaitFor("Challenge");
			Assert.Equal("1. 0", Text(Panel + "/txt_MyRank"));
			Assert.Empty(EngineHost.Errors);
		}
		finally {
			server.challenge = false;
		}
	}
}
