/*
 * Settings popup that mirrors saved preferences and the sound, resolution and battery state into
 * toggle widgets, and writes changes back when the player taps them. Awake loads the three
 * push-notification flags from PlayerPrefs. Init then draws every control without animation, shows
 * the tab held in tab, sets the login buttons from UIManager's login type and starts a coroutine
 * that fills the version label later. Each toggle handler flips one setting, stores it in
 * PlayerPrefs or SoundManager, then calls the matching Set_ method to redraw that widget. Other
 * handlers open child popups, share text, open the help page or send a network packet.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

public class PopupSetting : MonoBehaviour
{

    public UISprite img_TabGame, img_TabSupport;
    public BTLabel txt_TabGame, txt_TabSupport;
    public GameObject obj_TabGame;
    public GameObject obj_TabSupport;

    public GameObject obj_PushHeartCheck;
    public GameObject obj_PushCollectionCheck;
    public GameObject obj_PushEventCheck;

    public GameObject obj_Bgm;
    public UISprite img_Bgm;
    public BTLabel txt_Bgm;

    public GameObject obj_Sfx;
    public UISprite img_Sfx;
    public BTLabel txt_Sfx;

    public GameObject obj_Resolution;
    public UISprite img_Resolution;
    public BTLabel txt_Resolution;

    public GameObject obj_Battery;
    public UISprite img_Battery;
    public BTLabel txt_Battery;

    public BTLabel txt_UserId;

    public BTLabel txt_CurrVer;
    public BTLabel txt_UpdVer;

    /// <summary>
    /// Push flags live both in these fields and in PlayerPrefs under "pushHeart", "pushCollection"
    /// and "pushEvent"; the push handlers keep the two in step.
    /// </summary>
    public bool pushHeart;
    public bool pushCollectionProd;
    public bool pushEvent;

    /// <summary>
    /// Selected tab; Clicked_Close resets it to GAME, so the popup reopens on the game tab if this
    /// component is shown again.
    /// </summary>
    private SettingTabType tab;

    public GameObject btn_GPGSLogin;
    public GameObject btn_GameCenterLogin;
    public BTButton btn_FaceBookLogin;

    public BTLabel txt_FaceBookLoginDesc;
    public BTLabel txt_FaceBookRewardCnt;

    public GameObject obj_GuestBtnState;
    public GameObject obj_GameCenterState;

    [SerializeField]
    public static string shareURL = @"https://www.puzzle-share.example/game";


    /// <summary>
    /// A missing key reads as 1, so every push type counts as enabled until the player turns it
    /// off; the handlers store 0 or 1 via Convert.ToInt32, so only a stored 1 reads back as true.
    /// Init draws from these fields, so they must be loaded before Init runs.
    /// </summary>
    private void Awake()
    {
        pushHeart = PlayerPrefs.GetInt("pushHeart", 1) == 1;
        pushCollectionProd = PlayerPrefs.GetInt("pushCollection", 1) == 1;
        pushEvent = PlayerPrefs.GetInt("pushEvent", 1) == 1;
    }

    /// <summary>
    /// Coroutine that reads BuildVersion.txt from streaming assets and passes the result to
    /// onComplete once the read finishes; a null onComplete is skipped.
    /// </summary>
    public static System.Collections.IEnumerator getClientVersion(System.Action<string> onComplete)
    {
        string streamingPath = Application.streamingAssetsPath + "/BuildVersion.txt";
        if (Application.platform != RuntimePlatform.Android)
        {
            streamingPath = "file://" + streamingPath;
        }

        // Stays "1.0.0" if the callback never assigns it; a nonzero resultCode turns it into
        // "unknown", otherwise the file's text is used.
        string version = "1.0.0";
        yield return Coroutines.TinyWWW.getText(streamingPath, 3, (resultCode, str) =>
        {
            if (resultCode != 0)
            {
                version = "unknown";
                return;
            }

            version = str;
            return;
        });

        // Runs only after the yield above has finished, so version already holds the read result.
        if (onComplete != null)
        {
            onComplete(version);
        }
    }

    /// <summary>
    /// Redraws every control from stored state; the toggles pass false for animation, so the knobs
    /// appear in place instead of sliding when the popup opens.
    /// </summary>
    public void Init()
    {
        Set_Tap(this.tab);

        Set_PushHeart(this.pushHeart);
        Set_PushCollectionProd(this.pushCollectionProd);
        Set_PushEvent(this.pushEvent);

        Set_BGM(SoundManager.instance.bgmEnable, false);
        Set_Sfx(SoundManager.instance.sfxEnable, false);
        Set_Resolution(BTBuildHelper.b_HighFlag, false);

        // A missing SaveBattery key counts as off, matching the default that Clicked_Battery
        // reads.
        Set_Battery(PlayerPrefs.GetInt("SaveBattery", 0) == 1, false);

        Set_LoginBtn();

        // The current-version label is filled only when the coroutine ends, so it keeps its
        // previous text until then.
        StartCoroutine(getClientVersion((string version) =>
        {
            txt_CurrVer.Format("SCE_VERSION_STR_01", version);
        }));

        txt_UserId.text = GlobalDataManager.UserData.gameId;

        txt_UpdVer.Format("SCE_UPDATE_STR_01", "1.0.0");
    }

    /// <summary>
    /// Switches on the tab field, so callers assign tab before calling, as both tab handlers do.
    /// The active tab gets the "on" sprite and the yellow label color, the other gets the "off"
    /// sprite and the blue color, and only the active tab's content object stays enabled. Any other
    /// enum value changes nothing.
    /// </summary>
    private void Set_Tap(SettingTabType _type)
    {
        switch (tab)
        {
            case SettingTabType.GAME:
                {
                    this.img_TabGame.spriteName = "tap_L_on";
                    this.img_TabSupport.spriteName = "tap_R_off";

                    this.txt_TabGame.color = new Color(0.9882f, 0.8588f, 0.2392f, 1f);
                    this.txt_TabSupport.color = new Color(0.5882f, 0.7098f, 0.8392f, 1f);

                    this.obj_TabGame.SetActive(true);
                    this.obj_TabSupport.SetActive(false);
                }
                break;
            case SettingTabType.SUPPORT:
                {
                    this.img_TabGame.spriteName = "tap_L_off";
                    this.img_TabSupport.spriteName = "tap_R_on";

                    this.txt_TabGame.color = new Color(0.5882f, 0.7098f, 0.8392f, 1f);
                    this.txt_TabSupport.color = new Color(0.9882f, 0.8588f, 0.2392f, 1f);

                    this.obj_TabGame.SetActive(false);
                    this.obj_TabSupport.SetActive(true);
                }
                break;
        }
    }
    private void Set_PushHeart(bool _check)
    {
        this.obj_PushHeartCheck.SetActive(_check);
    }
    private void Set_PushCollectionProd(bool _check)
    {
        this.obj_PushCollectionCheck.SetActive(_check);
    }
    private void Set_PushEvent(bool _check)
    {
        this.obj_PushEventCheck.SetActive(_check);
    }
    /// <summary>
    /// Toggle layout shared by all four Set_ toggles: on puts the knob object at local x 31 with a
    /// left-pivoted yellow label, off puts it at x -31 with a right-pivoted grey label. With
    /// _animate true the knob slides there over 0.5 seconds through DOTween; otherwise it jumps
    /// there at once.
    /// </summary>
    private void Set_BGM(bool _check, bool _animate = true)
    {
        Vector3 tempSet;
        if (_check == true)
        {
            this.img_Bgm.spriteName = "toggle_on";
            tempSet = new Vector3(31, 0, 0);
            this.txt_Bgm.text = "POP_PAUSE_PAUSE_ON";
            this.txt_Bgm.pivot = UIWidget.Pivot.Left;
            this.txt_Bgm.color = new Color(0.9882f, 0.8588f, 0.2314f, 1f);
        }
        else
        {
            this.img_Bgm.spriteName = "toggle_off";
            tempSet = new Vector3(-31, 0, 0);
            this.txt_Bgm.text = "POP_PAUSE_PAUSE_OFF";
            this.txt_Bgm.pivot = UIWidget.Pivot.Right;
            this.txt_Bgm.color = new Color(0.447f, 0.5255f, 0.5686f, 1f);
        }
        if (_animate == true)
        {
            this.obj_Bgm.transform.DOLocalMove(tempSet, 0.5f);
        }
        else
        {
            this.obj_Bgm.transform.localPosition = tempSet;
        }
    }
    /// <summary>
    /// Same layout as Set_BGM, driving the sound-effect toggle widgets.
    /// </summary>
    private void Set_Sfx(bool _check, bool _animate = true)
    {
        Vector3 tempSet;
        if (_check == true)
        {
            this.img_Sfx.spriteName = "toggle_on";
            tempSet = new Vector3(31, 0, 0);
            this.txt_Sfx.text = "POP_PAUSE_PAUSE_ON";
            this.txt_Sfx.pivot = UIWidget.Pivot.Left;
            this.txt_Sfx.color = new Color(0.9882f, 0.8588f, 0.2314f, 1f);
        }
        else
        {
            this.img_Sfx.spriteName = "toggle_off";
            tempSet = new Vector3(-31, 0, 0);
            this.txt_Sfx.text = "POP_PAUSE_PAUSE_OFF";
            this.txt_Sfx.pivot = UIWidget.Pivot.Right;
            this.txt_Sfx.color = new Color(0.447f, 0.5255f, 0.5686f, 1f);
        }
        if (_animate == true)
        {
            this.obj_Sfx.transform.DOLocalMove(tempSet, 0.5f);
        }
        else
        {
            this.obj_Sfx.transform.localPosition = tempSet;
        }
    }
    /// <summary>
    /// Same layout as Set_BGM for the resolution toggle; Init and the confirm callback pass
    /// BTBuildHelper.b_HighFlag as its state.
    /// </summary>
    private void Set_Resolution(bool _check, bool _animate = true)
    {
        Vector3 tempSet;
        if (_check == true)
        {
            this.img_Resolution.spriteName = "toggle_on";
            tempSet = new Vector3(31, 0, 0);
            this.txt_Resolution.text = "POP_PAUSE_PAUSE_ON";
            this.txt_Resolution.pivot = UIWidget.Pivot.Left;
            this.txt_Resolution.color = new Color(0.9882f, 0.8588f, 0.2314f, 1f);
        }
        else
        {
            this.img_Resolution.spriteName = "toggle_off";
            tempSet = new Vector3(-31, 0, 0);
            this.txt_Resolution.text = "POP_PAUSE_PAUSE_OFF";
            this.txt_Resolution.pivot = UIWidget.Pivot.Right;
            this.txt_Resolution.color = new Color(0.447f, 0.5255f, 0.5686f, 1f);
        }
        if (_animate == true)
        {
            this.obj_Resolution.transform.DOLocalMove(tempSet, 0.5f);
        }
        else
        {
            this.obj_Resolution.transform.localPosition = tempSet;
        }
    }
    /// <summary>
    /// Same layout as Set_BGM for the battery toggle, whose state comes from the SaveBattery
    /// preference.
    /// </summary>
    private void Set_Battery(bool _check, bool _animate = true)
    {
        Vector3 tempSet;
        if (_check == true)
        {
            this.img_Battery.spriteName = "toggle_on";
            tempSet = new Vector3(31, 0, 0);
            this.txt_Battery.text = "POP_PAUSE_PAUSE_ON";
            this.txt_Battery.pivot = UIWidget.Pivot.Left;
            this.txt_Battery.color = new Color(0.9882f, 0.8588f, 0.2314f, 1f);
        }
        else
        {
            this.img_Battery.spriteName = "toggle_off";
            tempSet = new Vector3(-31, 0, 0);
            this.txt_Battery.text = "POP_PAUSE_PAUSE_OFF";
            this.txt_Battery.pivot = UIWidget.Pivot.Right;
            this.txt_Battery.color = new Color(0.447f, 0.5255f, 0.5686f, 1f);
        }
        if (_animate == true)
        {
            this.obj_Battery.transform.DOLocalMove(tempSet, 0.5f);
        }
        else
        {
            this.obj_Battery.transform.localPosition = tempSet;
        }
    }

    /// <summary>
    /// Chooses the login widgets from UIManager's loginType; any type other than GUEST, GPGS and
    /// FACEBOOK leaves them as they are.
    /// </summary>
    public void Set_LoginBtn()
    {

        if (UIManager.instance.loginType == LOGINTYPE.GUEST)
        {
            this.obj_GuestBtnState.SetActive(true);
            this.obj_GameCenterState.SetActive(false);


            // The startTable value is parsed as an integer and shown with an "x" prefix, so a
            // stored "5" displays as "x5".
            this.txt_FaceBookRewardCnt.text = "x" + (int.Parse(MasterData.instance.startTable["facebookloginrwd"].startvalue));


            btn_GPGSLogin.SetActive(true);
            btn_GameCenterLogin.SetActive(false);
        }
        else if (UIManager.instance.loginType == LOGINTYPE.GPGS)
        {
            // With GPGS the Facebook login button is made visible, so that login stays available
            // from here.
            this.obj_GuestBtnState.SetActive(false);
            this.obj_GameCenterState.SetActive(true);

            btn_FaceBookLogin.gameObject.SetActive(true);
        }
        else if (UIManager.instance.loginType == LOGINTYPE.FACEBOOK)
        {
            // Already on Facebook, so its button is hidden; Clicked_FaceBookLogin also returns
            // early in this case.
            this.obj_GuestBtnState.SetActive(false);
            this.obj_GameCenterState.SetActive(true);

            btn_FaceBookLogin.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Static, so it needs a MonoBehaviour to run it; it waits 0.05 seconds, then hands the text to
    /// NativeShare as "text/html" with a chooser title.
    /// </summary>
    public static IEnumerator delayedShare(string text)
    {
        yield return new WaitForSeconds(0.05f);
        NativeShare.Share(text, null, null, "", "text/html", false, "Select sharing app");
    }

    public void Clicked_Invite()
    {
        StartCoroutine(delayedShare(shareURL));
    }

    #region 닫기
    /// <summary>
    /// Resets tab before closing; the close call passes a 0.3 second duration and an empty
    /// callback.
    /// </summary>
    public void Clicked_Close()
    {
        tab = SettingTabType.GAME;
        Singleton<PopupManager>.instance.Close(this.gameObject, 0.3f, () => { });
    }
    #endregion

    #region 게임
    public void Clicked_TabGame()
    {
        this.tab = SettingTabType.GAME;
        Set_Tap(this.tab);
    }
    #endregion

    #region 고객지원
    public void Clicked_TabSupport()
    {
        this.tab = SettingTabType.SUPPORT;
        Set_Tap(this.tab);
    }
    #endregion

    #region Push
    /// <summary>
    /// Each push handler flips its field, saves 1 or 0 under the same key Awake reads, then redraws
    /// the checkmark.
    /// </summary>
    public void Clicked_PushHeart()
    {
        this.pushHeart = !this.pushHeart;
        PlayerPrefs.SetInt("pushHeart", System.Convert.ToInt32(this.pushHeart));
        Set_PushHeart(this.pushHeart);
    }

    public void Clicked_PushCollectionProd()
    {
        this.pushCollectionProd = !this.pushCollectionProd;
        PlayerPrefs.SetInt("pushCollection", System.Convert.ToInt32(this.pushCollectionProd));
        Set_PushCollectionProd(this.pushCollectionProd);
    }

    public void Clicked_PushEvent()
    {
        this.pushEvent = !this.pushEvent;
        PlayerPrefs.SetInt("pushEvent", System.Convert.ToInt32(this.pushEvent));
        Set_PushEvent(this.pushEvent);
    }
    #endregion

    #region BGM
    /// <summary>
    /// Toggles through SoundManager first and redraws from its bgmEnable value, so the widget shows
    /// whatever state SoundManager ends up in; music is restarted only when that state is enabled.
    /// </summary>
    public void Clicked_Bgm()
    {
        SoundManager.instance.setBgmEnable(!SoundManager.instance.bgmEnable);
        Set_BGM(SoundManager.instance.bgmEnable);

        if (SoundManager.instance.bgmEnable)
            SoundManager.instance.PlayBGM();
    }
    #endregion

    #region SFX
    /// <summary>
    /// The "tap" sound plays only after enabling, so turning effects off is silent while turning
    /// them on is heard at once.
    /// </summary>
    public void Clicked_Sfx()
    {
        SoundManager.instance.setSfxEnable(!SoundManager.instance.sfxEnable);

        if (SoundManager.instance.sfxEnable)
            SoundManager.instance.PlaySound("tap");

        Set_Sfx(SoundManager.instance.sfxEnable);
    }
    #endregion

    #region HIGH
    /// <summary>
    /// Opens a confirmation popup whose text depends on the current b_HighFlag; nothing is saved
    /// until the popup invokes the callback that takes a GameObject.
    /// </summary>
    public void Clicked_Resolution()
    {

        PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
        popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0, () =>
        {
        }, (GameObject obj) =>
        {
            // Stores the opposite of b_HighFlag, so with the flag true HighResolution becomes 0;
            // it then redraws the toggle, marks asset bundles as not loaded and changes to the
            // Title scene.
            PlayerPrefs.SetInt("HighResolution", BTBuildHelper.b_HighFlag ? 0 : 1);
            Set_Resolution(BTBuildHelper.b_HighFlag, false);

            AssetBundleData.instance.isLoaded = false;
            SceneManager.instance.ChangeScene("Title");
        });

        popup.SetSystemText(BTBuildHelper.b_HighFlag ? "RES_DL_LOW_DESC" : "RES_DL_HIGH_DESC");
    }
    #endregion

    #region BATTERY
    /// <summary>
    /// Reads the saved state rather than a field, toggles and stores it, then sets the frame-rate
    /// cap: saving on gives 30 frames per second, off gives 60.
    /// </summary>
    public void Clicked_Battery()
    {
        bool saveBattery = PlayerPrefs.GetInt("SaveBattery", 0) == 1;
        saveBattery = !saveBattery;
        PlayerPrefs.SetInt("SaveBattery", System.Convert.ToInt32(saveBattery));
        Set_Battery(saveBattery);

        Application.targetFrameRate = (saveBattery) ? 30 : 60;
    }
    #endregion

    #region 언어
    /// <summary>
    /// Opens the language popup with an empty close callback and no confirm action.
    /// </summary>
    public void Clicked_Language()
    {
        Singleton<PopupManager>.instance.Open<PopupSettingLang>().Init(() =>
        {
        });
    }
    #endregion

    #region 구매 정보
    public void Clicked_PhrchaseInfo()
    {
        var pop = Singleton<PopupManager>.instance.Open<PopupSettingPurchase>();
        pop.Init();
    }
    #endregion

    #region 공지사항
    public void Clicked_Notice()
    {
        StartCoroutine(Cor_ClickedNotice());
    }

    /// <summary>
    /// Raises PopupManager's front guard for 0.3 seconds and lowers it before opening the notice
    /// popup, which is initialised with null and -1.
    /// </summary>
    IEnumerator Cor_ClickedNotice()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(true);
        yield return new WaitForSeconds(0.3f);
        Singleton<PopupManager>.instance.enableFrontGuard(false);
        var notice = Singleton<PopupManager>.instance.Open<PopupNotice>();
        notice.Init(null, -1);
    }
    #endregion

    #region 도움말
    public void Clicked_Help()
    {
        // The locale enum is formatted by name into the lang query value, so with locale KR the
        // URL ends in lang=KR.
        string url = string.Format("https://faq.puzzle-support.example/faq/?lang={0}", Singleton<Localizer>.instance.getCurrentLocale());
        Application.OpenURL(url);
    }
    #endregion

    #region 페이스북 로그인
    /// <summary>
    /// Returns early when already signed in with Facebook; otherwise the request goes through
    /// PopupFriendRank's static sender.
    /// </summary>
    public void Clicked_FaceBookLogin()
    {
        if (UIManager.instance.loginType == LOGINTYPE.FACEBOOK)
        {
            return;
        }

        PopupFriendRank.sendFaceBookLogin();
    }
    #endregion

    #region 구글 로그인
    /// <summary>
    /// Same guard for GPGS before calling PopupFriendRank.sendGoogleLogin.
    /// </summary>
    public void Clicked_GoogleLogin()
    {
        if (UIManager.instance.loginType == LOGINTYPE.GPGS)
        {
            return;
        }

        PopupFriendRank.sendGoogleLogin();
    }

    #endregion

    #region Network
    /// <summary>
    /// Sends a ToS_openallstage packet with star set to 3 through NetworkManager; nothing in this
    /// class waits for a reply.
    /// </summary>
    public void onOpen()
    {
        var pkt = new ToS_openallstage();
        pkt.star = 3;
        NetworkManager.instance.sendPacket(pkt);
    }

    #endregion
}
