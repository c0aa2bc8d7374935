using UnityEngine;
using DG.Tweening;

public enum EN_TILE
{
    NA = -1,            // NA (Render moment) (Divide UI)
    NORMAL_LAYER1,       // 1 NORMAL
    NORMAL_LAYER2,       // 2 Block
    NORMAL_LAYER3,       // 3 Block
    NORMAL_FEVER,       // FEVER BLOCK
    PASSING_DOWN,
    CONVEYLEFT,     // conveyor left
    CONVEYUP,   // conveyor up
    CONVEYRIGHT,    // conveyor right
    CONVEYDOWN, // conveyor down
    CONVEYSTOP, // conveyor stop
    TRIGGER_BURST,  // trigger burst
    TRIGGER_ALWAYS, // trigger always
    FORGE,
    EXTRA = 100,

    WALL = 101,   // wall
    TPARENT = 102,
}
