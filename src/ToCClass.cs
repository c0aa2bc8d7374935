/*
 * Plain field-only message and payload classes: every request type derives from ToS_UBase and
 * every reply from ToC_UBase, mostly paired by a shared suffix such as challengestart,
 * buyingpackage or logineventproc. Shared payloads such as ChallengeStageInfo, BT21Product,
 * Roulette, EventProc and PackageSceneInfo travel inside the replies. The purchase types line up
 * in two steps: the order-token reply carries a productCode and a devPayload, and the buying
 * request carries a productCode, a devPayload and the store receipt. The classes hold no logic, so
 * every rule about their values lives in the code that reads them.
 */
using System.Collections.Generic;

public class ToC_challengepopup : ToC_UBase {                                   // 채린지 팝업
    public int eventTplId;
    public int stage;
    public string stageType;
    public int timeLimit;
    public int score;
    public string curCharCode;
    public CharacterData myBuddy;
    public List<ItemInfoPopup> items;
}

/// <summary>
/// Names the stage by the eventTplId and stage pair, the same pair that the proc and end requests
/// carry, and adds a booster list; the reply returns a booster list of the same type.
/// </summary>
public class ToS_challengestart : ToS_UBase {                                   // 챌린지 시작
    public int eventTplId;
    public int stage;
    public List<ItemInfo> boosters;
}

public class ToC_challengestart : ToC_UBase {
    public List<ItemInfo> boosters;
}

public class ChallengeInfo {
    public List<StageRankData> ranking;
    public StageRankData myRank;
    public List<ChallengeStageInfo> stages;
}

public class ChallengeStageInfo {
    public int eventTplId;
    public int stage;
    public string stageType;
    public int timeLimit;
    public int score;
}

public class ToS_challengeproc : ToS_UBase {
    public int eventTplId;
    public int stage;
    public ItemInfo item;
}

public class ToC_challengeproc : ToC_UBase {
}

public class ToS_challengeend : ToS_UBase {                                 // 챌린지 종료
    public int eventTplId;
    public int stage;
    /// <summary>
    /// A stopFlag is sent here and a stopFlag comes back in ToC_challengeend; both are plain ints
    /// with no range checked on this side.
    /// </summary>
    public int stopFlag;
    public int causeOfFail;
    public int usedTurns;
    public int lineCrushes;
    public int score;
    public List<ItemInfo> items;
}

public class ToC_challengeend : ToC_UBase {
    public int stopFlag;
    public int score;
    public StageRankData myRank;
}

/// <summary>
/// 상품 정보
/// </summary>
public class ToS_buyinggoods : ToS_UBase {
    public string productCode;
    public string receipt;
    public string devPayload;
}

public class ToC_buyinggoods : ToC_UBase {
    public BT21Product product;
}

/// <summary>
/// 토큰요청 
/// </summary>
public class ToS_getordertoken : ToS_UBase {
    public string productCode;
}

public class ToC_getordertoken : ToC_UBase {
    public string productCode;
    public string devPayload;
}

/// <summary>
/// Shared product entry: one sits in the goods-purchase reply, and a list of them forms the
/// components of a package-purchase reply.
/// </summary>
public class BT21Product {
    public string productCode;
    public string productType;
    public int count;
    public int limitCooltime;
}

/// <summary>
/// 동전가챠
/// </summary>
public class ToS_gettinggacha : ToS_UBase {
    public int purchaseType;
}

public class ToC_gettinggacha : ToC_UBase {
    public List<CharacterData> myBuddy;
}

/// <summary>
/// 프롤로그 종료.
/// </summary>
public class ToS_prologend : ToS_UBase {
}

public class ToC_prologend : ToC_UBase {
    public CharacterData myBuddy;
}

public class ToS_btboxreward : ToS_UBase {
}

public class ToC_btboxreward : ToC_UBase {
    public MysteryBoxEvent box;
    public BTBoxReward reward;
}

public class BTBoxReward {
    public string gachaCode;
    public string resultType;
    public string resultCode;
    public int resultCount;
}

/// <summary>
/// 전체 스테이지 오픈.
/// </summary>
public class ToS_openallstage : ToS_UBase {
    public int star;
}
public class ToC_openallstage : ToC_UBase {
}

// 출석체크
public class ToS_logineventscene : ToS_UBase {
}

public class ToC_logineventscene : ToC_UBase {
    public long cooltime;
    public long rmnTime;
    public List<Roulette> roulette;
    public EventProc eventProc;
}

public class ToS_logineventproc : ToS_UBase {
}

public class ToC_logineventproc : ToC_UBase {
    public long cooltime;
    public long rmnTime;
    public int resultOfRoulette;
    public EventProc eventProc;
}

public class ToS_logineventreward : ToS_UBase {
}

public class ToC_logineventreward : ToC_UBase {
    public long cooltime;
    public long rmnTime;
    public EventProc eventProc;
}

public class Roulette {
    public string resultCode;
    public int resultCount;
    public string icon;
}

public class EventProc {
    public int procCount;
    public int max;
    public string rewardType;
    public int rewardCount;
    public int completeFlag;
}

/// <summary>
/// 패키지 정보 요청.
/// </summary>
public class ToS_packagescene : ToS_UBase {
    public string packageType;
}

public class ToC_packagescene : ToC_UBase {
    public List<PackageSceneInfo> packageInfo;
}

/// <summary>
/// 구매 토큰 요청
/// </summary>
public class ToS_getpackageordertoken : ToS_UBase {
    public string productCode;
}

public class ToC_getpackageordertoken : ToC_UBase {
    public string productCode;
    public string devPayload;
}

/// <summary>
/// 패키지 구매
/// </summary>
public class ToS_buyingpackage : ToS_UBase {
    public string productCode;
    public string devPayload;
    public string receipt;
}

public class ToC_buyingpackage : ToC_UBase {
    /// <summary>
    /// When packageInfo comes back null or empty, PopupCharPackage removes the package entry and
    /// closes; otherwise it swaps this list in and redraws the popup.
    /// </summary>
    public List<BT21Product> components;
    public List<PackageSceneInfo> packageInfo;
}

public class PackageSceneInfo {
    /// <summary>
    /// PopupCharPackage matches code against a package definition's pg_code, and a definition whose
    /// code is missing from the list is drawn as already purchased.
    /// </summary>
    public string code;
    /// <summary>
    /// Only the first entry's group is read, to fetch the package definitions from master data, so
    /// entries in one reply are treated as one group.
    /// </summary>
    public string group;
    public string imgUrl;
    /// <summary>
    /// Remaining time: PopupCharPackage counts down from the first entry's value, starting at the
    /// current Unix time, and on expiry removes the package and closes.
    /// </summary>
    public long rmnTime;
}


public class ToS_heartbeat : ToS_UBase {
}

public class ToC_heartbeat : ToC_UBase {
}
