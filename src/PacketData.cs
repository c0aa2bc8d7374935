/*
 * Plain records that travel inside the packets (see ToCClass.cs and ToSClass.cs). Field names are
 * the server's JSON names. Fields named updTime or packetTime are not sent: the client stamps them
 * with GOHelper.GetUnixTimeAtNow() on arrival and counts the record's rmnTime / cooltime down from
 * there. Episodes and stages are 1-based here.
 */
using System.Collections.Generic;
using MultiLanguage;

// 보유 캐릭터
public class CharacterData {
    public string charCode;
    public int tierNo;
    public int exp;
    public int level;
    public int breakCount;                      // 한계돌파 횟수
    public long acqTime;                        // 획득 시각
    public string action;                       // "Get" when the reply gave it anew
    public int setQty;                          // owned members of its set; 7 completes it
    public string setId;
}

// 세트(컬렉션) 진행
public class CollectionData {
    public string setId;
    public int tierNo;
    public int rwdState;                        // 1 shows the NEW badge and sorts first, 2 next
    public long updTime;
}

public class EpisodeData {
    public int episode;
    public int star;
    public List<StageFriendData> friends;       // friends whose furthest stage is in this episode
}

public class StageData {
    public int stage;
    public int star;
    public List<StageFriendData> friends;       // friends whose furthest stage is this one
}

public class StageFriendData {
    public long userId;
    public int userType;                        // SNSTYPE.Local: no SNS profile
    public string snsId;
    public string curCharCode;
}

public class StageRankData {
    public int rank;
    public int score;
    public long userId;
    public string userName;
    public int userType;
    public string snsId;
    public string charCode;
}

public class RankFriendData {
    public long userId;
    public string userName;
    public int userType;
    public string snsId;
    public string charCode;
    public int maxStage;
    public int star;
    public long firstClearTime;                 // orders friends on the same stage
    public int heartFlag;                       // 0: can't send, 1: can send, 2: sent, cooling down
    public int cooltime;                        // seconds until a heart can be sent again
    public int reqCooltime;                     // seconds until a heart can be asked again
    public long updtime;
}

public class SNSFriendInfo {
    public int userType;
    public string snsId;
    public string url;                          // profile picture
}

public class SNSFriendData {
    public int userType;
    public string snsId;
}

public class GuestInfo {
    public long userId;
    public int trType;                          // 0: the guest's progress takes the SNS id, 1: load the account that has it
}

// 로그인 보상 알림 (UIManager.list_Alarm)
public class SnsRegReward {
    public string rewardType;
    public string rewardCode;
    public int rewardCount;
}

public class SkillReward {
    public string itemCode;
    public int itemCount;
}

// 우편
public class MailBoxData {
    public enum MessageType {
        FREIND = (int)MAIL_TYPE.MT_GIFT_HEART,  // a friend's heart: a gift
        BLESS = (int)MAIL_TYPE.MT_REQ_HEART,    // a friend asks for a heart: a message
    }

    public long mailId;
    public int mailType;                        // MAIL_TYPE
    public string userName;
    public string snsId;
    public string messageKey;
    public string message;
    public int attachType;                      // ATTACH_TYPE
    public string attachCode;
    public int attachCount;
    public int rmnTime;
    public long updTime;
}

public class GiftRemainCount {
    public long mailId;
    public int rmnCount;
}

// attachType values of the gifts that Clicked_Accept checks before taking them
public class BonusDataList {
    public enum BonusType {
        HEART = (int)ATTACH_TYPE.AT_HEART,
        FREE_HEART = (int)ATTACH_TYPE.AT_HEART_FREE,
        ITEM = (int)ATTACH_TYPE.AT_ITEM,
        GACHA = (int)ATTACH_TYPE.AT_TICKET_RG,
        COIN_GACHA = (int)ATTACH_TYPE.AT_TICKET_CG,
    }
}

public class ItemStateData {
    public string itemCode;
    public int itemAmount;
}

public class ItemInfo {
    public string itemCode;
    public int itemAmount;
}

public class ItemInfoPopup {
    public string itemCode;
    public int itemAmount;
}

public class QuestData {
    public int questId;
    public string questType;                    // QUEST_TYPE
    public int completeFlag;                    // COMPLETE_TYPE
    public int curValue;
    public int maxValue;
    public string rewardType;                   // QUEST_REWARD_TYPE
    public string rewardCode;
    public int rewardCount;
}

// 공지 메시지: msgType "STR_KEY" shows msgKey through the string table, otherwise msgInput as is.
public class MassMessage {
    public string msgType;
    public string msgKey;
    public string msgInput;
    public string rewardType;
    public string rewardCode;
    public int rewardCount;
}

public class EventInfoData {
    public int eventId;
    public string eventType;                    // e.g. "EV_STAGE_CLEAR"
    public long rmnTime;
    public long updTime;
}

public class EventStageClearData {
    public int stage;
    public int clearFlag;                       // TM_CLEAR_FLAG
    public string rewardType;                   // TM_REWARD_TYPE, or HEART / COIN / RUBY / HEART_FREE
    public string rewardCode;
    public int rewardCount;
}

// 성지상판 (BT box)
public class MysteryBoxEvent {
    public int boxGrade;                        // boxes opened today (0..4); 5: all taken
    public int key;                             // keys gathered
    public long rmnTime;
}

// 판매 중인 패키지
public class PackageInfo {
    public string code;                         // PackageData.pg_code
    public string packageType;                  // "CHAR": characters lists the spines to show
    public string[] characters;
    public long rmnTime;
}

// 상점 상품 구매 제한
public class SellInfoCoolTime {
    public string productCode;
    public int limitCooltime;
    public long packetTime;
}
