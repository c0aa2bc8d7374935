using UnityEngine;

// Shapes the player places. Cells of each shape: ShapeManager.getCells.
public enum EN_CNST
{
    NA = -1,
    D1 = 0,
    I2, I3, V3,
    O4,
    S4, Z4, J4, L4,
    S5, Z5, J5, L5, U5,
    O6,

    // one-cell shapes that place a bomb block
    BOMB_CUBE,
    BOMB_SUPER,
    BOMB_THREEVERT,
    BOMB_VERT,
    BOMB_HORZ,
}
