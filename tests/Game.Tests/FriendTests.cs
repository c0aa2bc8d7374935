/*
 * Covers the friend ranking popup opened from the lobby and its heart buttons, driving server
 * users through the client and reading the results back from the server. Player makes a
 * social-login user that is never signed in here. Ranking copies one user's id, access token and
 * hmac key into the client before loading the lobby, so every later request goes out as that user.
 * Rows reads the table's active children ordered by index, Confirm presses a button and okays the
 * popup it raises, and Post sends a raw frame to the server's Dispatch to check a refusal without
 * going through the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using GameServer;
using UnityEngine;
using Xunit;
using static UnityEngine.EngineHost;

// Issue 8 jobs 1-4 against the server stand-in: the friend ranking (PopupFriendRank, FriendRankItem),
// sending and asking for hearts between two users, invite (Facebook stand-in) and share.
public class FriendTests
{
	const string Table = "PopupManager/PopupFriendRank(Clone)/obj_FriendList/tb_FriendList";
	const int Facebook = (int)LOGINTYPE.FACEBOOK;
	static UIManager UI => Singleton<UIManager>.instance;
	static PopupManager Popups => Singleton<PopupManager>.instance;
	/// <summary>
	/// This counter, together with six hex digits of a new Guid, keeps snsId distinct for every
	/// user made during the run.
	/// </summary>
	static int ids;

	// A Facebook user (not signed in on this player) on that stage with that many stars.
	static User Player(string name, int stage = 1, int stars = 0)
	{
		User u = TestGame.Server.CreateUser();
		u.snsType = Facebook;
		u.snsId = "fr" + (++ids) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
		u.userName = name;
		u.stageMaxOpen = stage;
		if (stars > 0)
			u.stageRecords[1] = new StageRecord { star = stars };
		return u;
	}

	static void Befriend(User a, params User[] friends)
	{
		// The friend list is replaced, and only in one direction: two users are friends both ways
		// only when each is befriended.
		a.snsFriends = friends.Select(f => new SNSFriendData { userType = f.snsType, snsId = f.snsId }).ToList();
	}

	// The user signed in on this player, in the lobby, with the friend ranking open.
	static PopupFriendRank Ranking(User me, LOGINTYPE type = LOGINTYPE.FACEBOOK)
	{
		TestGame.SignIn();
		// The client's identity is overwritten after sign-in with the given user's id, token and
		// hmac key, so the server treats the client as that user.
		GlobalDataManager.UserData.userID = me.userId;
		GlobalDataManager.UserData.accessToken = me.accessToken;
		Singleton<NetworkManager>.instance.hmac = me.hmacKey;
		me.prologDone = true;
		// loginType decides between the friend list and the guest view, as the first test shows.
		UI.loginType = type;
		LoadScene("Episode");
		Assert.True(RunUntil(() => EpisodeManager.uiBottom != null && Popups.panelUITop != null && Popups.panelUITop.gameObject.activeSelf, 5f), string.Join("\n", Errors));
		Run(1f);
		Invoke(() => EpisodeManager.uiBottom.Clicked_Friends());
		Assert.True(RunUntil(() => Popups.FindOpenPopup<PopupFriendRank>() != null, 3f));
		Run(0.1f);
		return Popups.FindOpenPopup<PopupFriendRank>();
	}

	static List<FriendRankItem> Rows()
	{
		Transform table = TestGame.Find(Table).transform;
		// Only active children count as rows; sorting by index gives display order whatever the
		// order of the children.
		return Enumerable.Range(0, table.childCount).Select(i => table.GetChild(i).gameObject)
			.Where(g => g.activeSelf).Select(g => g.GetComponent<FriendRankItem>()).OrderBy(r => r.index).ToList();
	}

	static FriendRankItem Row(string name) => Rows().Single(r => r.txt_Name.text == name);

	// Taps a heart button of the row and okays the confirmation.
	static void Confirm(Action click)
	{
		Invoke(click);
		PopupSystem ok = Popups.FindOpenPopup<PopupSystem>();
		Assert.NotNull(ok);
		Invoke(() => ok.OnClickOk());
		Run(0.5f);
	}

	static string Post(User u, string code, long friendId)
	{
		// The frame is JSON with a code and data holding the user's id and token plus the friend's
		// id; the two nulls are passed to Dispatch as they are.
		string frame = Newtonsoft.Json.JsonConvert.SerializeObject(new { code = code, data = new { userId = u.userId, accessToken = u.accessToken, friendId = friendId } });
		return TestGame.Server.Dispatch(Encoding.UTF8.GetBytes(frame), null, null);
	}

	[Fact]
	public void RankingListsFriendsByStageOrStarsWithMedalsAndAGuestSeesTheLoginReward()
	{
		User me = Player("Me", 2, 1), early = Player("Early", 5, 2), late = Player("Late", 5, 3), starry = Player("Starry", 3, 9);
		Player("Stranger", 9, 9);
		// Early and Late share stage 5, and Early got there first (1000 before 2000), so Early
		// ranks first; Starry at stage 3 and Me at stage 2 follow. Stranger is no one's friend and
		// stays off the list.
		early.reachedStage = late.reachedStage = 5;
		early.reachedTime = 1000;
		late.reachedTime = 2000;
		Befriend(me, late, starry, early);
		PopupFriendRank pop = Ranking(me);

		Assert.True(pop.obj_FriendList.activeSelf);
		Assert.False(pop.obj_NoFriend.activeSelf);
		Assert.Equal(new[] { "Early", "Late", "Starry", "Me" }, Rows().Select(r => r.txt_Name.text));
		Assert.Equal("icon_ranking_medal_01", Rows()[0].img_Rank.spriteName);
		// Rank 3 still has a medal image; rank 4 has none and shows the number as text.
		Assert.True(Rows()[2].img_Rank.gameObject.activeSelf);
		Assert.False(Rows()[3].img_Rank.gameObject.activeSelf);
		Assert.Equal("4", Rows()[3].txt_Rank.text);
		Assert.Equal("5", Rows()[0].txt_Score.text);
		Assert.True(Row("Me").obj_MyBG.activeSelf);                          // the player's own row
		Assert.True(Row("Me").btn_HeartDisable.activeSelf);
		Assert.True(Row("Late").btn_HeartSend.activeSelf);

		// Sorted by stars the order is 9, 3, 2, 1, and the star tab takes the on sprite.
		Invoke(() => pop.Clicked_Star());
		Assert.Equal(new[] { "Starry", "Late", "Early", "Me" }, Rows().Select(r => r.txt_Name.text));
		Assert.Equal("9", Rows()[0].txt_Score.text);
		Assert.Equal("tap_R_on", pop.img_StarBG.spriteName);
		Invoke(() => pop.Clicked_Stage());
		Assert.Equal("Early", Rows()[0].txt_Name.text);

		User guest = TestGame.Server.CreateUser();
		guest.userName = "Guest";
		pop = Ranking(guest, LOGINTYPE.GUEST);
		// A guest sees the no-friend view, its own row at rank 1 with the first medal, and a login
		// reward text of x10.
		Assert.True(pop.obj_NoFriend.activeSelf);
		Assert.False(pop.obj_FriendList.activeSelf);
		Assert.Equal("Guest", pop.obj_MyRank.txt_Name.text);
		Assert.Equal("icon_ranking_medal_01", pop.obj_MyRank.img_Rank.spriteName);
		Assert.Equal("x10", pop.txt_FaceBookRewardCnt.text);
		Assert.Empty(Errors);
	}

	[Fact]
	public void ASentHeartReachesTheFriendsMailboxAndCoolsDown()
	{
		User me = Player("Me"), friend = Player("Friend");
		Befriend(me, friend);
		// Here the friendship goes both ways.
		Befriend(friend, me);
		Ranking(me);
		Confirm(() => Row("Friend").Clicked_SendHeart());

		MailBoxData gift = TestGame.Server.Mails(friend).Single().data;
		Assert.Equal((int)MAIL_TYPE.MT_GIFT_HEART, gift.mailType);
		Assert.Equal((int)MultiLanguage.ATTACH_TYPE.AT_HEART, gift.attachType);
		Assert.Equal("Me", gift.userName);
		FriendRankItem row = Row("Friend");
		Assert.False(row.btn_HeartSend.activeSelf);                          // no second send
		Assert.True(row.btn_HeartMessage.activeSelf);                        // asking is offered meanwhile
		int left = row.coolTime;
		// The cooldown read just after the send lies within five seconds of the server's
		// HeartSendCool.
		Assert.InRange(left, TestGame.Server.HeartSendCool - 5, TestGame.Server.HeartSendCool);
		Run(3f);
		Assert.InRange(row.coolTime, left - 4, left - 2);                    // counts down each second

		Confirm(() => Row("Friend").Clicked_SendHeart());                  // again: refused, and the player stays
		PopupSystem refusal = Popups.FindOpenPopup<PopupSystem>();
		Assert.Equal(MasterData.instance.getString("ERROR_HEART_COOLTIME"), refusal.txt_Desc.text);
		Invoke(() => refusal.OnClickOk());
		Run(1f);
		Assert.NotNull(Popups.FindOpenPopup<PopupFriendRank>());
		Assert.Equal(me.userId, GlobalDataManager.UserData.userID);
		Assert.Equal("Episode", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		// Still a single mail: the refused send added nothing.
		Assert.Single(TestGame.Server.Mails(friend));

		Assert.Empty(Errors);
	}

	[Fact]
	public void AskingForAHeartPutsARequestInTheFriendsMailboxAndShowsTheCountdown()
	{
		User me = Player("Me"), friend = Player("Friend");
		Befriend(me, friend);
		Ranking(me);
		// A heart is sent before the request, so the send's cooldown is already running when the
		// ask is made.
		Confirm(() => Row("Friend").Clicked_SendHeart());
		Confirm(() => Row("Friend").Clicked_ReqeustHeart());

		MailBoxData request = TestGame.Server.Mails(friend).First().data;
		Assert.Equal((int)MAIL_TYPE.MT_REQ_HEART, request.mailType);
		Assert.Equal("Me", request.userName);
		FriendRankItem row = Row("Friend");
		Assert.False(row.btn_HeartMessage.activeSelf);
		Assert.True(row.btn_heartCooltime.activeSelf);
		int left = row.coolTime;
		Run(2.1f);
		Assert.InRange(row.coolTime, left - 3, left - 1);                    // counts down each second
		// The countdown label equals GetTimeString of coolTime + 1.
		Assert.Equal(GOHelper.GetTimeString(row.coolTime + 1), row.txt_SendCoolTime.text);
		// A second request made directly through Post is refused, with the cooldown error code in
		// the reply.
		Assert.Contains("ERROR_HEART_COOLTIME", Post(me, "requestingheart", friend.userId));
		Assert.Empty(Errors);
	}

	[Fact]
	public void InviteAnswersSuccessCancelAndErrorAsTheCodeHandlesThemAndShareGoesToNativeShare()
	{
		User me = Player("Me");
		PopupFriendRank pop = Ranking(me);
		// frontGuardCount is private, so reflection reads it to check that each invite leaves it
		// at 0.
		FieldInfo guard = typeof(PopupManager).GetField("frontGuardCount", BindingFlags.Instance | BindingFlags.NonPublic);
		try {
			// Both of these modes must end with the guard at 0 and the player still in the Episode
			// scene.
			foreach (string mode in new[] { "", "cancel" }) {
				Environment.SetEnvironmentVariable("FB_APPREQUEST", mode);
				Invoke(() => pop.Clicked_Invite());
				Run(0.2f);
				Assert.Equal(0, (int)guard.GetValue(Popups));                 // the guard is lifted again
				Assert.Equal("Episode", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			}

			int shares = NativeShare.ShareCount;
			Invoke(() => pop.Clicked_ShareInvite());
			Run(0.2f);
			Assert.Equal(shares + 1, NativeShare.ShareCount);
			Assert.Equal(PopupSetting.shareURL, NativeShare.LastBody);

			// UserKey is stored first so that its removal shows the sign-out; the error mode sends
			// the player to the Title scene with userID 0.
			PlayerPrefs.SetString("UserKey", "key");
			Environment.SetEnvironmentVariable("FB_APPREQUEST", "error");
			Invoke(() => pop.Clicked_Invite());
			Assert.True(RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title", 5f));
			Assert.False(PlayerPrefs.HasKey("UserKey"));                     // signed out
			Assert.Equal(0L, GlobalDataManager.UserData.userID);
		}
		finally {
			// The variable is cleared so that later tests do not inherit the last mode.
			Environment.SetEnvironmentVariable("FB_APPREQUEST", null);
		}
	}
}
