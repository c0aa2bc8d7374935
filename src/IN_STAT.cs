/*
 * Three states BLOCK, READY and TOUCH, numbered 0 to 2; BLOCK is the default.
 */
using UnityEngine;

public enum IN_STAT
{
    BLOCK,
    READY,
    TOUCH
}
