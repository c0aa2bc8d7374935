using UnityEngine;

// Level Shape
public enum LevelShapeType  // X:Y shape
{
    I2 = 0, I3, V3,
    O4,
    S4, Z4, J4, L4,
    D1,
    S5, Z5, J5, L5, U5,
    O6,
    CubeBomb,
    CubeSuperBomb,
    ThreeVerticalBomb,
    VerticalBomb,
    HorizontalBomb,
    CoolTimeDec01, CoolTimeDec02, CoolTimeDec03, CoolTimeDec04, CoolTimeDec05, CoolTimeDec06, CoolTimeDec07,
    SZ4, SZ5,
    JL4, JL5,
    // New Shape
    SZI2, JLI2,     // 두칸 S,Z / J,L

    // 긴 블록
    I23,

    // 일렬블록의 V블록
    VI2, VI3,       // 세칸 II 합쳐서 | -> , 호랑이블록용 e=mc2 V블록

    // 막대2개의 O자 대형블록
    VO4,            // e=mc2 O자 블록

    // 6칸 막대, 2개짜리, 3개짜리
    OI2, OI3,

    ANY4,
    LevelShapeTypeMax
};
