/*
 * Two path kinds, COMMON 0 and EPISODE 1; COMMON is the default.
 */
using UnityEngine;

public enum PATH_TYPE
{
    COMMON,
    EPISODE,
}
