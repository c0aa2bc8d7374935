/*
 * The stage entry popup and the stage start. Stage and episode are 1-based like the other stage
 * packets (stage counts over every episode). The popup reply carries what the popup shows: the
 * stage's type and goal, the best score and stars so far, the friends' ranking and the boosters on
 * offer (with how many the user owns). The start spends a heart (none while unlimited hearts run)
 * and the boosters chosen (the key box comes with the lobby's mystery box event, not from here);
 * its reply lists every item the user owns. stageitem uses one in-game item (block change) in the
 * stage being played.
 */
using System.Collections.Generic;

public class ToS_stagepopup : ToS_UBase {                                      // 스테이지 팝업
    public int episode;
    public int stage;
}

public class ToC_stagepopup : ToC_UBase {
    public int stage;
    public string stageType;                    // "normal", "finale"
    public int goal;                            // EN_CND
    public int goalCount;
    public int bestScore;
    public int star;
    public List<StageRankData> ranking;
    public List<ItemInfoPopup> items;           // boosters on offer, itemAmount = owned
}

public class ToS_stagestart : ToS_UBase {                                      // 스테이지 시작
    public int episode;
    public int stage;
    public string charCode;                     // the character taken into the stage
    public List<ItemInfo> boosters;
}

public class ToC_stagestart : ToC_UBase {
    public int stage;
    public List<ItemInfo> boosters;             // boosters used
    public List<ItemStateData> items;           // items owned after the start
}

public class ToS_stageitem : ToS_UBase {                                       // 인게임 아이템 사용
    public int stage;
    public string itemCode;
}

public class ToC_stageitem : ToC_UBase {
    public string itemCode;
    public int itemAmount;                      // left after this use
}
