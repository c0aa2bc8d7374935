/*
 * Two setting tabs, GAME 0 and SUPPORT 1; GAME is the default.
 */
using UnityEngine;

public enum SettingTabType
{
    GAME = 0,
    SUPPORT,
}
