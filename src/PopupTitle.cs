/*
 * Runs the title screen as a chain of states driven by setTitleState: logo, a first-run language
 * choice, a gateway request that hands out the server addresses, data download and load, the login
 * choice, the terms, the login itself, and the intro that leads into the Episode scene. Awake
 * checks two Android permissions first, and without them the flow never starts. Many states chain
 * straight into the next one from inside setTitleState. The login identity is kept encrypted in
 * PlayerPrefs (UserKey for guests, UserSnsID or GoogleSnsID for social accounts), and the first
 * one found decides the login type on later starts. b_LoggedIn and b_SocialLogIn keep a login from
 * being started twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopupTitle : MonoBehaviour
{
    /// <summary>
    /// Starts as Animation, a state Awake never enters, so the LFLogo test at the top of
    /// setTitleState passes only after the logo state has really been set.
    /// </summary>
    private TitleState titleState = TitleState.Animation;
    
    public enum TitleState
    {
        LFLogo, 
        DevScreen, 
        GatewayServer, 
        DataLoading, 
        SelectLanguage, 
        Intro, 
        Animation, 
        LoginBtnShow, 
        AgreeTerm, 
        LoginProcess, 
        TapScreen, 
        End
    }

    /// <summary>
    /// PlayerPrefs key for the terms; -1 (unset) means the terms popup has not been accepted on
    /// this device yet.
    /// </summary>
    private const string termKey = "isTermShow";

    public GameObject introPanel;
    public GameObject logoPanel; 

    public BTLabel txt_ID;
    public BTLabel txt_Token;

    public UIInput uiInput_ID;
    
    public GameObject obj_LoginBtns;
    public GameObject btn_GPGSLogin;
    public GameObject btn_FBLogin;
    public GameObject btn_GSLogin;
    public GameObject img_Tap;
    public GameObject btn_ResetUserData;

    public GameObject img_BG;
    public UISprite img_SubTitle;

    public UIProgressBar prg_LoadingBar;
    public BTLabel txt_LoadingBar;
    
    [SerializeField]
    public string[] serverAddress = {
                                "http://203.0.113.10:3000/api/v0.1/",
            "http://api-lb.example:3000/api/v0.1/",
                                "http://qa-server.example/api/v0.1/",
    };

    [SerializeField]
    public string[] dataServerAddress = {
                                "http://203.0.113.20:10002/",
                                "http://203.0.113.20:10002/",
                                "http://qa-download.example/",
    };
    
    public BTLabel lowQuility;
    public BTLabel version;

    public bool skipLogo;
    
    public GameObject delvelopScreen;
    public GameObject[] serverChoiceBtns;
    
    /// <summary>
    /// Number of steps DataDownloadAndLoad reports through setLoadingProgress; the bar shows curVal
    /// / 5.
    /// </summary>
    private int maxProgress = 5;


    /// <summary>
    /// Static and kept across scene loads, so when the Title scene reloads after a loading error
    /// the same background camera is reused instead of a new one being made.
    /// </summary>
    private static GameObject camObj = null;
    
    public Transform splash;
    
    /// <summary>
    /// Set once a login button is accepted and cleared again on social failure or cancel; the login
    /// buttons ignore taps while it is set.
    /// </summary>
    private bool b_LoggedIn = false;
    /// <summary>
    /// Set while doLoginProcess waits for a social SDK callback; the guest path clears it right
    /// after starting Cor_Start.
    /// </summary>
    private bool b_SocialLogIn = false;

    private void Awake()
    {
        // The label reads "ver <client version>." followed by a for Android, i for iPhone and e
        // for any other platform.
        StartCoroutine( PopupSetting.getClientVersion( (String _clientVersion) => {
            string platformString = "e";
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                platformString = "i";
            } else if (Application.platform == RuntimePlatform.Android) {
                platformString = "a";
            }
            version.text = string.Format("ver {0}.{1}" ,_clientVersion, platformString );
        }));
        
        loadBackCam();

        // If either permission is missing, time stops, the panels hide, and the message's OK quits
        // the app; none of the setup below runs.
        if ( UniAndroidPermission.IsPermitted( AndroidPermission.READ_PHONE_STATE ) == false || UniAndroidPermission.IsPermitted( AndroidPermission.WRITE_EXTERNAL_STORAGE) == false )
        {
            Time.timeScale = 0f;
            logoPanel.SetActive(false);
            
            delvelopScreen.SetActive(false);
            prg_LoadingBar.gameObject.SetActive(false);

            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            // The text is set before Init, which for SYSTEM_OK leaves the description alone and
            // only clears the title.
            string sysText = Localization.Get( "NO_PERM" );
            pop.IgnoreSetSystemText(sysText);
            System.Action<GameObject> callback = delegate(GameObject obj)
            {
                Application.Quit();
            };
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, callback);
        }
        else {
            Singleton<Localizer>.instance.getCurrentLocale();
            
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Singleton<SoundManager>.instance.readVolumePreset();
        
            SetQualitySelectType.forceHighQuality(splash);
            SetQualitySelectType.forceHighQuality(prg_LoadingBar.transform);
        
            Singleton<Notificator>.instance.InitNotificator();
        
            Singleton<SoundManager>.instance.importTitleScene();
        
            Singleton<GrowthyWrapper>.instance.initGrowthy();
            // -1 means the player never picked a resolution setting, so checkMemoryAmount decides;
            // otherwise 1 means high quality.
            int highQuality = PlayerPrefs.GetInt("HighResolution", -1);
            if (highQuality == -1)
            {
                BTBuildHelper.b_HighFlag = checkMemoryAmount();
            }
            else
            {
                BTBuildHelper.b_HighFlag = highQuality == 1;
            }

            int saveBattery = PlayerPrefs.GetInt("SaveBattery", 0);
            // SaveBattery 1 caps the game at 30 fps; any other value gives 60.
            Application.targetFrameRate = (saveBattery == 1) ? 30 : 60;

            if ( skipLogo )
                setTitleState( TitleState.GatewayServer );
            else 
                setTitleState( TitleState.LFLogo );
            
            // Escape stays disabled for the whole title flow; OnIntroEnd or onIntroSkip lowers the
            // count again when the intro hands over to the Episode scene.
            ++Singleton<PopupManager>.instance.disableEscapeKey;
        }
    }

    
    private bool checkMemoryAmount()
    {
        // Thresholds are in megabytes and compared strictly: iPhone needs more than 1026, Android
        // more than 2050, other platforms more than 2048. An Android device reporting 2048 MB gets
        // the low setting.
        int criteria = 2048;
        
        if ( Application.platform == RuntimePlatform.IPhonePlayer )
            criteria = 1026;
        else if ( Application.platform == RuntimePlatform.Android )
            criteria = 2050;
        
        
        if (SystemInfo.systemMemorySize > criteria)
        {   
            return true;
        }
        return false;
    }
	

    public void onLogoEnd()
    {
        // -1 means no language has been chosen yet, so the first run asks for one before the
        // gateway is contacted.
        int chooseLang = PlayerPrefs.GetInt("langSelect", -1);
        if ( chooseLang == -1 )
            setTitleState(TitleState.SelectLanguage);
        else {
            setTitleState(TitleState.GatewayServer);
        }
    }

    public void serverTypeClick()
    {

    }
    

    public void onDevClick()
    {
        
    }

    public void loadBackCam()
    {
        if (camObj == null)
        {
            GameObject camPrefab = Resources.Load("BackSolidCam") as GameObject;
            camObj = Singleton<ResourceManager>.instance.Instantiate(camPrefab) as GameObject;

            GameObject.DontDestroyOnLoad(camObj);

            Camera camComponent = camObj.GetComponent<Camera>();
            // Depth -10 puts it below cameras with a higher depth, and a culling mask of 0 means
            // it renders no objects of its own.
            camComponent.depth = -10;
            camComponent.cullingMask = 0;
        }
    }

    public void setTitleState( TitleState newState ) {
        // Tests the state held before this call, so the home music and sound start on the change
        // away from the logo. With skipLogo the previous state is Animation and they do not start
        // here.
        if ( titleState == TitleState.LFLogo )
        {
            Singleton<SoundManager>.instance.PlayBGM( "bgm_home", true ); 
            Singleton<SoundManager>.instance.PlaySound( "home_sfx" ); 
        }
        
        
        switch ( newState ) {
            case TitleState.LFLogo: {
                delvelopScreen.gameObject.SetActive(false);
                introPanel.SetActive(false); 
                obj_LoginBtns.SetActive(false);
                btn_ResetUserData.SetActive(false);
                img_Tap.SetActive(false);
                prg_LoadingBar.gameObject.SetActive(false);
                img_BG.SetActive(false);

                logoPanel.SetActive(true);
                // Even a zero delay runs onLogoEnd on a later frame, after titleState has been set
                // to LFLogo at the end of this call, so the next change sees LFLogo.
                Invoke( "onLogoEnd", 0f );
            }
                break;
            case TitleState.DevScreen: {
                logoPanel.SetActive(false);
                delvelopScreen.gameObject.SetActive(true);
            }
                break;
            case TitleState.GatewayServer: {
                logoPanel.SetActive(false); 
                delvelopScreen.gameObject.SetActive(false); 
                introPanel.SetActive(false); 
                obj_LoginBtns.SetActive(false);
                btn_ResetUserData.SetActive(false);
                img_Tap.SetActive(false);
                prg_LoadingBar.gameObject.SetActive(false);
                    
                img_BG.SetActive(true);
                    
                    
                // The subtitle sprite is picked by the current locale, lowercased into the sprite
                // name.
                img_SubTitle.spriteName = string.Format("text_splash_puzzlestar_{0}", Singleton<Localizer>.instance.getCurrentLocale().ToString().ToLower() );

                // The gateway answer decides whether loading goes on to DataLoading or stops at a
                // maintenance or update popup.
                RequestBT21EndPoint();
            } 
                break;
            
            case TitleState.DataLoading: {
                Singleton<Notificator>.instance.ClearNotificator();
                StartCoroutine( DataDownloadAndLoad() );
            
            } 
                break;
            case TitleState.SelectLanguage: {
                prg_LoadingBar.gameObject.SetActive(false);

                logoPanel.SetActive(false);
                img_BG.SetActive(true);
                showLanguageSelect();
            }
                break;
            case TitleState.LoginBtnShow: {
                introPanel.SetActive(false);
                img_BG.SetActive(true);

                // Stored identities are checked in the order Facebook, Google, guest; the first
                // one found skips the buttons and goes straight to AgreeTerm. With none stored,
                // all three login buttons are shown.
                if (PlayerPrefs.GetString("UserSnsID", string.Empty) != string.Empty)
                {
                    Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
                    setTitleState(TitleState.AgreeTerm);
                }
                else if (PlayerPrefs.GetString("GoogleSnsID", string.Empty) != string.Empty)
                {
                    Singleton<UIManager>.instance.loginType = LOGINTYPE.GPGS;
                    setTitleState(TitleState.AgreeTerm);
                }
                else if (PlayerPrefs.GetString("UserKey", string.Empty) != string.Empty)
                {
                    Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
                    setTitleState(TitleState.AgreeTerm);
                }
                else
                {
                    obj_LoginBtns.SetActive(true);
                    btn_FBLogin.SetActive(true);
                    btn_GSLogin.SetActive(true);
                    btn_GPGSLogin.SetActive(true);
                }
            }
                break;
            case TitleState.AgreeTerm: {
                obj_LoginBtns.SetActive(false);
                btn_ResetUserData.SetActive(false);

                // The terms show only while termKey is unset; after agreeing, LoginProcess starts
                // and then the key is written.
                if (PlayerPrefs.GetInt(termKey, -1) == -1)
                {
                    var termLink = Singleton<PopupManager>.instance.Open<PopupTermsOfUse>();
                    termLink.init(() =>
                    {
                        setTitleState(TitleState.LoginProcess);
                        PlayerPrefs.SetInt(termKey, 1);
                    });
                }
                else
                {
                    setTitleState(TitleState.LoginProcess);
                }
            }
                break;
            case TitleState.Intro: {
                GameObject ui = UnityEngine.GameObject.Find ("UI Root");
                Transform uiTransform = ui.transform;
                Transform skip = uiTransform.Find("Intro/Skip");

                // The first viewing hides the Skip button, so only later viewings of the intro can
                // be skipped.
                int introEverSeen = PlayerPrefs.GetInt("introeverseen", -1);
                if (introEverSeen == -1)
                {
                    PlayerPrefs.SetInt("introeverseen", 1);
                    skip.gameObject.SetActive(false);
                }

                Singleton<SoundManager>.instance.StopBGM();
                Singleton<SoundManager>.instance.PlayBGM("bgm_intro", false);
                Singleton<SoundManager>.instance.PlaySound("intro_movie_fx" );

                img_BG.SetActive(false);
                obj_LoginBtns.SetActive(false);
                btn_ResetUserData.SetActive(false);
                img_Tap.SetActive(false);
                prg_LoadingBar.gameObject.SetActive(false);
                introPanel.SetActive(true);
                // OnIntroEnd moves to the Episode scene after 19 seconds unless onIntroSkip
                // cancels it first.
                Invoke("OnIntroEnd", 19f);
            }
                break;
            case TitleState.LoginProcess: {
                doLoginProcess();
            }
                break;
            case TitleState.TapScreen: {
                prg_LoadingBar.gameObject.SetActive(false);
                img_Tap.SetActive(true);
            }
                break;
            
        }
        
        // Written after the switch, so when a case chains into another state, the state set by the
        // nested call is overwritten with this one once it returns.
        titleState = newState;
    
    }

    public void showLoginBtn()
    {
        setTitleState( TitleState.LoginBtnShow );
        // The loading bar is hidden after the state change has run.
        prg_LoadingBar.gameObject.SetActive(false);
    }

    public void showLanguageSelect() {
        PopupSettingLang popSetting = Singleton<PopupManager>.instance.Open<PopupSettingLang>();
        // Both callbacks are LanguageSelectComplete, so the language counts as chosen however the
        // popup closes.
        popSetting.Init(LanguageSelectComplete, LanguageSelectComplete);
    }

    private void LanguageSelectComplete() {
        PlayerPrefs.SetInt("langSelect", 1);
        setTitleState( TitleState.GatewayServer );
    }

    private void Start()
    {
        Singleton<PopupManager>.instance.cleanupGuardCount();
        Singleton<SceneManager>.instance.closeLoadingPopup();
    }
    
    public void Clicked_GuestLogin()
    {
        if(b_LoggedIn)
            return;

        // Guest login asks for confirmation first; b_LoggedIn is set only on OK, so Close leaves
        // the login buttons usable.
        PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
        System.Action<GameObject> callback = delegate(GameObject obj)
        {
            b_LoggedIn = true;    
            Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
            setTitleState( TitleState.AgreeTerm );
        };

        pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, callback);
        pop.SetSystemText( "POP_GUESTLOGIN_ING" );
    }

    public void Clicked_GoogleLogin()
    {
        if(b_LoggedIn)
            return;

        // Set before the state change so further taps are ignored; onFacebookFail and
        // onFacebookCancel clear it again.
        b_LoggedIn = true;
        Singleton<UIManager>.instance.loginType = LOGINTYPE.GPGS;
        setTitleState( TitleState.AgreeTerm );
    }

    public void Clicked_FacebookLogin()
    {
        if(b_LoggedIn)
            return;

        b_LoggedIn = true;
        Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
        setTitleState( TitleState.AgreeTerm );
    }

    private void doLoginProcess()
    {
        if(b_SocialLogIn)
            return;

        b_SocialLogIn = true;

        // Guest login needs no SDK, so the guard clears at once. Google and Facebook wait for
        // onFacebookSuccess or onFacebookFail, which both branch on loginType; Google gets no
        // cancel callback.
        if ( Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST )
        {
            StartCoroutine(Cor_Start());
            b_SocialLogIn = false;
        }
            
        else if ( Singleton<UIManager>.instance.loginType == LOGINTYPE.GPGS)
            SocialGameCenter.Instance.Init(new Action(this.onFacebookSuccess), new Action(this.onFacebookFail) );
        else if ( Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
            Singleton<SocialFacebook>.instance.InitFaceBook(new Action(this.onFacebookSuccess), new Action(this.onFacebookFail), new Action(this.onFacebookCancel));
        
    }
    
    /// <summary>
    /// Shared success handler for both social logins: the account id and access token are stored
    /// encrypted under the keys of the login type, so LoginBtnShow finds them on the next start and
    /// sendLoginPacket can decrypt the token.
    /// </summary>
    public void onFacebookSuccess()
    {
        if ( Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK ) {
            GlobalDataManager.UserData.userSnsID = SocialFacebook.UserFB_Id;
            PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(SocialFacebook.UserFB_Id, "YOUR_AES_256_KEY_32_CHARACTERS__"));
            PlayerPrefs.SetString("UserSnsToken", AES.AESEncrypt256(SocialFacebook.UserFB_AccessToken, "YOUR_AES_256_KEY_32_CHARACTERS__"));
        }
        else if ( Singleton<UIManager>.instance.loginType == LOGINTYPE.GPGS ) {
            GlobalDataManager.UserData.userSnsID = SocialGameCenter.Instance.GetUserID();
            PlayerPrefs.SetString("GoogleSnsID", AES.AESEncrypt256(SocialGameCenter.Instance.GetUserID(), "YOUR_AES_256_KEY_32_CHARACTERS__"));
            PlayerPrefs.SetString("GoogleSnsToken", AES.AESEncrypt256(SocialGameCenter.Instance.GetToken(), "YOUR_AES_256_KEY_32_CHARACTERS__"));
            // When Google gives a profile image URL, the downloaded texture becomes a sprite in
            // list_Profile under the player's sns id, replacing any earlier entry.
            if (SocialGameCenter.Instance.getImageUrl() != null) {
                Singleton<NetworkManager>.instance.sendDownloadImg( SocialGameCenter.Instance.getImageUrl().AbsoluteUri, (Texture2D texture2D) => {
                    if (texture2D != null) {
                        Sprite texturetoSprite = Sprite.Create( texture2D, new Rect( Vector2.zero, new Vector2(texture2D.width,texture2D.height)), Vector2.zero );
                        if ( Singleton<UIManager>.instance.list_Profile.ContainsKey(GlobalDataManager.UserData.userSnsID) )
                            Singleton<UIManager>.instance.list_Profile[ GlobalDataManager.UserData.userSnsID] = texturetoSprite;
                        else
                            Singleton<UIManager>.instance.list_Profile.Add( GlobalDataManager.UserData.userSnsID, texturetoSprite );
                    }
                });
            }
        }

        // The guest key is removed once a social account is stored, then the login starts.
        PlayerPrefs.DeleteKey("UserKey");
        StartCoroutine(Cor_Start());
        b_SocialLogIn = false;
    }

    public void onFacebookFail()
    {
        PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
        // The notice closes itself after 3 seconds.
        pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3f);
        pop.SetSystemText("ERROR_SOCIAL_LOGIN_FAIL");
        // All stored ids are cleared, because otherwise LoginBtnShow would find the stored id and
        // go straight back into the same login instead of showing the buttons.
        onResetUserData();
        setTitleState(TitleState.LoginBtnShow);
        b_LoggedIn = false;
        b_SocialLogIn = false;
    }

    public void onFacebookCancel()
    {
        // Only the Facebook id is removed, which is the key LoginBtnShow checks first.
        PlayerPrefs.DeleteKey("UserSnsID");
        setTitleState(TitleState.LoginBtnShow);
        b_LoggedIn = false;
        b_SocialLogIn = false;
    }

    private IEnumerator Cor_Start()
    {
        // Waits one frame and then another 0.5 seconds before the login is sent.
        yield return null;

        Singleton<UIManager>.instance.DelayOperation(0.5f, () =>
        {

            // The stored id for the login type is decrypted into uiInput_ID; a missing key stays
            // empty. RequestGuestLogin sends this value as mid, and for social logins
            // sendLoginPacket treats an empty value as no account.
            if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
            {
                string userKey = PlayerPrefs.GetString("UserKey", string.Empty);
                userKey = (string.IsNullOrEmpty(userKey)) ? string.Empty : AES.AESDecrypt256(userKey, "YOUR_AES_256_KEY_32_CHARACTERS__");
                uiInput_ID.value = userKey;
            }
            else if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GPGS)
            {
                string userKey = PlayerPrefs.GetString("GoogleSnsID", string.Empty);
                userKey = (string.IsNullOrEmpty(userKey)) ? string.Empty : AES.AESDecrypt256(userKey, "YOUR_AES_256_KEY_32_CHARACTERS__");
                uiInput_ID.value = userKey;
            }
            else if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
            {
                string userKey = PlayerPrefs.GetString("UserSnsID", string.Empty);
                userKey = (string.IsNullOrEmpty(userKey)) ? string.Empty : AES.AESDecrypt256(userKey, "YOUR_AES_256_KEY_32_CHARACTERS__");
                uiInput_ID.value = userKey;
            }

            // Falls back to the default character code when none has been saved.
            GlobalDataManager.UserData.userCharCode = PlayerPrefs.GetString("UserCharCode", "C_CH01_001");

            sendLoginPacket();
        });

        yield break;
    }
    
    /// <summary>
    /// True only for the country codes KR, JP and TW.
    /// </summary>
    public bool isHighQuility( string ccode ) {
        if ( ccode == "KR" || ccode == "JP" || ccode == "TW" ) {
            return true;
        }
        return false;
    }

    private void RequestBT21EndPoint()
    {
        ToS_bt21endpoint sendData = new ToS_bt21endpoint();
        sendData.gameDataVersion = string.Empty;
        sendData.buildType = BTBuildHelper.buildType;
        sendData.osType = getOsCode();

        Singleton<NetworkManager>.instance.sendPacket(sendData, (res) => {            
            ToC_bt21endpoint resBT21EndPoint = res as ToC_bt21endpoint;

            // serverState 0 means maintenance. Close runs the onClose action, which opens the
            // notice URL with the player's language and quits; OK only quits. A locale other than
            // the four listed leaves lang empty, giving "?lang=".
            if (resBT21EndPoint.serverState == 0) {
                PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
                
                pop.Init( SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE, false, 0f, () => {
                   string lang = string.Empty;
                    switch (Singleton<Localizer>.instance.getCurrentLocale()) {
                        case Localizer.Locale.KR :
                            lang = "kr";
                            break;
                        case Localizer.Locale.EN : 
                            lang = "en";
                            break;
                        case Localizer.Locale.TW : 
                            lang = "tw";
                            break;
                        case Localizer.Locale.JP : 
                            lang = "jp";
                            break;
                    }
                    string url = string.Format("{0}?lang={1}", resBT21EndPoint.noticeUrl, lang );
                    
                    Application.OpenURL(url);
                    Application.Quit();
                }, (obj) => {
                    Application.Quit();
                });
                
                return;
            }
            
            // versionUpdate 1 stops the flow: OK opens the store page from the answer and quits.
            if (resBT21EndPoint.versionUpdate == 1) {
                PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
                pop.Init( SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, (obj) => {
                    Application.OpenURL( resBT21EndPoint.marketUrl );
                    Application.Quit();
                } );
                pop.IgnoreSetSystemText( StringHelper.GetStringNeedAppUpdate() );
                return;
            }
            
            // Kept in BTBuildHelper for the rest of the game; marketUrl is also the page
            // PopupReview opens.
            BTBuildHelper.serverUrl = resBT21EndPoint.serverUrl;
            BTBuildHelper.dataLoaderUrl = resBT21EndPoint.dataLoaderUrl;
            BTBuildHelper.infoFilePath = resBT21EndPoint.infoFilePath;
            BTBuildHelper.marketUrl = resBT21EndPoint.marketUrl;
            
            setTitleState( TitleState.DataLoading );
        });
    }

    private void clearCacheDatas()
    {
        // iOS only: the Library/Cookies folder is derived from persistentDataPath by replacing
        // /Documents, and every file directly inside it is deleted, each path prefixed with
        // /private.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string webCache = Application.persistentDataPath;
        
            webCache = webCache.Replace("/Documents", "/Library/Cookies");

            if (System.IO.Directory.Exists(webCache))
            {

                string[] listFiles = System.IO.Directory.GetFiles(webCache);
                for (int i = 0; i < listFiles.Length; ++i)
                {
                    print(listFiles[i]);
                    print(System.IO.File.GetCreationTime("/private" + listFiles[i]));

                    System.IO.File.Delete("/private" + listFiles[i]);
                }

            }

            // The second folder is built from the cookies path; there only files whose path
            // contains "Cache." are deleted.
            webCache = webCache.Replace("/Library/Cookies", "/Library/Caches/com.pelsavio.lfbt21/");

            if (System.IO.Directory.Exists(webCache))
            {
                string[] listFiles = System.IO.Directory.GetFiles(webCache);
                for (int i = 0; i < listFiles.Length; ++i)
                {
                    if (listFiles[i].Contains("Cache."))
                    {
                        print(listFiles[i]);
                        print(System.IO.File.GetCreationTime("/private" + listFiles[i]));

                        System.IO.File.Delete("/private" + listFiles[i]);
                    }
                }
            } 
            
        }
    }

    private IEnumerator DataDownloadAndLoad() {
        clearCacheDatas();

        yield return new WaitForSeconds(2.0f);

        
        // Localization is reset and set to the saved Language key, EN by default, before any text
        // is loaded.
        Localization.localizationHasBeenSet = false;
		Localization.language = PlayerPrefs.GetString("Language", "EN");

		prg_LoadingBar.gameObject.SetActive(true);

        // The low-quality label's text is fetched by its UILocalize key and applied through
        // forceFont.
        UILocalize local = lowQuility.GetComponent<UILocalize>();
        string text = Localization.Get(local.key);
        lowQuility.forceFont(text);

        
        
        DataLoader loader = new DataLoader();
        yield return loader.Init();
        
        // Each failure opens an OK notice whose text is chosen in place per locale, with English
        // as the default, and ends the coroutine. On timeout, OK resets the loader prefs, destroys
        // the SQLite data and reloads Title.
        if (loader.loadingStatus == LoadingStatus.timeOut) {
            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            System.Action<GameObject> callback = delegate(GameObject obj)
            {
                loader.resetPrefs();
                MasterData.instance.DestroySqlite();

                Singleton<SceneManager>.instance.ChangeScene("Title", null);
            };
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, callback);

            string sysText;
            switch ( Singleton<Localizer>.instance.getCurrentLocale() ) {
                case Localizer.Locale.KR: sysText ="서버 접속 시간이 오래되어\n처음으로 돌아갈게요."; break;
                case Localizer.Locale.JP: sysText = "サーバとの接続が切れました。\nタイトル画面に戻ります。"; break;
                case Localizer.Locale.TW: sysText = "伺服器連線逾時,返回起始畫面"; break;
                default: sysText = "Server connection timed out.\nReturning to the initial screen..."; break;
            }
            pop.IgnoreSetSystemText(sysText);
            yield break;
        }

        // Download failures destroy the SQLite data and reload Title on OK, without resetting the
        // loader prefs.
        if (loader.loadingStatus == LoadingStatus.failDownloadFile || loader.loadingStatus == LoadingStatus.failDownloadFileList ) {
            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            System.Action<GameObject> callback = delegate(GameObject obj)
            {
                MasterData.instance.DestroySqlite();
                Singleton<SceneManager>.instance.ChangeScene("Title", null);
            };
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, callback);

            string sysText = null;
            switch ( Singleton<Localizer>.instance.getCurrentLocale() ) {
                case Localizer.Locale.KR: sysText = "다운로드에 실패했어요! \n다시 시도합니다."; break;
                case Localizer.Locale.JP: sysText = "ダウンロードに失敗しました！\n やり直します。"; break;
                case Localizer.Locale.TW: sysText = "下載失敗！\n請重試。"; break;
                default: sysText = "Download failed. \nRetrying..."; break;
            }

            pop.IgnoreSetSystemText(sysText);
            yield break;
        }
        
        // A hash mismatch quits the app on OK instead of retrying.
        if (loader.loadingStatus == LoadingStatus.notEqualSha1Hash ) {
            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            System.Action<GameObject> callback = delegate(GameObject obj)
            {
                MasterData.instance.DestroySqlite();

                Application.Quit();
            };
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, callback);

            string sysText = null;
            switch ( Singleton<Localizer>.instance.getCurrentLocale() ) {
                case Localizer.Locale.KR: sysText = "서버의 파일정보가 이상합니다.\n관리자에게 문의하세요."; break;
                default: sysText = "File hash info is invalid.\nAsk to Administrator"; break;
            }

            pop.IgnoreSetSystemText(sysText);
            yield break;
        }
        
        // Any other status that is not done resets the prefs and destroys the SQLite data at once,
        // then reloads Title on OK.
        if (loader.loadingStatus != LoadingStatus.done) {
            PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
            System.Action<GameObject> callback = delegate(GameObject obj)
            {
                MasterData.instance.DestroySqlite();
                Singleton<SceneManager>.instance.ChangeScene("Title", null);
            };
            pop.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, callback);

            string sysText = null;
            switch ( Singleton<Localizer>.instance.getCurrentLocale() ) {
                case Localizer.Locale.KR: sysText = "다운로드에 실패했어요! \n다시 시도합니다."; break;
                case Localizer.Locale.JP: sysText = "ダウンロードに失敗しました！\n やり直します。"; break;
                case Localizer.Locale.TW: sysText = "下載失敗！\n請重試。"; break;
                default: sysText = "Download failed. \nRetrying..."; break;
            }

            pop.IgnoreSetSystemText(sysText);

            loader.resetPrefs();
            MasterData.instance.DestroySqlite();
            yield break;
        }

        // Each step reports progress out of 5 and yields a frame so the bar can redraw. Asset
        // bundles are read only when b_UsingLocalAsset is false, but the bundle data is loaded
        // either way.
        setLoadingProgress(0);
        yield return null;

        if( BTBuildHelper.b_UsingLocalAsset == false ) { 
            AssetBundleData.instance.ReadAssetBundle(loader.serverFileList);
            SetQualitySelectType.SetQualityPreLoadObject();
        }
        
        setLoadingProgress(1);
        yield return null;

        // The SQLite data is read, loaded into MasterData and then destroyed, in that order.
        MasterData.instance.ReadSqlite(loader.serverFileList);

        setLoadingProgress(2);
        yield return null;

        AssetBundleData.instance.loadDataFromAssetBundle( AssetBundleData.instance.dic_AssetBundle );
        
        setLoadingProgress(3);
        yield return null;

        MasterData.instance.loadDataFromSqlite(MasterData.instance.dic_Sqlite);

        setLoadingProgress(4);
        yield return null;

        MasterData.instance.DestroySqlite();
        
        setLoadingProgress(5);
        yield return null;

        // The data version is taken from the server file list before the loader is released.
        MasterData.instance.gameDataVersion = loader.serverFileList.gamedata_version;

        loader = null;

        Singleton<Purchaser>.instance.InitializePurchasing();

        // The login choice appears 1.5 seconds after loading ends.
        Invoke("showLoginBtn", 1.5f);
    }

    public void sendLoginPacket()
    {
        // End is set first; a social login whose uiInput_ID is empty goes back to LoginBtnShow and
        // sends nothing.
        setTitleState(TitleState.End);

        string id = string.Empty;
        string token = string.Empty;
        string name = string.Empty;

        if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
        {
            // The guest id comes from UserData.mid, while the guest request itself sends
            // uiInput_ID.
            id = GlobalDataManager.UserData.mid;
        }
        else 
        {
            if (uiInput_ID.value.Equals(string.Empty))
            {
                setTitleState(TitleState.LoginBtnShow);
                return;
            }
            else
            {
                id = GlobalDataManager.UserData.userSnsID;

                if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK) 
                {
                    token = PlayerPrefs.GetString("UserSnsToken", string.Empty);
                    // The token is decrypted only when one is stored; the display name comes from
                    // the SDK.
                    token = (string.IsNullOrEmpty(token)) ? string.Empty : AES.AESDecrypt256(token, "YOUR_AES_256_KEY_32_CHARACTERS__");
                    name = SocialFacebook.UserFB_Name;
                }
                else if( Singleton<UIManager>.instance.loginType == LOGINTYPE.GPGS)
                {
                    token = PlayerPrefs.GetString("GoogleSnsToken", string.Empty);
                    token = (string.IsNullOrEmpty(token)) ? string.Empty : AES.AESDecrypt256(token, "YOUR_AES_256_KEY_32_CHARACTERS__");
                    name = SocialGameCenter.Instance.getUserName() ;
                }
            }
        }

        if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
        {
            // On success either login sets b_TitleLogin and starts the intro.
            RequestGuestLogin(delegate () {
                Singleton<UIManager>.instance.b_TitleLogin = true;
                setTitleState(TitleState.Intro);
            });
        }
        else
        {
            // The numeric value of loginType is sent as userType.
            RequestSNSLogin((int)Singleton<UIManager>.instance.loginType, id, name, token, delegate () {
                Singleton<UIManager>.instance.b_TitleLogin = true;
                setTitleState(TitleState.Intro);
            });
        }
    }
    

    public void setLoadingProgress(int curVal)
    {
        // Example: curVal 2 gives 2 / 5 = 0.4 and the text "Read Data... (2/5)".
        float progress = curVal/(float)maxProgress;
        prg_LoadingBar.value = progress;
        txt_LoadingBar.text = string.Format("Read Data... ({0}/{1})", curVal, maxProgress);
    }


    public void SetDownloadProgress(int CurCnt, int Max)
    {
        // The same bar shows file counts, for example 3 of 12 gives 0.25.
        float progress = CurCnt/(float)Max;
        prg_LoadingBar.value = progress;
        txt_LoadingBar.text = string.Format("Download Data... ({0}/{1})", CurCnt, Max);
    }

    public void SetLoadProgress(int CurCnt, int Max)
    {
        float progress = CurCnt/(float)Max;
        prg_LoadingBar.value = progress;
        txt_LoadingBar.text = string.Format("Load Data... ({0}/{1})", CurCnt, Max);
    }

    public void onResetUserData()
    {
        // Clears only the three stored ids; tokens and termKey stay.
        PlayerPrefs.DeleteKey("UserKey");
        PlayerPrefs.DeleteKey("UserSnsID");
        PlayerPrefs.DeleteKey("GoogleSnsID");
    }

    public void onIntroSkip()
    {
        // Cancelling the Invoke keeps OnIntroEnd from running as well, so disableEscapeKey is
        // lowered only once.
        CancelInvoke("OnIntroEnd");

        --Singleton<PopupManager>.instance.disableEscapeKey;

        Singleton<SoundManager>.instance.StopBGM();
        Singleton<SoundManager>.instance.StopSound("intro_movie_fx", false);
       
        StartCoroutine(CorIntroSkip());
    }

    private IEnumerator CorIntroSkip()
    {
        // The front guard stays up for 0.3 seconds before the Episode scene loads.
        Singleton<PopupManager>.instance.enableFrontGuard( true );
        yield return new WaitForSeconds( 0.3f );
        Singleton<PopupManager>.instance.enableFrontGuard( false );

        Singleton<SceneManager>.instance.ChangeScene("Episode", null);
    }

    public void OnIntroEnd()
    {
        --Singleton<PopupManager>.instance.disableEscapeKey;
        Singleton<SceneManager>.instance.ChangeScene("Episode", null);
    }

    public void RequestSNSLogin(int type, string id, string userName, string token, System.Action callback = null)
    {
        ToS_login sendData = new ToS_login();
        sendData.snsId = id;
        sendData.snsUserName = userName;
        sendData.snsAccessToken = token;
        sendData.userType = type;
        sendData.guestInfo = null;
        sendData.osType = getOsCode();
        sendData.region = Singleton<GrowthyWrapper>.instance.getContryCode();
        sendData.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
        // userSnsID is overwritten with the decrypted stored id that Cor_Start put into
        // uiInput_ID.
        GlobalDataManager.UserData.userSnsID = uiInput_ID.value;

        Singleton<NetworkManager>.instance.sendPacket(sendData, (res) =>
        {
            ToC_login resLogin = res as ToC_login;
            txt_ID.text = Singleton<UIManager>.instance.StringAdder("User ID = ", resLogin.userId.ToString());
            txt_Token.text = resLogin.accessToken;
            // prologFlag 0 starts the tutorial from episodeStart; any other value means none is
            // needed.
            TutorialManager.type1Step = (resLogin.prologFlag == 0) ? TutorialManager.Type1Step.episodeStart : TutorialManager.Type1Step.noNeed;
            GlobalDataManager.UserData.userID = resLogin.userId;
            GlobalDataManager.UserData.accessToken = resLogin.accessToken;
            GlobalDataManager.UserData.gameId = resLogin.gameId;
            GlobalDataManager.UserData.mid = resLogin.mid;
            // The hmacKey arrives as Base64 and is decoded into the bytes NetworkManager keeps.
            Singleton<NetworkManager>.instance.hmac = StringHelper.Base64DecodingToBytes(resLogin.hmacKey);
            Singleton<UIManager>.instance.isFlistExpired = resLogin.isFlistExpired;
            // Removes the guest key after a social login succeeds.
            PlayerPrefs.DeleteKey("UserKey");

            if (resLogin.skillReward != null)
            {
                // A skill reward from the login answer is queued in list_Alarm.
                Singleton<UIManager>.instance.list_Alarm.Add(resLogin.skillReward);
            }

            // For Facebook, the friend list from list_SNSFriendInfo is sent next, and the callback
            // runs only once that reply arrives.
            if(Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
            {
                ToS_friendlist packet = new ToS_friendlist();
                List<SNSFriendData> list = new List<SNSFriendData>();
                foreach (SNSFriendInfo friend in Singleton<UIManager>.instance.list_SNSFriendInfo)
                {
                    SNSFriendData data = new SNSFriendData();
                    data.userType = (UserType) friend.userType;
                    data.snsId    = friend.snsId;
                    list.Add(data);
                }
                packet.friends = list;
                Singleton<NetworkManager>.instance.sendPacket(packet, (response) =>
                {

                    if ( callback != null )
                        callback();

                });
            }
            else
            {
                if ( callback != null )
                    callback();
            }
        });
    }

    /// <summary>
    /// 1 for Android, 2 for iPhone, 3 for any other platform.
    /// </summary>
    public static int getOsCode()
    {
        if (Application.platform == RuntimePlatform.Android) 
        {
            return 1;
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) 
        {
            return 2;
        }
        return 3;
    }

    public void RequestGuestLogin(System.Action callback = null)
    {
        ToS_guestlogin sendData = new ToS_guestlogin();
        // Sends the decrypted UserKey from uiInput_ID as mid, which is empty when none is stored.
        sendData.mid = uiInput_ID.value;
        sendData.osType = getOsCode();
        sendData.region = Singleton<GrowthyWrapper>.instance.getContryCode();
        sendData.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();

        Singleton<NetworkManager>.instance.sendPacket(sendData, (res) => {
            ToC_guestlogin resGuestLogin = res as ToC_guestlogin;
            txt_ID.text = Singleton<UIManager>.instance.StringAdder("User ID = ", resGuestLogin.userId.ToString());
            txt_Token.text = resGuestLogin.accessToken;
            TutorialManager.type1Step = (resGuestLogin.prologFlag == 0) ? TutorialManager.Type1Step.episodeStart : TutorialManager.Type1Step.noNeed;
            GlobalDataManager.UserData.userID = resGuestLogin.userId;
            GlobalDataManager.UserData.accessToken = resGuestLogin.accessToken;
            GlobalDataManager.UserData.mid = resGuestLogin.mid;
            GlobalDataManager.UserData.gameId = resGuestLogin.gameId;
            Singleton<NetworkManager>.instance.hmac = StringHelper.Base64DecodingToBytes(resGuestLogin.hmacKey);

            // The returned mid is saved encrypted under UserKey, and the social ids are removed so
            // that LoginBtnShow, which checks them first, picks guest on the next start.
            PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(resGuestLogin.mid, "YOUR_AES_256_KEY_32_CHARACTERS__"));
            PlayerPrefs.DeleteKey("UserSnsID");
            PlayerPrefs.DeleteKey("GoogleSnsID");
            
            if(callback != null)
                callback();

        });
    }
}
