/*
 * Runs the stage-clear result panel. On Awake it spawns the player's character in a JOY pose and
 * resizes the layout depending on whether key blocks are generated. The caller then fills the
 * stage number, score, stars, coin, key and bonus fields through the public setters. The button
 * handlers each wait 0.3 seconds, stop the character's voice, and then either reopen the stage
 * popup or go back to the Episode scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Spine.Unity;


public class ClearUI : MonoBehaviour {
    public Transform characterPos;
    public BTLabel txt_StageNum;
    public BTLabel txt_shadow;
    public BTLabel txt_ScoreNum;
    public BTLabel txt_ChaBonusScoreNum;
    public BTLabel txt_RewardNum;
    public UISprite img_Rewardicon;
    public BTLabel txt_SkillBonusRewardNum;
    public BTLabel txt_KeyNum;
    public BTLabel txt_KeyBonusNum;
    public UISprite img_KeyBonusIcon;
    public BTLabel txt_NextBtn;
    public GameObject obj_BestScore;
    public UISprite bg;
    public GameObject objKey;
    public GameObject btns;
    public UISprite imgBoard;
    public GameObject txtStageBonus;
    public Transform rewardParent;

    public List<GameObject> list_Star;

    private Animator shakeAnimator;
    private bool b_Closing;

    string currentVoice;

    public BottomFriendRank BottomFriendRank;
    System.Action frontUICloseCallBack;

    SkeletonAnimation clear_CHA = null;

    public void Awake() {
        shakeAnimator = GetComponent<Animator>();
        obj_BestScore.SetActive(false);
        SetCharacter();
        setupMysteryBoxResult();
        
    }

    void setupMysteryBoxResult()
    {
        // With key blocks on, the panel is taller (800 vs 750), the buttons sit at y 0 instead of
        // 50, the inner board is 178 high instead of 126, and the key and stage-bonus rows are
        // shown.
        int reduceHeight = GlobalDataManager.keyBlockGen ? 800 : 750;
        int pushUpBtnY = GlobalDataManager.keyBlockGen ? 0 : 50;
        int reduceBoardInside = GlobalDataManager.keyBlockGen ? 178 : 126;
        txtStageBonus.SetActive(GlobalDataManager.keyBlockGen);
        objKey.SetActive(GlobalDataManager.keyBlockGen);
        bg.height = reduceHeight;
        btns.transform.localPosition = new Vector3(btns.transform.localPosition.x, pushUpBtnY,btns.transform.localPosition.z);
        imgBoard.height = reduceBoardInside;
    }
    
    public void FrontClearUICloseCallBack(System.Action _frontUICloseCallBack) {
        this.frontUICloseCallBack = _frontUICloseCallBack;
    }

    public void setStageNum()
    {
		// userCurStage is zero-based, so index 4 is shown as stage 5.
		txt_StageNum.Format("COM_STAGENUM", (GlobalDataManager.UserData.userCurStage + 1).ToString());
        txt_shadow.Format("COM_STAGENUM", (GlobalDataManager.UserData.userCurStage + 1).ToString());
    }

    public void setNextBtn()
    {
        // Stage indices 16, 33, 50 and so on (every 17th stage) get the RESULT_CLEAR_NEXTEP key
        // instead of RESULT_CLEAR_NEXT.
        if (GlobalDataManager.UserData.userCurStage % 17 == 16)
            txt_NextBtn.text = "RESULT_CLEAR_NEXTEP";
        else
            txt_NextBtn.text = "RESULT_CLEAR_NEXT";
    }

    private void SetCharacter()
    {
        // Destroying any earlier character prevents a duplicate if this runs again.
        if(clear_CHA != null)
            Destroy(clear_CHA.gameObject);

        clear_CHA = GOHelper.InstantiateCharacter(
            GlobalDataManager.UserData.userCharCode,
            characterPos,
            new Vector3(-145.0f, 80.0f, 0),
            new Vector3(0.5f, 0.5f, 0.0f),
            16
        );
        // The voice name is kept so each button handler can stop it before leaving.
        currentVoice = GOHelper.setCharacterAnimation(clear_CHA, "JOY", true);
    }

    /// <summary>
    /// Shared by TryAgain and NextStage so that only one of them can be pending during the 0.3
    /// second delay. Clicked_Close uses its own b_Closing flag instead.
    /// </summary>
    bool b_ButtonClicked = false;

    public void Clicked_TryAgain()
    {
        if (b_ButtonClicked)
            return;
        b_ButtonClicked = true;
        UIManager.instance.DelayOperation(
            0.3f,
            () => {
                SoundManager.instance.StopSound(currentVoice);
                
                if (frontUICloseCallBack != null)
                    frontUICloseCallBack();

                // The first callback keeps the player in this scene and hides the panel, and the
                // second leaves for Episode. Both clear the click guard.
                PopupGameStart.sendStagePopup(
                        GlobalDataManager.UserData.userCurStage,
                        () => {
                            var pm = PopupManager.instance;
                            pm.showTopPanel(true);

                            b_ButtonClicked = false;
                            transform.gameObject.SetActive(false);
                        },
                        () => {
                            b_ButtonClicked = false;
                            changeSceneToEpisode();
                        }
                    );       
            }
        );
    }

    private void changeSceneToEpisode()
    {
        // Note that the stage type compared here is lowercase "finale".
        if (UIManager.instance.stageType == "finale")
            GlobalDataManager.clearFromFinale = true;

        SceneManager.instance.ChangeScene("Episode");
    }

    public void Clicked_NextStage()
    {
        if (b_ButtonClicked)
            return;
        b_ButtonClicked = true;
        UIManager.instance.DelayOperation(
            0.3f,
            () => {
                b_ButtonClicked = false;
                SoundManager.instance.StopSound(currentVoice);
                // Records the index after the cleared stage before the scene changes.
                UIManager.instance.lastOpenStageIndex = GlobalDataManager.UserData.userCurStage + 1;
                changeSceneToEpisode();
            }
        );
    }

    public void Clicked_Close()
    {
        if (b_Closing)
            return;
        b_Closing = true;
        UIManager.instance.DelayOperation(
            0.3f,
            () => {
                b_Closing = false;
                SoundManager.instance.StopSound(currentVoice);
                changeSceneToEpisode();
            }
        );
    }

    /// <summary>
    /// Stars appear 0.3 s apart after a one second pause, each with a zero-padded sound name and a
    /// shake restarted from time 0. For example, starCnt 2 with 3 slots plays game_mission_clear_01
    /// and _02 at 1.0 s and 1.3 s and leaves the third star hidden. list_Star needs at least
    /// maxStarCnt entries.
    /// </summary>
    public IEnumerator Cor_SetStar(int starCnt)
    {
        for (int i = 0; i < list_Star.Count; i++)
        {
            list_Star[i].SetActive(false);
        }

        yield return new WaitForSeconds(1.0f);
        for (int i = 0; i < IngameDefines.maxStarCnt; i++)
        {
            int starIdx = i + 1;
            if (starIdx <= starCnt)
            {
                SoundManager.instance.PlaySound($"game_mission_clear_{starIdx:D2}");

                list_Star[i].SetActive(true);
                shakeAnimator.Play("Shake", 0, 0.0f);

                yield return new WaitForSeconds(0.3f);
            }
            else
            {
                list_Star[i].SetActive(false);
            }
        }
    }

    public void setScore(int score)
    {
        // The best-score badge appears only when the score strictly exceeds the stored best; a tie
        // does not count.
        if (score > GlobalDataManager.bestScore)
        {
            obj_BestScore.SetActive(true);
        }
        txt_ScoreNum.text = score.toMonetaryString();
    }

    public void setChaBonusScore(CharacterData _data)
    {
        // The shown value comes from the game statistics' character skill ratio, with one decimal
        // place.
        txt_ChaBonusScoreNum.Format("INGAME_CLEAR_PT_BONUS", GameManager.instance.statistics.GetPreCharacterSkillRatio().ToString("N1"));
    }

    public void setCoinPoint(int point)
    {
        txt_RewardNum.text = $"x{point}";
    }

    public void setSkillBonusCoin() {
        var gm = GameManager.instance;
        
        // The skill bonus is shown only for the CLEAR_GET_COIN skill when skillFailCount is zero,
        // using the second skill value.
        if (SkillManager.skillType == SKILL_TYPE.CLEAR_GET_COIN &&
            GlobalDataManager.skillFailCount == 0) {
            txt_SkillBonusRewardNum.Format("INGAME_CLEAR_SK_BONUS", SkillManager.list_SkillValue[1].ToString("N1"));
            rewardParent.localPosition = Vector3.zero;
        }
        else {
            // Disabling usingStrTable lets the empty string stand as it is. The rewards then shift
            // 12 units right to fill the empty space.
            txt_SkillBonusRewardNum.usingStrTable = false;
            txt_SkillBonusRewardNum.text = string.Empty;
            rewardParent.localPosition = new Vector3(12, 0.0f, 0.0f);
        }
    }

    public void setKeyCount(int keyCount)
    {
        txt_KeyNum.text = $"x{keyCount}";
    }

    public void setKeyBonus() {
        if (GlobalDataManager.match_Character) {
            // The blank space inside the parentheses leaves room for the icon drawn over the text.
            txt_KeyBonusNum.text = string.Format("(       x{0})", 2);
            img_KeyBonusIcon.spriteName = GOHelper.GetTodaysBTSpriteName();
        }
        else {
            img_KeyBonusIcon.gameObject.SetActive(false);
            txt_KeyBonusNum.gameObject.SetActive(false);
        }
    }
}
