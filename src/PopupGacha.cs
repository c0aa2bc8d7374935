/*
 * The character draw. SetGachaInfo(onClose) opens the draw machine: the player's draw tickets and
 * two draws, rare (purchaseType 1: a ticket, else rubies) and coin (purchaseType 2: a coin ticket,
 * else coins); the server decides the price and the characters. SetGachaInfo(type, character, ..)
 * reveals one character that came another way (the prologue's first buddy, a gift, a coin cap
 * break). A reveal plays the machine's animation for its type, then shows the character with its
 * grade and level, marked NEW when it is a new one. OK shows the next character of a multi-draw,
 * then goes back to the machine, or, for a reveal from elsewhere (b_GiftBoxReward), closes and
 * runs its callback. A completed set (collectId) is announced after the reveal. The back key does
 * nothing here (PopupManager skips this popup).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class PopupGacha : MonoBehaviour
{
	public GameObject obj_Machine;
	public GameObject obj_Result;
	public SkeletonAnimation sp_Machine;
	public BTLabel txt_RubyTicket;
	public BTLabel txt_CoinTicket;

	public Transform obj_CharPos;
	public BTLabel txt_CharName;
	public BTLabel txt_CharGrade;
	public BTLabel txt_CharLevel;
	public GameObject obj_New;

	public bool fromPrologue;
	public bool fromCoinBreak;
	public bool b_GiftBoxReward;
	public string collectId;

	Action onClose;
	Action onRevealEnd;
	Queue<CharacterData> results = new Queue<CharacterData>();
	SkeletonAnimation sp_Character;
	bool b_Busy;

	// Opens the draw machine; onClose runs when the player leaves it (may be null).
	public void SetGachaInfo(Action _onClose)
	{
		onClose = _onClose;
		ResetState();
		ShowMachine();
		TutorialManager.type2Tutorials = GameManager.waitingTutorials(TutorialManager.type2Tutorials);
		TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.GACHA_OPEN, null);
	}

	// Reveals a character that came from elsewhere. skipStart shows it at once, without the
	// machine's opening.
	public void SetGachaInfo(GachaAnimationType type, CharacterData data, bool skipStart, Action _onEnd = null)
	{
		ResetState();
		onRevealEnd = _onEnd;
		results.Enqueue(data);
		StartCoroutine(Cor_Reveal(type, skipStart));
	}

	void ResetState()
	{
		StopAllCoroutines();
		results.Clear();
		fromPrologue = fromCoinBreak = b_GiftBoxReward = false;
		collectId = null;
		onRevealEnd = null;
		b_Busy = false;
		Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.GACHA);
	}

	public void SetAnimationType(GachaAnimationType type)
	{
		bool loop = type == GachaAnimationType.IDLE || type == GachaAnimationType.WAIT;
		sp_Machine.AnimationState.SetAnimation(0, type.ToString(), loop);
	}

	void ShowMachine()
	{
		obj_Machine.SetActive(true);
		obj_Result.SetActive(false);
		txt_RubyTicket.applyText(GlobalDataManager.UserData.userGachaTicket.ToString());
		txt_CoinTicket.applyText(GlobalDataManager.UserData.userCoinGachaTicket.ToString());
		SetAnimationType(GachaAnimationType.IDLE);
	}

	public void Clicked_RubyGacha()
	{
		Draw(1);
	}

	public void Clicked_CoinGacha()
	{
		Draw(2);
	}

	void Draw(int purchaseType)
	{
		// PopupWait takes the taps while the request is out.
		if (b_Busy)
			return;

		// Without a ticket the draw is paid: too little currency offers the shop instead.
		bool rare = purchaseType == 1;
		if ((rare ? GlobalDataManager.UserData.userGachaTicket : GlobalDataManager.UserData.userCoinGachaTicket) <= 0)
		{
			int price = Convert.ToInt32(MasterData.instance.startTable[rare ? "gacha_ruby_price" : "gacha_coin_price"].startvalue);
			if ((rare ? GlobalDataManager.UserData.userRuby : GlobalDataManager.UserData.userCoin) < price)
			{
				string kind = rare ? "RUBY" : "COIN";
				PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, (obj) => {
					MasterData.instance.GetListSellData(kind);
					Singleton<PopupManager>.instance.Open<PopupGoods>().Init(rare ? GoodsTableType.RUBY : GoodsTableType.COIN, null, null);
				});
				popup.SetBuyCash(kind, null);
				return;
			}
		}

		ToS_gettinggacha req = new ToS_gettinggacha();
		req.purchaseType = purchaseType;
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) => {
			ToC_gettinggacha resGacha = res as ToC_gettinggacha;
			Singleton<PopupManager>.instance.panelUITop.SetTopUI();
			if (resGacha.myBuddy == null || resGacha.myBuddy.Count == 0)
				return;

			foreach (CharacterData data in resGacha.myBuddy)
				results.Enqueue(data);
			StartCoroutine(Cor_Reveal(resGacha.myBuddy[0].tierNo > 4 ? GachaAnimationType.Egg_g3 : GachaAnimationType.Egg_g4, false));
		});
	}

	IEnumerator Cor_Reveal(GachaAnimationType type, bool skipStart)
	{
		b_Busy = true;
		obj_Machine.SetActive(true);
		obj_Result.SetActive(false);
		SetAnimationType(type);
		Singleton<SoundManager>.instance.PlaySound("gacha_" + type.ToString().ToLower());
		if (!skipStart)
			yield return new WaitForSeconds(2f);

		ShowResult(results.Dequeue());
		b_Busy = false;
	}

	void ShowResult(CharacterData data)
	{
		obj_Machine.SetActive(false);
		obj_Result.SetActive(true);

		if (sp_Character != null)
			Destroy(sp_Character.gameObject);
		sp_Character = GOHelper.InstantiateCharacter(data.charCode, obj_CharPos, Vector3.zero, new Vector3(0.5f, 0.5f, 1f), 110);
		GOHelper.setCharacterAnimation(sp_Character, "JOY", false, true);

		txt_CharName.text = data.charCode;
		txt_CharGrade.applyText(data.tierNo.ToString());
		int maxLv = MasterData.instance.getMaxLv(data.tierNo, data.breakCount);
		txt_CharLevel.Format("COM_LV", Mathf.Min(MasterData.instance.getLevel(data.exp, data.tierNo), maxLv));
		obj_New.SetActive(data.action == "Get");
	}

	public void Clicked_Ok()
	{
		if (b_Busy)
			return;

		if (results.Count > 0)
		{
			ShowResult(results.Dequeue());
			return;
		}

		if (sp_Character != null)
			Destroy(sp_Character.gameObject);
		sp_Character = null;
		AnnounceCollection();

		if (b_GiftBoxReward)
			CloseGacha(onRevealEnd);
		else
			ShowMachine();
	}

	void AnnounceCollection()
	{
		if (string.IsNullOrEmpty(collectId))
			return;
		collectId = null;

		PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
		popup.SetSystemText("PUSH_COLLECTION_COMPLETE");
	}

	public void Clicked_Close()
	{
		if (b_Busy)
			return;
		CloseGacha(onClose);
	}

	void CloseGacha(Action callback)
	{
		onClose = null;
		onRevealEnd = null;
		Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.NORMAL);
		Singleton<PopupManager>.instance.Close(gameObject, 0f, callback);
	}
}
