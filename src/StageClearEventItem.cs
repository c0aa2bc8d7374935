/*
 * Shows one stage of the stage-clear event: its reward, its stage number, and a clear, go or
 * locked state. SetData stores the stage number, picks the reward sprite and any heart-free
 * duration label, then resets every state object before enabling one pair. Clicked_Go later uses
 * that stored stage to send the player to it, clamped to the highest stage reached, and runs the
 * callback given through SetGoCallBack.
 */
using UnityEngine;

using System;
using TMDefine;

public class StageClearEventItem : MonoBehaviour
{
	public UISprite img_RewardIcon;
    public UISprite img_RewardChar;
	public BTLabel txt_RewardCnt;
	public BTLabel txt_RewardHeartFree;

	public GameObject obj_Clear;
	public GameObject obj_Go;
	public GameObject obj_Disable;

	public GameObject obj_StageClear;
	public GameObject obj_StageOn;
	public BTLabel txt_StageClearNum;
	public BTLabel txt_StageClearNumShadow;
	public BTLabel txt_stageOnNum;
	public BTLabel txt_stageOnNumShadow;

	private int stageNum;
	private Action goCallBack;

    public void SetData(EventStageClearData _data, bool _curStage = false)
    {
		stageNum = _data.stage;
		img_RewardIcon.gameObject.SetActive(true);
		img_RewardChar.gameObject.SetActive(false);
		// Item, boost and ticket rewards use an icon named by rewardCode, characters use the
		// separate character sprite, and all other types use an icon named by rewardType.
		if (_data.rewardType.Equals(TM_REWARD_TYPE.ITEM.ToString()) || _data.rewardType.Equals(TM_REWARD_TYPE.BOOST.ToString())
			|| _data.rewardType.Equals(TM_REWARD_TYPE.TICKET.ToString()))
        {
            GOHelper.SetIcon(img_RewardIcon, _data.rewardCode);
		}
		else if (_data.rewardType.Equals(TM_REWARD_TYPE.CHAR.ToString()))
        {
			img_RewardIcon.gameObject.SetActive(false);
			img_RewardChar.gameObject.SetActive(true);
			GOHelper.SetCharacterIcon(img_RewardChar, _data.rewardCode);
		}
		else
        {
			GOHelper.SetIcon(img_RewardIcon, _data.rewardType);
		}

		// Only heart-free rewards show the duration label; an unlisted code leaves its previous
		// text.
		if (_data.rewardType.Equals(REWARD_TYPE.HEART_FREE.ToString()))
		{
			txt_RewardHeartFree.gameObject.SetActive(true);
			if (_data.rewardCode == HEART_TYPE.HEART_30M.ToString())
			{
				txt_RewardHeartFree.text = "30M";
			}
			else if (_data.rewardCode == HEART_TYPE.HEART_1H.ToString())
			{
				txt_RewardHeartFree.text = "1h";
			}
			else if (_data.rewardCode == HEART_TYPE.HEART_2H.ToString())
			{
				txt_RewardHeartFree.text = "2h";
			}
			else if (_data.rewardCode == HEART_TYPE.HEART_3H.ToString())
			{
				txt_RewardHeartFree.text = "3h";
			}
			else if (_data.rewardCode == HEART_TYPE.HEART_6H.ToString())
			{
				txt_RewardHeartFree.text = "6h";
			}
		}
		else
        {
			txt_RewardHeartFree.gameObject.SetActive(false);
		}
		txt_RewardCnt.text = "x " + _data.rewardCount;

		txt_StageClearNum.text = _data.stage.ToString();
		txt_StageClearNumShadow.text = _data.stage.ToString();
		txt_stageOnNum.text = _data.stage.ToString();
		txt_stageOnNumShadow.text = _data.stage.ToString();

		obj_Clear.SetActive(false);
		obj_Go.SetActive(false);
		obj_Disable.SetActive(false);
		obj_StageClear.SetActive(false);
		obj_StageOn.SetActive(false);

		// The current stage wins over the clear flag; a non-current stage that is not cleared
		// shows the disabled state.
		if(_curStage)
        {
			obj_Go.SetActive(true);
			obj_StageOn.SetActive(true);
		}
		else if (_data.clearFlag == TM_CLEAR_FLAG.CLEARED)
		{
			obj_Clear.SetActive(true);
			obj_StageClear.SetActive(true);
		}
		else
		{
			obj_Disable.SetActive(true);
			obj_StageOn.SetActive(true);
		}
    }

	public void SetGoCallBack(Action _goCallBack = null)
    {
		goCallBack = _goCallBack;
    }

	public void Clicked_Go()
    {
		// stageNum is one-based and the target zero-based, capped at userMaxStage. Example:
		// stageNum 40 with userMaxStage 20 gives target 20 and, at 17 stages per episode, episode
		// 1.
		int targetStage = (stageNum - 1);
		if ((stageNum- 1) > GlobalDataManager.UserData.userMaxStage)
        {
			targetStage = GlobalDataManager.UserData.userMaxStage;
        }
		int targetEpisode = targetStage / UIManager.instance.maxStageInEpisode;
		// A different episode needs a confirm popup; on OK the callback runs and the episode view
		// is rebuilt for the target episode.
		if (targetEpisode != GlobalDataManager.UserData.userCurEpisode)
		{
			PopupSystem go = PopupManager.instance.Open<PopupSystem>();
			go.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (GameObject obj) =>
				{
					if (goCallBack != null)
						goCallBack();
					GlobalDataManager.UserData.userCurEpisode = targetEpisode;
					EpisodeManager.episode.Init(targetEpisode, true);
				});
			go.SetSystemText("EVENT_SC_EPISODE_GO", GlobalDataManager.UserData.userMaxStage+1);
		}
		else
		{
			// Within the current episode, a capped target means the chosen stage is not reached
			// yet, so a popup offers the highest reached stage instead.
			if (targetStage < stageNum - 1)
			{
				PopupSystem go = PopupManager.instance.Open<PopupSystem>();
				go.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (GameObject obj) =>
				{
					GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userMaxStage;
					PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage);
				});
				go.SetSystemText("EVENT_SC_STAGE", GlobalDataManager.UserData.userMaxStage + 1);
			}
			else
			{
				GlobalDataManager.UserData.userCurStage = targetStage;
				PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage);
			}
			// Here the callback runs at once, without waiting for the popup.
			if (goCallBack != null)
				goCallBack();
		}
    }
}
