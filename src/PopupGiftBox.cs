/*
 * Shows a reward notice with the reward's name, count and icon, raised above other popups, and
 * offers two exits. Okay runs its callback and closes the popup. The gift box button runs its
 * callback, closes, then asks the server for the mailbox, appends the results to UIManager's
 * shared gift and item lists and opens PopupMailBoxList. That popup's close callback empties both
 * lists again, so the next opening starts from empty lists.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class PopupGiftBox : MonoBehaviour
{
    public BTLabel rewardName;
    public UISprite rewardIcon;

    System.Action onOkay = null;
    System.Action onGiftBox = null;    
    public void initGiftBoxPopup(string type, int rewardCount, System.Action _onOkay, System.Action _onGiftBox)
    {
        this.onOkay = _onOkay;
        this.onGiftBox = _onGiftBox;

        this.rewardName.text = string.Format(MasterData.instance.getString("COM_REWARD_COUNT"), GOHelper.GetRewardText(type), rewardCount);

        GOHelper.SetIcon(this.rewardIcon, type, true);

        UIPanel panel = GetComponent<UIPanel>();
        // Only panels below depth 10000 are lifted, by 5000 for both panel depth and particle sort
        // order; for example depth 3000 becomes 8000, while 12000 is left as it is.
        if( panel.depth < 10000 )
        {
            GOHelper.addPanelDepthRecursive(this.transform, 5000);
            GOHelper.addParticleSortOrderRecursive(this.transform, 5000);    
        }  
        Singleton<SoundManager>.instance.PlaySound("popup_gift_box");
    }

    public void onGiftBoxBtn()
    {
        if(onGiftBox != null){
            onGiftBox();
        }
        Singleton<PopupManager>.instance.Close(gameObject);

        ToS_mailbox req = new ToS_mailbox();
        Singleton<NetworkManager>.instance.sendPacket(req, delegate(ToC_Base response)
        {
            ToC_mailbox uRes = response as ToC_mailbox;

            if(uRes.gift != null && uRes.gift.Count > 0)
                Singleton<UIManager>.instance.list_GiftData.AddRange(uRes.gift);

            if(uRes.items != null && uRes.items.Count > 0)
                Singleton<UIManager>.instance.list_ItemStateData.AddRange(uRes.items);

            // Every gift in the shared list, old or new, gets the current Unix time written into
            // updTime before the mailbox reads it.
            foreach(MailBoxData data in Singleton<UIManager>.instance.list_GiftData)
            {
                data.updTime = GOHelper.GetUnixTimeAtNow();
            }

            PopupMailBoxList popup = Singleton<PopupManager>.instance.Open<PopupMailBoxList>(false, null);
            popup.Init(delegate()
            {
                Singleton<UIManager>.instance.list_GiftData.Clear();
                Singleton<UIManager>.instance.list_ItemStateData.Clear();
            });
        });
    }

    public void onOkayBtn()
    {
        if(onOkay != null){
            onOkay();
        }

        Singleton<PopupManager>.instance.Close(gameObject);
    }
}
