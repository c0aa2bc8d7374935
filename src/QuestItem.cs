/*
 * Fills one quest row in a list from a QuestData record and its master-data entry. Set_Quest is
 * the entry point: it picks the delivered, cannot-clear or receivable layout from completeFlag,
 * then calls the icon, description, gauge and reward helpers in turn. Most of these helpers switch
 * between parallel child objects under the complete and incomplete branches. setQuestIcon is
 * static so other views can draw the same icon into their own widgets. setReceiveAvailable flips
 * the receive button and its reward group between usable and greyed states.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestItem : MonoBehaviour
{
	// BG IMG
	public UISprite img_BG;

	// ICON IMG
	public UISprite img_Icon;

	// DESC
	public BTLabel txt_Desc;

	// REWARD IMG
	public UISprite img_RewardIcon;

	// COMPLETE
	public GameObject complete;

	// INCOMPLETE
	public GameObject inComplete;

	// COMPLETEMARK
	public GameObject completeMark;

	// QUEST_DATA
	public QuestData questData;

	public GameObject receiveAvailable;
	public GameObject receiveDisable;
	public BTButton receiveBtn;
	public UISprite receiveBtnBg;

	public GameObject stageIcon;
	public BTLabel stageNum0;
	public BTLabel stageNum1;

	public GameObject completeProgressBar;
	public GameObject inCompleteProgressBar;

	public void Set_Quest(QuestData _data)
	{
		questData = _data;
		// FINISH_DELIVERY shows the completed layout and does not call setReceiveAvailable, so the
		// receive button keeps whatever an earlier call set.
		if (_data.completeFlag == (int)COMPLETE_TYPE.FINISH_DELIVERY)
		{
			complete.gameObject.SetActive(true);
			inComplete.SetActive(false);
			completeMark.SetActive(true);
		}
		else if (_data.completeFlag == (int)COMPLETE_TYPE.CANT_CLEAR)
		{
			// CANT_CLEAR shows the incomplete layout with a greyed receive button; every other
			// flag value falls through to the receivable layout below.
			complete.gameObject.SetActive(false);
			inComplete.SetActive(true);
			completeMark.SetActive(false);
			setReceiveAvailable(false);
		}
		else
		{
			complete.gameObject.SetActive(false);
			inComplete.SetActive(true);
			completeMark.SetActive(false);
			setReceiveAvailable(true);
		}

		QuestMData questMData = MasterData.instance.questData[_data.questId];
		// For stage-clear quests the description shows the target stage value2 from master data,
		// while the gauge below still uses maxValue from the record.
		int desc_maxVal = _data.maxValue;
		if (_data.questType == QUEST_TYPE.CLEARSTAGE_NUM.ToString())
		{
			desc_maxVal = questMData.value2;
		}

		// ICON
		setQuestIcon(stageIcon, img_Icon, stageNum0, stageNum1, _data);

		SetDesc(_data.completeFlag, _data.questType, desc_maxVal);

		// GAUGE
		SetGauge(_data.completeFlag, _data.curValue, _data.maxValue);

		// SetReward returns early for delivered quests, so their reward widgets are left as they
		// were.
		SetReward(_data.completeFlag, _data.rewardType, _data.rewardCount, _data.rewardCode);
	}

	/// <summary>
	/// Stage-clear quests show a stage badge whose two labels both carry value2; other quests show
	/// an atlas sprite named by the master-data icon field.
	/// </summary>
	public static void setQuestIcon(GameObject _stageIcon, UISprite _imgIcon, BTLabel _stageNum0, BTLabel _stageNum1, QuestData questData)
	{
		QuestMData questMData = MasterData.instance.questData[questData.questId];
		string iconName = questMData.icon;

		// StageClear
		if (questData.questType == QUEST_TYPE.CLEARSTAGE_NUM.ToString())
		{
			_stageIcon.SetActive(true);
			_imgIcon.gameObject.SetActive(false);
			_stageNum0.text = questMData.value2.ToString();
			_stageNum1.text = questMData.value2.ToString();
		}
		else
		{
			_stageIcon.SetActive(false);
			_imgIcon.gameObject.SetActive(true);
			// If the sprite is missing from the widget's current atlas, the widget is switched to
			// the uicommon atlas and the lookup retried; if it is still missing an error is logged
			// and spriteName is not set, but the atlas stays switched.
			UISpriteData aData = _imgIcon.atlas.GetSprite(iconName);
			if (aData == null)
			{
				GOHelper.changeAtlas(_imgIcon, "uicommon");
				aData = _imgIcon.atlas.GetSprite(iconName);
				if (aData == null)
				{
					Debug.LogError("sprite not exist.");
					return;
				}
			}
			_imgIcon.spriteName = iconName;
		}
	}

	private void SetDesc(int _completeFlag, string _desc, int _maxVal)
	{
		txt_Desc.Format(_desc, _maxVal);
	}

	private void SetGauge(int _completeFlag, int _curValue, int _maxValue)
	{
		// Each progress bar object has IMG_bar and TXT_count children; the pair under the branch
		// matching the flag is shown and filled.
		BTLabel gaugeText = null;
		UIProgressBar gauge = null;
		if (_completeFlag == (int)COMPLETE_TYPE.FINISH_DELIVERY)
		{
			completeProgressBar.SetActive(true);
			inCompleteProgressBar.SetActive(false);
			gauge = completeProgressBar.transform.Find("IMG_bar").GetComponent<UIProgressBar>();
			gaugeText = completeProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>();
		}
		else
		{
			completeProgressBar.SetActive(false);
			inCompleteProgressBar.SetActive(true);
			gauge = inCompleteProgressBar.transform.Find("IMG_bar").GetComponent<UIProgressBar>();
			gaugeText = inCompleteProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>();
		}
		// The fill is cur divided by max, e.g. 3 of 5 gives 0.6 and the label 3/5.
		gauge.value = ((float)_curValue / _maxValue);
		gaugeText.text = string.Format("{0}/{1}", _curValue, _maxValue);
	}

	/// <summary>
	/// Children must be named 0, 1, 2 and so on; the first activeCount of them by that name are
	/// shown and the rest hidden.
	/// </summary>
	public void setChildActive(Transform parent, int activeCount)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.Find(i.ToString());
			if (i < activeCount)
			{
				child.gameObject.SetActive(true);
			}
			else
			{
				child.gameObject.SetActive(false);
			}
		}
	}

	private void SetReward(int _completeFlag, string _rewardType, int _rewardAmount, string rewardCode)
	{
		if (_completeFlag == (int)COMPLETE_TYPE.FINISH_DELIVERY)
		{
			return;
		}
		GameObject _coin= null;
		GameObject _ruby= null;
		GameObject _heartFree = null;
		GameObject _ticket = null;
		BTLabel _count= null;

		// Every child of both reward groups is hidden first, then the matching icon and the amount
		// label are re-enabled in the group that fits the flag.
		foreach (Transform child in receiveAvailable.transform)
		{
			child.gameObject.SetActive(false);
		}
		foreach (Transform child in receiveDisable.transform)
		{
			child.gameObject.SetActive(false);
		}
		if (_completeFlag == (int)COMPLETE_TYPE.CANT_CLEAR)
		{
			_coin = receiveDisable.transform.Find("IMG_RewardCoin").gameObject;
			_ruby = receiveDisable.transform.Find("IMG_RewardRuby").gameObject;
			_count = receiveDisable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>();
			_heartFree = receiveDisable.transform.Find("IMG_RewardHeartfree").gameObject;
			_ticket = receiveDisable.transform.Find("IMG_RewardTicket").gameObject;
		}
		else
		{
			_coin = receiveAvailable.transform.Find("IMG_RewardCoin").gameObject;
			_ruby = receiveAvailable.transform.Find("IMG_RewardRuby").gameObject;
			_count = receiveAvailable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>();
			_heartFree = receiveAvailable.transform.Find("IMG_RewardHeartfree").gameObject;
			_ticket = receiveAvailable.transform.Find("IMG_RewardTicket").gameObject;
		}
		_count.gameObject.SetActive(true);

		// Heart-free rewards show a duration label from rewardCode; an unlisted code leaves the
		// previous text.
		if (_rewardType == QUEST_REWARD_TYPE.HEART_FREE.ToString())
		{
			if (rewardCode == HEART_TYPE.HEART_30M.ToString())
            {
				_count.text = "30M";
            }
			else if (rewardCode == HEART_TYPE.HEART_1H.ToString())
            {
				_count.text = "1H";
            }
			else if (rewardCode == HEART_TYPE.HEART_2H.ToString())
            {
				_count.text = "2H";
            }
			else if (rewardCode == HEART_TYPE.HEART_3H.ToString())
            {
				_count.text = "3H";
            }
			else if (rewardCode == HEART_TYPE.HEART_6H.ToString())
            {
				_count.text = "6H";
            }
		}
        else
        {
			_count.text = StringHelper.toMonetaryString(_rewardAmount);
        }

		if (_rewardType.Equals(QUEST_REWARD_TYPE.COIN.ToString()))
		{
			_coin.SetActive(true);
		}
		else if (_rewardType == QUEST_REWARD_TYPE.HEART_FREE.ToString())
        {
			_heartFree.SetActive(true);
        }
		else if (_rewardType == QUEST_REWARD_TYPE.TICKET_CG.ToString())
        {
			_ticket.SetActive(true);
        }
		else
		{
			// Any reward type not matched above is shown as ruby.
			_ruby.SetActive(true);
		}
	}

	/// <summary>
	/// Keeps the button, its animator and its background sprite in step with which reward group is
	/// visible.
	/// </summary>
	public void setReceiveAvailable(bool available)
    {
		receiveAvailable.SetActive(available);
		receiveDisable.SetActive(!available);
		receiveBtn.enabled = available;
		receiveBtn.GetComponent<Animator>().enabled = available;

		if (available)
        {
			receiveBtnBg.spriteName = "btn_global_01";
        }
        else
        {
			receiveBtnBg.spriteName = "btn_global_06";
		}
    }
}
