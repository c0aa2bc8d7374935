/*
 * Twelve values, fill, item and time in four positions each, numbered 0 to 11; ExtensionTypeMax is
 * 12, their count.
 */
using UnityEngine;

public enum ExtensionType
{
    FillTop = 0,
    FillFall,
    FillBottom,
    FillAnywhere,
    ItemTop,
    ItemFall,
    ItemBottom,
    ItemAnywhere,
    TimeTop,
    TimeFall,
    TimeBottom,
    TimeAnywhere,
    ExtensionTypeMax
}
