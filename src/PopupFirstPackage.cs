/*
 * Drives the first-purchase package popup. onPopupOpen takes the PanelUILeft.PackageDataSet passed
 * in and its single package. It starts a countdown whose expiry removes the package from the left
 * panel and closes the popup, then fills the price, banner and master-data texts. onPurchaseBtn
 * asks for confirmation and then runs the static sendPackageBuying flow: get an order token, run
 * the store purchase with that token's payload, and send the receipt back. Purchaser.b_Purchasing
 * is set while the store step runs, and the close and purchase buttons do nothing while it is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopupFirstPackage : MonoBehaviour 
{
    public BTLabel priceLabel;
    public BTLabel remainTimeLabel;
    public BTLabel saleRatioLabel;
    public UI2DSprite banner;

    public BTLabel title;
    public BTLabel titleShadow;
    public BTLabel desc;

	//PackageSceneInfo
    private PackageSceneInfo info;

    private PanelUILeft.PackageDataSet dataSet;

    public void onPopupOpen(object _res)
    {
        // The banner stays hidden unless an image URL is given and downloaded into it.
        banner.gameObject.SetActive(false);
        dataSet = _res as PanelUILeft.PackageDataSet;

        ToC_packagescene res = dataSet.res;

        Singleton<SoundManager>.instance.PlaySound("popup_basic");

        // 첫구매 패키지는 하나
        if (res.packageInfo.Count != 1)
            return;
        info = res.packageInfo[0];

        // Counts down rmnTime from now. When it expires, the package is removed from the left
        // panel, but only while dataSet is still set.
        StartCoroutine(PanelUIRight.timeCheck(GOHelper.GetUnixTimeAtNow(), info.rmnTime, remainTimeLabel, () =>
            {
                if (EpisodeManager.uiLeft != null && dataSet != null)
                    EpisodeManager.uiLeft.destroyPackage(dataSet);

                onCloseBtn();
            }));

        //상품코드로 가격 가져오기
        string price = Singleton<Purchaser>.instance.GetPriceWithID(info.code);
        priceLabel.text = price;

        string imgUrl = info.imgUrl;

        if (string.IsNullOrEmpty(imgUrl))
        {
        }
        else
        {
            Singleton<NetworkManager>.instance.sendDownloadImg(imgUrl, banner);
        }
        // Discount, title and description come from master data keyed by the same product code,
        // not from the server response.
        PackageData pd = MasterData.instance.getPackageData(info.code);
        saleRatioLabel.text = string.Format("{0}%", pd.discountpoint);

        title.text = pd.stringkeytitle;
        titleShadow.text = pd.stringkeytitle;
        desc.text = pd.stringkeydesc;

    }

    /// <summary>
    /// Clearing dataSet makes the expiry and purchase-success callbacks skip destroyPackage if they
    /// fire after the popup closed.
    /// </summary>
    public void onPopupClose()
    {
        dataSet = null;
    }

    public void onCloseBtn()
    {
        if (Singleton<Purchaser>.instance.b_Purchasing)
        {
            return;
        }
        Singleton<PopupManager>.instance.Close(gameObject);
    }

    //test
    public ToC_packagescene makeFakeInfo()
    {
        //fake패키지정보
        ToC_packagescene res = new ToC_packagescene ();
        res.packageInfo = new List<PackageSceneInfo> ();
        PackageSceneInfo info = new PackageSceneInfo ();
        info.code = "PG_FIRST_01";
        info.group = null;
        info.imgUrl = "http://blog.launchdarkly.com//wp-content/uploads/2015/09/testallthethings.png";
        // 60 * 60 * 24 * 7 = 604800, one week in seconds.
        info.rmnTime = 60 * 60 * 24 * 7;
        res.packageInfo.Add (info);

        return res;
    }

    public void onPurchaseBtn()
    {
        if (Singleton<Purchaser>.instance.b_Purchasing)
        {
            return;
        }

        PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
        // The first callback is empty, so only the confirm callback does anything. On a successful
        // purchase it removes the package from the left panel and closes this popup.
        pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.3f, () =>
        {
        },
        (obj) =>
        {
            //네트워크
            sendPackageBuying(info.code, 
                (ToC_buyingpackage res)=>{
					if (EpisodeManager.uiLeft != null && dataSet != null)
						EpisodeManager.uiLeft.destroyPackage(dataSet);
					Singleton<PopupManager>.instance.Close(gameObject);
                });
        });
        pop.SetSystemText("POP_PURCHASE_STR_01");
    }

	/// <summary>
	/// Static so other screens can buy a package by code. The server token's devPayload goes to the
	/// store purchase and is sent again with the receipt. onBuySuccess runs only after the server
	/// accepts the receipt.
	/// </summary>
	public static void sendPackageBuying(string productCode, Action<ToC_buyingpackage> onBuySuccess = null)
    {
		ToS_getpackageordertoken toS = new ToS_getpackageordertoken();
		toS.productCode = productCode;

		Singleton<NetworkManager>.instance.sendPacket(toS, (ToC_Base _res) =>
			 {
				 ToC_getpackageordertoken res = _res as ToC_getpackageordertoken;

				// Set before the store purchase starts and cleared in both its success and error
				// callbacks, so the popup buttons stay blocked for the whole store step.
				Singleton<Purchaser>.instance.b_Purchasing   = true;

				//인앱결제 모듈 호출하는 부분
				Singleton<Purchaser>.instance.BuyProduct(productCode, res.devPayload,
					(string receipt, string payload) =>
					{
						//인앱결제 성공부분
						Singleton<Purchaser>.instance.b_Purchasing   = false;

						ToS_buyingpackage toS2 = new ToS_buyingpackage();
						toS2.devPayload = res.devPayload;
						toS2.receipt = receipt;
						toS2.productCode = productCode;

						// The completion popup opens before onBuySuccess runs, so a caller that
						// closes its own popup leaves the notice showing.
						Singleton<NetworkManager>.instance.sendPacket(toS2, (ToC_Base _resBuy) =>
							{
								PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
								pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.3f, null, null);
								pop.SetSystemText("POP_PACKAGE_BUYCOMPLETE");

								if (onBuySuccess != null)
								{
									onBuySuccess(_resBuy as ToC_buyingpackage);
								}
							});
					},
					(string errCode, string errMsg) => {
						//인앱결제 에러 처리
						Singleton<Purchaser>.instance.b_Purchasing   = false;
						Debug.Log("error code : " + errCode + "  err msg : " + errMsg);
					// A store error or cancel only logs and shows a notice. No request is sent to
					// the server.
					PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
						pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0);
						pop.SetSystemText("POP_PURCHASE_CANCEL");
					});
            });
    }

}
