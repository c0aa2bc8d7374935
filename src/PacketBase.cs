/*
 * Bases of the request and reply packets. A request travels as the data of a RequestPacketFrame
 * whose code is its class name without "ToS_"; the reply is the ToC_ class of the same suffix.
 * Requests made before a session exists (endpoint and login) derive from ToS_Base, every other
 * request from ToS_UBase, which NetworkManager stamps with the signed-in user before sending.
 * Replies to those carry the user's current purses in ToC_UBase, which NetworkManager copies into
 * GlobalDataManager.UserData (and stamps packetUpdTime) before the caller's callback runs.
 */

public class ToS_Base {
}

public class ToS_UBase : ToS_Base {
    public long userId;
    public string accessToken;
}

public class ToC_Base {
    /// <summary>
    /// 0 (ServerResultCode.SUCCESS) on success; any other value makes the reply an error, whose
    /// text PopupManager.onRequestError reads again as a ToC_Error.
    /// </summary>
    public int errCode;
}

/// <summary>
/// Same names as the GlobalDataManager.UserData fields they refresh. Times are seconds left at the
/// moment the reply was made.
/// </summary>
public class ToC_UBase : ToC_Base {
    public int userRuby;
    public int userChargedRuby;
    public int userFreeRuby;
    public int userCoin;
    public int userChargedCoin;
    public int userFreeCoin;
    public int userHeart;
    public int userinfHeartTime;                // 무제한 하트 남은 시간(초)
    public int userGachaTicket;
    public int userCoinGachaTicket;
}

public class ToC_Error : ToC_Base {
    public string errMsg;                       // string key shown in the system popup
    public string errMsgEx;                     // store or notice url for the update / maintenance codes
}

public enum ServerResultCode {
    SUCCESS = 0,
    AUTHORIZE_FAILED,
    INVALID_ACCESS_TOKEN,
    INVALID_REQUEST_VALUES,
    NO_EXIST_USER,
    OUTDATED_APP_VER,
    OUTDATED_MASTER_API,
    OUTDATED_MEMBER_API,
    INSPECTION_IN_PROCESS,
}
