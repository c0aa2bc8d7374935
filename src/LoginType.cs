/*
 * Declares LOGINTYPE, login kinds numbered GUEST 0 to UNKNOWN 5.
 */
using UnityEngine;
using JsonFx.Json;

public enum LOGINTYPE
{
    GUEST = 0,
    LINE,
    FACEBOOK,
    GAMECENTER,
    GPGS,
    UNKNOWN
}
