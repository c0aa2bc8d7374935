/*
 * The remaining request/reply pairs, paired by suffix like those in ToCClass.cs: endpoint and
 * login, the lobby (lounge, episode map and unlock), mailbox, friends and hearts, characters and the
 * stage fail screen. Episodes and stages travel 1-based; the client keeps them 0-based in
 * GlobalDataManager.UserData. Payloads used only inside these replies sit at the end.
 */
using System.Collections.Generic;

// 엔드포인트: 서버 상태와 접속 주소
public class ToS_bt21endpoint : ToS_Base {
    public string gameDataVersion;
    public string buildType;
    public int osType;                          // 1 Android, 2 iOS, 3 other
}

public class ToC_bt21endpoint : ToC_Base {
    public int serverState;                     // 0: 점검중
    public int versionUpdate;                   // 1: 앱 업데이트 필요
    public string noticeUrl;
    public string marketUrl;
    public string serverUrl;
    public string dataLoaderUrl;
    public string infoFilePath;
}

// SNS 로그인. guestInfo names the guest account to carry over (trType 1) or leave (trType 0).
public class ToS_login : ToS_Base {
    public string snsId;
    public string snsUserName;
    public string snsAccessToken;
    public int userType;                        // LOGINTYPE
    public GuestInfo guestInfo;
    public int osType;
    public string region;
    public string language;
}

public class ToC_login : ToC_Base {
    public long userId;
    public string accessToken;
    public string gameId;
    public string mid;
    public string hmacKey;                      // base64
    public int prologFlag;                      // 0: 프롤로그 전
    public bool isFlistExpired;
    public SkillReward skillReward;
    public SnsRegReward snsRegReward;
}

// 게스트 로그인: mid is the device account key, empty for a new guest.
public class ToS_guestlogin : ToS_Base {
    public string mid;
    public int osType;
    public string region;
    public string language;
}

public class ToC_guestlogin : ToC_Base {
    public long userId;
    public string accessToken;
    public string gameId;
    public string mid;
    public string hmacKey;
    public int prologFlag;
}

public class ToS_friendlist : ToS_UBase {
    public List<SNSFriendData> friends;
}

public class ToC_friendlist : ToC_UBase {
}

// 이 SNS 계정에 이미 유저가 있는지 확인
public class ToS_snsusercheck : ToS_UBase {
    public string snsId;
    public int userType;
}

public class ToC_snsusercheck : ToC_UBase {
    public int existFlag;                       // 1: 기존 유저
    public int maxEpisode;
    public int maxStage;
}

public class ToS_friendranking : ToS_UBase {
}

public class ToC_friendranking : ToC_UBase {
    public RankFriendData me;
    public List<RankFriendData> friends;
}

// 로비 진입: everything the episode scene draws.
public class ToS_lounge : ToS_UBase {
    public int episode;                         // 0: the user's current episode
}

public class ToC_lounge : ToC_UBase {
    public int maxEpisode;
    public int maxStage;
    public int maxEpOfGame;
    public int mapType;
    public string curCharCode;
    public int chargedRuby;
    public int freeRuby;
    public int chargedCoin;
    public int freeCoin;
    public List<StageData> stages;
    public List<QuestData> quest;               // completed episode quests, pushed on the board
    public int epQuestRwdCount;
    public int newCharCount;
    public int setCompRwdConut;
    public List<int> sysBannerEvents;
    public List<int> bannerEvents;
    public List<EventInfoData> eventList;
    public LoginEvent loginEvent;
    public List<EventStageClearData> stageClearEvent;
    public ChallengeEvent challengeEvent;
    public SpecialGachaEvent specialGachaEvent;
    public MysteryBoxEvent mysteryBoxEvent;
    public List<SellInfoCoolTime> sellInfo;
    public List<MassMessage> massMessage;
    public List<PackageInfo> packageInfo;
    public int mailCount;
    public string setId;                        // the character set closest to completion
    public long setRmnTime;
}

public class ToS_episodemap : ToS_UBase {
}

public class ToC_episodemap : ToC_UBase {
    public List<EpisodeData> episodes;
}

// 다음 에피소드 열기
public class ToS_episodeopen : ToS_UBase {
}

public class ToC_episodeopen : ToC_UBase {
    public int maxEpisode;
    public int maxStage;
}

public class ToS_mailbox : ToS_UBase {
}

public class ToC_mailbox : ToC_UBase {
    public List<MailBoxData> gift;
    public List<ItemStateData> items;
}

// 모두 받기
public class ToS_gettingmailall : ToS_UBase {
}

public class ToC_gettingmailall : ToC_UBase {
    public List<MailBoxData> gift;
    public List<GiftRemainCount> mailbox;
}

public class ToS_gettingmailitem : ToS_UBase {
    public long mailId;
    public int delFlag;
}

/// <summary>
/// rmnCount is what stays in the mail (0 when all was taken). gift is a new mail the taking made
/// (a reply to a heart request), and noMoreHeartMsg a string key when hearts were left behind.
/// </summary>
public class ToC_gettingmailitem : ToC_UBase {
    public int rmnCount;
    public CharacterData myBuddy;
    public string noMoreHeartMsg;
    public MailBoxData gift;
}

public class ToS_mybuddyscene : ToS_UBase {
}

public class ToC_mybuddyscene : ToC_UBase {
    public List<CharacterData> myBuddy;
    public List<CollectionData> collection;
}

// 코인으로 한계돌파
public class ToS_limitbreakwithcoin : ToS_UBase {
    public string charCode;
}

public class ToC_limitbreakwithcoin : ToC_UBase {
    public CharacterData myBuddy;
}

public class ToS_challengescene : ToS_UBase {
}

public class ToC_challengescene : ToC_UBase {
    public long rmnTime;                        // seconds left in the challenge event
    public ChallengeInfo challengeInfo;         // its stages, the ranking and the user's rank
    public List<ItemStateData> items;           // the items the user owns (boosters among them)
}

// 하트 요청 / 보내기: the reply's friend holds the row's new heart state.
public class ToS_requestingheart : ToS_UBase {
    public long friendId;
}

public class ToC_requestingheart : ToC_UBase {
    public RankFriendData friend;
}

public class ToS_sendingheart : ToS_UBase {
    public long friendId;
}

public class ToC_sendingheart : ToC_UBase {
    public RankFriendData friend;
}

// 이어하기: the server takes the 5 rubies the fail screen asks for
public class ToS_stagecontinue : ToS_UBase {
    public int causeOfFail;                     // EndReason
    public int episode;
    public int stage;
    public int key;
    public int lineCrushes;
    public int usedTurns;
}

public class ToC_stagecontinue : ToC_UBase {
}

public class ToS_stageranking : ToS_UBase {
    public int episode;
    public int stage;
}

public class ToC_stageranking : ToC_UBase {
    public List<StageRankData> ranking;
}

// 출석체크 이벤트
public class LoginEvent {
    public long rmnTime;
    public long cooltime;
    public int completeFlag;
}

public class ChallengeEvent {
    public int rank;
    public long rmnTime;
}

public class SpecialGachaEvent {
    public long rmnTime;
    public long packetTime;                     // set on arrival: GOHelper.GetUnixTimeAtNow()
}
