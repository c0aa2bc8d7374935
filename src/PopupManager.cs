/*
 * Keeps the game's popup windows on one persistent object: popups are loaded by name from
 * Resources prefabs, cached in dic_Popup so each is instantiated once, and stacked in openPopups
 * in opening order so Escape and closeAllPopup act on the newest first. Each Open increments a
 * guard counter that enables a full-screen BoxCollider behind the popups, and each matching Close
 * decrements it, so opens and closes must stay paired. Unity error logs and NetworkManager request
 * errors are turned into system popups whose OK actions retry, return to the Title scene or quit.
 * beforeChangeScene tears down cached popups and several other managers over several frames before
 * a scene switch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityStandardAssets.ImageEffects;
using DG.Tweening;

public class PopupManager : Singleton<PopupManager>
{
	/// <summary>
	/// Popups currently shown, in opening order; the last entry is the topmost one and is the one
	/// onEscape closes. doClose removes entries.
	/// </summary>
	public List<GameObject> openPopups = new List<GameObject>();

    public PopupLoading loading;
    private PopupWait wait;
    /// <summary>
    /// Blocker behind popups, enabled only while guardCount is above zero.
    /// </summary>
    private BoxCollider boxCollider;
	private BoxCollider frontBoxCollider;

	public PanelUITop panelUITop;
	/// <summary>
	/// Instantiated popups keyed by name, normally the component type name. Closing only
	/// deactivates an entry so it is reused on the next Open; beforeChangeScene destroys and clears
	/// them all. The loading and wait popups are never stored here.
	/// </summary>
	public Dictionary<string, GameObject> dic_Popup = new Dictionary<string, GameObject> ();

	public Transform frontPanel;
	public List<BlurOptimized> blurs = new List<BlurOptimized> ();

	protected override void Awake()
	{
		// The popups are instantiated under this transform, so copying the UI Root scale makes
		// them match the rest of the UI.
		base.Awake();

		var uiRoot = GameObject.Find("UI Root");
		transform.localScale = uiRoot.transform.localScale;

		Application.logMessageReceived += this.HandleLog;

        Singleton<NetworkManager>.instance.onRequestError += onRequestError;

        // The children BoxCollider, FrontPanel, FrontPanel/BGCollider and FrontPanel/DebugLabel
        // must exist, otherwise Find returns null and GetComponent throws here.
        boxCollider = transform.Find("BoxCollider").GetComponent<BoxCollider>();
        boxCollider.enabled = false;

        frontPanel = transform.Find("FrontPanel");
        frontBoxCollider = frontPanel.Find("BGCollider").GetComponent<BoxCollider>();
        frontBoxCollider.enabled = false;

		debugLabel = frontPanel.Find ("DebugLabel").GetComponent<UILabel>();
		showDebugPanel (_showDebugPanel);

		initPopupManager ();
	}

	private void OnDestroy () {
		Application.logMessageReceived -= this.HandleLog;
        Singleton<NetworkManager>.instance.onRequestError -= onRequestError;
	}

    /// <summary>
    /// Any nonzero disableEscapeKey blocks Escape. Holding exactly three touches records startTime
    /// on the first frame; after 10 continuous seconds the debug label is shown and the flag resets
    /// so the timer starts over, and any frame with a different touch count cancels the hold.
    /// </summary>
    private void Update()
    {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (disableEscapeKey != 0)
				return;

            onEscape();			
        }

        if(Input.touchCount == 3)
        {
			if(debugTouchStart == false)
            {
				debugTouchStart = true;
				startTime = Time.time;
            }

			float timeForDebug = Time.time - startTime;
            if(timeForDebug >= 10.0f)
            {
                debugTouchStart = false;

                PopupManager.instance.showDebugPanel(true);
            }
        }
        else
        {
            debugTouchStart = false;
        }
    }

    public void closeAllPopup()
    {
		// Iterates backwards because each zero-delay Close removes its entry from openPopups at
		// once, which keeps the lower indices valid.
		for (int i = openPopups.Count - 1; i >= 0; i--) {
            Close(openPopups[i]);
        }
    }

	public void initPopupManager(){
		if (panelUITop == null) {
			GameObject topPanel = Resources.Load<GameObject>(string.Format("Prefabs/Popup/{0}", "Panel_UITop"));

			//로드한 UITop패널을 boxCollider의 형제로 추가한다.(BoxCollider아래에 위치해야한다.
            panelUITop = Singleton<ResourceManager>.instance.Instantiate(topPanel, this.transform).GetComponent<PanelUITop>();
		}
	}

	/// <summary>
	/// With no popup open, Escape goes to onEscapeAction instead. Prologue and gacha popups ignore
	/// Escape entirely.
	/// </summary>
	public void onEscape(){
		if (openPopups.Count <= 0) {
            if(onEscapeAction != null)
            {
                onEscapeAction.Invoke();
            }
			return;
		}

		var popupObject = openPopups [openPopups.Count - 1];

		if (popupObject.GetComponent<PrologueUI> () != null || popupObject.GetComponent<PopupGacha>() != null) {
			return;
		}

		// SYSTEM_OK and GACHA_REWARD_COIN system popups run their OK callback; every other type
		// prefers the close callback and falls back to OK.
		var systemPopup = popupObject.GetComponent<PopupSystem>();
		if(systemPopup != null)
        {
            switch(systemPopup.type)
            {
                case SYSTEMPOPUP_TYPE.SYSTEM_OK:
                case SYSTEMPOPUP_TYPE.GACHA_REWARD_COIN:
                    if(systemPopup.onClickedOk != null)
                    {
                        systemPopup.onClickedOk(popupObject);
                    }
                    break;
                default:
                    if (systemPopup.onClickedClose != null)
                    {
                        systemPopup.onClickedClose(popupObject);
                    }
                    else if (systemPopup.onClickedOk != null)
                    {
                        systemPopup.onClickedOk(popupObject);
                    }
                    break;
            }

		}

		var popupReward = popupObject.GetComponent<PopupReward>();
		if(popupReward != null)
        {
			if(popupReward.onOkayAction != null)
            {
				popupReward.onOkayAction();
            }
        }

		// The topmost popup is closed after its callbacks have run, whatever type it is.
		Close (openPopups [openPopups.Count - 1]);
	}

	/// <summary>
	/// Looks only in the cache, so it returns a popup that has been closed but not destroyed, and
	/// default(T) if it was never instantiated.
	/// </summary>
	public T FindPopup<T>(){
		string curType = typeof (T).ToString ();

		GameObject target = null;
		dic_Popup.TryGetValue (curType, out target);

		if (target == null) {
			return default(T);
		}

		return target.GetComponent<T> ();
	}

	/// <summary>
	/// Scans from oldest to newest and returns the first open popup that has a T component.
	/// </summary>
	public T FindOpenPopup<T>(){
		foreach (GameObject curPopupObject in openPopups) {
			T curPopup = curPopupObject.GetComponent<T> ();
			if (curPopup != null) {
				return curPopup;
			}
		}

		return default (T);
	}

	/// <summary>
	/// Loading and wait popups are created once and reused; they are not added to openPopups and do
	/// not raise the guard count. Other popups come from the cache or are instantiated and cached
	/// under popupName.
	/// </summary>
	public GameObject Open(string popupName, object openParam = null){

		Type t = Type.GetType (popupName);

		if (popupName == "PopupLoading") {
			if (loading == null) {
				var prefab = Resources.Load<GameObject>(string.Format("Prefabs/Popup/{0}", "PopupLoading"));
				loading = GameObject.Instantiate(prefab, this.transform).GetComponent<PopupLoading>();
				loading.gameObject.setLayerRecursive(LayerMask.NameToLayer("PopupLayer"));
				loading.Init();
			}
			loading.gameObject.SetActive(true);
			return loading.gameObject;
		}

		if (popupName == "PopupWait") {
			if (wait == null) {
				GameObject prefab = Resources.Load<GameObject>("Prefabs/Popup/PopupWait");
                var obj = Singleton<ResourceManager>.instance.Instantiate(prefab,this.frontPanel);
				wait = obj.GetComponent<PopupWait>();
			}
			wait.gameObject.SetActive(true);
			return wait.gameObject;
		}
		GameObject popupObject = null;
		// A null name reuses the first non-null cached popup in dictionary enumeration order.
		if (popupName == null) {
			foreach (KeyValuePair<string, GameObject> pair in dic_Popup) {
				GameObject curObject = pair.Value;
				if (curObject != null) {
					popupObject = pair.Value;
					break;
				}
			}
		} else {
			dic_Popup.TryGetValue (popupName, out popupObject);
		}

		// An already active popup is returned as it is, so opening it again neither raises
		// guardCount a second time nor resends onPopupOpen.
		if (popupObject != null && popupObject.activeSelf == true) {
			return popupObject;
		}

		if (popupObject == null) {
			GameObject prefab = Resources.Load<GameObject> (string.Format("Prefabs/Popup/{0}", popupName));
			if (prefab == null) {
				Logger.LogError ("popup does not exist. popup name : " + popupName);
				return null;
			}
			popupObject = Singleton<ResourceManager>.instance.Instantiate(prefab, this.transform);
			dic_Popup.Add (popupName, popupObject);
		}

		popupObject.SetActive (true);

		popupObject.setLayerRecursive (LayerMask.NameToLayer ("PopupLayer"));

		// The Contains check keeps the same popup from appearing twice in the open stack.
		if (openPopups.Contains (popupObject) == false) {
			openPopups.Add (popupObject);
		}

		enableGuard(true);

		// onPopupOpen is received by any script on the popup that defines it, with openParam as
		// the argument; DontRequireReceiver avoids an error when none does.
		popupObject.SendMessage ("onPopupOpen", openParam, SendMessageOptions.DontRequireReceiver);

		return popupObject;
	}

	/// <summary>
	/// For a type in no namespace, ToString gives the bare class name, which must match the prefab
	/// file name under Prefabs/Popup. Returns null when that prefab cannot be loaded.
	/// </summary>
	public T Open<T>(bool ignoreBlur = false, object openParam = null) where T : class {
		string curType = typeof (T).ToString ();
		GameObject popupObject = Open (curType, openParam);
		if (popupObject != null) {
			return popupObject.GetComponent<T> ();
		}
		return null;
	}

	public void activeBlur(bool active){
	}

	/// <summary>
	/// PopupWait lives only in the wait field, not in dic_Popup, so it is closed through that
	/// reference; other types are looked up by type name.
	/// </summary>
	public void Close<T>(float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false){

		if (typeof(T) == typeof(PopupWait)) {
			if (wait != null)
				Close (wait.gameObject, _delay, callback, ignoreCloseMsg);
			return;
		}

		string curType = typeof (T).ToString ();

		Close (curType, _delay, callback, ignoreCloseMsg);
	}

	/// <summary>
	/// A zero delay closes synchronously. Otherwise the close runs in a coroutine on this object
	/// and only happens if the object stays active that long.
	/// </summary>
	public void Close(GameObject _go, float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false) {
		if (_delay == 0f) {
			doClose(_go, callback, ignoreCloseMsg);
		} else {
			StartCoroutine (Cor_Close (_go, _delay, callback, ignoreCloseMsg));	
		}
	}

	public void Close(string _popupName, float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false){

		GameObject obj;
		bool result = dic_Popup.TryGetValue (_popupName, out obj);

		// Closing a name that was never opened is silently ignored.
		if (result == false)
			return;

		Close (obj, _delay, callback, ignoreCloseMsg);
	}

	IEnumerator Cor_Close(GameObject _go, float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false) {

		if (_delay != 0f) {
			yield return new WaitForSeconds (_delay);
		}

		doClose(_go, callback, ignoreCloseMsg);
	}

	private void doClose(GameObject _go, Action callback, bool ignoreCloseMsg = false) {
		// wasOpen is false for a popup that is not in the open stack, so closing an already closed
		// popup does not lower guardCount a second time.
		bool wasOpen = openPopups.Remove (_go);

		if (ignoreCloseMsg == false) {
			// onPopupClose is sent while the object is still active, before it is hidden.
			_go.SendMessage ("onPopupClose", SendMessageOptions.DontRequireReceiver);	
		}

		_go.SetActive (false);

		//pop_up 추가에 따른 코드 추가
		bool isGuardCount = false;

        // Loading and wait popups are destroyed instead of cached and their fields cleared, so the
        // next Open builds them again; they never raised guardCount, so the decrement below is
        // skipped for them.
        if(_go.GetComponent<PopupLoading>() != null)
        {
            GameObject.Destroy(_go);
            isGuardCount = true;
            loading = null;
        }

        if(_go.GetComponent<PopupWait>() != null)
        {
            GameObject.Destroy(_go);
            isGuardCount = true;
            wait = null;
        }

		if (isGuardCount == false && wasOpen) {
			enableGuard (false);
		}

		// The callback runs after the popup has been hidden and the guard updated.
		if (callback != null) {
			callback ();
		}
	}

	private int debugLineCount = 0;
	private const int debugStrCount = 10;
	private List<string> debugStrs = new List<string>();
	private UILabel debugLabel;

	/// <summary>
	/// Only Error and Exception messages are handled. Debug.Log below emits a Log-type message,
	/// which this check ignores, so the handler does not call itself again.
	/// </summary>
	public void HandleLog(string logString, string stackTrace, LogType type)
	{
		if(type == LogType.Exception || type == LogType.Error)
		{
            string str = string.Format("logType : {0}\n{1}\n{2}", type, logString, stackTrace);

            Debug.Log(str);

            PopupManager.instance.setDebugText(str);

            string msg = null;

            var popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
            // Picks the failure text by current locale, with a default text for any other locale.
            switch (Singleton<Localizer>.instance.getCurrentLocale())
            {
                case Localizer.Locale.KR: msg = "데이터 로드에 실패했어요.\n게임 종료 후 다시 접속해 주세요."; break;
                case Localizer.Locale.JP: msg = "データの読み込みに失敗しました。\nゲームを終了してから\n再アクセスしてください。"; break;
                case Localizer.Locale.TW: msg = "數據加載失敗\n請關閉遊戲之後，重新運行遊戲"; break;
                default: msg = "Fail to load Data.\nBT21 is now closing.\nPlease, try again."; break;
            }
             
            popup.IgnoreSetSystemText(msg);
            // Pressing OK clears the stored user data and quits the application.
            popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, (popupObject)=>
            {
                GlobalDataManager.ClearUserData();
                Application.Quit();
            });
		}
	}

    /// <summary>
    /// Maps each network failure to a message and an OK action, then shows one SYSTEM_OK popup at
    /// the end. A timeout resends the same request with the original callback; parsing and www
    /// errors clear user data and return to Title; responseCodeError leaves an empty message and no
    /// action.
    /// </summary>
    public void onRequestError(ToS_Base req, NetworkManager.ErrorReason errorReason, object errorData, Action<ToC_Base> callback)
    {
        //popup system 띄어주기.
        string msg = string.Empty;
        Action<GameObject> onOkayAction = null;
        if (errorReason == NetworkManager.ErrorReason.timeout)
        {
            msg = "ERROR_NETWORK";
            onOkayAction = delegate (GameObject obj) { Singleton<NetworkManager>.instance.sendPacket(req, callback); };
        }
        else if (errorReason == NetworkManager.ErrorReason.packetParsingError)
        {
            msg = "ERROR_NETWORK";
            onOkayAction = delegate (GameObject obj) {
                GlobalDataManager.ClearUserData();
                Singleton<SceneManager>.instance.ChangeScene("Title");
            };
        }
        else if (errorReason == NetworkManager.ErrorReason.responseCodeError)
        {
        }
        else if (errorReason == NetworkManager.ErrorReason.wwwError)
        {
            msg = "ERROR_NETWORK";
            onOkayAction = delegate (GameObject obj) {
                GlobalDataManager.ClearUserData();
                Singleton<SceneManager>.instance.ChangeScene("Title");
            };
        }
        else if (errorReason == NetworkManager.ErrorReason.serverError)
        {

            // The type is resolved by name through reflection before the error body is
            // deserialized.
            string toCName = string.Format("ToC_{0}", "Error");
            Type t = Type.GetType(toCName);
            ToC_Error tocError = null;
            try
            {
                tocError = JsonFx.Json.JsonReader.Deserialize(errorData.ToString(), t) as ToC_Error;
            }
            catch (Exception)
            {
                msg = "ERROR_UNKNOWN";
            }
            if (tocError == null)
                msg = "ERROR_UNKNOWN";
            else
            {
                // The server's own message is shown when present; the error code only chooses the
                // OK action and may override the message.
                msg = tocError.errMsg ?? "ERROR_UNKNOWN";
                switch ((ServerResultCode)tocError.errCode)
                {
                    case ServerResultCode.AUTHORIZE_FAILED:
                    case ServerResultCode.INVALID_ACCESS_TOKEN:
                    case ServerResultCode.INVALID_REQUEST_VALUES:
                    case ServerResultCode.NO_EXIST_USER:
                    case ServerResultCode.OUTDATED_MEMBER_API:
                        onOkayAction = delegate (GameObject obj) {
                            GlobalDataManager.ClearUserData();
                            Singleton<SceneManager>.instance.ChangeScene("Title");
                        };
                        break;
                    case ServerResultCode.OUTDATED_MASTER_API:
                        msg = "ERROR_NEED_RESOURCE_UPDATE";
                        onOkayAction = delegate (GameObject obj) {
                            // Marking master and asset bundle data as not loaded makes them load
                            // again after returning to Title.
                            MasterData.instance.isLoaded = false;
                            AssetBundleData.instance.isLoaded = false;
                            GlobalDataManager.ClearUserData();
                            Singleton<SceneManager>.instance.ChangeScene("Title");
                        };
                        break;
                    case ServerResultCode.OUTDATED_APP_VER:
                        msg = "ERROR_NEED_APP_UPDATE";
                        onOkayAction = delegate (GameObject obj) {
                            Application.OpenURL(tocError.errMsgEx);
                            Application.Quit();
                        };
                        break;
                    // Maintenance shows its own popup with two callbacks and returns early, so the
                    // generic popup below is not opened. For a locale outside the four listed,
                    // lang is left empty and the URL ends in "?lang=".
                    case ServerResultCode.INSPECTION_IN_PROCESS://현재 점검중입니다.
                        var popup = this.Open<PopupSystem>();
                        popup.Init(SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE, false, 0, delegate {
                            string langString = string.Empty;
                            switch (Singleton<Localizer>.instance.getCurrentLocale())
                            {
                                case Localizer.Locale.KR: langString = "kr"; break;
                                case Localizer.Locale.EN: langString = "en"; break;
                                case Localizer.Locale.TW: langString = "tw"; break;
                                case Localizer.Locale.JP: langString = "jp"; break;
                            }
                            string url = string.Format("{0}?lang={1}", tocError.errMsgEx, langString);
                            Application.OpenURL(url);
                            Application.Quit();
                        }, delegate (GameObject obj) {
                            Application.Quit();
                        });
                        return;
                    default:
                        break;
                }
            }
        }
        else if (errorReason == NetworkManager.ErrorReason.unknown)
        {
            msg = "ERROR_UNKNOWN";
        }

        var systemPopup = Singleton<PopupManager>.instance.Open<PopupSystem>();
        systemPopup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, onOkayAction);
        // ERROR_UNKNOWN is replaced by the text from StringHelper; any other message goes through
        // SetSystemText.
        if (msg.Equals("ERROR_UNKNOWN"))
        {
            systemPopup.IgnoreSetSystemText(StringHelper.GetStringUnknownMsg());
        }
        else
        {
            systemPopup.SetSystemText(msg);
        }
    }

    void OnApplicationQuit(){
        // Closes the SQLite connection held by MasterData when the application exits.
        MasterData.instance.DestroySqlite();
    }

	/// <summary>
	/// A GameObject without a Camera is ignored.
	/// </summary>
	public void addBlur(GameObject obj) {
		Camera camera = obj.GetComponent<Camera> ();
		if (camera == null) {
			return;
		}
		addBlur (camera);
	}

	public void addBlur(Transform obj) {
		addBlur (obj.gameObject);
	}

	/// <summary>
	/// Only cameras with a BlurOptimized component are registered; the blur starts disabled. The
	/// list is cleared in beforeChangeScene.
	/// </summary>
	public void addBlur(Camera camera) {
		BlurOptimized blur = camera.GetComponent<BlurOptimized> ();
		if (blur == null) {
			return;
		}
		blurs.Add (blur);
		blur.enabled = false;
	}

    /// <summary>
    /// Must be run as a coroutine. It first lowers guardCount once per open popup, one per frame,
    /// undoing the increment each Open made, then destroys each cached popup one per frame before
    /// clearing the lists and the top panel.
    /// </summary>
    public IEnumerator beforeChangeScene()
    {
		for (int i = 0; i < openPopups.Count; i++) {
			enableGuard (false);
			yield return null;
		}

		foreach(KeyValuePair<string, GameObject> kvp in dic_Popup) {
			Destroy(kvp.Value);
			yield return null;
		}

        GameManager.cleanup();
        yield return null;

		dic_Popup.Clear ();
		blurs.Clear ();
		openPopups.Clear ();

		if (panelUITop != null) {
			Destroy (panelUITop.gameObject);
			panelUITop = null;
		}

		cleanupPopupManagerChild ();
		// Waits for the asset bundle teardown to finish before clearing the episode, character and
		// UI managers.
		yield return AssetBundleData.instance.destroyAssetBundle (true);

        EpisodeManager.clearEpisodeManger();
        CharacterSceneManager.ClearCharacterManager();

        Singleton<UIManager>.instance.ClearList();
    }

    /// <summary>
    /// Resets both guard counters and colliders at once, whatever increments and decrements came
    /// before.
    /// </summary>
    public void cleanupGuardCount()
    {
		boxCollider.enabled = false;
		frontBoxCollider.enabled = false;
		guardCount = 0;
		frontGuardCount = 0;
    }

	private void cleanupPopupManagerChild() {
		// Keeps the debug label and front collider that Awake looks up. Destroy is deferred to the
		// end of the frame, so removing children while iterating the transform is allowed.
		foreach (Transform child in frontPanel) {
			if(child.name == "DebugLabel"){
				continue;
			}
			if(child.name == "BGCollider"){
				continue;
			}
			Destroy (child.gameObject);
		}

		// Keeps the loading popup and the two fixed children; everything else under this object,
		// including the top panel and any leftover popups, is destroyed.
		foreach (Transform child in transform) {
			if(child.GetComponent<PopupLoading> () != null){
                continue;
            }
			if(child.name == "BoxCollider"){
				continue;
			}
			if(child.name == "FrontPanel"){
				continue;
			}

				Destroy (child.gameObject);
		}	
	}

	public void afterChangeScene(){
	}

	/// <summary>
	/// Requires panelUITop, which beforeChangeScene sets to null until initPopupManager runs again.
	/// The coin, heart and ruby displays are re-enabled even when hiding; SetTopUI refreshes only
	/// when showing.
	/// </summary>
	public void showTopPanel(bool show){


		panelUITop.gameObject.SetActive (show);
		panelUITop.showCoin (true);
		panelUITop.showHeart (true);
		panelUITop.showRuby (true);

        if (show)
        {
            panelUITop.SetTopUI();
        }
	}

	/// <summary>
	/// Same counting scheme as guardCount, but for the collider under the front panel.
	/// </summary>
	int frontGuardCount = 0;
	public void enableFrontGuard(bool enable) {
		if (enable)
			frontGuardCount++;
		if (!enable)
			frontGuardCount--;
			
		frontBoxCollider.enabled = frontGuardCount > 0;
	}

	/// <summary>
	/// Example: two popups opened give 2 and the collider stays on; one close gives 1, still on;
	/// the second close gives 0 and turns it off. Extra disables drive the count below zero, and it
	/// then needs that many more enables.
	/// </summary>
	int guardCount = 0;
	public void enableGuard(bool enable) {
		if (enable)
			guardCount++;
		if (!enable)
			guardCount--;

		activeBlur (openPopups.Count > 0);

		boxCollider.enabled = guardCount > 0;
	}

	public void setDebugText(string text){
		debugLabel.text = text;
	}

	public void showDebugPanel(bool show){
		debugLabel.gameObject.SetActive (show);
	}

	public void onDebugClose(){
		Singleton<SceneManager>.instance.ChangeScene ("Title");
		showDebugPanel (false);
	}

	/// <summary>
	/// Starting visibility of the debug label, applied in Awake.
	/// </summary>
	public bool _showDebugPanel = false;
	bool debugTouchStart;
	float startTime = 0f;

	public void clearDebugStr(){
		debugStrs.Clear ();
		debugLabel.text = string.Empty;
	}

	/// <summary>
	/// Any nonzero value blocks Escape in Update.
	/// </summary>
	public int disableEscapeKey = 0;

    /// <summary>
    /// Run by onEscape when Escape is pressed with no popup open.
    /// </summary>
    public Action onEscapeAction;

    private void OnApplicationPause(bool pause)
    {
		// On resume, a heartbeat is sent only when an access token is stored, that is, when a user
		// session exists.
		if (pause) {
			
		} else {
			if(!string.IsNullOrEmpty(GlobalDataManager.UserData.accessToken))
            {
                ToS_heartbeat req = new ToS_heartbeat();

                Singleton<NetworkManager>.instance.sendPacket(req);
            }
		}
    }

    /// <summary>
    /// Sends a heartbeat every 20 * 60 = 1200 seconds for as long as the coroutine runs.
    /// </summary>
    private IEnumerator sendHeartBeat()
    {
        while (true)
        {
            yield return new WaitForSeconds(20 * 60);

            ToS_heartbeat req = new ToS_heartbeat();

            Singleton<NetworkManager>.instance.sendPacket(req);
        }
    }
}
