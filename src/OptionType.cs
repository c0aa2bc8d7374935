using DG.Tweening;
using UnityEngine;

using UnityEngine.SceneManagement;

public enum OptionType
{
    A1 = 1,     //은둔
    A2,         //화산
    A3,         //얼음
    A4,         //병맛 
    B1,         //이지
    B2,         //하드
    B3,         //엘리트
    B4,         //마지막

    F5 = 20,    //어나더코랄
    F7,         //네온
    F10,        //블링블링
    F15,        //빅팟
    F20,        //트로피
    F30,        //우르르
    F45,        //이유있는
    F60,        //증명
    F80,

    S5 = 30,    //여름
    S7,         //오본
    S10,        //루돌프
    S15,        //물보라
    S20,        //주홍
    S30,        //블랙프라이데이
    S45,        //월하
    S60,        //듄
    S80,

    OptionTypeMax
};
