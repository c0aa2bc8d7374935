/*
 * Shows a purchasable item and carries out its purchase. ShowBuyItem fills the labels and icons
 * from a SellData and stores it with the scene flag and an optional completion callback. On buy,
 * the screen is guarded briefly, then the coin or ruby balance is checked against the price. If
 * the balance is too low, a system popup leads to the matching shop. Otherwise a buy packet is
 * sent. The response updates item counts and opens a completion popup that finishes the purchase.
 */
using UnityEngine;
using System.Collections;
using System;
using MultiLanguage;

public class SelectBuyItemUI : MonoBehaviour {
    public UISprite img_BG;

    public GameObject obj_BuyItem;
    public BTLabel txt_Desc;
    public BTLabel txt_Name;
    public UILabel txt_Count;
    public UISprite img_Icon;
    public BTLabel txt_BuyPrice;
    public UISprite img_BuyIcon;
    
    bool b_IngameScene;

    Action buyCompleteCallBack;
    SellData mainSellData;

    int resultPrice;

    public void ShowBuyItem(SellData _sellData, bool _b_IngameScene, Action _BuyCompleteCallBack = null) {
        buyCompleteCallBack = _BuyCompleteCallBack;

        mainSellData = _sellData;
        b_IngameScene = _b_IngameScene;
        
        img_BG.SetDimensions(478, 470);

        obj_BuyItem.SetActive(true);

        int count;
        float per;

        // Free units are added to the charged ones; for example, 3 charged and 2 free shows x 5.
        // Without free units, only chargecount is shown.
        if(_sellData.freecount > 0) {
            count = _sellData.chargecount + _sellData.freecount;
            per = (float)_sellData.freecount / count;
            txt_Count.text = string.Format("x {0}", count);
        }
        else {
            txt_Count.text = string.Format("x {0}", _sellData.chargecount);
        }

        txt_BuyPrice.text = StringHelper.toMonetaryString(_sellData.price);
        // Stored for the balance check in Cor_ClickedBuyItem.
        resultPrice = _sellData.price;

        // Only coin and ruby set an icon; any other price type keeps the previous sprite.
        switch(_sellData.pricetype) {
            case "coin":
                img_BuyIcon.spriteName = "icon_global_coin";
                break;

            case "ruby":
                img_BuyIcon.spriteName = "icon_global_ruby";
                break;
        }

        txt_Name.text = UIManager.instance.StringAdder(_sellData.producttype, "_NM");
        txt_Desc.text = UIManager.instance.StringAdder(_sellData.producttype, "_DESC");

        GOHelper.SetIcon(img_Icon, _sellData.producttype);

        transform.gameObject.SetActive(true);
    }

    public void Clicked_BuyItem() {        
        StartCoroutine(Cor_ClickedBuyItem());
    }

    IEnumerator Cor_ClickedBuyItem() {
        PopupManager pm = Singleton<PopupManager>.instance;
        pm.enableFrontGuard(true);
        // The front guard stays on for 0.3 seconds before any check runs.
        yield return new WaitForSeconds(0.3f);
        pm.enableFrontGuard(false);
        
        // A price type other than coin or ruby skips both balance checks and goes straight to the
        // purchase request.
        bool isEnableBuy = true;

        //돈 검사
        if(mainSellData.pricetype.Equals("coin")) {
            if(GlobalDataManager.UserData.userCoin < resultPrice) {
                //돈 부족시 팝업
                var popup_system = Singleton<PopupManager>.instance.Open<PopupSystem>();
                // The shop opens only from this popup's callback. The top panel is raised to depth
                // 10001; the first PopupGoods callback sets it back to 5001 and hides it again in
                // the in-game scene.
                popup_system.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0, null, (GameObject obj) => {
                    MasterData.instance.GetListSellData("COIN");

                    pm.showTopPanel(true);
                    pm.panelUITop.SetPanelDepth(10001);
                    
                    var popup_Goods = pm.Open<PopupGoods>();
                    popup_Goods.Init(GoodsTableType.COIN, () => {
                        pm.panelUITop.SetPanelDepth(5001);

                        if(b_IngameScene)
                            pm.showTopPanel(false);
                    }, () => {
                        popup_Goods.Clicked_Close();
                    });
                });
                popup_system.SetBuyCash("COIN");

                // A low balance ends the coroutine without sending a packet, so the player has to
                // tap buy again after topping up.
                isEnableBuy = false;
            }
        }
        else if(mainSellData.pricetype.Equals("ruby")) {
            if(GlobalDataManager.UserData.userRuby < resultPrice) {
                //돈 부족시 팝업
                var popup_system = Singleton<PopupManager>.instance.Open<PopupSystem>();
                popup_system.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0, null, (GameObject obj) => {
                    MasterData.instance.GetListSellData("RUBY");

                    pm.showTopPanel(true);
                    pm.panelUITop.SetPanelDepth(10001);
                    
                    var popup_Goods = pm.Open<PopupGoods>();
                    popup_Goods.Init(GoodsTableType.RUBY, () => {
                        pm.panelUITop.SetPanelDepth(5001);

                        if(b_IngameScene)
                            pm.showTopPanel(false);
                    }, () => {
                        popup_Goods.Clicked_Close();
                    });
                });
                popup_system.SetBuyCash("RUBY");

                isEnableBuy = false;
            }
        }
        if(isEnableBuy) {
            ToS_buyinggoods product = new ToS_buyinggoods();
            product.productCode = mainSellData.productcode;

            Singleton<NetworkManager>.instance.sendPacket(product, (response) => {
                //구매 물품 갯수 갱신
                ToC_buyinggoods resBuyingGoods = response as ToC_buyinggoods;
                // Every ItemInfoPopup whose itemCode equals the bought productType gets the count
                // from the server.
                foreach(ItemInfoPopup itemPopup in UIManager.instance.list_Item) {
                    if(itemPopup.itemCode == resBuyingGoods.product.productType) {
                        itemPopup.itemAmount = resBuyingGoods.product.count;
                    }
                }
                
                //팝업 + 아이템 선반영 + 게임 시작
                var popup_system = pm.Open<PopupSystem>();
                popup_system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, (GameObject obj) => {
                    // The completion callback runs before the booster flag is set and before
                    // onFinishedBuyItemAfterUse.
                    if(buyCompleteCallBack != null) {
                        buyCompleteCallBack();
                    }

                    // Only these four product types set a global flag; any other product just
                    // finishes.
                    switch(resBuyingGoods.product.productType) {
                        case "BS_ADDTURN":
                            GlobalDataManager.plus3 = true;
                            break;

                        case "BS_CTBOMB":
                            GlobalDataManager.superBomb = true;
                            break;

                        case "BS_DBLBLOCK":
                            GlobalDataManager.boosterDoubleBlk = true;
                            break;

                        case "BS_SWAP":
                            GlobalDataManager.swap = true;
                            break;
                    }

                    UIManager.instance.onFinishedBuyItemAfterUse();
                });
                popup_system.soundType = MultiLanguage.ATTACH_TYPE.AT_CHARACTER;
                popup_system.SetSystemText("POP_BUY_COMPLETE");
            });
        }

        yield return null;
    }

    public void Close() {
        gameObject.SetActive(false);
    }

    public void Clicked_Close() {
        Close();
    }
}
