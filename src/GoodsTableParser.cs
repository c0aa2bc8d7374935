/*
 * Two enums: goods badge kinds numbered from NONE 0, and table types RUBY, COIN and HEART.
 */
using System;
using UnityEngine;


public enum GoodsBadgeType
{
    // 없음
    NONE,

    // Hot
    HOT,

    // New
    NEW,

    // Event
    EVENT,

    // Double
    DOUBLE,

    FIRSTTIME,

    ONETIME,

    LIMIT,

    INUSE,

    /// <summary>
    /// Value 9, not the last; three more badges follow it.
    /// </summary>
    MAX,

    PERSENT,

    CHANCE,

    CHANCEDISABLE,
}

public enum GoodsTableType
{
	RUBY,
	COIN,
	HEART
}
