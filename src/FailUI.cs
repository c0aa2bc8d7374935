/*
 * Runs the stage-failure screen in two steps. ShowContinuePopup records why the stage ended and
 * offers a matching paid continue. Declining goes through Clicked_ContinuePopupClose to
 * ShowTryAgainPopup, which fetches the stage ranking and only then swaps to the retry panel.
 * Clicked_Continue uses the stored endReason to grant either a king hammer, placed through
 * GameManager's hammerUI, or extra turns. Every click handler shares b_ButtonClicked to ignore
 * taps while a 0.3 second delayed action or a server reply is pending, and a registered
 * frontUICloseCallBack runs when the player leaves by continuing or retrying.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using Spine.Unity;

public class FailUI : MonoBehaviour
{
    public GameObject img_Dimmed;

	public GameObject continuePopup;
    public GameObject tryagainPopup;

    public Transform characterPos;
    /// <summary>
    /// Only one character instance is kept: SetCharacter and SetCharacterTryAgain each destroy it
    /// before creating the next, whichever panel it was parented to.
    /// </summary>
    SkeletonAnimation fail_CHA;
    SkeletonAnimation bottom_CHA;

    public Transform speech;
    public Transform motionSpeech;
    public BTLabel txt_MotionSpeech;

    public UISprite img_MissionIcon;
    public BTLabel txt_MissionCurrent;
    public BTLabel txt_MissionGoal;

    public UISprite img_HelpItemIcon;
    public BTLabel txt_HelpItemName;
    public BTLabel txt_HelpItemDesc;

    /// <summary>
    /// Stored by ShowContinuePopup; Clicked_Continue sends it as the fail cause and uses it to pick
    /// the reward.
    /// </summary>
    private EndReason endReason;

    public BTLabel txt_StageNum;
    public BTLabel txt_shadow;

    public BottomFriendRank BottomFriendRank;
    String currentVoice;

    Action frontUICloseCallBack;

    /// <summary>
    /// Shared guard for all four click handlers: the first tap sets it, and later taps return at
    /// once until ShowContinuePopup, ShowTryAgainPopup or a finished wait clears it.
    /// </summary>
    bool b_ButtonClicked = false; 

    void Awake()
    {

    }
    public void FrontClearUICloseCallBack(Action _frontUICloseCallBack)
    {
        this.frontUICloseCallBack = _frontUICloseCallBack;
    }

    /// <summary>
    /// Recreates the player character in the continue panel and puts the speech bubble above it
    /// using the renderer's world-space height, read before FAIL starts: a character at y 1.0 with
    /// height 0.5 puts the bubble at y 1.51, shifted 0.2 to the left.
    /// </summary>
    void SetCharacter()
    {
        if (fail_CHA != null)
        {
            GameObject.Destroy(fail_CHA.gameObject);
        }

        fail_CHA = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, characterPos, new Vector3(-78, 110, 0), new Vector3(0.4f, 0.4f, 0.4f), 16);
        var meshRender = fail_CHA.GetComponent<MeshRenderer>();
        var height = meshRender.bounds.size.y;

        GOHelper.setCharacterAnimation(fail_CHA, "FAIL", true, true);

        var diffPos = fail_CHA.transform.position;
        diffPos.y += height + 0.01f;
        diffPos.x -= 0.2f;
        speech.position = diffPos;
    }

    void SetBottomMotionCharacter()
    {
       if (bottom_CHA != null)
       {
           GameObject.Destroy(bottom_CHA.gameObject);
       }
       bottom_CHA = GOHelper.InstantiateCharacter("GoodJob", continuePopup.transform, new Vector3(-490, -615, 0), new Vector3(1f, 1f, 1f), 16);
       bottom_CHA.AnimationState.SetAnimation(1, "FAIL", true);
    }

    /// <summary>
    /// The key-box notice appears only when at least one key box was gained; "game_ct_run" keeps
    /// playing until Clicked_ContinuePopupClose or the paid continue path stops it.
    /// </summary>
    void SetMotionSpeech()
    {
        if (GameManager.instance.statistics.GainKeyBoxCount > 0)
        {
            txt_MotionSpeech.Format("TODAYS_BT_KEYNOTI", GameManager.instance.statistics.GainKeyBoxCount);
            motionSpeech.gameObject.SetActive(true);    
        }
        else
        {
            motionSpeech.gameObject.SetActive(false);
        }

        Singleton<SoundManager>.instance.PlaySound("game_ct_run");
    }

    public void onCloseStartPopup()
    {
        b_ButtonClicked = true;
        Singleton<SceneManager>.instance.ChangeScene("Episode");
    }

    public void ShowContinuePopup(EndReason er)
    {
        b_ButtonClicked = false; 
        Singleton<SoundManager>.instance.StopSound("game_bomb_spark");

        gameObject.SetActive(true);
        img_Dimmed.gameObject.SetActive(true);
		continuePopup.gameObject.SetActive (true);
        tryagainPopup.gameObject.SetActive(false);

        SetCharacter();
        SetBottomMotionCharacter();
        SetMotionSpeech();

        endReason = er;

        // 보상아이콘
		if (er == EndReason.NoRoom)
		{
            // NoRoom offers the king hammer and resets CFScreen's empty-block UI, and TurnEnd
            // offers the turn item; any other reason keeps the icon and texts from the previous
            // showing.
            img_HelpItemIcon.spriteName = "item_icon_kinghammer";
			txt_HelpItemName.text = "ITEM_RESULT_HAM_TITLE";
			txt_HelpItemDesc.text = "ITEM_RESULT_HAM_DESC";

            GameManager.instance.CFScreen.ResetEmptyBlockUI();
		}
		else if (er == EndReason.TurnEnd)
		{
			img_HelpItemIcon.spriteName = "item_icon_turn_1";
			txt_HelpItemName.text = "ITEM_RESULT_5_TITLE";
			txt_HelpItemDesc.text = "ITEM_RESULT_5_DESC";
		}
    }

    /// <summary>
    /// The goal text carries its own slash, so current 3 and goal 10 show as "3" and "/10";
    /// MakePixelPerfect then resizes the icon to the new sprite.
    /// </summary>
    public void setMission(EN_CND goal, int current, int goalCount)
    {
        // 미션 아이콘
        string sprite = MissionUI.getGoalSpriteName(goal);
        img_MissionIcon.spriteName = sprite;

        txt_MissionCurrent.text = current.ToString();
        txt_MissionGoal.text = string.Format("/{0}", goalCount);

        img_MissionIcon.MakePixelPerfect();
    }

	public void ShowTryAgainPopup()
	{
        ToS_stageranking packet = new ToS_stageranking();
        // Stage and episode are sent 1-based, so userCurStage 0 is requested as stage 1.
        packet.stage = GlobalDataManager.UserData.userCurStage + 1;
        packet.episode = GlobalDataManager.UserData.userCurEpisode + 1;

        // All visible changes happen in the reply callback, so the continue panel stays up until
        // the server answers.
        Singleton<NetworkManager>.instance.sendPacket(packet, resRank =>
        {
            ToC_stageranking _resRank = resRank as ToC_stageranking;

            // With ranking data, the list is cached on UIManager; a Facebook login shows the whole
            // list, and any other login shows only the first entry as a guest. An empty ranking
            // shows the no-friend state instead.
            if (_resRank.ranking.Count > 0)
            {
                Singleton<UIManager>.instance.list_StageRankData.Clear();
                Singleton<UIManager>.instance.list_StageRankData = _resRank.ranking;
                if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
                {
                    BottomFriendRank.Set_RankList(_resRank.ranking);
                }
                else
                {
                    BottomFriendRank.Set_Guest(_resRank.ranking[0]);
                }
            }
            else
            {
                BottomFriendRank.Set_NoFriend();
            }

            Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);
            continuePopup.gameObject.SetActive (false);
            tryagainPopup.gameObject.SetActive(true);
            b_ButtonClicked = false;

            Singleton<SoundManager>.instance.PlaySound("game_mission_fail", true);
            Singleton<SoundManager>.instance.PlaySound("vc_ui_try_again");

            SetCharacterTryAgain();
            SetStageNum();
        });
	}

    public void SetStageNum()
    {
        txt_StageNum.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
        txt_shadow.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
    }

    void SetCharacterTryAgain()
    {
        if (fail_CHA != null)
        {
            GameObject.Destroy(fail_CHA.gameObject);
        }
        fail_CHA = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, tryagainPopup.transform, new Vector3(0, -30, 0), new Vector3(0.4f, 0.4f, 0.4f), 16);
        currentVoice = GOHelper.setCharacterAnimation(fail_CHA, "FAIL", true, true);
    }

    public void SetRankingUI(List<StageRankData> _friendsData)
    {
        Singleton<UIManager>.instance.list_StageRankData.Clear();
        Singleton<UIManager>.instance.list_StageRankData = _friendsData;
        BottomFriendRank.Set_RankList(_friendsData);
    }
	public void Clicked_Continue()
	{
        if(b_ButtonClicked)
        {
            return;
        }

        b_ButtonClicked = true;

        PopupManager popupManager = Singleton<PopupManager>.instance ;

        Singleton<UIManager>.instance.DelayOperation(0.3f, 
            ()=>{
                // Below 5 rubies, the ruby shop opens instead of continuing, with the top panel
                // raised to depth 6001 so it draws above lower panels. Both shop callbacks lower
                // it back to 5001, hide it and clear the guard, so the player can tap continue
                // again.
                if (GlobalDataManager.UserData.userRuby < 5)
                {
                    popupManager.showTopPanel(true);
                    popupManager.panelUITop.SetPanelDepth(6001);
                    MasterData.instance.GetListSellData("RUBY"); // 20171019 그룹화 (RUBY224) 를 위한 추가

                    PopupGoods popup_Goods = popupManager.Open<PopupGoods>();

                    popup_Goods.Init(GoodsTableType.RUBY, () =>
                    {
                        popupManager.panelUITop.SetPanelDepth(5001);
                        popupManager.showTopPanel(false);

                        b_ButtonClicked = false;

                    }, () =>
                    {
                        popupManager.panelUITop.SetPanelDepth(5001);
                        popupManager.showTopPanel(false);

                        b_ButtonClicked = false;

                        popup_Goods.Clicked_Close();
                    });
                }
                else
                {
                    Singleton<SoundManager>.instance.StopSound("game_ct_run");
                    var gm = GameManager.instance;

                    // The request carries the EndReason's integer value, the 1-based episode and
                    // stage, and this stage's key-box, line-burst and used-turn statistics.
                    ToS_stagecontinue packet = new ToS_stagecontinue();

                    packet.causeOfFail = (int)endReason;
                    packet.episode = GlobalDataManager.UserData.userCurEpisode + 1;
                    packet.stage = GlobalDataManager.UserData.userCurStage + 1;

                    packet.key = gm.statistics.GainKeyBoxCount;
                    packet.lineCrushes = gm.statistics.BurstCount;
                    packet.usedTurns = gm.statistics.UsedTurnCount;

                    Singleton<NetworkManager>.instance.sendPacket(packet, (base_res) =>
                    {
                        // On reply, the front close callback runs first. The screen then hides,
                        // the guard clears and b_ForceFail is set, and all sound stops and the
                        // game music restarts before the reward is applied.
                        if (this.frontUICloseCallBack != null)
                        {
                            this.frontUICloseCallBack.Invoke();
                        }

                        popupManager.showTopPanel(false);
                        gameObject.SetActive(false);
                        continuePopup.SetActive(false);

                        b_ButtonClicked = false;

                        GlobalDataManager.b_ForceFail = true;

                        Singleton<SoundManager>.instance.StopAllSound();
                        gm.playGameBGM();

                        if (endReason == EndReason.NoRoom)
                        {
                            // NoRoom reopens input, grows the hammer and starts the marker at the
                            // valid board center. The halving is integer division, so validLeft 0
                            // and validRight 7 give centerX 3, not 3.5.
                            gm.shapeManager.inputStatus = IN_STAT.READY;

                            // 보상아이템 해머를 키우자!
                            gm.StartCoroutine(gm.BigKingHammer(true));

                            // 보상 해머의 Default 위치를 설정하자
                            float centerX = ((gm.board.validRight - gm.board.validLeft) / 2) + gm.board.validLeft;
                            float rowY =  ((gm.board.validTop - gm.board.validBtm) / 2) + gm.board.validBtm;

                            // 보상 해머를 표시하자
                            gm.hammerUI.showSelect(Board.idxToPosition(new Vector2(centerX, rowY)));
                        }
                        else if (endReason == EndReason.TurnEnd)
                        {
                            gm.StartCoroutine(gm.Cor_ProcessBoosterTurnPlus(5, true));
                        }
                    });
                }
            }
        );
	}

    /// <summary>
    /// Stops the voice and fail music, runs the front close callback and ends the stage with 0. It
    /// then opens the start popup for the same stage, whose close goes to the Episode scene via
    /// onCloseStartPopup. The guard stays set, so this screen ignores further taps.
    /// </summary>
    public void Clicked_TryAgain()
	{
        if(b_ButtonClicked)
        {
            return;
        }

        b_ButtonClicked = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
            ()=>{
                Singleton<SoundManager>.instance.StopSound(currentVoice);
                Singleton<SoundManager>.instance.StopSound("game_mission_fail");

                if (this.frontUICloseCallBack != null)
                {
                    this.frontUICloseCallBack.Invoke();
                }

                GameManager.instance.sendStageEnd(0, (res) =>
                {
                    PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, () =>
                    {
                        Singleton<PopupManager>.instance.showTopPanel(true);
                    }, onCloseStartPopup);
                });
            }
        );
	}

	public void Clicked_ContinuePopupClose()
	{
        if(b_ButtonClicked)
        {
            return;
        }

        b_ButtonClicked = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
            ()=>{
                Singleton<SoundManager>.instance.StopSound("game_ct_run");
                ShowTryAgainPopup();
            }
        );
    }

    /// <summary>
    /// Clears the guard as soon as the delay ends, then ends the stage with 0 and loads the Episode
    /// scene once the server replies, stopping the fail music only at that point.
    /// </summary>
    public void Clicked_TryAgainPopupClose()
	{
        if(b_ButtonClicked)
        {
            return;
        }

        b_ButtonClicked = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
            ()=>{
                b_ButtonClicked = false;

                Singleton<SoundManager>.instance.StopSound(currentVoice);

                GameManager.instance.sendStageEnd(0, (res) =>
                {
                    Singleton<SoundManager>.instance.StopSound("game_mission_fail");
                    Singleton<SceneManager>.instance.ChangeScene("Episode");
                });
            }
        );
	}
}
