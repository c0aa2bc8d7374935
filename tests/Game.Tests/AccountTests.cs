using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// Issue 8 jobs 5-7 against the server stand-in: linking a guest to a Facebook or Google id, the
// friends' pictures on the map, the friends' ranking strip of the fail screen.
public class AccountTests
{
	static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }
	static PopupManager Popups { get { return Singleton<PopupManager>.instance; } }
	const int Facebook = (int)LOGINTYPE.FACEBOOK;

	static string NewId(string prefix)
	{
		return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	static void WithEnv(string name, string value, Action action)
	{
		Environment.SetEnvironmentVariable(name, value);
		try { action(); }
		finally { Environment.SetEnvironmentVariable(name, null); }
	}

	static User SnsUser(string snsId, int stageMaxOpen = 1)
	{
		User user = TestGame.Server.CreateUser();
		user.snsType = Facebook;
		user.snsId = snsId;
		user.userName = snsId;
		user.stageMaxOpen = stageMaxOpen;
		return user;
	}

	// The link started from the guest's lobby; true once the game is back in the Title scene and
	// that scene logged in by itself (the intro is up).
	static bool LinkAndRelogin(Action start, Action<PopupUserAccount> choose = null)
	{
		EngineHost.Invoke(start);
		if (choose != null) {
			Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupUserAccount>() != null, 5f));
			choose(Popups.FindOpenPopup<PopupUserAccount>());
		}
		return EngineHost.RunUntil(() => Scene == "Title", 5f)
			&& EngineHost.RunUntil(() => TestGame.Find("UI Root/Intro") != null && TestGame.Find("UI Root/Intro").activeInHierarchy, 20f);
	}

	// Opens the link choice with sign-in `start` and closes it: the guest logs in again with a new token.
	static void CloseTheChoice(User guest, Action start)
	{
		string token = guest.accessToken;
		EngineHost.Invoke(start);
		Assert.True(EngineHost.RunUntil(() => Popups.FindOpenPopup<PopupUserAccount>() != null, 5f));
		EngineHost.Invoke(() => Popups.FindOpenPopup<PopupUserAccount>().Clicked_Close());
		Assert.True(EngineHost.RunUntil(() => GlobalDataManager.UserData.accessToken != token, 5f));
	}

	[Fact]
	public void LinkingANewFacebookIdKeepsTheGuestsProgressAndTheTitleLogsInWithIt()
	{
		User guest = TitleTests.GuestInEpisode();
		guest.stageMaxOpen = 5;
		string id = NewId("fb");
		WithEnv("FB_USER", id, () => Assert.True(LinkAndRelogin(() => PopupFriendRank.sendFaceBookLogin())));
		Assert.Equal(id, guest.snsId);
		Assert.Equal(guest.userId, GlobalDataManager.UserData.userID);
		Assert.Equal(LOGINTYPE.FACEBOOK, Singleton<UIManager>.instance.loginType);
		Assert.Equal(10, guest.freeRuby);                       // the first link's reward (facebookloginrwd)
		Assert.Equal("", PlayerPrefs.GetString("UserKey", ""));
	}

	// A known id shows its account's progress; Load signs in to that account, Keep gives the id to the guest's.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AKnownIdAsksWhichAccountToKeep(bool load)
	{
		string id = NewId("fb");
		User owner = SnsUser(id, 20);
		User guest = TitleTests.GuestInEpisode();
		WithEnv("FB_USER", id, () => Assert.True(LinkAndRelogin(() => PopupFriendRank.sendFaceBookLogin(), popup => {
			Assert.Equal("Episode 2", popup.txt_Episode.text);
			Assert.Equal("Stage 20", popup.txt_Stage.text);
			EngineHost.Invoke(load ? (Action)popup.Clicked_LoadAccount : popup.Clicked_KeepGuest);
		})));
		User kept = load ? owner : guest, left = load ? guest : owner;
		Assert.Equal(kept.userId, GlobalDataManager.UserData.userID);
		Assert.Equal(id, kept.snsId);
		Assert.Null(left.snsId);
	}

	// Closing the choice stays a guest: the guest logs in again, and its next signed request passes
	// (the new session's HMAC key is taken, PopupFriendRank.RequestGuestLogin).
	[Fact]
	public void ClosingTheChoiceStaysAGuestWhoseRequestsStillPass()
	{
		string id = NewId("fb");
		User owner = SnsUser(id);
		User guest = TitleTests.GuestInEpisode();
		WithEnv("FB_USER", id, () => CloseTheChoice(guest, () => PopupFriendRank.sendFaceBookLogin()));
		bool answered = false;
		EngineHost.Invoke(() => Singleton<NetworkManager>.instance.sendPacket(new ToS_heartbeat(), res => answered = true));
		Assert.True(EngineHost.RunUntil(() => answered, 5f), string.Join("\n", EngineHost.Errors));
		Assert.Equal("Episode", Scene);
		Assert.Equal(guest.userId, GlobalDataManager.UserData.userID);
		Assert.Null(guest.snsId);
		Assert.Equal(id, owner.snsId);
	}

	[Fact]
	public void LinkingAGoogleIdGoesTheSameWay()
	{
		User guest = TitleTests.GuestInEpisode();
		string id = NewId("g");
		WithEnv("GOOGLE_USER", id, () => Assert.True(LinkAndRelogin(() => PopupFriendRank.sendGoogleLogin())));
		Assert.True(EngineHost.RunUntil(() => Picture(id) != null, 5f));           // from the stand-in's picture address
		Assert.Equal(id, guest.snsId);
		Assert.Equal((int)LOGINTYPE.GPGS, guest.snsType);
		Assert.Equal(guest.userId, GlobalDataManager.UserData.userID);
		Assert.Equal(0, guest.freeRuby);                        // the reward is Facebook's
	}

	// Closing the choice signs the guest out of Google: the next link signs in anew, here as another id.
	[Fact]
	public void AfterClosingTheChoiceTheNextGoogleLinkSignsInAnew()
	{
		string taken = NewId("g"), other = NewId("g");
		User owner = SnsUser(taken);
		owner.snsType = (int)LOGINTYPE.GPGS;
		User guest = TitleTests.GuestInEpisode();
		WithEnv("GOOGLE_USER", taken, () => CloseTheChoice(guest, () => PopupFriendRank.sendGoogleLogin()));
		WithEnv("GOOGLE_USER", other, () => Assert.True(LinkAndRelogin(() => PopupFriendRank.sendGoogleLogin())));
		Assert.Equal(other, guest.snsId);
		Assert.Equal(taken, owner.snsId);
	}

	// Signing in to Facebook again with InitFaceBook's default (no) callbacks, the friends listed: none is called.
	[Fact]
	public void FacebookSignInAgainWithoutCallbacks()
	{
		TestGame.NewPlayer();
		bool signedIn = false;
		EngineHost.Invoke(() => Singleton<SocialFacebook>.instance.InitFaceBook(() => signedIn = true));
		Assert.True(EngineHost.RunUntil(() => signedIn, 5f));
		Assert.NotEmpty(Singleton<UIManager>.instance.list_SNSFriendInfo);
		EngineHost.Invoke(() => Singleton<SocialFacebook>.instance.InitFaceBook());
		EngineHost.Run(1f);
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	// The downloaded picture of an SNS user, null while there is none.
	static Sprite Picture(string snsId)
	{
		Sprite sprite;
		Singleton<UIManager>.instance.list_Profile.TryGetValue(snsId ?? "", out sprite);
		return sprite;
	}

	// A Facebook player in the lobby whose friends (from the Facebook stand-in) stand on stage 3.
	static FriendProfile FriendsOnStage3(out User me, out string[] friends)
	{
		string dir = TestGame.NewPlayer();
		TestGame.LoadMasterData();
		foreach (var file in TestGame.Server.dataFiles.Where(f => f.Key.EndsWith(".ep")))
			File.WriteAllBytes(Path.Combine(dir, file.Key), file.Value);
		string meId = NewId("fb");
		User user = me = SnsUser(meId);
		user.prologDone = true;
		friends = new[] { NewId("fa"), NewId("fb") };
		foreach (string f in friends)
			SnsUser(f, 3);
		user.snsFriends = friends.Select(f => new SNSFriendData { snsId = f, userType = Facebook }).ToList();
		GlobalDataManager.ClearUserData();
		GlobalDataManager.UserData.userID = user.userId;
		GlobalDataManager.UserData.accessToken = user.accessToken;
		GlobalDataManager.UserData.userSnsID = meId;
		Singleton<NetworkManager>.instance.hmac = user.hmacKey;
		Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		bool signedIn = false;
		Environment.SetEnvironmentVariable("FB_USER", meId);
		Environment.SetEnvironmentVariable("FB_FRIENDS", string.Join(",", friends));
		try {
			EngineHost.Invoke(() => Singleton<SocialFacebook>.instance.InitFaceBook(() => signedIn = true));
			Assert.True(EngineHost.RunUntil(() => signedIn, 5f));
		}
		finally {
			Environment.SetEnvironmentVariable("FB_USER", null);
			Environment.SetEnvironmentVariable("FB_FRIENDS", null);
		}
		EngineHost.LoadScene("Episode");
		EngineHost.Run(3f);
		return TestGame.Find<FriendProfile>("UI Root/UICam/Panel_Episode/ScrollView/Map/FriendProfiles/FriendProfile_03");
	}

	[Fact]
	public void FriendsOnAStageShowTheirPicturesInAPileThatOpensIntoARow()
	{
		User me;
		string[] friends;
		FriendProfile pile = FriendsOnStage3(out me, out friends);
		Assert.True(pile.gameObject.activeInHierarchy, string.Join("\n", EngineHost.Errors));
		ProfileItem[] items = pile.list_Profile;
		EngineHost.Run(2f);                                                        // the downloads end
		for (int i = 0; i < 2; i++) {                                              // a picture, else the guest one
			Assert.Equal(Picture(friends[i]) != null, items[i].img_Thumbnail.gameObject.activeSelf);
			Assert.Equal(Picture(friends[i]) == null, items[i].img_Guest.gameObject.activeSelf);
			Assert.Same(Picture(friends[i]) ?? items[i].img_Thumbnail.sprite2D, items[i].img_Thumbnail.sprite2D);
		}
		Assert.False(items[2].gameObject.activeSelf);                              // two friends, five places
		Assert.False(items[1].obj_Picture.activeSelf);                             // the pile: only the first shows
		Assert.False(items[0].img_CharIcon.gameObject.activeSelf);                 // stage piles show no character

		EngineHost.Invoke(pile.ClickedProfile);
		Assert.True(items[1].obj_Picture.activeSelf);
		Assert.Equal(58f, items[1].transform.localPosition.x);
		EngineHost.Invoke(pile.ClickedProfile);
		Assert.False(items[1].obj_Picture.activeSelf);
		Assert.Equal(8f, items[1].transform.localPosition.x);
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	// A Facebook player who fails stage 1 with five friends who scored on it.
	[Fact]
	public void TheFailScreensStripRanksFriendsWithMedalsAroundThePlayer()
	{
		User me;
		string[] friends;
		FriendsOnStage3(out me, out friends);
		string[] names = { "F1", "F2", "F3", "F4", "F5" };
		foreach (var (name, i) in names.Select((n, i) => (n, i))) {
			User f = SnsUser(NewId("fr"));
			f.userName = name;
			f.StageRecord(1).bestScore = 900 - i * 100;
			me.snsFriends.Add(new SNSFriendData { snsId = f.snsId, userType = Facebook });
		}
		me.userName = "Me";
		me.StageRecord(1).bestScore = 550;                                         // 5th of 6
		Singleton<UIManager>.instance.mapData = new ThemeFile { levels = new List<Level> { new Level { goalCount = 10, turn = 20, star3Score = 1000, shapes = new[] { 0 } } } };
		GlobalDataManager.UserData.userCurStage = 0;
		GlobalDataManager.UserData.userCharCode = "C_CH01_001";
		GlobalDataManager.UserData.playChaData = new CharacterData { charCode = "C_CH01_001", tierNo = 1, level = 1 };
		Singleton<UIManager>.instance.stageType = "normal";
		EngineHost.LoadScene("Ingame");
		Assert.True(EngineHost.RunUntil(() => GameManager.instance != null && GameManager.instance.gameState == GameState.GS_PLAY, 5f));
		FailUI fail = GameManager.instance.failUI;
		EngineHost.Invoke(() => fail.ShowContinuePopup(EndReason.TurnEnd));
		EngineHost.Invoke(fail.Clicked_ContinuePopupClose);
		EngineHost.Run(1f);

		BottomFriendRank strip = fail.BottomFriendRank;
		Assert.True(strip.obj_Scroll.activeSelf);
		Assert.False(strip.obj_Guest.activeSelf || strip.obj_NoFriend.activeSelf);
		// Six rows, five places: the window ends at the last row, so it shows rows 2 to 6.
		List<BottomRankItem> rows = strip.list_FrinedRank;
		Assert.Equal(new[] { "F2", "F3", "F4", "Me", "F5" }, rows.Select(r => r.txt_Name.text));
		Assert.Equal(new[] { "2", "3", "4", "5", "6" }, rows.Select(r => r.txt_Rank.text));
		Assert.Equal(new[] { "icon_medal_02", "icon_medal_03", "icon_medal_04" }, rows.Take(3).Select(r => r.img_Rank.spriteName));
		Assert.Equal("img_map_user_pic", rows[3].img_Frame.spriteName);
		Assert.Equal("img_map_friends_pic", rows[4].img_Frame.spriteName);
		Assert.Equal(5, Singleton<UIManager>.instance.stageMyRank);
		Assert.Equal(206f * 5, rows[4].transform.localPosition.x);
		EngineHost.Run(1f);
		Assert.Equal(Picture(me.snsId) != null, rows[3].img_Profile.gameObject.activeSelf);      // the player's own picture
		Assert.Equal(Picture(me.snsId) == null, rows[3].img_PicEmpty.gameObject.activeSelf);
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}
}
