/*
 * The signed-in user's state (UserData, refreshed from every reply by NetworkManager) and the
 * values the scenes hand each other. Episodes and stages are 0-based here. ClearUserData forgets
 * all of it, before going back to the title.
 */
using System;
using System.Text.RegularExpressions;

public static class GlobalDataManager
{
	public static class UserData
	{
		public static long userID;
		public static string accessToken;
		public static string gameId;
		public static string mid;
		public static string userSnsID;
		public static string userCharCode;

		public static int userCurEpisode;
		public static int userCurStage;
		public static int userMaxEpisode;
		public static int userMaxStage;

		public static int userRuby;
		public static int userChargedRuby;
		public static int userFreeRuby;
		public static int userCoin;
		public static int userChargedCoin;
		public static int userFreeCoin;
		public static int userHeart;
		public static int userinfHeartTime;	// 무제한 하트 남은 시간(초), at packetUpdTime
		public static int userGachaTicket;
		public static int userCoinGachaTicket;
		public static long packetUpdTime;	// unix seconds of the last reply

		// The character taken into the current stage.
		public static CharacterData playChaData = new CharacterData();

		// Unlimited heart time can be stacked up to this many seconds.
		public const int maxInfHeartTime = MathHelper.dayInSec;

		// Whether an unlimited heart coupon ("HEART_30M", "HEART_1H", ...) still fits under the cap.
		public static bool checkAddUserInfHeartTime(string code)
		{
			Match m = Regex.Match(code ?? string.Empty, @"(\d+)([MH])$");
			if (!m.Success)
				return false;

			int couponTime = int.Parse(m.Groups[1].Value) * (m.Groups[2].Value == "H" ? MathHelper.hourInSec : MathHelper.minInSec);
			long remain = Math.Max(0, userinfHeartTime - (GOHelper.GetUnixTimeAtNow() - packetUpdTime));
			return remain + couponTime <= maxInfHeartTime;
		}
	}

	public static int maxEpisodeCount;
	public static int maxStageCount;
	public static int mapType;
	public static int mapIndex;
	public static string episodeFilename = string.Empty;	// the tutorial's map file name, or ""
	public static string reservecdLobbyBGM;	// played once instead of bgm_lobby

	public static bool keyBlockGen;
	public static int keyBoxGrade;
	public static bool clearFromFinale;
	public static int bestScore;
	public static int skillFailCount;
	public static bool match_Character;
	public static bool b_ForceFail;
	public static ToC_challengescene challengeResponse;

	// Boosters chosen for the next stage.
	public static bool plus3;
	public static bool superBomb;
	public static bool boosterDoubleBlk;
	public static bool swap;

	public static void ClearUserData()
	{
		UserData.userID = 0;
		UserData.accessToken = null;
		UserData.gameId = null;
		UserData.mid = null;
		UserData.userSnsID = null;
		UserData.userCharCode = null;
		UserData.userCurEpisode = UserData.userCurStage = 0;
		UserData.userMaxEpisode = UserData.userMaxStage = 0;
		UserData.userRuby = UserData.userChargedRuby = UserData.userFreeRuby = 0;
		UserData.userCoin = UserData.userChargedCoin = UserData.userFreeCoin = 0;
		UserData.userHeart = UserData.userinfHeartTime = 0;
		UserData.userGachaTicket = UserData.userCoinGachaTicket = 0;
		UserData.packetUpdTime = 0;
		UserData.playChaData = new CharacterData();

		maxEpisodeCount = maxStageCount = mapType = mapIndex = 0;
		episodeFilename = string.Empty;
		reservecdLobbyBGM = null;
		keyBlockGen = clearFromFinale = match_Character = b_ForceFail = false;
		keyBoxGrade = bestScore = skillFailCount = 0;
		challengeResponse = null;
		plus3 = superBomb = boosterDoubleBlk = swap = false;
	}
}
