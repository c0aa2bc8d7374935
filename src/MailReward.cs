using UnityEngine;
using Json = JsonFx.Json;

//------------------------------------------------------------------------------
public enum MAIL_TYPE {
    MT_SYSTEM = 1,                      //운영자 메세지
    MT_MAX_ITEM_STACK,                  //최대 보유 아이템개수 체크
    MT_INV_FRIEND_RWD,                  //유저 초대 보상
    MT_TOT_INV_RWD,                     //총 유저 초대 보상
    MT_GIFT_HEART,                      //선물 보내기
    MT_REQ_HEART,                       //요청 보내기
    MT_EVENT,                           //이벤트 보상
    MT_BT_BOX_RWD,
    MT_EP_QUEST_RWD,
    MT_STAGE_RWD
}

public enum MAILSTRINGKEY_TYPE {
    SCE_GIFTBOX_TL_01 = 0,
    SCE_GIFTBOX_TL_02,
    SCE_GIFTBOX_TL_03,
    SCE_GIFTBOX_TL_04,
    SCE_GIFTBOX_TL_05,
    SCE_GIFTBOX_TL_06,
    SCE_GIFTBOX_TL_11,
    SCE_GIFTBOX_TL_12,
    SCE_GIFTBOX_TL_13
}

public enum MailBoxType {
    GIFT = 0,
    MESSAGE
}
