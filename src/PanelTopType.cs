/*
 * Two panel top kinds, NORMAL 0 and GACHA 1; NORMAL is the default.
 */
using UnityEngine;


public enum PanelTopType
{
    NORMAL = 0,
    GACHA,
}
