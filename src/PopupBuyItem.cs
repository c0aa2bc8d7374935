/*
 * Fills a purchase popup from a sell list whose entries all share one item type. The header shows
 * that type's icon, name and description, and each of up to four slots gets one sell entry.
 * Choosing a slot opens selectBuyItemUI. When that flow finishes, the stored close callback runs
 * and both the sub view and this popup close at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopupBuyItem : MonoBehaviour
{
    // ItemCount는 무조건 4라고 가정.
    public List<BuyItemInfo> list_BuyItemInfo;

    public UISprite img_MainItemIcon;
    public BTLabel txt_MainItemName;
    public BTLabel txt_MainItemDesc;

    public SelectBuyItemUI selectBuyItemUI;

    private System.Action closeCallBack;
    string mainItemType;

    public void InitBuyItem(List<SellData> _listSellData, bool b_IngameScene, Action _closeCallBack = null)
    {
        this.closeCallBack = _closeCallBack;

        if (selectBuyItemUI.gameObject.activeSelf)
        {
            selectBuyItemUI.gameObject.SetActive(false);
        }

        // Assumes a non-empty list: index 0 throws on empty input.
        mainItemType = _listSellData[0].producttype; // ItemType은 List 4개의 Type가 같음.
        GOHelper.SetIcon(img_MainItemIcon, mainItemType);
        txt_MainItemName.text = Singleton<UIManager>.instance.StringAdder(mainItemType, "_NM");
        txt_MainItemDesc.text = Singleton<UIManager>.instance.StringAdder(mainItemType, "_DESC");

        // 4개의 리스트에 아이템 정보를 갱신. 지금은 사용중이지 않은 아이템은 disable 처리.
        int activeCount = 0;
        // Slots map to entries by index, and once the entries run out the remaining slots are
        // hidden. Example: 4 slots and 2 entries fill slots 0 and 1 and hide 2 and 3.
        for (int ii = 0; ii < this.list_BuyItemInfo.Count; ii++)
        {
            if (activeCount >= _listSellData.Count)
            {
                this.list_BuyItemInfo[ii].obj_Item.SetActive(false);
                continue;
            }

            this.list_BuyItemInfo[ii].SetBuyItem(_listSellData[ii], (selldata) =>
            {
                selectBuyItemUI.ShowBuyItem(selldata, b_IngameScene, () =>
                {
                    if (this.closeCallBack != null)
                    {
                        this.closeCallBack();
                    }

                    selectBuyItemUI.Close();
                    Singleton<PopupManager>.instance.Close(this.transform.gameObject, 0f);
                });
            });
            activeCount++;
        }
    }

    public void onPopupClose()
    {
        if (GameManager.instance != null)
        {
            // When a GameManager instance exists, closing hands input and game state back to play.
            GameManager.instance.shapeManager.inputStatus = IN_STAT.READY;
            GameManager.instance.ChangeGameStatus(GameState.GS_PLAY);
        }
    }

    public void Clicked_Close()
    {
        // The close callback is passed to Close, so it runs through PopupManager rather than
        // directly here.
        Singleton<PopupManager>.instance.Close(this.transform.gameObject, 0.2f, () =>
        {
            if (this.closeCallBack != null)
            {
                this.closeCallBack();
            }
        });
    }
}
