using UnityEngine;

// Block kinds. The names are the prefixes of the blocks' tk2d clips ("{kind}_{state}").
public enum EN_DOL
{
    NA = -1,
    NORMAL = 0,         // block of a placed shape

    JUNK,               // brick, vitality by grade (2)
    TITANIUM,           // iron, vitality 5
    MUSICNOTE,          // note, vitality by grade (1)

    BAC1, BAC2, BAC3, BAC4, BAC5,   // harmoro
    BAC1_ARM, BAC2_ARM, BAC3_ARM, BAC4_ARM, BAC5_ARM,
    BAC_MV, BAC_MV_ARM,
    BAC_PD, BAC_PD_ARM,
    BOSS1, BOSS2, BOSS3, BOSS4, BOSS5, BOSS6,

    ELECTRON,
    NUCLEAR,

    BOMB_CUBE,          // bursts 3x3 around it
    BOMB_VERT,          // bursts its column
    BOMB_HORZ,          // bursts its row
    BOMB_SUPER,         // bursts 5x5 around it
    BOMB_THREEVERT,     // bursts its column and the two beside it

    FEVER_F, FEVER_E, FEVER_V, FEVER_R,

    CRACKER_RED, CRACKER_BLUE, CRACKER_TURN, CRACKER_THUNDER,

    KEYBOX,
    COIN_BOX,
    RANDOMBOX,
    BONUS,
}
