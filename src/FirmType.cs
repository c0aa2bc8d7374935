/*
 * Three values, none, fall and firm, numbered 0 to 2; an unset value is none.
 */
using UnityEngine;

public enum FirmType
{
    none,
    fall,
    firm,
}
