using UnityEngine;
using UnityEngine.UI;
using MiniJSON;


public enum PanelTopType
{
    NORMAL = 0,
    GACHA,
}
