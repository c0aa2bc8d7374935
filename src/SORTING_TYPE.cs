/*
 * Two sorting kinds, COMMON 0 and OVERLAY 1; COMMON is the default.
 */
using UnityEngine;

public enum SORTING_TYPE {
    COMMON = 0,
    OVERLAY
}
