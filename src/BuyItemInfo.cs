/*
 * One slot of PopupBuyItem: shows a sell entry's icon, count and price, and hands the entry to the
 * popup's callback when the slot's button is tapped.
 */
using System;
using UnityEngine;

public class BuyItemInfo : MonoBehaviour {
    public GameObject obj_Item;
    public UISprite img_Icon;
    public UILabel txt_Count;
    public BTLabel txt_Price;
    public UISprite img_PriceIcon;

    SellData sellData;
    Action<SellData> onSelect;

    public void SetBuyItem(SellData _sellData, Action<SellData> _onSelect) {
        sellData = _sellData;
        onSelect = _onSelect;

        obj_Item.SetActive(true);
        GOHelper.SetIcon(img_Icon, _sellData.producttype);
        txt_Count.text = string.Format("x {0}", _sellData.chargecount + _sellData.freecount);
        txt_Price.usingStrTable = false;
        txt_Price.text = StringHelper.toMonetaryString(_sellData.price);
        img_PriceIcon.spriteName = _sellData.pricetype.Equals("coin") ? "icon_global_coin" : "icon_global_ruby";
    }

    // 슬롯 버튼
    public void Clicked_Item() {
        if (onSelect != null)
            onSelect(sellData);
    }
}
