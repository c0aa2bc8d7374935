// Settings (PopupSetting and its popups), the error popup and the button click sounds.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// The path under PopupManager where the settings popup clone sits; Active and Sprite resolve
	/// their relative paths against it.
	/// </summary>
	const string Root = "PopupManager/PopupSetting(Clone)";

	// A new guest in the lobby, with the settings popup opened by the lobby's settings button.
	static PopupSetting OpenSetting(out GameServer.User user)
	{
		user = TitleTests.GuestInEpisode();
		TestGame.Find<PanelUIRight>("UI Root/UICam/Panel_UIRight").onSettingClick();
		// Half a second of engine time lets the popup open before the path lookup, which creates
		// nothing and yields null for a popup not yet there.
		EngineHost.Run(0.5f);
		return TestGame.Find<PopupSetting>(Root);
	}

	static PopupSetting OpenSetting()
	{
		GameServer.User user;
		return OpenSetting(out user);
	}

	// The popup opened again as the lobby's button opens it, for another login type.
	static PopupSetting ReopenSetting(LOGINTYPE login)
	{
		// Set before Init so the reopened popup is drawn for this login type, as the GPGS and
		// GUEST reopens below expect.
		Singleton<UIManager>.instance.loginType = login;
		PopupSetting popup = Singleton<PopupManager>.instance.Open<PopupSetting>();
		popup.Init();
		EngineHost.Run(0.5f);
		return popup;
	}

	static bool Active(string path)
	{
		GameObject go = TestGame.Find(Root + "/" + path);
		// A path that does not resolve counts as inactive, and activeInHierarchy also counts a
		// child hidden by an inactive parent, such as the controls of the tab not shown.
		return go != null && go.activeInHierarchy;
	}

	static string Sprite(string path) => TestGame.Find<UISprite>(Root + "/" + path).spriteName;

	static string Text(string path) => TestGame.Find<UILabel>(path).text;

	[Fact]
	public void SettingsPopupShowsTabsVersionAndLoginState()
	{
		PopupSetting popup = OpenSetting();
		Assert.True(Active("Game"));
		Assert.False(Active("Support"));
		Assert.Equal("tap_L_on", Sprite("BTN_Game"));

		popup.Clicked_TabSupport();
		Assert.False(Active("Game"));
		Assert.True(Active("Support"));
		Assert.Equal("tap_R_on", Sprite("BTN_Support"));
		// The expected label is built from BuildVersion.txt in streaming assets, so the check
		// follows whatever version that file holds.
		string version = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "BuildVersion.txt"));
		Assert.Equal("Version " + version, Text(Root + "/Support/Version"));
		Assert.Equal(GlobalDataManager.UserData.gameId, Text(Root + "/Support/UserId"));
		Assert.False(string.IsNullOrEmpty(GlobalDataManager.UserData.gameId));
		Assert.True(Active("Support/Login/Guest/BTN_Google"));
		Assert.False(Active("Support/Login/Linked"));
		// The reward count on the Facebook button comes from the startTable row facebookloginrwd,
		// prefixed with x.
		Assert.Equal("x" + MasterData.instance.startTable["facebookloginrwd"].startvalue, Text(Root + "/Support/Login/BTN_Facebook/RewardCnt"));

		popup.Clicked_Close();
		EngineHost.Run(0.5f);
		// The reopen for GPGS starts on the Game tab again and hides the guest buttons; the Linked
		// block shows only once the support tab is chosen.
		popup = ReopenSetting(LOGINTYPE.GPGS);
		Assert.True(Active("Game"));
		Assert.False(Active("Support/Login/Guest"));
		popup.Clicked_TabSupport();
		Assert.True(Active("Support/Login/Linked"));
		Assert.True(Active("Support/Login/BTN_Facebook"));

		Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
		// Set_LoginBtn is called after loginType changes to redraw the buttons; for FACEBOOK the
		// Facebook link button is hidden.
		popup.Set_LoginBtn();
		Assert.False(Active("Support/Login/BTN_Facebook"));
	}

	[Fact]
	public void SwitchesPersistAcrossRestart()
	{
		PopupSetting popup = OpenSetting();
		SoundManager sound = SoundManager.instance;
		// Lobby music is started so the Bgm switch has a playing clip to stop and restart.
		sound.PlayBGM("bgm_lobby", true);
		Assert.True(Active("Game/BTN_PushHeart/Check"));

		popup.Clicked_PushHeart();
		popup.Clicked_PushEvent();
		Assert.False(Active("Game/BTN_PushHeart/Check"));
		Assert.True(Active("Game/BTN_PushCollection/Check"));
		Assert.False(Active("Game/BTN_PushEvent/Check"));

		popup.Clicked_Bgm();
		Assert.False(sound.bgmEnable);
		Assert.Equal("toggle_off", Sprite("Game/BTN_Bgm"));
		Assert.DoesNotContain(sound.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "bgm_lobby");
		// Turning music back on restarts the lobby clip; the third click leaves music off for the
		// check after the restart.
		popup.Clicked_Bgm();
		Assert.Contains(sound.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "bgm_lobby");
		popup.Clicked_Bgm();

		popup.Clicked_Sfx();
		Assert.False(sound.sfxEnable);
		sound.PlaySound("tap");
		Assert.False(sound.IsPlayingSound("tap"));

		popup.Clicked_Battery();
		// Battery saving sets the frame rate to 30; the second click at the end sets it back to
		// 60.
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal("toggle_on", Sprite("Game/BTN_Battery"));

		// Restart keeps the data folder, so the switches, the frame rate and the push choices are
		// expected back once the Title scene loads again.
		TestGame.Restart();
		EngineHost.LoadScene("Title");
		EngineHost.Run(0.5f);
		Assert.Equal(30, Application.targetFrameRate);
		popup = ReopenSetting(LOGINTYPE.GUEST);
		Assert.False(SoundManager.instance.bgmEnable);
		Assert.False(SoundManager.instance.sfxEnable);
		Assert.Equal("toggle_off", Sprite("Game/BTN_Bgm"));
		Assert.Equal("toggle_off", Sprite("Game/BTN_Sfx"));
		Assert.Equal("toggle_on", Sprite("Game/BTN_Battery"));
		Assert.False(Active("Game/BTN_PushHeart/Check"));
		Assert.True(Active("Game/BTN_PushCollection/Check"));
		Assert.False(Active("Game/BTN_PushEvent/Check"));

		popup.Clicked_Battery();
		Assert.Equal(60, Application.targetFrameRate);
	}

	[Fact]
	public void ResolutionConfirmStoresChoiceAndReturnsToTitle()
	{
		PopupSetting popup = OpenSetting();
		// The popup offers the opposite of the current flag, so both the expected text and the
		// stored value follow from it: high true gives the low text and HighResolution 0.
		bool high = BTBuildHelper.b_HighFlag;
		popup.Clicked_Resolution();
		PopupSystem confirm = TestGame.Find<PopupSystem>("PopupManager/PopupSystem(Clone)");
		Assert.Equal(BTLabel.GetString(high ? "RES_DL_LOW_DESC" : "RES_DL_HIGH_DESC"), confirm.txt_Desc.text);

		confirm.OnClickOk();
		// OK is expected to leave for the title; RunUntil waits up to ten seconds for a
		// TitleManager to exist and the settings popup to be gone.
		Assert.True(EngineHost.RunUntil(() => TestGame.Find("TitleManager") != null && TestGame.Find(Root) == null, 10f));
		Assert.Equal(high ? 0 : 1, PlayerPrefs.GetInt("HighResolution", -1));
		// One more second lets the title apply the stored choice before the flag is read.
		EngineHost.Run(1f);
		Assert.Equal(!high, BTBuildHelper.b_HighFlag);
	}

	[Fact]
	public void LanguageChoiceIsStoredAndRedrawsTitle()
	{
		PopupSetting popup = OpenSetting();
		Localizer localizer = Singleton<Localizer>.instance;
		localizer.setLocale(Localizer.Locale.EN);

		popup.Clicked_Language();
		PopupSettingLang lang = TestGame.Find<PopupSettingLang>("PopupManager/PopupSettingLang(Clone)");
		Assert.True(lang.img_CheckUSA.activeSelf);
		// Choosing Japan only moves the check mark; the locale changes on OK.
		lang.Clicked_Japan();
		Assert.True(lang.img_CheckJapan.activeSelf);
		Assert.False(lang.img_CheckUSA.activeSelf);
		Assert.Equal(Localizer.Locale.EN, localizer.getCurrentLocale());

		lang.Clicked_OK();
		Assert.Equal(Localizer.Locale.JP, localizer.getCurrentLocale());
		Assert.Equal("JP", PlayerPrefs.GetString("Language", ""));
		Assert.Equal("JP", Localization.language);
		// The language popup's own title is redrawn at once in the new language's text and font.
		Assert.Equal("言語を選択", lang.title0.text);
		Assert.Equal("JP", lang.title0.fontName);

		TestGame.Restart();
		Assert.Equal(Localizer.Locale.JP, Singleton<Localizer>.instance.getCurrentLocale());
	}

	[Fact]
	public void SupportButtonsOpenNoticeHelpShareAndPurchaseInfo()
	{
		PopupSetting popup = OpenSetting();
		popup.Clicked_Notice();
		Assert.True(EngineHost.RunUntil(() => TestGame.Find("PopupManager/PopupNotice(Clone)") != null, 2f));

		var log = new StringWriter();
		// The engine log is swapped for a StringWriter so the OpenURL line from Clicked_Help can
		// be read; the finally puts the old writer back even if the click throws.
		TextWriter before = EngineHost.Log;
		EngineHost.Log = log;
		try {
			// The help page's lang parameter follows the current locale, so KR is set just before
			// the click.
			Singleton<Localizer>.instance.setLocale(Localizer.Locale.KR);
			popup.Clicked_Help();
		}
		finally {
			EngineHost.Log = before;
		}
		Assert.Contains("OpenURL https://faq.puzzle-support.example/faq/?lang=KR", log.ToString());

		// The count is taken before the click so that exactly one new share is expected, with
		// PopupSetting.shareURL as its body.
		int shares = NativeShare.ShareCount;
		popup.Clicked_Invite();
		EngineHost.Run(0.2f);
		Assert.Equal(shares + 1, NativeShare.ShareCount);
		Assert.Equal(PopupSetting.shareURL, NativeShare.LastBody);

		// The purse is set on the client data that the purchase info popup reads; paid rubies are
		// formatted with toMonetaryString.
		GlobalDataManager.UserData.userChargedRuby = 1200;
		GlobalDataManager.UserData.userFreeCoin = 35;
		popup.Clicked_PhrchaseInfo();
		PopupSettingPurchase info = TestGame.Find<PopupSettingPurchase>("PopupManager/PopupSettingPurchase(Clone)");
		Assert.Equal(StringHelper.toMonetaryString(1200), info.txt_RubyPaid.text);
		Assert.Equal("35", info.txt_CoinFree.text);
	}

	[Fact]
	public void LinkButtonsSignInOnlyWhenNotLinkedThatWay()
	{
		PopupSetting popup = OpenSetting();
		// When loginType is already FACEBOOK the Facebook link click signs nothing in, so the id
		// stays null; as a guest the same click signs in.
		Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
		SocialFacebook.UserFB_Id = null;
		popup.Clicked_FaceBookLogin();
		EngineHost.Run(0.5f);
		Assert.Null(SocialFacebook.UserFB_Id);

		Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
		popup.Clicked_FaceBookLogin();
		Assert.True(EngineHost.RunUntil(() => SocialFacebook.UserFB_Id != null, 3f));
		Assert.Equal("fbuser1", SocialFacebook.UserFB_Id);

		Singleton<UIManager>.instance.loginType = LOGINTYPE.GPGS;
		popup.Clicked_GoogleLogin();
		// For a GPGS user, the Google link click likewise leaves SocialGameCenter without a user
		// id.
		EngineHost.Run(0.5f);
		Assert.Null(SocialGameCenter.Instance.GetUserID());
	}

	[Fact]
	public void OpenAllStageOpensEveryStageWithItsStars()
	{
		GameServer.User user;
		PopupSetting popup = OpenSetting(out user);
		// Two early stages get fewer than three stars, so the check below shows that opening every
		// stage also raises existing records to three.
		user.StageRecord(2).star = 1;
		user.StageRecord(1).star = 3;
		// Episodes times stages per episode on the test server; more than one stage is needed for
		// the loop to check anything past the first.
		int count = TestGame.Server.EpisodeCount() * TestGame.Server.StagesPerEpisode;
		Assert.True(count > 1);

		int errors = EngineHost.Errors.Count;
		popup.onOpen();
		Assert.True(EngineHost.RunUntil(() => user.stageMaxOpen == count, 5f));
		for (int stage = 1; stage <= count; stage++)
			Assert.Equal(3, user.StageRecord(stage).star);
		Assert.Equal(count, TestGame.Server.MaxStage(user));
		Assert.Equal(errors, EngineHost.Errors.Count);
	}

	[Fact]
	public void ErrorPopupShowsCopiesAndCloses()
	{
		OpenSetting();
		PopupError error = Singleton<PopupManager>.instance.Open<PopupError>();
		bool closed = false;
		// setText joins the two parts with a newline; the third argument runs on close.
		error.setText("NullReferenceException", "at Stage.Play()", () => closed = true);
		UILabel label = TestGame.Find<UILabel>("PopupManager/PopupError(Clone)/Label");
		Assert.Equal("NullReferenceException\nat Stage.Play()", label.text);

		error.onCopyBtn();
		Assert.Equal(label.text, Clipboard.text);
		error.onCloseBtn();
		Assert.True(closed);
		// The close callback has already run; the popup is inactive after one more frame.
		EngineHost.Step();
		Assert.False(error.gameObject.activeSelf);

		error = Singleton<PopupManager>.instance.Open<PopupError>();
		// The label found earlier is read again, so this Open reuses the same popup object; 79990
		// + 1 newline + 100 gives 80091 characters, cut to 80000, so the newline stays at index
		// 79990 and only 9 stack characters remain, in the label and the clipboard alike.
		error.setText(new string('e', 79990), new string('s', 100));
		Assert.Equal(80000, label.text.Length);
		Assert.Equal('\n', label.text[79990]);
		error.onCopyBtn();
		Assert.Equal(80000, Clipboard.text.Length);
	}

	[Fact]
	public void ButtonTapsPlayTheListenersSound()
	{
		OpenSetting();
		SoundManager sound = SoundManager.instance;
		UIButton close = TestGame.Find<UIButton>(Root + "/BTN_Close");
		UIButton tab = TestGame.Find<UIButton>(Root + "/BTN_Support");
		UIButton bgm = TestGame.Find<UIButton>(Root + "/Game/BTN_Bgm");

		// prevClick picks the sound from the button: the close button plays tap_back, the support
		// tab butten_tap, and the Bgm switch plain tap.
		NGUIClickListener.prevClick(close);
		Assert.True(sound.IsPlayingSound("tap_back"));
		NGUIClickListener.prevClick(tab);
		Assert.True(sound.IsPlayingSound("butten_tap"));
		NGUIClickListener.prevClick(bgm);
		Assert.True(sound.IsPlayingSound("tap"));

		// Each of these taps is expected to play nothing: a stage icon, a shortcut button, a
		// button with its own UIPlaySound, and any button while NGUIClickListener.enable is false.
		sound.StopAllSound();
		GameObject stage = new GameObject("Stage_1");
		stage.AddComponent<StageIcon>();
		NGUIClickListener.prevClick(stage.AddComponent<UIButton>());
		NGUIClickListener.prevClick(new GameObject("BTN_ShortCut").AddComponent<UIButton>());
		UIButton own = new GameObject("BTN_Own").AddComponent<UIButton>();
		own.gameObject.AddComponent<UIPlaySound>();
		NGUIClickListener.prevClick(own);
		// enable is static, so the finally restores it for the other tests.
		NGUIClickListener.enable = false;
		try {
			NGUIClickListener.prevClick(close);
		}
		finally {
			NGUIClickListener.enable = true;
		}
		Assert.False(sound.IsPlayingSound("tap"));
		Assert.False(sound.IsPlayingSound("tap_back"));

		// A button nested two levels under a ShortCutItem plays no tap, while a TS_Swap button
		// plays the block-change sound.
		GameObject shortcut = new GameObject("ShortCut");
		shortcut.AddComponent<ShortCutItem>();
		GameObject slot = new GameObject("Slot");
		slot.transform.SetParent(shortcut.transform);
		UIButton item = new GameObject("BTN_Item").AddComponent<UIButton>();
		item.transform.SetParent(slot.transform);
		NGUIClickListener.prevClick(item);
		Assert.False(sound.IsPlayingSound("tap"));
		NGUIClickListener.prevClick(new GameObject("TS_Swap").AddComponent<UIButton>());
		Assert.True(sound.IsPlayingSound("it_change_block_use"));
	}
}
