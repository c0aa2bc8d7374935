/*
 * Shop popup with three tabs: rubies, coins and hearts. Init stores the callbacks and the starting
 * tab, then paints the tab headers, shows the matching content and fills in the heart offers. The
 * ruby and coin tables pull their rows from UIManager.list_GoodsData through the OnUpdateTable
 * callbacks. Heart purchases, bought with rubies or with coins, all go through RequestBuyHeart,
 * which checks the state, asks for confirmation and sends the purchase packet. The coin heart's
 * cooldown is read from UIManager.list_SellCoolTime under the key "HEART_COIN".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupGoods : MonoBehaviour
{
	public GameObject obj_Ruby;
	public UITableView obj_RubyTable;

	public GameObject obj_Coin;
	public UITableView obj_CoinTable;

	public GameObject obj_Heart;

	public GameObject obj_HeartContent;

	public BTLabel txt_HeartCnt;
	public BTLabel txt_HeartPrice;

	public GameObject obj_HeartIcon;

	public GameObject obj_HeartCoinContent;

	public BadgeEvent obj_HeartCoinChance;

	public BTLabel txt_HeartCoinCnt;
	public BTLabel txt_HeartCoinPrice;

	public BTLabel txt_HeartCoinDisablePrice;

	public GameObject obj_HeartCoinIcon;

	public GameObject btn_HeartCoin;
	public GameObject btn_HeartCoinDisable;

	public GameObject screen;

	public UISprite img_RubyBG;
	public UISprite img_RubyIcon;
    public BTLabel txt_Ruby;

    public UISprite img_CoinBG;
	public UISprite img_CoinIcon;
    public BTLabel txt_Coin;

    public UISprite img_HeartBG;
	public UISprite img_HeartIcon;
    public BTLabel txt_Heart;

	/// <summary>
	/// Runs when closing begins, after the screen is hidden and the top panel depth is reset.
	/// </summary>
	private System.Action closeCallBack;
	/// <summary>
	/// Runs after every successful heart purchase, and is also handed to each ruby and coin table
	/// cell.
	/// </summary>
	private System.Action buyCallBack;

	/// <summary>
	/// Currently shown tab; the tab click handlers return early when it already matches.
	/// </summary>
	GoodsTableType tabIndex;

	/// <summary>
	/// Passed to PopupManager.Close as the close action, so the top UI panel goes back to depth
	/// 5001 before the caller's close callback runs.
	/// </summary>
	private void actionBeginPopupClose()
	{
		screen.SetActive(false);
        PanelUITop panelTop = Singleton<PopupManager>.instance.panelUITop.GetComponent<PanelUITop>();
        panelTop.SetPanelDepth(5001);
        if (closeCallBack != null)
            closeCallBack();
	}

	/// <summary>
	/// The tab must be stored before Set_Tap and Set_TableView, since both switch on tabIndex.
	/// </summary>
	public void Init(GoodsTableType _tabIndex, System.Action _closeCallBack = null, System.Action _buyCallBack = null)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic");
		screen.SetActive(true);
		closeCallBack = _closeCallBack;
		buyCallBack = _buyCallBack;
		tabIndex = _tabIndex;
		Set_Tap();
		Set_TableView();
		Set_HeartInfo();
	}

	// Tap 설정.
	private void Set_Tap()
	{
		StopCoroutine("Cor_CoinHeartCooltime");
		// Each case gives the selected tab its "on" sprites and the highlight colour, and gives
		// the other two tabs their "off" sprites and the shared dim colour.
		switch(tabIndex)
		{
			case GoodsTableType.RUBY:
				img_RubyBG.spriteName = "tap_C_on";
				img_RubyIcon.spriteName = "tap_icon_ruby_on";
                txt_Ruby.color = new Color(0.9882f, 0.8588f, 0.2392f);

				img_CoinBG.spriteName = "tap_R_off";
				img_CoinIcon.spriteName = "tap_icon_coin_off";
                txt_Coin.color = new Color(0.702f, 0.8157f, 0.9294f);

                img_HeartBG.spriteName = "tap_L_off";
				img_HeartIcon.spriteName = "tap_icon_heart_off";
				txt_Heart.color = new Color(0.702f, 0.8157f, 0.9294f);
				break;
			case GoodsTableType.COIN:
				img_RubyBG.spriteName = "tap_C_off";
				img_RubyIcon.spriteName = "tap_icon_ruby_off";
				txt_Ruby.color = new Color(0.702f, 0.8157f, 0.9294f);

				img_CoinBG.spriteName = "tap_R_on";
				img_CoinIcon.spriteName = "tap_icon_coin_on";
				txt_Coin.color = new Color(0.9882f, 0.8588f, 0.2392f);

                img_HeartBG.spriteName = "tap_L_off";
				img_HeartIcon.spriteName = "tap_icon_heart_off";
				txt_Heart.color = new Color(0.702f, 0.8157f, 0.9294f);
				break;
			case GoodsTableType.HEART:
				img_RubyBG.spriteName = "tap_C_off";
				img_RubyIcon.spriteName = "tap_icon_ruby_off";
				txt_Ruby.color = new Color(0.702f, 0.8157f, 0.9294f);
				
				img_CoinBG.spriteName = "tap_R_off";
				img_CoinIcon.spriteName = "tap_icon_coin_off";
				txt_Coin.color = new Color(0.702f, 0.8157f, 0.9294f);

				img_HeartBG.spriteName = "tap_L_on";
				img_HeartIcon.spriteName = "tap_icon_heart_on";
				txt_Heart.color = new Color(0.9882f, 0.8588f, 0.2392f);
				break;
		}
	}
    
	// 테이블 설정.
	public void Set_TableView()
	{
		// All three content roots are hidden first, so only the selected tab's content ends up
		// visible.
		obj_Ruby.SetActive(false);
		obj_Coin.SetActive(false);
		obj_Heart.SetActive(false);

		switch(tabIndex)
		{
			case GoodsTableType.RUBY:
				obj_Ruby.SetActive(true);
                // The ruby and coin tables both size themselves from list_GoodsData; the tab click
                // handlers call GetListSellData with the tab's kind just before they reach this
                // method.
                obj_RubyTable.SetCellCount(Singleton<UIManager>.instance.list_GoodsData.Count);
                obj_RubyTable.SetFocusCellItemIndex(0, false);
				break;
			case GoodsTableType.COIN:
				obj_Coin.SetActive(true);
                obj_CoinTable.SetCellCount(Singleton<UIManager>.instance.list_GoodsData.Count);
                obj_CoinTable.SetFocusCellItemIndex(0, false);
                break;
			case GoodsTableType.HEART:
				// The heart tab has no table; its content is filled in by Set_HeartInfo.
				obj_Heart.SetActive(true);
				break;
		}
	}

	// 하트 구매 정보 갱신.
	public void Set_HeartInfo()
	{
		SellData heartData = null;

		// 하트 일반 구매 정보.
		if(MasterData.instance.sellData.ContainsKey("HEART_01"))
			heartData = MasterData.instance.sellData["HEART_01"];
		// 하트 할인 구매 정보가 있다면.
		else if(MasterData.instance.sellData.ContainsKey("HEART_01_50_DISCOUNT"))
			heartData = MasterData.instance.sellData["HEART_01_50_DISCOUNT"];

		// When neither heart entry exists in sellData, the regular heart offer is hidden.
		if(heartData == null)
		{
			obj_HeartContent.SetActive(false);
		}
		else
		{
			obj_HeartContent.SetActive(true);
			txt_HeartCnt.text = "x" + heartData.chargecount.ToString();
			txt_HeartPrice.text = StringHelper.toMonetaryString(heartData.price);
		}


		// 동전으로 하트 충전.
		SellData heartCoinData = null;
		if(MasterData.instance.sellData.ContainsKey("HEART_COIN"))
			heartCoinData = MasterData.instance.sellData["HEART_COIN"];


		if(heartCoinData == null)
		{
			obj_HeartCoinContent.SetActive(false);
		}
		else
		{
			obj_HeartCoinContent.SetActive(true);
			txt_HeartCoinCnt.text = "x" + heartCoinData.chargecount.ToString();
			txt_HeartCoinPrice.text = StringHelper.toMonetaryString(heartCoinData.price);
			txt_HeartCoinDisablePrice.text = StringHelper.toMonetaryString(heartCoinData.price);

			// With no "HEART_COIN" cooldown entry, the coin heart button stays disabled.
			bool b_Activated = false;
			if(Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey("HEART_COIN"))
			{
				SellInfoCoolTime data = Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"];
				// Remaining seconds equal the cooldown minus the time since the packet; for
				// example, a limit of 600 with packetTime 1000 and now 1400 leaves 200, so the
				// button stays disabled and a timer is started.
				int remainTime = data.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow() - data.packetTime);
				if(remainTime <= 0)
					b_Activated = true;
				else
					StartCoroutine("Cor_CoinHeartCooltime");
			}

			btn_HeartCoin.SetActive(b_Activated);
			btn_HeartCoinDisable.SetActive(!b_Activated);
			if(b_Activated)
			{
    			obj_HeartCoinChance.Set_Badge(GoodsBadgeType.CHANCE, true, true, string.Empty);
			}
			else
			{
				obj_HeartCoinChance.Set_Badge(GoodsBadgeType.CHANCEDISABLE, true, true, string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Recomputes the remaining time when it starts and clamps it at 0, so an already expired
	/// cooldown re-enables the button after a zero-second wait.
	/// </summary>
	private IEnumerator Cor_CoinHeartCooltime()
	{
		SellInfoCoolTime data = Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"];
		
		int cooltime = Mathf.Max(0, data.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow() - data.packetTime));
        yield return new WaitForSeconds(cooltime);
        
    	btn_HeartCoin.SetActive(true);
    	btn_HeartCoinDisable.SetActive(false);
    	obj_HeartCoinChance.Set_Badge(GoodsBadgeType.CHANCE, true, true, string.Empty);
        yield break; 
	}

	public void Clicked_TabRuby()
	{
		// Before switching, GetListSellData is called with the tab's kind, then the headers and
		// the table are redrawn.
		if(tabIndex == GoodsTableType.RUBY)
			return;
		// 현재 보여지는 가격 정보를 가져온다.
		MasterData.instance.GetListSellData("RUBY");
		tabIndex = GoodsTableType.RUBY;
		Set_Tap();
		Set_TableView();
	}

	public void Clicked_TabCoin()
	{
		if(tabIndex == GoodsTableType.COIN)
			return;
		// 현재 보여지는 가격 정보를 가져온다.
		MasterData.instance.GetListSellData("COIN");
		tabIndex = GoodsTableType.COIN;
		Set_Tap();
		Set_TableView();
	}

	public void Clicked_TabHeart()
	{
		if(tabIndex == GoodsTableType.HEART)
			return;
		tabIndex = GoodsTableType.HEART;
		Set_Tap();
		Set_TableView();
	}

	public void Clicked_Close()
	{
		// Closing is ignored while Purchaser reports a purchase in progress.
		if( Singleton<Purchaser>.instance.b_Purchasing == true )
			return;
		Singleton<PopupManager>.instance.Close(transform.gameObject, 0.0f, actionBeginPopupClose);
	}

	/// <summary>
	/// Picks the offer with the same preference as Set_HeartInfo; when neither entry exists, the
	/// null data makes RequestBuyHeart return without doing anything.
	/// </summary>
	public void Clicked_BuyHeart()
	{
		SellData heartData = null;

		// 하트 일반 구매 정보.
		if(MasterData.instance.sellData.ContainsKey("HEART_01"))
			heartData = MasterData.instance.sellData["HEART_01"];
		// 하트 할인 구매 정보가 있다면.
		else if(MasterData.instance.sellData.ContainsKey("HEART_01_50_DISCOUNT"))
			heartData = MasterData.instance.sellData["HEART_01_50_DISCOUNT"];

		RequestBuyHeart(heartData, obj_HeartIcon);
	}
	
	public void Clicked_BuyCoinHeart()
	{
		SellData heartCoinData = null;
		
		// 동전으로 하트 충전.
		if(MasterData.instance.sellData.ContainsKey("HEART_COIN"))
			heartCoinData = MasterData.instance.sellData["HEART_COIN"];

		// With no cooldown entry, the click does nothing. Otherwise an elapsed cooldown buys the
		// heart, and a running one shows the wait message.
		if(Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey("HEART_COIN"))
		{
			SellInfoCoolTime data = Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"];
			int remainTime = data.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow() - data.packetTime);
			if(remainTime <= 0)
				RequestBuyHeart(heartCoinData, obj_HeartCoinIcon);
			else
				Clicked_BuyCoinHeartDisable();
		}
	}

	/// <summary>
	/// Shows how long the coin heart stays locked, formatted by GOHelper.GetTimeString from the
	/// same remaining-seconds formula.
	/// </summary>
	public void Clicked_BuyCoinHeartDisable()
	{
		if(Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey("HEART_COIN"))
		{
			SellInfoCoolTime data = Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"];
			int remainTime = data.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow() - data.packetTime);

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);

			popup.SetSystemText("POP_BUYHEART_COIN_NO", GOHelper.GetTimeString(remainTime));
		}
	}

	// 하트 구매 요청.
	void RequestBuyHeart(SellData data, GameObject target)
	{
		// Seconds since user data was last refreshed from a packet; it is subtracted from the
		// stored heart recharge time to estimate how much recharge time is left now.
		int packetGap = (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);

		if(data == null)
		{
			return;
		}
		// 충전중.
		else if((GlobalDataManager.UserData.userinfHeartTime - packetGap) > 0)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);

			popup.SetSystemText("POP_BUYHEART_FAIL");
			return;
		}
		// 5개 이상 구입할수 없다.
		else if((GlobalDataManager.UserData.userHeart + data.chargecount) > 5)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);

			popup.SetSystemText("POP_BUYHEART_FAIL");
			return;
		}
		else if(data.pricetype.Equals("ruby") && (GlobalDataManager.UserData.userRuby < data.price))
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
			popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0.0f, delegate()
				{}, delegate(GameObject obj)
				{
					Clicked_TabRuby();
				});
			
			popup.SetBuyCash("RUBY", null);
			return;
		}
		else if(data.pricetype.Equals("coin") && (GlobalDataManager.UserData.userCoin < data.price))
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
			popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0.0f, delegate()
				{}, delegate(GameObject obj)
				{
					Clicked_TabCoin();
				});
			
			popup.SetBuyCash("COIN", null);
			return;
		}
		else
		{
			// The price label uses the ruby format when pricetype is "ruby" and the coin format
			// for any other type.
			string price = string.Format(data.pricetype.Equals("ruby") ? MasterData.instance.getString("COM_PRODUCTNM_11") : MasterData.instance.getString("COM_PRODUCTNM_21"), data.price);
			string chargeCnt =  string.Format(MasterData.instance.getString("COM_PRODUCTNM_31"), data.chargecount);
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
			// The purchase packet is sent only from the second delegate, which runs when the
			// player confirms; the first delegate does nothing.
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, delegate()
			{
			},delegate(GameObject obj)
			{				
				ToS_buyinggoods req = new ToS_buyinggoods();
				req.productCode = data.productcode;
				
				Singleton<NetworkManager>.instance.sendPacket(req, delegate(ToC_Base response)
				{
					ToC_buyinggoods uRes = response as ToC_buyinggoods;

					// When the top UI is showing, the bought item's icon flies from the button to
					// it and the shop closes afterwards; otherwise a completion popup is shown.
					if(Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf)
					{
						Singleton<PopupManager>.instance.panelUITop.ShowFlyingIcon(data.producttype, target.transform.position, delegate()
							{
								Clicked_Close();
							});
					}
					else
					{
						PopupSystem _popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
						_popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3.0f);
						_popup.SetSystemText("POP_BUY_COMPLETE");
					}

					if(buyCallBack != null)
						buyCallBack();

					// After a coin heart purchase, the server's new cooldown limit, counted from now,
					// is written into the existing "HEART_COIN" entry and the heart offers are redrawn.
					if(uRes.product.productCode.Equals("HEART_COIN"))
					{
						SellInfoCoolTime coolTimeData = Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"];
						coolTimeData.limitCooltime = uRes.product.limitCooltime;
						coolTimeData.packetTime = GOHelper.GetUnixTimeAtNow();
						Set_HeartInfo();
					}
				});
				
			});
			
			popup.SetSystemText("POP_BUYCONF_STR_01", price, chargeCnt);
		}
	}
	
	public void OnUpdateTableForRuby(int index, GameObject obj)
	{
		// Table cell callback: binds row index to the same index in list_GoodsData.
		GoodsItem item = obj.GetComponent<GoodsItem>();
		item.Set_Goods(Singleton<UIManager>.instance.list_GoodsData[index], index);
		item.Set_BuyCallBack(buyCallBack);
	}
    
    public void OnUpdateTableForCoin(int index, GameObject obj)
	{
		// Coin rows also get a callback that switches the shop to the ruby tab.
		GoodsItem item = obj.GetComponent<GoodsItem>();
		item.Set_Goods(Singleton<UIManager>.instance.list_GoodsData[index], index);
		item.Set_BuyCallBack(buyCallBack);
				item.Set_ChangeTabCallBack(delegate()
				{
					Clicked_TabRuby();
				});
	}
}
