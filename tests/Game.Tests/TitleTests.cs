/*
 * Runs the Title scene end to end against TestGame.Server, driving taps through EngineHost.Invoke
 * and waiting on scene state with RunUntil time limits. The helpers chain into a login path: a new
 * player, the scene started with the language question answered, the login buttons, a login choice
 * and the terms, then the intro skipped into the Episode scene. Tests that change server fields,
 * environment variables or the streaming-assets folder put them back in finally blocks, because
 * the server and the process environment outlive each test. TestGame.Restart keeps the data
 * folder, so stored choices and logins are checked across starts.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// The Title scene against the server stand-in: boot, language, gateway, data download, login, intro,
// server errors. GuestInEpisode is the way for the other parts' tests to a logged-in player.
public class TitleTests
{
	/// <summary>
	/// The key passed to AES.AESDecrypt256 to read the guest key and sign-in id that the login
	/// stores encrypted in PlayerPrefs.
	/// </summary>
	private const string Key = "YOUR_AES_256_KEY_32_CHARACTERS__";

	private static PopupTitle Title { get { return TestGame.Find<PopupTitle>("TitleManager"); } }
	private static PopupManager Popups { get { return Singleton<PopupManager>.instance; } }
	/// <summary>
	/// The loading bar label, whose text reports download and read progress.
	/// </summary>
	private static string LoadingText { get { return TestGame.Find<BTLabel>("UI Root/Title/LoadingBar/Label").text; } }
	private static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

	private static bool LoginButtonsUp()
	{
		GameObject buttons = TestGame.Find("UI Root/Title/LoginBtns");
		return buttons != null && buttons.activeInHierarchy;
	}

	private static bool IntroUp()
	{
		GameObject intro = TestGame.Find("UI Root/Intro");
		return intro != null && intro.activeInHierarchy;
	}

	// A tap: the game's handler run as the engine runs host calls (task continuations come back in frames).
	private static void Tap(Action action)
	{
		EngineHost.Invoke(action);
	}

	private static T WaitPopup<T>(float seconds = 5f) where T : class
	{
		// The RunUntil result is ignored: after the time limit the lookup runs once more and may
		// return null, which the caller's checks then meet.
		EngineHost.RunUntil(() => Popups.FindOpenPopup<T>() != null, seconds);
		return Popups.FindOpenPopup<T>();
	}

	// Starts the Title scene; with languageChosen the language question is behind (as after a first start).
	private static void StartTitle(bool languageChosen = true)
	{
		if (languageChosen)
			PlayerPrefs.SetInt("langSelect", 1);
		EngineHost.LoadScene("Title");
		EngineHost.Step();
	}

	private static void ToLoginButtons()
	{
		TestGame.NewPlayer();
		StartTitle();
		// Fifteen seconds of engine time covers the gateway, the data download and the reading
		// before the buttons show.
		Assert.True(EngineHost.RunUntil(LoginButtonsUp, 15f), "login buttons");
	}

	private static void AgreeTerms()
	{
		PopupTermsOfUse terms = WaitPopup<PopupTermsOfUse>();
		Tap(() => terms.Clicked_Agree());
	}

	private static void SkipIntoEpisode()
	{
		Assert.True(EngineHost.RunUntil(IntroUp, 10f), "intro");
		// Skipping the intro leads to the Episode scene;
		// IntroEndsInTheEpisodeSceneByItselfOrBySkip also waits for it without a skip.
		Tap(() => Title.onIntroSkip());
		Assert.True(EngineHost.RunUntil(() => Scene == "Episode", 10f), "episode scene");
	}

	private static User ServerUser()
	{
		// The client's user id is the key into the server's users, so this returns the account the
		// login created.
		return TestGame.Server.users[GlobalDataManager.UserData.userID];
	}

	// A new guest, logged in, master data read, in the Episode scene; returns the server's user.
	public static User GuestInEpisode()
	{
		ToLoginButtons();
		// A guest login asks for confirmation first; OK on that popup starts the login, and then
		// the terms are agreed.
		Tap(() => Title.Clicked_GuestLogin());
		PopupSystem confirm = WaitPopup<PopupSystem>();
		Tap(() => confirm.OnClickOk());
		AgreeTerms();
		SkipIntoEpisode();
		return ServerUser();
	}

	[Fact]
	public void BootShowsTheVersionThenAsksTheLanguageOnce()
	{
		TestGame.NewPlayer();
		foreach (string locale in Enum.GetNames(typeof(Localizer.Locale)))     // no string table yet
			Localization.LoadDictionary(locale, null);
		StartTitle(languageChosen: false);
		EngineHost.Run(0.5f);

		Assert.Equal("ver 1.0.0.e", TestGame.Find<UILabel>("UI Root/Title/Version").text);
		Assert.Equal(1f, Time.timeScale);                       // the permission check passed
		PopupSettingLang lang = Popups.FindOpenPopup<PopupSettingLang>();
		Assert.NotNull(lang);
		Assert.NotEqual("POP_LANGUAGE_TITLE", lang.title0.text);  // from NGUI's own file
		Assert.NotEqual("POP_LANGUAGE_DESC", lang.title1.text);
		Tap(() => lang.Clicked_Japan());
		Tap(() => lang.Clicked_OK());
		Assert.Equal(Localizer.Locale.JP, Singleton<Localizer>.instance.getCurrentLocale());
		Assert.True(EngineHost.RunUntil(LoginButtonsUp, 15f));

		// The helper does not set langSelect on this restart, yet the question is skipped, so the
		// first answer was stored by the game itself.
		TestGame.Restart();
		StartTitle(languageChosen: false);
		EngineHost.Run(0.5f);
		Assert.Null(Popups.FindOpenPopup<PopupSettingLang>());
		Assert.Equal(Localizer.Locale.JP, Singleton<Localizer>.instance.getCurrentLocale());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void GatewayMaintenanceAndUpdateStopAtTheirPopups(bool maintenance)
	{
		Server server = TestGame.Server;
		try {
			// serverState 0 puts the gateway into maintenance and versionUpdate 1 asks for an app
			// update; the finally sets them back to 1 and 0 on the shared server.
			if (maintenance) server.serverState = 0; else server.versionUpdate = 1;
			TestGame.NewPlayer();
			StartTitle();
			PopupSystem popup = WaitPopup<PopupSystem>();
			Assert.Equal(maintenance ? SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE : SYSTEMPOPUP_TYPE.SYSTEM_OK, popup.type);
			Assert.Equal(maintenance ? StringHelper.GetStringMaintainance() : StringHelper.GetStringNeedAppUpdate(), popup.txt_Desc.text);
			Assert.Equal(maintenance ? StringHelper.GetStringMaintainanceGoNotice() : "", popup.txt_Close.text);
			// Three more seconds show that the flow stops here, with the loading bar still hidden.
			EngineHost.Run(3f);
			Assert.False(TestGame.Find("UI Root/Title/LoadingBar").activeInHierarchy);
			Tap(() => popup.OnClickOk());
			Assert.True(EngineHost.QuitRequested);
		}
		finally {
			server.serverState = 1;
			server.versionUpdate = 0;
		}
	}

	[Fact]
	public void DataIsDownloadedCheckedAndReadOnceThenKept()
	{
		TestGame.NewPlayer();
		StartTitle();
		int files = TestGame.Server.dataFiles.Count;
		// Progress counts downloaded files against the server's file count, then five read steps.
		Assert.True(EngineHost.RunUntil(() => LoadingText == "Download Data... (1/" + files + ")", 10f));
		Assert.True(EngineHost.RunUntil(() => LoadingText == "Read Data... (5/5)", 10f));
		Assert.True(EngineHost.RunUntil(LoginButtonsUp, 5f));
		Assert.Equal(TestGame.Server.BaseUrl + "market", BTBuildHelper.marketUrl);     // the store page, as the gateway handed it out

		string db = Path.Combine(Application.persistentDataPath, "GameData.db");
		// The stored MDB_ value of each file equals what Server.GitBlobSha1 gives for the served
		// bytes.
		Assert.Equal(Server.GitBlobSha1(TestGame.Server.dataFiles["GameData.db"]), PlayerPrefs.GetString("MDB_GameData.db"));
		Assert.Equal("Stage {0}", MasterData.instance.getString("COM_STAGENUM"));
		Assert.Equal("17", MasterData.instance.startTable["episode_maxstage"].startvalue);
		Assert.Equal(1, MasterData.instance.GetCharInfoData("C_CH01_001").tier);

		// The write time must be unchanged after a restart: with the stored hash matching, the
		// file is not written again.
		DateTime written = File.GetLastWriteTimeUtc(db);
		TestGame.Restart();
		StartTitle();
		Assert.True(EngineHost.RunUntil(LoginButtonsUp, 15f));
		Assert.Equal(written, File.GetLastWriteTimeUtc(db));
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Episode2.ep")));
	}

	[Fact]
	public void WrongHashShowsTheHashPopupAndQuits()
	{
		Server server = TestGame.Server;
		byte[] good = server.dataFiles["Episode2.ep"];
		try {
			// One appended byte makes the served file differ from its listed hash; no MDB_ value
			// is stored for it, so the default First comes back.
			server.dataFiles["Episode2.ep"] = good.Concat(new byte[] { 32 }).ToArray();
			TestGame.NewPlayer();
			StartTitle();
			PopupSystem popup = WaitPopup<PopupSystem>(10f);
			Assert.Equal("File hash info is invalid.\nAsk to Administrator", popup.txt_Desc.text);
			Assert.Equal("First", PlayerPrefs.GetString("MDB_Episode2.ep", "First"));
			Tap(() => popup.OnClickOk());
			Assert.True(EngineHost.QuitRequested);
		}
		finally {
			server.dataFiles["Episode2.ep"] = good;
		}
	}

	[Fact]
	public void UnreachableDataServerShowsTheDownloadFailedPopup()
	{
		Server server = TestGame.Server;
		string url = server.dataServerUrl;
		try {
			// The data server is pointed at an address the download cannot reach, which ends at
			// the retry popup with no login buttons.
			server.dataServerUrl = "http://127.0.0.1:1/";
			TestGame.NewPlayer();
			StartTitle();
			PopupSystem popup = WaitPopup<PopupSystem>(10f);
			Assert.Equal("Download failed. \nRetrying...", popup.txt_Desc.text);
			Assert.False(LoginButtonsUp());
		}
		finally {
			server.dataServerUrl = url;
		}
	}

	// The data from the app's own files (ResourceManager.b_UsingLocalDownload), a file of an earlier start
	// in the data folder: no info.json there, or a listed file that cannot be written (a folder stands in
	// its place), ends at the download-failed popup.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LocalDataThatCannotBeReadOrWrittenShowsTheDownloadFailedPopup(bool listed)
	{
		string assets = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(assets);
		Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", assets);
		try {
			string dir = TestGame.NewPlayer();
			// An Episode0.ep from an earlier start sits in the data folder in both cases.
			File.WriteAllBytes(Path.Combine(dir, "Episode0.ep"), TestGame.Server.dataFiles["Episode0.ep"]);
			if (listed) {
				File.WriteAllText(Path.Combine(assets, "info.json"), "{\"files\":[{\"basename\":\"Episode1.ep\"}]}");
				File.WriteAllBytes(Path.Combine(assets, "Episode1.ep"), TestGame.Server.dataFiles["Episode1.ep"]);
				Directory.CreateDirectory(Path.Combine(dir, "Episode1.ep"));
			}
			Singleton<ResourceManager>.instance.b_UsingLocalDownload = true;
			StartTitle();
			PopupSystem popup = WaitPopup<PopupSystem>(10f);
			// popup?. keeps a timed-out wait from throwing, so the assert reports the text it did
			// not find.
			Assert.Equal("Download failed. \nRetrying...", popup?.txt_Desc.text);
			Assert.False(LoginButtonsUp());
		}
		finally {
			// The variable is process-wide, so it is cleared for the next test.
			Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", null);
		}
	}

	[Fact]
	public void GuestLoginConfirmsAgreesOnceAndLogsInByItselfNextTime()
	{
		ToLoginButtons();
		Tap(() => Title.Clicked_GuestLogin());
		PopupSystem confirm = WaitPopup<PopupSystem>();
		Assert.Equal(MasterData.instance.getString("POP_GUESTLOGIN_ING"), confirm.txt_Desc.text);
		Tap(() => confirm.OnClickOk());
		AgreeTerms();
		Assert.True(EngineHost.RunUntil(IntroUp, 10f));

		User user = ServerUser();
		// The guest key is stored encrypted under UserKey; decrypting it with Key gives the
		// server's guestKey.
		Assert.Equal(user.guestKey, AES.AESDecrypt256(PlayerPrefs.GetString("UserKey"), Key));
		Assert.Equal(user.accessToken, GlobalDataManager.UserData.accessToken);
		Assert.Equal(1, PlayerPrefs.GetInt("isTermShow"));

		TestGame.Restart();
		StartTitle();
		// After a restart the stored key logs in with no buttons or terms, reaching the intro by
		// itself.
		Assert.True(EngineHost.RunUntil(IntroUp, 20f));
		Assert.Null(Popups.FindOpenPopup<PopupTermsOfUse>());
		Assert.Equal(user.userId, GlobalDataManager.UserData.userID);
		Assert.Equal(user.accessToken, GlobalDataManager.UserData.accessToken);
	}

	// The server started again on its users file: the next start logs the guest in to the same account.
	[Fact]
	public void TheGuestKeepsTheirProgressWhenTheServerStartsAgain()
	{
		// A users file of its own keeps this server's data apart from the shared test server.
		string file = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N") + ".json");
		var first = new Server();
		first.LoadUsers(file);
		first.Start(0);
		TestGame.NewPlayer();
		// Set after NewPlayer, which points the game at the shared server's gateway.
		BTBuildHelper.serverUrl = first.GatewayUrl;
		StartTitle();
		Assert.True(EngineHost.RunUntil(LoginButtonsUp, 15f));
		Tap(() => Title.Clicked_GuestLogin());
		Tap(() => WaitPopup<PopupSystem>().OnClickOk());
		AgreeTerms();
		Assert.True(EngineHost.RunUntil(IntroUp, 10f));
		User user = first.users[GlobalDataManager.UserData.userID];
		// The coins are changed on the server object; the second server, loading the same file,
		// must show them as 1,234 in the top bar.
		user.freeCoin = 1234;
		EngineHost.Invoke(() => EngineHost.SendApplicationPause(false));     // a heartbeat: the file is written
		EngineHost.Run(1f);
		first.Stop();

		var second = new Server();
		second.LoadUsers(file);
		second.Start(0);
		try {
			TestGame.Restart();
			BTBuildHelper.serverUrl = second.GatewayUrl;
			StartTitle();
			SkipIntoEpisode();
			Assert.True(EngineHost.RunUntil(() => Popups.panelUITop.txt_Coin.text == "1,234", 5f));
			Assert.Equal(user.userId, GlobalDataManager.UserData.userID);
		}
		finally {
			second.Stop();
		}
	}

	[Fact]
	public void FacebookLoginSendsTheFriendsAndLogsInByItselfNextTime()
	{
		// A random id per run keeps this account apart from accounts made earlier on the same
		// shared server.
		string id = "fb" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Environment.SetEnvironmentVariable("FB_USER", id);
		Environment.SetEnvironmentVariable("FB_FRIENDS", "friend1,friend2");
		try {
			ToLoginButtons();
			Tap(() => Title.Clicked_FacebookLogin());
			AgreeTerms();
			Assert.True(EngineHost.RunUntil(IntroUp, 10f));
			Assert.Null(Popups.FindOpenPopup<PopupSystem>()?.txt_Desc.text);
			User user = ServerUser();
			Assert.Equal(id, user.snsId);
			Assert.Equal((int)LOGINTYPE.FACEBOOK, user.snsType);
			// The user's own id comes first among the friends sent, followed by FB_FRIENDS in
			// order.
			Assert.Equal(new[] { id, "friend1", "friend2" }, user.snsFriends.Select(f => f.snsId));
			Assert.Equal(id, AES.AESDecrypt256(PlayerPrefs.GetString("UserSnsID"), Key));

			TestGame.Restart();
			StartTitle();
			Assert.True(EngineHost.RunUntil(IntroUp, 20f));
			Assert.Equal(user.userId, GlobalDataManager.UserData.userID);
			Assert.Null(Popups.FindOpenPopup<PopupSystem>()?.txt_Desc.text);
		}
		finally {
			Environment.SetEnvironmentVariable("FB_USER", null);
			Environment.SetEnvironmentVariable("FB_FRIENDS", null);
		}
	}

	[Fact]
	public void GoogleLoginLogsInByItselfNextTime()
	{
		string id = "g" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Environment.SetEnvironmentVariable("GOOGLE_USER", id);
		try {
			ToLoginButtons();
			Tap(() => Title.Clicked_GoogleLogin());
			AgreeTerms();
			Assert.True(EngineHost.RunUntil(IntroUp, 10f));
			User user = ServerUser();
			Assert.Equal(id, user.snsId);
			Assert.Equal((int)LOGINTYPE.GPGS, user.snsType);

			TestGame.Restart();
			StartTitle();
			Assert.True(EngineHost.RunUntil(IntroUp, 20f));
			Assert.Equal(user.userId, GlobalDataManager.UserData.userID);

			// The next start's sign-in fails: the login buttons come back, and Google signs in again.
			Environment.SetEnvironmentVariable("GOOGLE_USER", "none");
			TestGame.Restart();
			StartTitle();
			Assert.True(EngineHost.RunUntil(LoginButtonsUp, 20f));
			Environment.SetEnvironmentVariable("GOOGLE_USER", id);
			Tap(() => Title.Clicked_GoogleLogin());
			Assert.True(EngineHost.RunUntil(IntroUp, 10f));
			// Signing in again with the same id returns the same account.
			Assert.Equal(user.userId, GlobalDataManager.UserData.userID);
		}
		finally {
			Environment.SetEnvironmentVariable("GOOGLE_USER", null);
		}
	}

	[Fact]
	public void IntroEndsInTheEpisodeSceneByItselfOrBySkip()
	{
		GuestInEpisode();                                       // skipped

		TestGame.Restart();
		StartTitle();
		Assert.True(EngineHost.RunUntil(IntroUp, 20f));
		// Eighteen seconds without a skip still leave the Title scene; the intro then ends by
		// itself, showing the loading popup before the Episode scene.
		EngineHost.Run(18f);
		Assert.Equal("Title", Scene);
		Assert.True(EngineHost.RunUntil(() => Popups.loading != null && Popups.loading.gameObject.activeSelf, 2f));
		Assert.True(EngineHost.RunUntil(() => Scene == "Episode", 10f));
	}

	[Fact]
	public void ServerErrorReplyIsShownThroughOnRequestError()
	{
		User user = GuestInEpisode();
		// With the user removed from the server, the heartbeat gets a no-such-user reply; OK then
		// returns to the Title scene.
		TestGame.Server.users.Remove(user.userId);
		EngineHost.Invoke(() => EngineHost.SendApplicationPause(false));     // back in the foreground: a heartbeat
		PopupSystem popup = WaitPopup<PopupSystem>();
		Assert.Equal(MasterData.instance.getString("ERROR_NO_EXIST_USER"), popup.txt_Desc.text);
		Tap(() => popup.OnClickOk());
		Assert.True(EngineHost.RunUntil(() => Scene == "Title", 5f));
	}
}
