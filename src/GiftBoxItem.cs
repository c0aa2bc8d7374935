/*
 * Shows one mailbox entry and lets the player claim it. Set_Mail stores a MailBoxData with its
 * list index, works out the remaining time, and picks one of two layouts: a message layout with a
 * profile thumbnail for BLESS mails, or a gift layout with icon, description and amount.
 * Clicked_Accept checks limits for each attachment type, then warns, asks for confirmation, or
 * calls RequestAcceptMail at once. The response handler for RequestAcceptMail shows a result popup
 * and updates UIManager's shared list_GiftData, newGiftCount and the mailbox badge. It then passes
 * the row index to the callback set through Set_AcceptCallback.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using MultiLanguage;


public class GiftBoxItem : MonoBehaviour
{
	public GameObject obj_GiftBox;
	public GameObject obj_MessageBox;
	
	public GameObject obj_Heart;
	public GameObject obj_Ruby;
	public GameObject obj_Coin;
	
	public UISprite   img_Item;
	public UISprite   img_Cha;
	public BTLabel    txt_Desc;
	public BTLabel    txt_Amount;
	public BTLabel    txt_RemainTime;
	public BTLabel    txt_Btn;
	
	public UISprite 	img_Guest;
	public UI2DSprite	img_FBThumbnail;
	public BTLabel		txt_Message;
	public BTLabel		txt_Time;
	
	public int index;
	public int remainTime;
	
	private Coroutine corProfile;
	
	private System.Action<int> acceptCallBack;
	
	[HideInInspector] public MailBoxData mailData = new MailBoxData();
	
	public void Set_AcceptCallback(System.Action<int> _acceptCallBack = null)
	{
		acceptCallBack = _acceptCallBack;
	}
	
	public void Set_Mail(MailBoxData _data, int _index)
	{
		mailData = _data;
		index = _index;

		// Remaining time is the stored rmnTime minus the time since updTime, in the units of
		// GOHelper.GetUnixTimeAtNow, clamped at zero. For example, rmnTime 3600 with 100 elapsed
		// gives 3500, and 4000 elapsed gives 0.
		remainTime = Mathf.Max((mailData.rmnTime - (int)(GOHelper.GetUnixTimeAtNow() - mailData.updTime)), 0);

		// BLESS mails carry no attachment, so only the message box is shown, with the sender name
		// cut by limitStringCount to 8.
		if(mailData.mailType == (int)MailBoxData.MessageType.BLESS)
		{
			obj_GiftBox.SetActive(false);
			obj_MessageBox.SetActive(true);

			txt_Message.Format("MT_FRIEND_REQUESTHEART", StringHelper.limitStringCount(mailData.userName, 8));
			SetThumbnail();
		}
		else
		{
			obj_GiftBox.SetActive(true);
			obj_MessageBox.SetActive(false);
			
			// Friend mails cut the message parameter to 8 the same way; every other type passes it
			// through unchanged.
			if( _data.mailType == (int)MailBoxData.MessageType.FREIND )
            {
                SetDesc(mailData.messageKey, StringHelper.limitStringCount(mailData.message, 8));
            }
            else
            {
                SetDesc(mailData.messageKey, mailData.message);
            }

			SetIcon(mailData.attachType, mailData.attachCode);
			SetAmount();
		}
	}
	
	public void Set_Position(Vector3 _pos)
	{
		transform.localPosition = _pos;
	}
	
	/// <summary>
	/// Only formats remainTime into the label of the visible layout; nothing in this class lowers
	/// remainTime after Set_Mail computes it.
	/// </summary>
	public void SetRemainTime()
	{
		if(mailData.mailType == (int)MailBoxData.MessageType.BLESS)
			txt_Time.text = GOHelper.GetTimeString(remainTime);
		else
			txt_RemainTime.text = GOHelper.GetTimeString(remainTime);
	}
	
	/// <summary>
	/// An empty parameter assigns the key text as it is; otherwise the key is used as a format with
	/// the parameter. The parameter must not be null, because its Length is read.
	/// </summary>
	private void SetDesc(string _messageKey, string _messageParam)
	{
		if(_messageParam.Length == 0)
		{
			txt_Desc.text = _messageKey;
		}
		else
		{
			txt_Desc.Format(_messageKey, _messageParam);
		}
	}
	
	/// <summary>
	/// Chooses a localized format by attachment type and fills in attachCount. Tickets and items
	/// use the shared COM_PRODUCTNM_01 format with a name and then the count. Characters show only
	/// the name, or nothing if master data has no entry. Free hearts show the duration text, and
	/// any unlisted type leaves the label empty.
	/// </summary>
	private void SetAmount()
	{
		string strAmount = string.Empty;
		
		switch((ATTACH_TYPE)mailData.attachType)
		{
		case ATTACH_TYPE.AT_RUBY:
			strAmount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_HEART:
			strAmount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_31"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_COIN:
			strAmount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_21"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_TICKET_RG:
			strAmount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), 
				MasterData.instance.getString("COM_TICKET_RG"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_TICKET_CG:
			strAmount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), 
				MasterData.instance.getString("COM_TICKET_CG"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_ITEM:
			strAmount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"),
					MasterData.instance.getString(string.Format("{0}_NM", mailData.attachCode)), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_CHARACTER:
			CharInfoData charInfoData = MasterData.instance.GetCharInfoData(mailData.attachCode);
			if(charInfoData != null)
			{
				strAmount = MasterData.instance.getString(charInfoData.charcode);
			}
			break;
		case ATTACH_TYPE.AT_HEART_FREE:
			strAmount = Get_HeartInfName(mailData.attachCode);
			break;
		}
		
		txt_Amount.text = strAmount;
	}
	
	/// <summary>
	/// Every icon object is hidden first, so a reused row never keeps the previous mail's icon;
	/// then at most one is enabled. AT_NONE and unlisted types leave all of them hidden.
	/// </summary>
	private void SetIcon(int _attachType, string _attachCode)
	{
		obj_Coin.SetActive(false);
		obj_Heart.SetActive(false);
		obj_Ruby.SetActive(false);
		
		img_Cha.gameObject.SetActive(false);
		img_Item.gameObject.SetActive(false);
		
		switch((ATTACH_TYPE)_attachType)
		{
		case ATTACH_TYPE.AT_NONE:
			break;
		case ATTACH_TYPE.AT_RUBY:
			obj_Ruby.SetActive(true);
			break;
		case ATTACH_TYPE.AT_HEART:
			obj_Heart.SetActive(true);
			break;
		case ATTACH_TYPE.AT_COIN:
			obj_Coin.SetActive(true);
			break;
		case ATTACH_TYPE.AT_TICKET_RG:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, "TICKET_RG");
			break;
		case ATTACH_TYPE.AT_TICKET_CG:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, "TICKET_CG");
			break;
		case ATTACH_TYPE.AT_ITEM:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, _attachCode);
			break;
		case ATTACH_TYPE.AT_CHARACTER:
			img_Cha.gameObject.SetActive(true);
			GOHelper.SetCharacterIcon(img_Cha, _attachCode);
			break;
		case ATTACH_TYPE.AT_HEART_FREE:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, _attachCode);
			break;
		}
	}
	
	/// <summary>
	/// Defaults to the hour key with a value of 0, and only HEART_30M switches to the minute key
	/// with 30. For example, HEART_2H formats HEART_INFIN_H with 2, and an unknown code formats
	/// HEART_INFIN_H with 0.
	/// </summary>
	public static string Get_HeartInfName(string _attachCode)
	{
		string format = "HEART_INFIN_H";
		int time = 0;
		
		switch(_attachCode)
		{
			case "HEART_30M":	
				time = 30;
				format = "HEART_INFIN_M";
				break;
			case "HEART_1H":	
				time = 1;
				break;
			case "HEART_2H":	
				time = 2;
				break;
			case "HEART_3H":	
				time = 3;
				break;
			case "HEART_6H":	
				time = 6;
				break;
		} 	
		
		return string.Format(MasterData.instance.getString(format), time);
	}
	
	/// <summary>
	/// Returns the same durations in seconds, for example HEART_30M gives 1800 and HEART_6H gives
	/// 21600; unknown codes give 0.
	/// </summary>
	public static int Get_HeartInfTime(string _attachCode)
	{
		switch(_attachCode)
		{
			case "HEART_30M":	return 1800;
			case "HEART_1H":	return 3600;
			case "HEART_2H":	return 7200;
			case "HEART_3H":	return 10800;
			case "HEART_6H":	return 21600;
		} 
		
		return 0;
	}
	
	public void SetThumbnail()
	{
		// A cached profile sprite is shown at once. Otherwise the guest image stays up while a
		// coroutine waits for the profile. Any earlier wait on this row is stopped first, so only
		// one wait runs per row.
		if(mailData.snsId.Length > 0)	// Facebook Thumbnail
		{
			Sprite profileSprite = Singleton<UIManager>.instance.GetProfile(mailData.snsId);
			if(profileSprite != null)
			{
				img_FBThumbnail.gameObject.SetActive(true);
				img_Guest.gameObject.SetActive(false);
				img_FBThumbnail.sprite2D = profileSprite;
			}
			else
			{
				img_FBThumbnail.gameObject.SetActive(false);
				img_Guest.gameObject.SetActive(true);
				if(corProfile != null) StopCoroutine(corProfile);
				corProfile = StartCoroutine(CorProfile(mailData.snsId));
			}
		}
		else	// Guest Thumbnail
		{
			img_FBThumbnail.gameObject.SetActive(false);
			img_Guest.gameObject.SetActive(true);
		}
	}
	
	IEnumerator CorProfile(string snsId)
	{
			// WaitUntil checks the predicate every frame until UIManager's list_Profile holds the
			// id.
			yield return new WaitUntil(() => (Singleton<UIManager>.instance.list_Profile.ContainsKey(snsId)));

			Sprite profileSprite = Singleton<UIManager>.instance.GetProfile(snsId);
			if(profileSprite != null)
			{
				img_FBThumbnail.gameObject.SetActive(true);
				img_Guest.gameObject.SetActive(false);
				img_FBThumbnail.sprite2D = profileSprite;
			}
			else
			{
				// The key is present but has no sprite, so it is removed from list_Profile and the
				// row keeps the guest image.
				Singleton<UIManager>.instance.list_Profile.Remove(snsId);
			}
		
		// Cleared so a later SetThumbnail does not try to stop a coroutine that has already
		// finished.
		corProfile = null;
	}
	
	/// <summary>
	/// clicked accept gift
	/// </summary>
	public void Clicked_Accept()
	{
		// Set only when no popup is needed; confirmation popups call RequestAcceptMail from their
		// OK callback instead.
		bool acceptNow = false;
		
		if(mailData.mailType == (int)MailBoxData.MessageType.BLESS)
		{
			PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, null, delegate(GameObject obj) 
			{
				RequestAcceptMail();
			});
			popupSystem.SetSystemText("POP_FRIEND_SEND");
		}
		else if(mailData.attachType == (int)BonusDataList.BonusType.HEART)
		{
			// Subtracts the time since the last user packet update from userinfHeartTime. A
			// positive result means an infinite-heart period is still running, so the heart mail
			// is refused; for example, 600 with 200 elapsed leaves 400.
			int elapsedTime = (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
			if(GlobalDataManager.UserData.userinfHeartTime - elapsedTime > 0)
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem.SetSystemText("POP_ACCEPT_STR_12");
			}
			else if(GlobalDataManager.UserData.userHeart >= 5)
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem.SetSystemText("POP_ACCEPT_STR_13");
			}
			else
			{
				acceptNow = true;
			}
		}
		else if(mailData.attachType == (int)BonusDataList.BonusType.FREE_HEART)
		{
			// A true result gives a confirmation that names the duration and claims on OK. A false
			// result gives a popup with no OK action, so nothing is claimed.
			if(GlobalDataManager.UserData.checkAddUserInfHeartTime(mailData.attachCode))
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, null, delegate(GameObject obj)
                          {
					RequestAcceptMail();
				});
				popupSystem.SetSystemText("POP_ACCEPT_STR_15",Get_HeartInfName(mailData.attachCode));
			}
			else
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, null, null);
				popupSystem.SetSystemText("POP_ACCEPT_STR_16");
			}

		}
		else if(mailData.attachType == (int)BonusDataList.BonusType.ITEM)
		{
			// The claim is allowed only if an owned entry with this item code exists and the new
			// total stays under 100. For example, 95 + 4 = 99 passes, while 95 + 5 is refused. If
			// no matching entry exists, the claim is also refused.
			foreach(ItemStateData itemStateData in  Singleton<UIManager>.instance.list_ItemStateData)
				if(itemStateData.itemCode == mailData.attachCode && itemStateData.itemAmount + mailData.attachCount < 100)
				{
					acceptNow = true;
					break;
				}
			
			if(!acceptNow)
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem.SetSystemText("POP_ACCEPT_STR_11");
			}
		}
		else if(mailData.attachType == (int)BonusDataList.BonusType.GACHA)
		{
			// Ticket totals must stay under 99; for example, 90 + 8 = 98 passes and 90 + 9 is
			// refused.
			if(GlobalDataManager.UserData.userGachaTicket + mailData.attachCount < 99)
			{
				acceptNow = true;
			}
			else
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem.SetSystemText("POP_ACCEPT_STR_11");
			}
		}
		else if(mailData.attachType == (int)BonusDataList.BonusType.COIN_GACHA)
		{
			if(GlobalDataManager.UserData.userCoinGachaTicket + mailData.attachCount < 99)
			{
				acceptNow = true;
			}
			else
			{
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem.SetSystemText("POP_ACCEPT_STR_11");
			}
		}
		else
		{
			// Every other attachment type is claimed with no checks.
			acceptNow = true;
		}
		if(acceptNow)
		{
			RequestAcceptMail();
		}
	}
	
	public void RequestAcceptMail()
	{
		ToS_gettingmailitem toS_gettingmailitem = new ToS_gettingmailitem();
		toS_gettingmailitem.mailId = mailData.mailId;
		// delFlag is sent as 1 with the mail id; the rest of the claim happens in the response
		// handler.
		toS_gettingmailitem.delFlag = 1;
		
		NetworkManager.instance.sendPacket(toS_gettingmailitem, delegate(ToC_Base response) 
		{
			// rmnCount is the amount still left in the mail after the claim, so attachCount minus
			// rmnCount is what the popups report. For example, attachCount 10 with rmnCount 3
			// shows 7.
			ToC_gettingmailitem toC_gettingmailitem = response as ToC_gettingmailitem;

			PopupManager.instance.panelUITop.SetTopUI();

			switch((ATTACH_TYPE)mailData.attachType)
			{
			case ATTACH_TYPE.AT_RUBY:
                PopupSystem popupSystem3 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                popupSystem3.soundType = (ATTACH_TYPE)mailData.attachType;
                popupSystem3.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem3.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_RUBY"), mailData.attachCount -  toC_gettingmailitem.rmnCount);
				break;
			case ATTACH_TYPE.AT_HEART:
                PopupSystem popupSystem4 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                popupSystem4.soundType = (ATTACH_TYPE)mailData.attachType;
                popupSystem4.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
                popupSystem4.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_HEART"), mailData.attachCount - toC_gettingmailitem.rmnCount);
                break;
			case ATTACH_TYPE.AT_COIN:
                PopupSystem popupSystem5 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                popupSystem5.soundType = (ATTACH_TYPE)mailData.attachType;
                popupSystem5.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
                popupSystem5.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_COIN"), mailData.attachCount - toC_gettingmailitem.rmnCount);
                break;
			case ATTACH_TYPE.AT_TICKET_RG:
                 PopupSystem popupSystem6 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                 popupSystem6.soundType = (ATTACH_TYPE)mailData.attachType;
                popupSystem6.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
                popupSystem6.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_TICKET_RG"), mailData.attachCount - toC_gettingmailitem.rmnCount);
                break;
			case ATTACH_TYPE.AT_TICKET_CG:
                PopupSystem popupSystem7 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                popupSystem7.soundType = (ATTACH_TYPE)mailData.attachType;
                popupSystem7.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
                popupSystem7.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_TICKET_CG"), mailData.attachCount - toC_gettingmailitem.rmnCount);
                break;
			case ATTACH_TYPE.AT_ITEM:
                // Local item amounts grow by the delivered count, so the under-100 check in
                // Clicked_Accept sees the new total on the next claim.
                foreach (ItemStateData itemStateData in Singleton<UIManager>.instance.list_ItemStateData)
                {
                    if (itemStateData.itemCode == mailData.attachCode)
                    {
                        itemStateData.itemAmount += mailData.attachCount - toC_gettingmailitem.rmnCount;
                    }
                }


                PopupSystem popupSystem8 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                 popupSystem8.soundType = (ATTACH_TYPE)mailData.attachType;
                 popupSystem8.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
                popupSystem8.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString(string.Format("{0}_NM", mailData.attachCode)), mailData.attachCount - toC_gettingmailitem.rmnCount);
                break;
			case ATTACH_TYPE.AT_CHARACTER:
				if(toC_gettingmailitem.myBuddy != null && toC_gettingmailitem.myBuddy.charCode.Length > 0)
				{
					PopupGacha popupGacha = PopupManager.instance.Open<PopupGacha>();
					                 
					// A tierNo above 4 plays Egg_g3 and anything else plays Egg_g4; nothing is
					// shown if myBuddy is null or has an empty charCode.
					if( toC_gettingmailitem.myBuddy.tierNo > 4 )
					{
						popupGacha.SetGachaInfo(GachaAnimationType.Egg_g3, toC_gettingmailitem.myBuddy, true);
					}
					else
                    {
						popupGacha.SetGachaInfo(GachaAnimationType.Egg_g4, toC_gettingmailitem.myBuddy, true);
                    }
					
					if( toC_gettingmailitem.myBuddy.action == "Get" && toC_gettingmailitem.myBuddy.setQty == 7)
						popupGacha.collectId = toC_gettingmailitem.myBuddy.setId;
				
					popupGacha.b_GiftBoxReward = true;
					
				}
				break;
			case ATTACH_TYPE.AT_HEART_FREE:
				// The popup appears only when userinfHeartTime exceeds this mail's duration; for
				// example, 3600 against HEART_30M's 1800 shows it.
				if(GlobalDataManager.UserData.userinfHeartTime - Get_HeartInfTime(mailData.attachCode) > 0)
				{
					PopupSystem popupSystem12 = Singleton<PopupManager>.instance.Open<PopupSystem>();
					popupSystem12.soundType = (ATTACH_TYPE)mailData.attachType;
					popupSystem12.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
					popupSystem12.SetSystemText("POP_ACCEPT_STR_14", Get_HeartInfName(mailData.attachCode));
				}
				break;
			}
			// A server message is shown as an extra popup after any result popup.
			if(toC_gettingmailitem.noMoreHeartMsg != null && toC_gettingmailitem.noMoreHeartMsg.Length > 0)
			{
				PopupSystem popupSystem2 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                popupSystem2.soundType = (ATTACH_TYPE)mailData.attachType;
                popupSystem2.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, null);
				popupSystem2.SetSystemText(toC_gettingmailitem.noMoreHeartMsg);
				
			}
			
			// A mail with nothing left is removed from the shared list. Otherwise the entry at
			// index gets the new count, which assumes index still matches this mail's position in
			// list_GiftData.
			if(toC_gettingmailitem.rmnCount <= 0)
			{
				Singleton<UIManager>.instance.list_GiftData.Remove(mailData);
			}
			else
			{
				Singleton<UIManager>.instance.list_GiftData[index].attachCount = toC_gettingmailitem.rmnCount;
			}

			// A returned gift is put at the front with updTime set to now, so the remaining-time
			// formula in Set_Mail counts from when it arrived.
			if( toC_gettingmailitem.gift != null)
			{
				toC_gettingmailitem.gift.updTime = GOHelper.GetUnixTimeAtNow();
                
                Singleton<UIManager>.instance.list_GiftData.Insert(0,toC_gettingmailitem.gift);
			}

            // The new-gift count is reset to the full list size after the removal or insertion
            // above.
            Singleton<UIManager>.instance.newGiftCount = Singleton<UIManager>.instance.list_GiftData.Count;

            EpisodeManager.SetMailBoxBadge();

            // Runs only after list_GiftData is updated, so the callback sees the current list.
            if (acceptCallBack != null)
			{
				acceptCallBack.Invoke(index);
			}
		});

	}
}
