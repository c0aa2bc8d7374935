/*
 * Mailbox popup that lists the gifts in UIManager.list_GiftData, a list it shares with whoever
 * opened it. A coroutine ticks once per second, counts down each visible gift and drops expired
 * ones from the shared list. Accept-all sends one request and replaces the list with the server's
 * remaining gifts. Single gifts are removed row by row through their accept callbacks. Closing
 * waits behind an input guard, empties the table and then runs the close callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MultiLanguage;

public class PopupMailBoxList : MonoBehaviour
{
    public GameObject obj_Screen;

    public GameObject obj_Gift;
    public UITableView obj_GiftTable;
    public GameObject obj_GiftTableShadow;

    public GameObject btn_AllAccept;
    public GameObject btn_AllAcceptDis;

    public TestGetGiftBtn test_GiftBtn;


    System.Action openCallBack = null;
    System.Action closeCallBack = null;

    /// <summary>
    /// Reset in Init, so the full-mailbox warning appears at most once per opening.
    /// </summary>
    bool b_GiftLimitCount;
    bool b_MessageLimitCount;

    // Use this for initialization
    public void Init(System.Action _closeCallBack = null)
    {
        closeCallBack = _closeCallBack;
        b_GiftLimitCount = false;
        b_MessageLimitCount = false;

        obj_Screen.SetActive(true);

        Set_AllAcceptBtn();

        Set_TableView(true);
        StartCoroutine("Cor_RemainTimer");

        if( MasterData.instance.startTable.ContainsKey("giftbox_gift_max") == true )
        {
            if( b_GiftLimitCount == false )
            {
                // Warns when the gift count reaches the start table's giftbox_gift_max; for
                // example, a limit of 100 with 100 gifts shows the warning.
                if( Singleton<UIManager>.instance.list_GiftData.Count >= System.Convert.ToInt32(MasterData.instance.startTable["giftbox_gift_max"].startvalue) )
                {
                    b_GiftLimitCount = true;

                    PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
                    popup.Init(SYSTEMPOPUP_TYPE.WARNING, false);
                    popup.SetWarning("GIFT_MAX_DESC");
                }
            }
        }
    }

    // 테이블 갱신
    void Set_TableView(bool _b_FocusZero)
    {
        obj_GiftTable.SetCellCount(Singleton<UIManager>.instance.list_GiftData.Count);
        if (_b_FocusZero)
        {
            obj_GiftTable.SetFocusCellItemIndex(0);
        }

        // The shadow is shown only when the table has rows.
        if(Singleton<UIManager>.instance.list_GiftData.Count > 0)
        {
            obj_GiftTableShadow.SetActive(true);
        }
        else
        {
            obj_GiftTableShadow.SetActive(false);
        }
    }

    // 모두 수령 버튼
    void Set_AllAcceptBtn()
    {
        // With no gifts, the disabled accept-all button is shown in place of the active one.
        if (Singleton<UIManager>.instance.list_GiftData.Count > 0)
        {
            btn_AllAccept.SetActive(true);
            btn_AllAcceptDis.SetActive(false);
        }
        else
        {
            btn_AllAccept.SetActive(false);
            btn_AllAcceptDis.SetActive(true);
        }
    }

    // 남은 시간
    IEnumerator Cor_RemainTimer()
    {
        while (true)
        {
            bool b_Remove = false;

            // Only active cells count down. A cell at 0 or below is removed from the shared list;
            // otherwise it shows its time and then loses one second. For example, remainTime 1 is
            // shown, drops to 0 and is removed on the next tick.
            foreach (GameObject obj in obj_GiftTable.GetCellList())
            {
                if (obj.activeSelf == true)
                {
                    GiftBoxItem boxItem = obj.GetComponent<GiftBoxItem>();

                    if (boxItem.remainTime <= 0)
                    {
                        b_Remove = true;
                        Singleton<UIManager>.instance.list_GiftData.Remove(boxItem.mailData);
                    }
                    else
                    {
                        boxItem.SetRemainTime();
                        boxItem.remainTime--;
                    }
                }
            }

            // After removals, the table is resized and redrawn, and this loop ends; UpdatingTable
            // starts a fresh loop after the frame ends, so only one timer keeps running.
            if (b_Remove == true)
            {
                obj_GiftTable.SetCellCount(Singleton<UIManager>.instance.list_GiftData.Count);
                obj_GiftTable.UpdateCellItemAtRange(0, Singleton<UIManager>.instance.list_GiftData.Count);

                StartCoroutine(UpdatingTable());
                yield break;
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    // 업데이트 되는 중 체크
    IEnumerator UpdatingTable ()
    {
        yield return new WaitForEndOfFrame();
        StartCoroutine("Cor_RemainTimer");
    }

    // 모두 수령 체크
    bool CheckAllAccept()
    {
        // True when any gift has one of the listed attach types; otherwise accept-all shows the
        // nothing-to-accept message and sends no request.
        bool b_Check = false;
        foreach(MailBoxData data in Singleton<UIManager>.instance.list_GiftData)
        {
            if (data.attachType == (int)ATTACH_TYPE.AT_COIN ||
                data.attachType == (int)ATTACH_TYPE.AT_EQUIP ||
                data.attachType == (int)ATTACH_TYPE.AT_ITEM ||
                data.attachType == (int)ATTACH_TYPE.AT_HEART ||
                data.attachType == (int)ATTACH_TYPE.AT_RUBY ||
                data.attachType == (int)ATTACH_TYPE.AT_EP_PASS)
            {
                b_Check = true;
                break;
            }
        }

        return b_Check;
    }

    public void Clicked_AllAccept()
    {
        if(CheckAllAccept() == false)
        {
            PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
            popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);

            popup.SetSystemText("POP_ALLACCEPT_STR_11");
            return;
        }

        StopCoroutine("Cor_RemainTimer");
        
        ToS_gettingmailall req = new ToS_gettingmailall();
        
        Singleton<NetworkManager>.instance.sendPacket(req, delegate(ToC_Base response)
        {
            ToC_gettingmailall uRes = response as ToC_gettingmailall;
            Singleton<PopupManager>.instance.panelUITop.SetTopUI();

            bool b_Result = false;
            
            // A gift counts as received when the server reports none left, or fewer left than
            // attached; for example, attachCount 5 with rmnCount 2 gives 3. The break leaves only
            // the inner loop.
            foreach(GiftRemainCount mailCount in uRes.mailbox)
            {
                for (int i = 0; i < Singleton<UIManager>.instance.list_GiftData.Count; i ++ )
                {
                    if (mailCount.mailId == Singleton<UIManager>.instance.list_GiftData[i].mailId)
                    {
                        if(mailCount.rmnCount <= 0)
                        {
                            b_Result = true;
                            break;
                        }
                        else if((Singleton<UIManager>.instance.list_GiftData[i].attachCount - mailCount.rmnCount) > 0)
                        {
                            b_Result = true;
                            break;
                        }
                    }
                }
            }

            PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false, null);
            popup.soundType = ATTACH_TYPE.AT_NONE;
            popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
            if (b_Result)
            {
                popup.SetSystemText("POP_ALLACCEPT_STR_01");
            }
            else
            {
                popup.SetSystemText("POP_ALLACCEPT_STR_11");
            }

            // The local list is replaced by the server's remaining gifts, and each one gets a
            // fresh updTime.
            Singleton<UIManager>.instance.list_GiftData.Clear();
            if (uRes.gift != null && uRes.gift.Count > 0)
            {
                Singleton<UIManager>.instance.list_GiftData.AddRange(uRes.gift);
            }

            foreach (MailBoxData data in Singleton<UIManager>.instance.list_GiftData)
            {
                data.updTime = GOHelper.GetUnixTimeAtNow();
            }

            Set_AllAcceptBtn();

            obj_GiftTable.SetCellCount(Singleton<UIManager>.instance.list_GiftData.Count);
            obj_GiftTable.SetFocusCellItemIndex(0);

            if (Singleton<UIManager>.instance.list_GiftData.Count > 0)
            {
                obj_GiftTableShadow.SetActive(true);
            }
            else
            {
                obj_GiftTableShadow.SetActive(false);
            }

            // The new-gift count is set to the number of gifts left before the mailbox badge is
            // refreshed.
            Singleton<UIManager>.instance.newGiftCount = Singleton<UIManager>.instance.list_GiftData.Count;
			EpisodeManager.SetMailBoxBadge();
			
            StartCoroutine("Cor_RemainTimer");
        });        
    }


    // 닫기
    public void Clicked_Close()
    {
        // Input is blocked for 0.28 seconds, just under the 0.3-second close. Then the table is
        // emptied and the close callback runs.
        StopAllCoroutines();
        StartCoroutine(Cor_ClickedClose());
        Singleton<PopupManager>.instance.Close(this.transform.gameObject, 0.3f,delegate{});
    }

	IEnumerator Cor_ClickedClose()
	{
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.28f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		obj_GiftTable.SetCellCount(0);

		if (closeCallBack != null)
		{
			closeCallBack();
		}

		yield break;
	}

    // 우편도착 테스트 (PublistTest)
    public void Clicked_TestGift()
    {
	}

    // OnUpdate_Table
    public void OnUpdateTableViewForGift(int index, GameObject obj)
    {
        GiftBoxItem item = obj.GetComponent<GiftBoxItem>();

        MailBoxData data = Singleton<UIManager>.instance.list_GiftData[index];

        item.Set_Mail(data, index);

        // Notice mails and ordinary gifts remove their row after the frame ends. An episode pass
        // instead clears the whole list, runs the close callback and closes the popup at once.
        if (data.mailType == (int)MAIL_TYPE.MT_SYSTEM)
        {
            item.Set_AcceptCallback(delegate(int idx){
                StartCoroutine(CorUpdateTableView(idx));
            });
        }
        else if(data.attachType == (int)ATTACH_TYPE.AT_EP_PASS)
        {
            item.Set_AcceptCallback(delegate(int idx)
                {
                    Singleton<UIManager>.instance.list_GiftData.Clear();

                    if (closeCallBack != null)
					{
						closeCallBack();
					}

					Singleton<PopupManager>.instance.Close(this.transform.gameObject, 0.0f);
                });
        }
        else
        {
            item.Set_AcceptCallback(delegate (int idx){
				
				StartCoroutine(CorUpdateTableView(idx));
            });
        }
        
    }
    
    IEnumerator CorUpdateTableView(int index)
    {
        // Waiting for the end of the frame puts the row removal after the item's own accept
        // handling in that frame.
        yield return new WaitForEndOfFrame();
        obj_GiftTable.UpdateCellItemToRemove(index);

        if (Singleton<UIManager>.instance.list_GiftData.Count > 0)
        {
            obj_GiftTableShadow.SetActive(true);
        }
        else
        {
            obj_GiftTableShadow.SetActive(false);
        }
    }
}
