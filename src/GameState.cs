/*
 * Game states; GS_BEGIN to GS_PLAY are fixed at 0 to 2, and the rest number on from 3 in declared
 * order.
 */
using UnityEngine;

public enum GameState {
    GS_BEGIN = 0x0,
    GS_READY = 0x1,
    GS_PLAY = 0x2,
    GS_BURST,
    GS_MENU,
    GS_INTERACT,
    GS_HELP,
    GS_TUTOR,
    GS_LVLUP,
    GS_END,
    GS_ENDUI,
    GS_SCENARIO,

    GS_BIGKINGHAMMER,

    GS_TURN,
    GS_POCKET_USE,
    GS_CHANGE_BLOCK,
    GS_COLORBOMB,
    GS_THUNDER,

}
