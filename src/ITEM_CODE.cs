/*
 * Ten item codes numbered 0 to 9 from BS_ADDTURN; LOCK is last at 9.
 */
using UnityEngine;

public enum ITEM_CODE
{
    BS_ADDTURN = 0,

    BS_CTBOMB,

    BS_DBLBLOCK,

    BS_KINGHAM,

    BS_SWAP,

    IT_CTPWR,

    IT_MGCBRUSH,

    IT_MINIMAM,

    IT_SGLBLOCK,

    LOCK,
};
