/*
 * Shows what a mystery box (BT box) gave: the box grade in the title and the reward's icon, name
 * and count. Okay closes it and runs the callback given with the reward; PopupManager's back key
 * runs the same callback through onOkayAction. setItemSprite is the icon of an item or booster
 * code, shared with other reward screens.
 */
using System;
using UnityEngine;

public class PopupReward : MonoBehaviour
{
	public BTLabel txt_Title;
	public UISprite img_Reward;
	public BTLabel txt_RewardName;

	public Action onOkayAction;

	public static void setItemSprite(UISprite sprite, string itemCode)
	{
		GOHelper.SetIcon(sprite, itemCode);
	}

	// boxGrade is 0-based, like MysteryBoxEvent.boxGrade.
	public void setReward(int boxGrade, BTBoxReward reward, Action onOkay)
	{
		onOkayAction = onOkay;
		txt_Title.Format("TITLE_MYSTERY_BOX", boxGrade + 1);

		if (reward.resultType == "CHARACTER")
			GOHelper.SetCharacterIcon(img_Reward, reward.resultCode);
		else if (reward.resultType == "ITEM" || reward.resultType == "BOOST")
			setItemSprite(img_Reward, reward.resultCode);
		else
			GOHelper.SetIcon(img_Reward, reward.resultType);
		txt_RewardName.applyText(GOHelper.GetRewardText(reward.resultType, reward.resultCode, reward.resultCount));

		Singleton<SoundManager>.instance.PlaySound("popup_gift_box");
		Singleton<PopupManager>.instance.panelUITop.SetTopUI();
		TutorialManager.type2Tutorials = GameManager.waitingTutorials(TutorialManager.type2Tutorials);
		TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.BTBOX_OPEN, null);
	}

	public void Clicked_Okay()
	{
		Action action = onOkayAction;
		onOkayAction = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}

	void onPopupClose()
	{
		onOkayAction = null;
	}
}
