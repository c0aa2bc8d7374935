using UnityEngine;

public enum MissionType
{
    CollectingNormalBlock = 1,          // 나무블록
    CollectingMusicNoteBlock,
    CollectingIronBlock,                // 쇠블록
    EliminateNormalHarmoro,             // 보통 하모로
    EliminateBossHarmoro,               // 보스 하모로
    EliminateJelly,                     // 젤리
    EliminateGas,                       // 광증가스
    MakeCubeBomb,                       // 큐브봄
    MakeVerticalBomb,                   // 수직폭탄
    MakeHorizontalBomb,                 // 수평폭탄 
    MakeNapalm,                         // 네이팜
    MakeHoming,                         // 호밍 
    CollectingCDBlock,
    CollectingTransparentBlock,         // 투명한 블록
    CollectingNebuliumBlock,            // 성운바이올렛
    TimeLimited,                        // 제한 스테이지
    SwitchingLightOn,
    EliminateElecmon,                   // 일렉몬
    MissionTypeMax
};
