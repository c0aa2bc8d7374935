/*
 * Rows of the master data tables (GameData.db), bound by SqliteHelper.BindRowToClass: every public
 * field takes the column of the same name, so the field names are the column names. The first
 * field of each class is the key MasterData looks rows up by.
 */
using System;

// 캐릭터 정보
public class CharInfoData {
    public string charcode;                     // C_<character>_<variant>, e.g. C_CH01_001
    public int tier;
    public int active;                          // 1: listed in the character scene
    public string skillcode;                    // SKILL_TYPE name; NONE_SKILL: none
    public string skillvalue;                   // the skill's numbers, comma separated

    /// <summary>
    /// String key of the character's own name, without the variant: C_CH01_001 gives C_CH01.
    /// </summary>
    public string getMainCharName() {
        int cut = charcode.LastIndexOf('_');
        return cut > 0 ? charcode.Substring(0, cut) : charcode;
    }
}

// 세트 효과
public class SetEffectData {
    public string setid;
    public int tier;
}

// 상점 상품
public class SellData {
    public string productcode;
    public string producttype;                  // RUBY, COIN, HEART, or an item code
    public string pricetype;                    // "cash", "ruby" or "coin"
    public int price;
    public int chargecount;
    public int freecount;
    public int bonuspoint;                      // percent shown on the goods item
}

// 가챠/성지상판 가격: sellcount is the keys a box needs
public class GachaPriceData {
    public string gachacode;
    public int sellcount;
}

// 패키지 상품; List<PackageData>.Sort() orders them by sortorder.
public class PackageData : IComparable<PackageData> {
    public string pg_code;
    public string pg_group;
    public int sortorder;
    public string ui;                           // popup prefab opened by the package button
    public string icon;                         // button prefab in the PackageBtns bundle
    public string icondisplay;                  // "PRICE": the button shows the price, else the time left
    public int discountpoint;
    public string stringkeytitle;
    public string stringkeydesc;
    public string producttype1;                 // the package's character
    public int chargecount2;                    // rubies that come with it

    public int CompareTo(PackageData other) {
        return sortorder.CompareTo(other.sortorder);
    }
}

// 에피소드 퀘스트
public class QuestMData {
    public int questid;
    public string icon;
    public int value2;                          // CLEARSTAGE_NUM: the stage to clear
}

// 스테이지 힌트 (일시정지 화면)
public class HintData {
    public int stage;
    public string hintstringkey;                // empty: no hint
    public string image;
}

// 로딩 팁: one row per tip that may show while the given episode loads
public class TipData {
    public string tipcode;
    public int episode;
}

public class TutorialData {
    public int tutornumber;
    public string tutorcode;                    // string key: tab-separated steps
    public string appeartype;                   // TutorialManager.Type2AppearType name
    public string hilightobject;
}
