/*
 * Exercises the Character scene reached from the lobby's bottom panel: the equipped character's
 * level and experience display, the character and collection tables with their sorting and
 * owned-only filter, equipping from the selection menu, limit breaks paid in coins, and coin and
 * ticket draws in PopupGacha. It also covers the prologue that hands over the first character, the
 * first-visit tutorial pages and the gacha preview prefab on its own. State lives on the shared
 * server's User objects, which each test edits before entering the scene so that the scene reads
 * it on load. SignIn stores the t3char preference so the tutorial pages stay closed; only the
 * tutorial test deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

// The Character scene as PanelCharacterList, its tables, the selection menu and PopupGacha join it
// against the server stand-in: entering from the lobby, the tables, equipping, the coin limit
// break, the draws.
public class CharacterTests
{
	const string Panel = "UI Root/UICam/PanelCharacterList";

	static PopupManager Popups { get { return Singleton<PopupManager>.instance; } }

	static GameServer.User SignIn()
	{
		GameServer.User user = TestGame.SignIn();
		PlayerPrefs.SetInt("t3char", 1);
		return user;
	}

	static void Own(GameServer.User user, string code, int exp = 0)
	{
		TestGame.Server.GiveCharacter(user, code);
		user.characters[code].exp = exp;
		// acqTime is raised by the number of characters now owned, so each character given through
		// Own sorts as newer than every one given before it; the Latest order relies on this.
		user.characters[code].acqTime += user.characters.Count;    // later than those owned before
	}

	static bool InScene(string name)
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name && !Singleton<SceneManager>.instance.b_SceneLoading;
	}

	// The lobby, then its bottom panel's character button.
	internal static PanelCharacterList EnterCharacterScene()
	{
		EngineHost.LoadScene("Episode");
		// The lobby counts as ready once pushBoard exists and the top panel is active; the extra
		// second lets its opening work finish before the character button is invoked.
		Assert.True(EngineHost.RunUntil(() => EpisodeManager.pushBoard != null && Popups.panelUITop != null && Popups.panelUITop.gameObject.activeSelf, 5f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(1f);
		EngineHost.Invoke(() => TestGame.Find<PanelUIBottom>("UI Root/UICam/Panel_UIBottom").Clicked_Character());
		// The wait lasts until list_TargetBuddy has entries, so the table reads that follow see
		// filled rows. The value returned is the static CharacterSceneManager.characterList, which
		// the first test checks is the panel's own component.
		Assert.True(EngineHost.RunUntil(() => InScene("Character") && TestGame.Find<PanelCharacterList>(Panel) != null
			&& TestGame.Find<PanelCharacterList>(Panel).list_TargetBuddy.Count > 0, 5f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(1f);
		return CharacterSceneManager.characterList;
	}

	internal static string Text(string path)
	{
		return TestGame.Find<UILabel>(Panel + "/" + path).text;
	}

	static List<CharacterItem> Cells()
	{
		// Objects still named CharacterItem are left out; the rest are taken as the table's cells,
		// in child order.
		return TestGame.Find(Panel + "/tb_Buddy").GetComponentsInChildren<CharacterItem>().Where(c => c.name != "CharacterItem").ToList();
	}

	[Fact]
	public void CharacterSceneShowsTheEquippedCharacterAndBackReturnsToTheLobby()
	{
		GameServer.User user = SignIn();
		user.characters["C_CH01_001"].exp = 250;                // level 2 (100) of 3 (300): 75%
		PanelCharacterList list = EnterCharacterScene();

		Assert.Same(list, TestGame.Find<PanelCharacterList>(Panel));
		Assert.True(TestGame.Find(Panel + "/obj_MyChaInfo").activeSelf);
		Assert.NotNull(list.spine_MyCha);
		Assert.Equal("Lv.2", Text("obj_MyChaInfo/txt_Lv"));
		// The expected text is built with the same {0:P0} format, so the check does not depend on
		// the culture's percent style.
		Assert.Equal(string.Format("{0:P0}", 0.75f), Text("obj_MyChaInfo/txt_Exp"));
		Assert.Equal(0.75f, TestGame.Find<UIProgressBar>(Panel + "/obj_MyChaInfo/pb_ExpGauge").value, 3);
		Assert.Equal("No skill", Text("obj_MyChaInfo/txt_Skill"));
		// obj_LevelLook is shown in the limit-break test, where the level is past the cap; at
		// level 2 it stays hidden.
		Assert.False(TestGame.Find(Panel + "/obj_MyChaInfo/obj_LevelLook").activeSelf);

		// Escape leaves the scene for the lobby.
		EngineHost.PressKey(KeyCode.Escape);
		Assert.True(EngineHost.RunUntil(() => InScene("Episode"), 5f));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TablesListEveryCharacterSortedAndFilteredAndTheCollections()
	{
		GameServer.User user = SignIn();
		Own(user, "C_CH06_001", 3000);
		PanelCharacterList list = EnterCharacterScene();

		// Latest: owned first (newest first), then by grade.
		Assert.Equal(7, Cells().Count);
		// With C_CH06_001 added, all seven characters are listed: the two owned ones first, the
		// newest given first. Cells from index 2 on are locked, and cell 1, the equipped
		// C_CH01_001, carries the INUSE badge.
		Assert.Equal("C_CH06_001", list.list_TargetBuddy[0].charcode);
		Assert.Equal(new[] { "C_CH06_001", "C_CH01_001" }, list.list_TargetBuddy.Take(2).Select(c => c.charcode));
		Assert.False(Cells()[0].obj_Lock.activeSelf);
		Assert.True(Cells()[2].obj_Lock.activeSelf);
		Assert.Equal(GoodsBadgeType.INUSE, Cells()[1].obj_BadgeEvent.type);

		// The sort menu has to be opened before grade is chosen; the result runs by tier from
		// highest to lowest: 3, 3, 2, 2, 1, 1, 1.
		EngineHost.Invoke(() => list.Clicked_SortStart());
		EngineHost.Run(0.5f);
		EngineHost.Invoke(() => list.Clicked_SortGrade());
		EngineHost.Run(0.5f);
		Assert.Equal(new[] { 3, 3, 2, 2, 1, 1, 1 }, list.list_TargetBuddy.Select(c => c.tier));

		// The owned-only toggle cuts both the list and the table's loadCount to the two owned
		// characters, within the call, since no frames are run before the checks.
		EngineHost.Invoke(() => list.Clicked_ToggleOwn());
		Assert.Equal(2, list.list_TargetBuddy.Count);
		Assert.Equal(2, TestGame.Find<UITableView>(Panel + "/tb_Buddy").loadCount);

		EngineHost.Invoke(() => list.Clicked_TabBuddyList());
		Assert.True(TestGame.Find(Panel + "/tb_Collection").activeSelf);
		CollectionItem set = TestGame.Find<CollectionItem>(Panel + "/tb_Collection/CollectionItem_0");
		Assert.Equal("The seven friends", set.txt_Name.text);
		Assert.False(set.obj_Lock.activeSelf);
		Assert.Equal(GoodsBadgeType.NONE, set.obj_BadgeEvent.type);
		Assert.Empty(EngineHost.Errors);

		// All seven owned: the set's reward waits (NEW).
		foreach (string code in MasterData.instance.GetCharInfoDataList().Select(c => c.charcode))
			if (!user.characters.ContainsKey(code))
				Own(user, code);
		// Once every character in the master list is owned, Init(false) rebuilds the panel so the
		// set and its badge are computed again.
		EngineHost.Invoke(() => list.Init(false));
		EngineHost.Run(0.5f);
		Assert.Equal(GoodsBadgeType.NEW, list.obj_BadgeSetEffect.type);
		Assert.Equal(GoodsBadgeType.NEW, TestGame.Find<CollectionItem>(Panel + "/tb_Collection/CollectionItem_0").obj_BadgeEvent.type);
	}

	[Fact]
	public void SelectingAnOwnedCharacterEquipsItAndTheLobbyShowsIt()
	{
		GameServer.User user = SignIn();
		Own(user, "C_CH04_001", 500);
		PanelCharacterList list = EnterCharacterScene();
		// The cell is matched through its index into list_TargetBuddy rather than by its position
		// among the cells.
		CharacterItem cell = Cells().First(c => list.list_TargetBuddy[c.index].charcode == "C_CH04_001");

		EngineHost.Invoke(() => cell.Clicked_Item());
		CharacterSelectItem menu = TestGame.Find<CharacterSelectItem>(Panel + "/obj_BuddySelectItem");
		Assert.True(menu.gameObject.activeSelf);
		Assert.Equal("+30% score for three lines cleared at once", menu.txt_Skill.text);
		// Use must equip on the server (curCharCode) and on the client, close the menu, move INUSE
		// to this cell and update the skill line.
		EngineHost.Invoke(() => menu.Clicked_Use());
		EngineHost.Run(0.5f);

		Assert.Equal("C_CH04_001", user.curCharCode);
		Assert.Equal("C_CH04_001", GlobalDataManager.UserData.userCharCode);
		Assert.False(menu.gameObject.activeSelf);
		Assert.Equal(GoodsBadgeType.INUSE, cell.obj_BadgeEvent.type);
		Assert.Equal("+30% score for three lines cleared at once", Text("obj_MyChaInfo/txt_Skill"));

		EngineHost.Invoke(() => list.Clicked_Back());
		Assert.True(EngineHost.RunUntil(() => InScene("Episode"), 5f));
		EngineHost.Run(1f);
		// The client's code still holds after the lobby has loaded again.
		Assert.Equal("C_CH04_001", GlobalDataManager.UserData.userCharCode);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void LimitBreakWithCoinsRaisesTheCapOrOffersTheCoinShop()
	{
		GameServer.User user = SignIn();
		user.characters["C_CH01_001"].exp = 5500;               // level 11 of a cap of 10
		PanelCharacterList list = EnterCharacterScene();
		Assert.True(TestGame.Find(Panel + "/obj_MyChaInfo/obj_LevelLook").activeSelf);
		// The label stays at Lv.10, the cap, while the experience is already worth level 11.
		Assert.Equal("Lv.10", Text("obj_MyChaInfo/txt_Lv"));

		EngineHost.Invoke(() => list.Clicked_LookLv());
		PopupSystem confirm = Popups.FindOpenPopup<PopupSystem>();
		Assert.Equal(SYSTEMPOPUP_TYPE.CHARACTERBREAK, confirm.type);
		// OK on the CHARACTERBREAK confirmation raises breakCount to 1 and leaves 500 coins in
		// both the server's freeCoin and the client's userCoin; the result then shows Lv.11.
		EngineHost.Invoke(() => confirm.OnClickOk());
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupGacha>() != null, 3f));
		PopupGacha gacha = Popups.FindOpenPopup<PopupGacha>();
		EngineHost.Run(0.5f);
		Assert.Equal(1, user.characters["C_CH01_001"].breakCount);
		Assert.Equal(500, user.freeCoin);
		Assert.Equal(500, GlobalDataManager.UserData.userCoin);
		Assert.True(gacha.obj_Result.activeSelf);
		Assert.Equal("Lv.11", gacha.txt_CharLevel.text);
		EngineHost.Invoke(() => gacha.Clicked_Ok());
		EngineHost.Run(1f);
		Assert.Null(Popups.FindOpenPopup<PopupGacha>());
		Assert.Equal("Lv.11", Text("obj_MyChaInfo/txt_Lv"));
		Assert.False(TestGame.Find(Panel + "/obj_MyChaInfo/obj_LevelLook").activeSelf);

		// The next break costs 1000 coins: 500 are too few, so the coin shop is offered.
		user.characters["C_CH01_001"].exp = 50 * 16 * 17;
		EngineHost.Invoke(() => list.Init(false));
		EngineHost.Run(0.5f);
		EngineHost.Invoke(() => list.Clicked_LookLv());
		EngineHost.Invoke(() => Popups.FindOpenPopup<PopupSystem>().OnClickOk());
		EngineHost.Run(0.5f);
		// With too few coins the break is not made: breakCount and freeCoin stay as they were, and
		// OK on the INGAME_BUY_CASH popup opens PopupGoods.
		PopupSystem lack = Popups.FindOpenPopup<PopupSystem>();
		Assert.Equal(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, lack.type);
		EngineHost.Invoke(() => lack.OnClickOk());
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupGoods>() != null, 3f));
		Assert.Equal(1, user.characters["C_CH01_001"].breakCount);
		Assert.Equal(500, user.freeCoin);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void GachaDrawsWithCoinsOrTicketsRevealsAndRedrawsTheList()
	{
		GameServer.User user = SignIn();
		user.freeCoin = 1500;
		user.coinGachaTicket = 1;
		// A seeded Random makes the server's draws repeat the same way on every run.
		TestGame.Server.gachaRandom = new System.Random(7);
		PanelCharacterList list = EnterCharacterScene();

		EngineHost.Invoke(() => list.Clicked_Gacha());
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupGacha>() != null, 3f));
		PopupGacha gacha = Popups.FindOpenPopup<PopupGacha>();
		Assert.Equal("1", gacha.txt_CoinTicket.text);

		// The ticket goes first, then 1000 coins; each draw is revealed after the machine's animation.
		for (int draw = 1; draw <= 2; draw++) {
			// In each pass the result is still hidden half a second in and shown after another two
			// seconds. The drawn name must belong to an owned character, which holds for a new
			// character and for a repeat alike, and OK brings the machine back.
			EngineHost.Invoke(() => gacha.Clicked_CoinGacha());
			EngineHost.Run(0.5f);
			Assert.False(gacha.obj_Result.activeSelf);
			EngineHost.Run(2f);
			Assert.True(gacha.obj_Result.activeSelf);
			Assert.Contains(gacha.txt_CharName.text, user.characters.Keys.Select(MasterData.instance.getString));
			EngineHost.Invoke(() => gacha.Clicked_Ok());
			Assert.True(gacha.obj_Machine.activeSelf);
		}
		// After the two draws the ticket is spent and the coins have gone from 1500 to 500.
		Assert.Equal(0, user.coinGachaTicket);
		Assert.Equal(500, user.freeCoin);

		// 500 coins are too few: the popup offers the shop and sends nothing.
		EngineHost.Invoke(() => gacha.Clicked_CoinGacha());
		EngineHost.Run(0.5f);
		Assert.Equal(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, Popups.FindOpenPopup<PopupSystem>().type);
		Assert.Equal(500, user.freeCoin);
		EngineHost.Invoke(() => Popups.FindOpenPopup<PopupSystem>().OnClickClose());
		EngineHost.Run(0.5f);

		EngineHost.Invoke(() => gacha.Clicked_Close());
		EngineHost.Run(1f);
		Assert.Null(Popups.FindOpenPopup<PopupGacha>());
		// Closing the popup rebuilds list_Buddy with one entry per owned character.
		Assert.Equal(user.characters.Count, list.list_Buddy.Count);
		Assert.Empty(EngineHost.Errors);
	}

	static PrologueUI Prologue()
	{
		return Popups.FindOpenPopup<PrologueUI>();
	}

	// Taps the prologue's background until its step is over (each tap shows the whole text, the next advances).
	static void TapThrough(PrologueUI prologue, int taps)
	{
		for (int i = 0; i < taps; i++) {
			// Each tap waits 0.4 seconds first, so the text has started before the tap shows it
			// whole or moves on.
			EngineHost.Run(0.4f);
			EngineHost.Invoke(() => prologue.onClick());
		}
	}

	[Fact]
	public void PrologueRunsOnTheMapHandsTheFirstBuddyOverAndEnds()
	{
		GameServer.User user = SignIn();
		// With prologDone false and the step at episodeStart, loading the lobby opens PrologueUI.
		user.prologDone = false;
		TutorialManager.type1Step = TutorialManager.Type1Step.episodeStart;
		EngineHost.LoadScene("Episode");
		EngineHost.Run(0.5f);
		Assert.True(EngineHost.RunUntil(() => Prologue() != null, 5f), string.Join("\n", EngineHost.Errors));
		EngineHost.Run(3f);
		Assert.Equal(MasterData.instance.getString("TUTORIAL_TYPE1_01_00"), TestGame.Find<UILabel>("PopupManager/PrologueUI(Clone)/Type0/0/TextBG/text").text);

		// The intro's two bubbles, then the first in-game tutorial stage.
		TapThrough(Prologue(), 4);
		Assert.True(EngineHost.RunUntil(() => InScene("Ingame"), 5f), string.Join("\n", EngineHost.Errors));
		Assert.Equal(TutorialManager.Type1Step.ingameBlockFocusFirst, TutorialManager.type1Step);

		// The gift step: the server ends the prologue once and the first buddy is revealed.
		EngineHost.LoadScene("Episode");
		// The step is set to noNeed as the lobby loads, and PrologueUI is opened by hand,
		// initialized and put on ingameGift before its OK is pressed.
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		EngineHost.Run(2f);
		PrologueUI gift = Popups.Open<PrologueUI>();
		gift.initialize();
		gift.setTarget((int)TutorialManager.Type1Step.ingameGift);
		EngineHost.Invoke(() => gift.onCharSelOkay());
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupGacha>() != null, 3f));
		PopupGacha gacha = Popups.FindOpenPopup<PopupGacha>();
		EngineHost.Run(2.5f);
		// The server has marked the prologue done, and the first character, C_CH01_001, is
		// revealed as new.
		Assert.True(user.prologDone);
		Assert.Equal(MasterData.instance.getString("C_CH01_001"), gacha.txt_CharName.text);
		Assert.True(gacha.obj_New.activeSelf);
		EngineHost.Invoke(() => gacha.Clicked_Ok());
		EngineHost.Run(1f);
		Assert.Null(Popups.FindOpenPopup<PopupGacha>());
		Assert.True(Popups.panelUITop.gameObject.activeSelf);

		// Back on the map the last step ends the prologue.
		TutorialManager.type1Step = TutorialManager.Type1Step.episodeLast;
		EngineHost.LoadScene("Episode");
		EngineHost.Run(0.5f);
		Assert.True(EngineHost.RunUntil(() => Prologue() != null, 5f));
		// From episodeLast, six taps finish the text; the step becomes noNeed and the prologue
		// closes.
		TapThrough(Prologue(), 6);
		EngineHost.Run(1f);
		Assert.Equal(TutorialManager.Type1Step.noNeed, TutorialManager.type1Step);
		Assert.Null(Prologue());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TutorialPagesOnTheFirstVisitAndAllCollections()
	{
		GameServer.User user = SignIn();
		// With t3char deleted, the first visit opens the three tutorial pages, and the key is
		// written back as 1 as soon as they open.
		PlayerPrefs.DeleteKey("t3char");
		PanelCharacterList list = EnterCharacterScene();

		TextureScroller pages = TestGame.Find<TextureScroller>("PopupManager/TextureScroller(Clone)");
		Assert.NotNull(pages);
		Assert.Equal("1/3", pages.txt_Page.text);
		Assert.Equal(1, PlayerPrefs.GetInt("t3char", -1));
		// Three Next clicks go past the last page and close the scroller, and disableEscapeKey
		// returns to 0.
		for (int i = 0; i < 3; i++)
			EngineHost.Invoke(() => pages.Clicked_Next());
		EngineHost.Run(0.2f);
		Assert.Null(TestGame.Find("PopupManager/TextureScroller(Clone)"));
		Assert.Equal(0, Popups.disableEscapeKey);

		EngineHost.Invoke(() => list.Clicked_AllCollection());
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupAllCollection>() != null, 3f));
		PopupAllCollection all = Popups.FindOpenPopup<PopupAllCollection>();
		CollectionItem set = all.tb_Collection.GetCellList()[0].GetComponent<CollectionItem>();
		Assert.Equal("The seven friends", set.txt_Name.text);
		Assert.False(set.obj_Lock.activeSelf);
		EngineHost.Invoke(() => all.Clicked_Close());
		EngineHost.Run(0.5f);
		Assert.Null(Popups.FindOpenPopup<PopupAllCollection>());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void GachaPreviewStartsFrozenPlaysSkipsAndRewinds()
	{
		TestGame.NewPlayer();
		// The preview is built straight from the prefab, with no scene. Its animator starts at
		// speed 0 and its effects panel at depth 3010.
		GameObject preview = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Popup/GachaTemporary"));
		GachaTemporary gacha = preview.GetComponent<GachaTemporary>();
		Animator animator = preview.GetComponent<Animator>();
		Func<float> played = () => animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		Assert.Equal(0f, animator.speed);
		Assert.Equal(3010, preview.transform.Find("Effects").GetComponent<UIPanel>().depth);

		// onGachaStart enters Gacha_simulation with the normalized time at 0.333, and after 0.3
		// seconds playback has passed 0.6. Skip jumps to 0.9, restart returns to 0, and close
		// deactivates the object.
		EngineHost.Invoke(() => gacha.onGachaStart());
		Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Gacha_simulation"));
		Assert.Equal(0.333f, played(), 3);
		EngineHost.Run(0.3f);
		Assert.True(played() > 0.6f);
		EngineHost.Invoke(() => gacha.onSkipBtn());
		Assert.Equal(0.9f, played(), 3);

		EngineHost.Invoke(() => gacha.onRestart());
		EngineHost.Run(0.3f);
		Assert.Equal(0f, played(), 3);
		EngineHost.Invoke(() => gacha.onClose());
		Assert.False(preview.activeSelf);
	}
}
