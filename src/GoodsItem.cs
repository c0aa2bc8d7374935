/*
 * Shows one shop product from a SellData and runs its purchase. Set_Goods stores the data and its
 * index, then fills the icon, amount labels and price, and clears the badge; the index also
 * chooses the icon sprite. Clicked_Buy takes RUBY products through a confirmation, a server order
 * token, a store purchase through Purchaser, and finally RequestBuyingGoods with the receipt. COIN
 * products are paid in rubies: if there are too few, a popup offers changeTabCallBack; otherwise a
 * confirmation leads to RequestBuyingGoods with an empty receipt. Purchaser.instance.b_Purchasing
 * is shared state that blocks a second ruby purchase while one is running.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class GoodsItem : MonoBehaviour
{
    public GameObject obj_Bonus;
	public BTLabel    txt_BonusPercent;
	
	
	public UISprite   img_Icon;
	public BTLabel    txt_PreValue;
	public BTLabel    txt_CurValue;
	public BTLabel    txt_ChargeValue;
	
	public GameObject obj_PriceRuby;
	public GameObject obj_PriceMoney;
	public BTLabel    txt_PriceRuby;
	public BTLabel    txt_PriceMoney;
	
	public GameObject obj_Badge;
	public UISprite   img_BadgeShadow;
	public UISprite   img_BadgeInner;
	public UISprite   img_BadgeOutline;
	public UISprite   img_BadgeArrowInner;
	public UISprite   img_BadgeArrowOutline;
	public BTLabel    txt_Badge;
	
	
	public int index;
	
	private SellData     goodsData;
	
	private System.Action changeTabCallBack;
	private System.Action buyCallBack;

	public void Set_Index(int _index)
	{
		index = _index;
	}
	
	public void Set_Goods(SellData _data, int _index)
	{
		goodsData = _data;
		index = _index;
		
		Set_Icon();
		Set_ChargeValue();
		Set_Price();
		Set_Badge(GoodsBadgeType.NONE);
	}
	
	public void Set_Icon()
	{
		// Builds the sprite name from the type and a two-digit index plus 1. For example, RUBY at
		// index 0 gives shop_ruby_01, and a type other than RUBY or COIN at index 2 gives shop_03.
		string icon = "shop_";
		switch(goodsData.producttype)
		{
			case "RUBY":
				icon += "ruby_";
				break;
			case "COIN":
				icon += "coin_";
				break;
		}
		
		icon += string.Format("{0:D2}", (index + 1));
		
        
		img_Icon.spriteName = icon;
		img_Icon.MakePixelPerfect();
	}
	
	private void Set_ChargeValue()
	{
        // With a bonus, the base count and the total are shown side by side. For example,
        // chargecount 100, freecount 20 and bonuspoint 20 give "+20%", "100" and "x120".
        if ( goodsData.bonuspoint > 0 )
        {
            obj_Bonus.SetActive(true);
            txt_ChargeValue.gameObject.SetActive(false);

            txt_BonusPercent.text = string.Format("+{0}%", goodsData.bonuspoint);

            txt_PreValue.text  = goodsData.chargecount.toMonetaryString();

            txt_CurValue.text  = "x" + (goodsData.chargecount + goodsData.freecount).toMonetaryString();

        }
		else
        {
            obj_Bonus.SetActive(false);
            txt_ChargeValue.gameObject.SetActive(true);

            txt_ChargeValue.text = "x" + goodsData.chargecount.toMonetaryString();
        }


        // Label positions depend on product type, and both labels are moved whatever the bonus
        // branch showed.
        if (goodsData.producttype.Equals("RUBY"))
        {
            txt_CurValue.transform.localPosition = new Vector3(-10, -19, 0);
            txt_ChargeValue.transform.localPosition = new Vector3(-10, 23, 0);
        }
        else
        {
            txt_CurValue.transform.localPosition = new Vector3(-20, -19, 0);
            txt_ChargeValue.transform.localPosition = new Vector3(-20, 23, 0);
        }
        
	}
	
	private void Set_Price()
	{
		// Cash prices come from Purchaser as the store's price text for the product code; ruby
		// prices show the stored number. Any other pricetype leaves both price objects as they
		// were.
		switch(goodsData.pricetype)
		{
			case "cash":
				obj_PriceMoney.SetActive(true);
				obj_PriceRuby.SetActive(false);
                           
				txt_PriceMoney.text = Purchaser.instance.GetPriceWithID(goodsData.productcode);
				break;
			case "ruby":
				obj_PriceMoney.SetActive(false);
				obj_PriceRuby.SetActive(true);
				
				txt_PriceRuby.text = goodsData.price.toMonetaryString();
				break;
		}
	}
	
	public void Set_Badge(GoodsBadgeType type)
	{
		// Each badge type sets the same five sprite colours, the text and the outline colour; NONE
		// only hides the badge.
		switch(type)
		{
		case GoodsBadgeType.NONE:
			obj_Badge.SetActive(false);
			break;
		case GoodsBadgeType.HOT:
			obj_Badge.SetActive(true);
			
			img_BadgeInner.color = new Color(0.8353f, 0.2078f, 0.1608f);
			img_BadgeArrowInner.color = new Color(0.8353f, 0.2078f, 0.1608f);
			
			img_BadgeOutline.color = new Color(0.4314f, 0.0313f, 0.0392f);
			img_BadgeArrowOutline.color = new Color(0.4314f, 0.0313f, 0.0392f);
			
			txt_Badge.text = "SHOP_HOT";
			txt_Badge.effectColor = new Color(0.4314f, 0.0313f, 0.0392f);
			break;
		case GoodsBadgeType.NEW:
			obj_Badge.SetActive(true);
			
			img_BadgeInner.color = new Color(0.9490f, 0.5098f, 0.1725f);
			img_BadgeArrowInner.color = new Color(0.9490f, 0.5098f, 0.1725f);
			
			img_BadgeOutline.color = new Color(0.4549f, 0.1921f, 0.0431f);
			img_BadgeArrowOutline.color = new Color(0.4549f, 0.1921f, 0.0431f);
			
			txt_Badge.text = "SHOP_NEW";
			txt_Badge.effectColor = new Color(0.4314f, 0.1686f, 0.0314f);
			break;
		case GoodsBadgeType.EVENT:
			obj_Badge.SetActive(true);
			
			img_BadgeInner.color = new Color(0.4117f, 0.2666f, 0.7765f);
			img_BadgeArrowInner.color = new Color(0.4117f, 0.2666f, 0.7765f);
			
			img_BadgeOutline.color = new Color(0.0549f, 0.1059f, 0.4471f);
			img_BadgeArrowOutline.color = new Color(0.0549f, 0.1059f, 0.4471f);
			
			txt_Badge.text = "SHOP_EVENT";
			txt_Badge.effectColor = new Color(0.1098f, 0.0314f, 0.4314f);
			break;
		case GoodsBadgeType.DOUBLE:
			obj_Badge.SetActive(true);
			
			img_BadgeInner.color = new Color(0.1608f, 0.2235f, 0.8353f);
			img_BadgeArrowInner.color = new Color(0.1608f, 0.2235f, 0.8353f);
			
			img_BadgeOutline.color = new Color(0.0314f, 0.0784f, 0.4314f);
			img_BadgeArrowOutline.color = new Color(0.0314f, 0.0784f, 0.4314f);
			
			txt_Badge.text = "SHOP_TWICE";
			txt_Badge.effectColor = new Color(0.0314f, 0.0784f, 0.4314f);
			break;
		}
	}

	public void Set_ChangeTabCallBack(System.Action _callback)
	{
		changeTabCallBack = _callback;
	}

    public void Set_BuyCallBack(System.Action _buyCallback)
    {
        buyCallBack = _buyCallback;
    }
	
	public void Clicked_Buy()
	{
		switch(goodsData.producttype)
		{
			case "RUBY":
            // Returns silently while another store purchase is running, so no second confirmation
            // opens.
            if (Purchaser.instance.b_Purchasing)
                return;
			
			PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, delegate() 
			{
			}, delegate(GameObject obj) 
			{
                RequestGetOrderToken(goodsData.productcode);
			});
			popupSystem.SetSystemText("POP_PURCHASE_STR_01");
			break;
		case "COIN":
			// With too few rubies, the OK button only runs changeTabCallBack, if it is set, and no
			// purchase is sent.
			if(GlobalDataManager.UserData.userRuby < goodsData.price)
			{
					PopupSystem popupSystem2 = Singleton<PopupManager>.instance.Open<PopupSystem>();
					popupSystem2.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0.0f, null, delegate(GameObject obj) 
					{
						if(changeTabCallBack != null)
						{
							changeTabCallBack.Invoke();	
						}
					});
					popupSystem2.SetBuyCash("RUBY");
			}
			else 
			{
				// The confirmation shows the ruby price and the total coins, chargecount plus
				// freecount.
				string strPrice = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), goodsData.price);
				string strCount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_21"), goodsData.chargecount + goodsData.freecount);
				
							
				PopupSystem popupSystem3 = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem3.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, delegate() 
				{
				}, delegate(GameObject obj) 
				{
					RequestBuyingGoods();
				});
				popupSystem3.SetSystemText("POP_BUYCONF_STR_01", strPrice, strCount);
			}
			break;
		}
	}

    public void RequestGetOrderToken(string productCode)
    {
        ToS_getordertoken toS_getordertoken = new ToS_getordertoken();
        toS_getordertoken.productCode = productCode;


        NetworkManager nm = NetworkManager.instance;

        nm.sendPacket(toS_getordertoken, delegate (ToC_Base response)
        {
            var res = response as ToC_getordertoken;
            // The flag is set just before the store purchase starts and is cleared in both the
            // success and failure callbacks.
            Purchaser.instance.b_Purchasing = true;
            Purchaser.instance.BuyProduct(goodsData.productcode, res.devPayload,
                delegate (string receipt, string payload)
                                {
                                    Purchaser.instance.b_Purchasing = false;
                                    // Only a successful store purchase sends the receipt and
                                    // payload on to the server.
                                    RequestBuyingGoods(receipt, payload);
                                },

                                // Failed
                                delegate (string errCode, string errMsg)
                                {
                                    Purchaser.instance.b_Purchasing = false;

                                            PopupManager pm3 = Singleton<PopupManager>.instance;
                                    PopupSystem popupSystem4 = pm3.Open<PopupSystem>();
                                    popupSystem4.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
                                    popupSystem4.SetSystemText("POP_PURCHASE_CANCEL");
                                }
            );
        });

    }


    /// <summary>
    /// The empty default receipt and payload are what ruby-priced COIN purchases send.
    /// </summary>
    public void RequestBuyingGoods(string receipt = "", string payload = "")
	{
		ToS_buyinggoods toS_buyinggoods = new ToS_buyinggoods();
		toS_buyinggoods.productCode = goodsData.productcode;

        toS_buyinggoods.receipt = receipt;
        toS_buyinggoods.devPayload = payload;

        NetworkManager nm = NetworkManager.instance;
        
        nm.sendPacket(toS_buyinggoods, delegate (ToC_Base obj)
        {
            // When the top panel is active, a flying icon plays and buyCallBack runs after it.
            // Otherwise a completion popup opens with 3.0f passed to Init, and buyCallBack is not
            // called.
            if (Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf)
			{
                ToC_buyinggoods response = obj as ToC_buyinggoods;
				PopupManager pm3 = Singleton<PopupManager>.instance;
				pm3.panelUITop.ShowFlyingIcon(goodsData.producttype, img_Icon.transform.position, delegate() 
				{
					if(buyCallBack != null)
					{
						buyCallBack.Invoke();
					}
				});
			}
			else
			{
				PopupManager pm3 = Singleton<PopupManager>.instance;
				PopupSystem popupSystem4 = pm3.Open<PopupSystem>();
				popupSystem4.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3.0f, null, null);
				popupSystem4.SetSystemText("POP_BUY_COMPLETE");
			}
		});
	}
}
