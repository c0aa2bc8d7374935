/*
 * Codes shared with the server. The enums compared through ToString() against a packet's string
 * field (reward types, heart coupons, quest types) must keep the server's spelling; the int ones
 * match the numbers the server sends.
 */

namespace MultiLanguage {
    // 우편/보상 첨부 종류: MailBoxData.attachType, and the sound PopupSystem plays for it.
    public enum ATTACH_TYPE {
        AT_NONE = 0,
        AT_RUBY,
        AT_HEART,
        AT_COIN,
        AT_TICKET_RG,                           // 일반 가챠 티켓
        AT_TICKET_CG,                           // 코인 가챠 티켓
        AT_ITEM,
        AT_CHARACTER,
        AT_HEART_FREE,                          // 무제한 하트 쿠폰 (attachCode HEART_30M ...)
        AT_EQUIP,
        AT_EP_PASS,
    }
}

/// <summary>
/// An SNS friend's account type, numbered like LOGINTYPE (2 = Facebook). It wraps the plain int that
/// the packets carry, so `(UserType)n` converts and the result stores back into an int field.
/// </summary>
public struct UserType {
    readonly int value;

    UserType(int value) { this.value = value; }

    public static explicit operator UserType(int value) { return new UserType(value); }
    public static implicit operator int(UserType type) { return type.value; }
}

// QuestData.completeFlag (1 = done, reward not taken yet)
public enum COMPLETE_TYPE {
    COMPLETE_NONE = 0,
    FINISH_DELIVERY = 2,
    CANT_CLEAR = 3,
}

// 무제한 하트 쿠폰 코드
public enum HEART_TYPE {
    HEART_30M,
    HEART_1H,
    HEART_2H,
    HEART_3H,
    HEART_6H,
}

public enum QUEST_TYPE {
    CLEARSTAGE_NUM,
}

public enum QUEST_REWARD_TYPE {
    COIN,
    HEART_FREE,
    TICKET_CG,
}

public enum REWARD_TYPE {
    HEART_FREE,
}

// userType of ranking rows: 0 is a local (guest) user without an SNS profile
public static class SNSTYPE {
    public const int Local = 0;
}

namespace TMDefine {
    // EventStageClearData.clearFlag (0 = not yet)
    public static class TM_CLEAR_FLAG {
        public const int CLEARED = 1;
    }

    // EventStageClearData.rewardType
    public enum TM_REWARD_TYPE {
        ITEM,
        BOOST,
        TICKET,
        CHAR,
    }
}
