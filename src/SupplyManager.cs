/*
 * Two enums: EN_SUB kinds numbered NA 0 to COVER_BLIND 15, and EN_SUPPLY in fill, item and time
 * groups.
 */
using UnityEngine;

public enum EN_SUB
{
    NA = 0,
    CRYSTAL = 1,
    TRIGGER = 2,
    BLACKHOLE = 3,
    CNVY_FWD,
    CNVY_LFT,
    CNVY_RGT, // conveyor right
    CNVY_STOP, // conveyor stop
    PASSING_DOWN, //지나가세
    BLOCK_INPUT,
    GAS,
    ICE_FIRM,
    ICE_BRK,
    COVER_EXIST,
    COVER_NONE,
    COVER_BLIND
};

public enum EN_SUPPLY
{
    FILL_TOP,
    FILL_FALL,
    FILL_BTM,
    FILL_ANY,
    /// <summary>
    /// Value 4; each group ends with its own _MAX, so ITEM_TOP is 5 and TIME_TOP is 10.
    /// </summary>
    FILL_MAX,

    ITEM_TOP,
    ITEM_FALL,
    ITEM_BTM,
    ITEM_ANY,
    ITEM_MAX,

    TIME_TOP,
    TIME_FALL,
    TIME_BTM,
    TIME_ANY,
    TIME_MAX
};
