/*
 * Shows friend rankings and handles social login and account switching. sendFriendRanking fetches
 * the ranking and opens the popup. Init copies the friends into UIManager's shared list, which the
 * sort, the table cells and the cooldown timer all read by index. The Stage and Star tabs choose
 * both the sort order and the tab colours. Friends are listed only for Facebook logins, and other
 * login types see a login prompt with its reward instead. The static login helpers check whether
 * an SNS account exists, then send either a login with guest-transfer info or a guest login. They
 * store IDs encrypted in PlayerPrefs and usually end by returning to the Title scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupFriendRank : MonoBehaviour {

	/// <summary>
	/// Key passed to AES.AESEncrypt256 for every SNS ID, SNS token and guest key saved to
	/// PlayerPrefs here.
	/// </summary>
	private const string AesCryptKey = "YOUR_AES_256_KEY_32_CHARACTERS__";

	public GameObject	obj_Screen;
    public GameObject obj_NoFriend;
	public FriendRankItem obj_MyRank;
	public GameObject obj_FriendList;
    public UITableView tb_FriendList;
    public GameObject obj_FriendListShadow;
    public GameObject btn_Invite;
    public GameObject btn_InviteDisable;
    public GameObject btn_FaceBookLogin;
    public GameObject obj_FaceBookReward;
    public UISprite img_FaceBookRewardIconBg;
    public UISprite img_FaceBookRewardIcon;
    public BTLabel txt_FaceBookRewardCnt;
    // 배경, 별
    public UISprite img_StageBG;
    public UISprite img_StarBG;
    // 배경, 별 이미지
    public UISprite img_StageArrow;
    public UISprite img_StarArrow;
    // text 컬러
    public BTLabel txt_Stage;
    // text 컬러
    public BTLabel txt_Star;

    /// <summary>
    /// Chooses both the sort rule in SortRanking and the tab art in SetTab. Init resets it to
    /// STAGE.
    /// </summary>
    private FriendTableType tableType;

    private RankFriendData myData;

    public static void sendFriendRanking()
    {
		//친구 랭킹 연결 부분
		ToS_friendranking toS = new ToS_friendranking ();

		// The popup opens only once the ranking arrives, and the response is passed straight into
		// Init.
		Singleton<NetworkManager>.instance.sendPacket (toS, (ToC_Base res) =>
			{
				ToC_friendranking recvPacket = res as ToC_friendranking;

				PopupFriendRank pop = Singleton<PopupManager>.instance.Open<PopupFriendRank>();
				pop.Init(recvPacket);

			});
    }

	/// <summary>
	/// Must run before the table draws, because OnUpdateCellItemAtIndex and CorCoolTimer read the
	/// shared list this fills. Each friend gets the same local receive time.
	/// </summary>
	public void Init(ToC_friendranking res)
    {
        myData = res.me;

        Singleton<UIManager>.instance.list_FriendRanking.Clear();
        Singleton<UIManager>.instance.list_FriendRanking.AddRange(res.friends);

        foreach (RankFriendData item in Singleton<UIManager>.instance.list_FriendRanking)
        {
            item.updtime = GOHelper.GetUnixTimeAtNow();
        }

        tableType = FriendTableType.STAGE;

        SetTab();
        SetRanking();

        obj_Screen.SetActive(true);
		StartCoroutine(CorCoolTimer());
    }
    /// <summary>
    /// Sorts the shared list in place. On the Stage tab, a higher maxStage comes first and ties go
    /// to the earlier firstClearTime, so A(30, 500), B(30, 400) and C(25, 100) give B, A, C. On the
    /// Star tab, more stars come first and ties go to the higher maxStage.
    /// </summary>
    void SortRanking()
    {
        if (tableType == FriendTableType.STAGE)
        {
            Singleton<UIManager>.instance.list_FriendRanking.Sort( (RankFriendData t1, RankFriendData t2) => {
                if (t1.maxStage > t2.maxStage)			return -1;
                else if (t1.maxStage < t2.maxStage)		return 1;
                else
                {
                    if (t1.firstClearTime < t2.firstClearTime)                  return -1;
                    else if (t1.firstClearTime > t2.firstClearTime)             return 1;
                    else                                                        return 0;
                }
            });
        }
        else
        {
            Singleton<UIManager>.instance.list_FriendRanking.Sort((RankFriendData t1, RankFriendData t2) => {
                if (t1.star > t2.star)                                      return -1;
                else if (t1.star < t2.star)                                 return 1;
                else
                {
                    if (t1.maxStage > t2.maxStage)                          return -1;
                    else if (t1.maxStage < t2.maxStage)                     return 1;
                    else                                                    return 0;
                }
            });
        }
    }
    void SetRanking()
    {
        // Only a Facebook login shows the friend list. Any other login type gets the no-friend
        // view with a login button and a reward.
        if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
        {
            obj_NoFriend.SetActive(false);
            obj_FriendList.SetActive(true);

            btn_FaceBookLogin.SetActive(false);
            btn_Invite.SetActive(true);
            btn_InviteDisable.SetActive(false);
            obj_FaceBookReward.SetActive(false);

            if (Singleton<UIManager>.instance.list_FriendRanking.Count > 0)
            {
                obj_FriendListShadow.SetActive(true);
            }
            else
            {
                obj_FriendListShadow.SetActive(false);
            }

            // Sorting happens before SetCellCount, so the cells are redrawn from the new order.
            SortRanking();

            tb_FriendList.SetCellCount(Singleton<UIManager>.instance.list_FriendRanking.Count);
            tb_FriendList.SetFocusCellItemIndex(0, false);
        }
        else
        {
            obj_NoFriend.SetActive(true);
            obj_FriendList.SetActive(false);

            btn_FaceBookLogin.SetActive(true);
            btn_Invite.SetActive(false);
            btn_InviteDisable.SetActive(false);
            obj_FaceBookReward.SetActive(true);

            // Without Facebook, only the player's own entry is drawn, at index 0.
            obj_MyRank.Set_Friend(0, myData, tableType);

            // The reward count is read from the master start table as text. int.Parse throws if
            // the value is not a whole number.
            txt_FaceBookRewardCnt.text = "x" + int.Parse(MasterData.instance.startTable["facebookloginrwd"].startvalue);
        }
    }

    private void SetTab()
    {
        // The active tab uses the on sprite and the yellow colour (252, 219, 61). The other tab
        // uses the off sprite and the blue colour (179, 210, 241).
        if (tableType == FriendTableType.STAGE)
        {
            img_StageBG.spriteName = "tap_L_on";
            img_StarBG.spriteName = "tap_R_off";

            img_StageArrow.color = new Color(252f / 255f, 219f / 255f, 61f / 255f, 255f / 255f);
            img_StarArrow.color = new Color(179f / 255f, 210f / 255f, 241f / 255f, 255f / 255f);

            txt_Stage.color = new Color(252f / 255f, 219f / 255f, 61f / 255f, 255f / 255f);
            txt_Star.color = new Color(179f / 255f, 210f / 255f, 241f / 255f, 255f / 255f);
        }
        else
        {
            img_StageBG.spriteName = "tap_L_off";
            img_StarBG.spriteName = "tap_R_on";

            img_StageArrow.color = new Color(179f / 255f, 210f / 255f, 241f / 255f, 255f / 255f);
            img_StarArrow.color = new Color(252f / 255f, 219f / 255f, 61f / 255f, 255f / 255f);

            txt_Stage.color = new Color(179f / 255f, 210f / 255f, 241f / 255f, 255f / 255f);
            txt_Star.color = new Color(252f / 255f, 219f / 255f, 61f / 255f, 255f / 255f);
        }

    }

    /// <summary>
    /// Once a second, each visible cell whose friend has heartFlag 2 redraws its cooldown and then
    /// counts it down by one. Cells are matched to data through item.index. The loop runs until
    /// Clicked_Close stops it.
    /// </summary>
    private IEnumerator CorCoolTimer()
    {
        while (true)
        {
            foreach (var obj in tb_FriendList.GetCellList())
            {
                if(obj.activeSelf)
                {
                    FriendRankItem item = obj.GetComponent<FriendRankItem>();
                    RankFriendData data = Singleton<UIManager>.instance.list_FriendRanking[item.index];
                    if (data.heartFlag == 2)
                    {
                        item.Set_CoolTime();
                        item.coolTime--;
                    }
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    public void Clicked_ShareInvite()
    {
        //facebook 초대기능 SDK 업데이트 이후로 불가능, 공유로 대체
        StartCoroutine(PopupSetting.delayedShare(PopupSetting.shareURL));
    }

	public void Clicked_Close()
    {
		// The cooldown coroutine stops before the list is cleared, so it never indexes the emptied
		// list.
		StopAllCoroutines ();
        Singleton<UIManager>.instance.list_FriendRanking.Clear();
        // The list is cleared again and the table emptied after the close animation, in case
        // anything refilled it meanwhile.
        Singleton<PopupManager>.instance.Close(this.transform.gameObject, 0.3f, () => {
            tb_FriendList.SetCellCount(0);
            Singleton<UIManager>.instance.list_FriendRanking.Clear();
        });
    }
	
	public void Clicked_Stage()
    {
        // Clicking the active tab again does nothing, which avoids a needless re-sort and redraw.
        if (tableType == FriendTableType.STAGE)
            return;

        tableType = FriendTableType.STAGE;
        SetTab();
        SetRanking();
    }

    public void Clicked_Star()
    {
        if (tableType == FriendTableType.STAR)
            return;

        tableType = FriendTableType.STAR;
        SetTab();
        SetRanking();
    }

	public void Clicked_Invite()
    {
        // The front guard blocks input while the request runs. The success and cancel handlers
        // lift it.
        Singleton<PopupManager>.instance.enableFrontGuard(true);
        Singleton<SocialFacebook>.instance.AppRequest(AppRequestSuccess, AppRequestError, AppRequestCancel);
    }
    void AppRequestSuccess()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(false);
    }

    /// <summary>
    /// An error clears the saved guest key, the saved SNS ID and the user data, then returns to
    /// Title. The guard is not lifted because the scene changes.
    /// </summary>
    void AppRequestError()
    {
        PlayerPrefs.DeleteKey("UserKey");
        PlayerPrefs.DeleteKey("UserSnsID");
        GlobalDataManager.ClearUserData();

        Singleton<SceneManager>.instance.ChangeScene("Title");
    }

    void AppRequestCancel()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(false);
    }

    public void Clicked_FaceBookLogin()
    {
        if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
            return;

        sendFaceBookLogin();
    }

    /// <summary>
    /// Static so other screens can start a Facebook link. A failed init removes the saved SNS ID
    /// and shows the error popup for 3 seconds.
    /// </summary>
    public static void sendFaceBookLogin()
    {
        Singleton<SocialFacebook>.instance.InitFaceBook(() =>
        {
            RequestSnsUserCheck(LOGINTYPE.FACEBOOK, SocialFacebook.UserFB_Id);
        },
        () =>
        {
            PlayerPrefs.DeleteKey("UserSnsID");

            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3.0f);
            pop.SetSystemText("ERROR_SOCIAL_LOGIN_FAIL");
        });
    }

    /// <summary>
    /// Same flow for Google Play Games, except a failure removes the saved Google ID.
    /// </summary>
    public static void sendGoogleLogin()
    {
        SocialGameCenter.Instance.Init(() =>
        {
            RequestSnsUserCheck(LOGINTYPE.GPGS, SocialGameCenter.Instance.GetUserID());
        },
        () =>
        {
            PlayerPrefs.DeleteKey("GoogleSnsID");

            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3.0f);
            pop.SetSystemText("ERROR_SOCIAL_LOGIN_FAIL");
        });
    }

    /// <summary>
    /// An empty id returns without a request. With existFlag 1, the account popup lets the player
    /// keep the current account or move to the SNS account. Otherwise a new login is sent with
    /// trType 0.
    /// </summary>
    public static void RequestSnsUserCheck(LOGINTYPE type, string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        ToS_snsusercheck toS = new ToS_snsusercheck();
        toS.snsId = id;
        toS.userType = (int)type;

        Singleton<NetworkManager>.instance.sendPacket(toS, (ToC_Base res) =>
        {
            ToC_snsusercheck resUserCheck = res as ToC_snsusercheck;

            string token = string.Empty;
            string userName = string.Empty;
            // Token and name come from whichever SNS matches type. Any other type sends empty
            // strings.
            if (type == LOGINTYPE.GPGS)
            {
                token = SocialGameCenter.Instance.GetToken();
                userName = SocialGameCenter.Instance.getUserName();
            }
            else if (type == LOGINTYPE.FACEBOOK)
            {
                token = SocialFacebook.UserFB_AccessToken;
                userName = SocialFacebook.UserFB_Name;
            }

            if (resUserCheck.existFlag == 1)	//기존 유저 이다.
            {
                PopupUserAccount pop = Singleton<PopupManager>.instance.Open<PopupUserAccount>();
                pop.Init(() =>
                {
                    // Keeping the current account re-logs into Google Play Games without guest
                    // info when that is the current login. Otherwise it falls back to a guest
                    // login, which logs out of the SNS that was just checked.
                    if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GPGS)
                    {
                        RequestLogin(Singleton<UIManager>.instance.loginType, GlobalDataManager.UserData.userSnsID, userName, SocialGameCenter.Instance.GetToken(), -1, false);
                    }
                    else
                    {
                        RequestGuestLogin(type);
                    }
                }, (int trType) =>
                {
                    if (trType == 1)
                    {
                        // With trType 1, the local progress is set to the server's values minus
                        // one, so maxEpisode 3 and maxStage 12 become 2 and 11.
                        GlobalDataManager.UserData.userMaxEpisode = resUserCheck.maxEpisode - 1;
                        GlobalDataManager.UserData.userMaxStage = resUserCheck.maxStage - 1;
                    }
                    
                    RequestLogin(type, id, userName, token, trType, true);
                });
                pop.SetInfo(resUserCheck.maxEpisode, resUserCheck.maxStage);
            }
            else	//신규 유저 이다.
            {
                RequestLogin(type, id, userName, token, 0, true);
            }
        });
    }

    /// <summary>
    /// A trType of -1 sends no guestInfo. Any other value sends the current user ID with that
    /// trType. The response replaces the user ID, tokens, gameId and mid, and the HMAC key is
    /// Base64-decoded into the NetworkManager.
    /// </summary>
    public static void RequestLogin(LOGINTYPE type, string id, string userName, string token, int trType, bool goTitle = true)
    {
        ToS_login toS = new ToS_login();
        toS.snsId = id;

        toS.snsUserName = userName;
        toS.snsAccessToken = token;

        toS.userType = (int)type;

        if (trType == -1)
        {
            toS.guestInfo = null;
        }
        else
        {
            toS.guestInfo = new GuestInfo();
            toS.guestInfo.userId = GlobalDataManager.UserData.userID;
            toS.guestInfo.trType = trType;
        }

        toS.osType = PopupTitle.getOsCode();
		toS.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		toS.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();

        Singleton<NetworkManager>.instance.sendPacket(toS, (ToC_Base res) =>
        {
            ToC_login recvPacket = res as ToC_login;

            GlobalDataManager.UserData.userID = recvPacket.userId;
            GlobalDataManager.UserData.accessToken = recvPacket.accessToken;
            GlobalDataManager.UserData.gameId = recvPacket.gameId;
            GlobalDataManager.UserData.mid = recvPacket.mid;
            Singleton<NetworkManager>.instance.hmac = StringHelper.Base64DecodingToBytes(recvPacket.hmacKey);

            //계정연동 보상
            if (recvPacket.snsRegReward != null)
            {
                // Link and skill rewards are queued as alarms instead of being shown here.
                Singleton<UIManager>.instance.list_Alarm.Add(recvPacket.snsRegReward);
            }
            if (recvPacket.skillReward != null)
            {
                Singleton<UIManager>.instance.list_Alarm.Add(recvPacket.skillReward);
            }

            // The Facebook branch saves the encrypted ID and token, removes the Google ID and
            // guest key, and uploads the SNS friend list. It returns to Title once that upload
            // answers, whatever goTitle is.
            if (type == LOGINTYPE.FACEBOOK)
            {
                GlobalDataManager.UserData.userSnsID = SocialFacebook.UserFB_Id;

                PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(SocialFacebook.UserFB_Id, AesCryptKey));
		        PlayerPrefs.SetString("UserSnsToken", AES.AESEncrypt256(SocialFacebook.UserFB_AccessToken, AesCryptKey));
                PlayerPrefs.DeleteKey("GoogleSnsID");
                PlayerPrefs.DeleteKey("UserKey");
                
                Singleton<UIManager>.instance.isFlistExpired = recvPacket.isFlistExpired;


                ToS_friendlist toS2 = new ToS_friendlist();
                List<SNSFriendData> fFriendList = new List<SNSFriendData>();
                // Only userType and snsId of each known SNS friend are sent.
                foreach (var item in Singleton<UIManager>.instance.list_SNSFriendInfo)
                {
                    SNSFriendData data = new SNSFriendData();
                    data.userType = item.userType;
                    data.snsId = item.snsId;
                    fFriendList.Add(data);
                }
                toS2.friends = fFriendList;

                Singleton<NetworkManager>.instance.sendPacket(toS2, (ToC_Base response) =>
                {
                    GlobalDataManager.ClearUserData();
                    Singleton<SceneManager>.instance.ChangeScene("Title");
                });
            }
            else if (type == LOGINTYPE.GPGS)
            {
                GlobalDataManager.UserData.userSnsID = SocialGameCenter.Instance.GetUserID();
                PlayerPrefs.SetString("GoogleSnsID", AES.AESEncrypt256(SocialGameCenter.Instance.GetUserID(), AesCryptKey));
                PlayerPrefs.SetString("GoogleSnsToken", AES.AESEncrypt256(SocialGameCenter.Instance.GetToken(), AesCryptKey));
                PlayerPrefs.DeleteKey("UserKey");

                if (SocialGameCenter.Instance.getImageUrl() != null)
                {
                    // The ID is captured before the asynchronous download, so the sprite is stored
                    // under the account that was active when the login finished.
                    string snsID = GlobalDataManager.UserData.userSnsID;
                    Singleton<NetworkManager>.instance.sendDownloadImg(SocialGameCenter.Instance.getImageUrl().AbsoluteUri, (Texture2D texture2D) =>
                    {
                        if (texture2D != null)
                        {
                            // The sprite covers the whole texture with its pivot at the
                            // bottom-left corner.
                            Sprite sprite = Sprite.Create(texture2D, new Rect(Vector2.zero, new Vector2(texture2D.width, texture2D.height)), Vector2.zero);
                            if (Singleton<UIManager>.instance.list_Profile.ContainsKey(snsID))
                                Singleton<UIManager>.instance.list_Profile[snsID] = sprite;
                            else
                                Singleton<UIManager>.instance.list_Profile.Add(snsID, sprite);
                        }
                    });
                }

                // Only the Google Play Games branch checks goTitle. A false value keeps the
                // current scene and data.
                if (goTitle)
                {
                    GlobalDataManager.ClearUserData();
                    Singleton<SceneManager>.instance.ChangeScene("Title");
                }
            }
        });
    }

    /// <summary>
    /// Starts a new guest session and saves its mid, encrypted, as the guest key. It then logs out
    /// of the given SNS and removes that SNS's saved ID.
    /// </summary>
    public static void RequestGuestLogin(LOGINTYPE type)
    {
        ToS_guestlogin toS = new ToS_guestlogin();
        toS.osType = PopupTitle.getOsCode();
        toS.mid = GlobalDataManager.UserData.mid;
		toS.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		toS.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();

        Singleton<NetworkManager>.instance.sendPacket(toS, (ToC_Base res) =>
        {
            ToC_guestlogin recvPacket = res as ToC_guestlogin;

            GlobalDataManager.UserData.userID = recvPacket.userId;
            GlobalDataManager.UserData.accessToken = recvPacket.accessToken;
            GlobalDataManager.UserData.mid = recvPacket.mid;
            GlobalDataManager.UserData.gameId = recvPacket.gameId;
            Singleton<NetworkManager>.instance.hmac = StringHelper.Base64DecodingToBytes(recvPacket.hmacKey);

            PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(recvPacket.mid, AesCryptKey));

            if (type == LOGINTYPE.GPGS)
            {
                PlayerPrefs.DeleteKey("GoogleSnsID");
                SocialGameCenter.Instance.Logout();
            }
            else if (type == LOGINTYPE.FACEBOOK)
            {
                PlayerPrefs.DeleteKey("UserSnsID");
                Singleton<SocialFacebook>.instance.FBLogout();
                SocialFacebook.UserFB_Id = string.Empty;
                SocialFacebook.UserFB_Name = string.Empty;
                SocialFacebook.UserFB_AccessToken = string.Empty;
            }

            // The SNS ID is cleared for every type, including types with no logout branch.
            GlobalDataManager.UserData.userSnsID = string.Empty;
        });

    }

    /// <summary>
    /// Cells without a FriendRankItem and indexes past the list's end are skipped. Each remaining
    /// cell is drawn with the current tab type.
    /// </summary>
    public void OnUpdateCellItemAtIndex(int index, GameObject obj)	
	{
		FriendRankItem cell = obj.GetComponent<FriendRankItem>();
		
		if( cell == null )	return;
		
		if(index > Singleton<UIManager>.instance.list_FriendRanking.Count-1)	return;
		
		cell.Set_Friend( index, Singleton<UIManager>.instance.list_FriendRanking[index], tableType);
	}
}
