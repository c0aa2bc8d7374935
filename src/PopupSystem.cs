/*
 * The game's message box, opened through PopupManager.Open<PopupSystem>() and reused for every
 * message. Init picks the buttons for the type: OK alone for notices, OK and Close for questions.
 * A tap closes the popup first and then runs the button's callback, so a callback may open the
 * next message in the same popup. The text comes from the string table (SetSystemText, before or
 * after Init) or as given (IgnoreSetSystemText). A notice given a time closes itself after it; on
 * a question the time delays the close after a tap instead, so a question always waits for the
 * player. The sound for soundType plays one frame after Init, as callers set it on either side.
 */
using System;
using System.Collections;
using MultiLanguage;
using UnityEngine;

public class PopupSystem : MonoBehaviour
{
	public BTLabel txt_Title;
	public BTLabel txt_Desc;
	public GameObject btn_Ok;
	public GameObject btn_Close;
	public BTLabel txt_Ok;
	public BTLabel txt_Close;
	public GameObject obj_Warning;
	public GameObject obj_Reward;
	public UISprite img_Reward;
	public BTLabel txt_Reward;

	public SYSTEMPOPUP_TYPE type;
	public Action<GameObject> onClickedOk;
	public Action<GameObject> onClickedClose;
	public ATTACH_TYPE soundType = ATTACH_TYPE.AT_NONE;

	float closeDelay;
	bool closing;
	int serial;

	public void Init(SYSTEMPOPUP_TYPE _type, bool ignoreBlur = false, float delay = 0f, Action onClose = null, Action<GameObject> onOk = null)
	{
		type = _type;
		onClickedOk = onOk;
		onClickedClose = null;
		if (onClose != null)
			onClickedClose = delegate (GameObject obj) { onClose(); };

		closing = false;
		serial++;

		bool question = HasCloseButton(_type);
		btn_Ok.SetActive(true);
		btn_Close.SetActive(question);
		obj_Warning.SetActive(false);
		obj_Reward.SetActive(false);
		txt_Title.applyText(string.Empty);
		// The maintenance popup carries its own texts, in the player's language, as the gateway
		// answers before the string table is loaded: OK quits, Close opens the notice.
		bool maintenance = _type == SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE;
		if (maintenance)
			IgnoreSetSystemText(StringHelper.GetStringMaintainance());
		txt_Ok.applyText(maintenance ? StringHelper.GetStringMaintainanceClose() : string.Empty);
		txt_Close.applyText(maintenance ? StringHelper.GetStringMaintainanceGoNotice() : string.Empty);

		closeDelay = question ? delay : 0f;
		StartCoroutine(Cor_Show(serial, question ? 0f : delay));
	}

	// Types that ask something carry a Close (cancel) button beside OK.
	public static bool HasCloseButton(SYSTEMPOPUP_TYPE _type)
	{
		switch (_type)
		{
			case SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE:
			case SYSTEMPOPUP_TYPE.SYSTEM_CONFIRM_CANCEL:
			case SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE:
			case SYSTEMPOPUP_TYPE.INGAME_BUY_ITEM:
			case SYSTEMPOPUP_TYPE.INGAME_BUY_CASH:
			case SYSTEMPOPUP_TYPE.EQUIP_CHARACTER:
			case SYSTEMPOPUP_TYPE.CHARACTERBREAK:
				return true;
		}
		return false;
	}

	IEnumerator Cor_Show(int _serial, float autoClose)
	{
		yield return null;
		Singleton<SoundManager>.instance.PlaySound(GetSoundName(soundType));

		if (autoClose <= 0f)
			yield break;

		yield return new WaitForSecondsRealtime(autoClose);
		if (_serial == serial && !closing && gameObject.activeSelf)
		{
			closing = true;
			Singleton<PopupManager>.instance.Close(gameObject);
		}
	}

	static string GetSoundName(ATTACH_TYPE attachType)
	{
		switch (attachType)
		{
			case ATTACH_TYPE.AT_NONE: return "popup_basic";
			case ATTACH_TYPE.AT_RUBY: return "ruby_buy";
			case ATTACH_TYPE.AT_COIN: return "coin_buy";
			case ATTACH_TYPE.AT_HEART:
			case ATTACH_TYPE.AT_HEART_FREE: return "heart_buy";
			default: return "popup_gift_box";
		}
	}

	public void SetSystemText(string key, params object[] args)
	{
		txt_Desc.Format(key, args);
	}

	public void IgnoreSetSystemText(string rawText)
	{
		txt_Desc.applyText(rawText);
	}

	public void SetWarning(string key)
	{
		obj_Warning.SetActive(true);
		txt_Desc.Format(key);
	}

	// Not enough rubies or coins: the text asks to go to the shop, which the OK callback opens.
	public void SetBuyCash(string cashType, Action onShop = null)
	{
		SetRewardIcon(cashType, string.Empty);
		txt_Desc.Format("POP_LACK_" + cashType);
		if (onShop != null)
		{
			Action<GameObject> ok = onClickedOk;
			onClickedOk = delegate (GameObject obj) {
				if (ok != null) ok(obj);
				onShop();
			};
		}
	}

	// A message from the operators, with the reward it carries when there is one.
	public void SetGachaReward(string msg, string title, string rewardType, string rewardCode, int rewardCount, bool msgIsKey)
	{
		if (msgIsKey)
			txt_Desc.Format(msg);
		else
			txt_Desc.applyText(msg);
		txt_Title.applyText(title);

		if (!string.IsNullOrEmpty(rewardType))
			SetRewardIcon(string.IsNullOrEmpty(rewardCode) ? rewardType : rewardCode, GOHelper.GetRewardText(rewardType, rewardCode, rewardCount));
	}

	// Asks to lift the character's level cap for coins: the cost of the next break and the caps
	// before and after it.
	public void SetCharacterBreak(CharacterData data)
	{
		int cost = MasterData.instance.GetCharGradeData(data.tierNo).GetBreakCost(data.breakCount + 1);
		int maxLv = MasterData.instance.getMaxLv(data.tierNo, data.breakCount);
		int nextMaxLv = MasterData.instance.getMaxLv(data.tierNo, data.breakCount + 1);

		txt_Desc.Format("POP_CHAR_BREAK_DESC", StringHelper.toMonetaryString(cost), maxLv, nextMaxLv);
		SetRewardIcon("COIN", StringHelper.toMonetaryString(cost));
	}

	void SetRewardIcon(string code, string rewardText)
	{
		obj_Reward.SetActive(true);
		GOHelper.SetIcon(img_Reward, code);
		txt_Reward.applyText(rewardText);
	}

	public void OnClickOk()
	{
		ClosePopup(onClickedOk);
	}

	public void OnClickClose()
	{
		ClosePopup(onClickedClose);
	}

	void ClosePopup(Action<GameObject> callback)
	{
		if (closing)
			return;
		closing = true;

		GameObject go = gameObject;
		Singleton<PopupManager>.instance.Close(go, closeDelay, delegate {
			if (callback != null)
				callback(go);
		});
	}

	// PopupManager sends this when the popup closes: the next message starts blank.
	void onPopupClose()
	{
		closing = true;
		onClickedOk = null;
		onClickedClose = null;
		soundType = ATTACH_TYPE.AT_NONE;
		txt_Desc.applyText(string.Empty);
	}
}
