/*
 * Read-only purchase summary that shows paid and free ruby and coin balances from UserData, each
 * formatted by StringHelper.toMonetaryString. SetInfo only reads, so calling it again refreshes
 * the labels.
 */
using UnityEngine;

public class PopupSettingPurchase : MonoBehaviour
{
    public BTLabel txt_RubyPaid;
    public BTLabel txt_RubyFree;
    public BTLabel txt_CoinPaid;
    public BTLabel txt_CoinFree;

    public void Init()
    {
        SetInfo();
    }

    public void SetInfo()
    {
        txt_RubyPaid.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userChargedRuby);
        txt_RubyFree.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userFreeRuby);

        txt_CoinPaid.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userChargedCoin);
        txt_CoinFree.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userFreeCoin);
    }

    #region 닫기
    public void Clicked_Close()
    {
        Singleton<PopupManager>.instance.Close(this.gameObject, 0.3f, () => { });
    }
    #endregion
}
