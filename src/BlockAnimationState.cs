using UnityEngine;

// Block clip suffixes.
public enum BlockAnimationState
{
    IDLE = 0,
    MOVE,
    FIRM,
}
