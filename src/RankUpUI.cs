/*
 * Shows a rank-up result. It fills both rank items, spawns the player's character playing JOY and
 * the other character playing FAIL at 0.6 scale, and starts three sounds. Clicked_Okay hides the
 * panel and then runs the stored close callback.
 */
using UnityEngine;
using System;
using Spine.Unity;

public class RankUpUI : MonoBehaviour {
    public BottomRankItem myRankData;
    public BottomRankItem otherRankData;

    public Transform tweenMe;
    public Transform tweenOther;
    
    private Action closeCallBack;

    public void ShowRankUpUI(StageRankData _myData, StageRankData _otherData, Action _closeCallBack) {
        // Kept until Clicked_Okay. A later ShowRankUpUI call replaces it.
        closeCallBack = _closeCallBack;

        myRankData.Set_Rank(_myData, 0);
        otherRankData.Set_Rank(_otherData, 0);

        SkeletonAnimation myCharacter = GOHelper.InstantiateCharacter(_myData.charCode, tweenMe, Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), 25, null);
        SkeletonAnimation otherCharacter = GOHelper.InstantiateCharacter(_otherData.charCode, tweenOther, Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), 25, null);
        GOHelper.setCharacterAnimation(myCharacter, "JOY", true, true, 0);
        GOHelper.setCharacterAnimation(otherCharacter, "FAIL", true, true, 0);

        SoundManager.instance.PlaySound("fanfare_rankup", false, 0f);
        SoundManager.instance.PlaySound("rankup_sfx", false, 1.1f);
        SoundManager.instance.PlaySound("rankup_fireworks", false, 2.5f);
    }

    public void Clicked_Okay() {
        transform.gameObject.SetActive(false);

        // The callback is optional and runs after the panel is deactivated.
        if (closeCallBack != null)
            closeCallBack();
    }
}
