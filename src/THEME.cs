/*
 * Themes 1 to 8 with negative specials; an unset THEME reads as CHALLENGE (0), not NONE.
 */
using UnityEngine;


public enum THEME
{
    NONE = -999,
    CASUAL = -10,
    TUTOR = -1,
    CHALLENGE = 0,
    THM1 = 1,
    THM2,
    THM3,
    THM4,
    THM5,
    THM6,
    THM7,
    SPECIAL = 8,
}
