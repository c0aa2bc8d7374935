/*
 * Runs the episode lounge screen. Start copies start-table values into UIManager and calls Init,
 * which sends a lounge packet. The response callback copies user, stage, quest, event and package
 * data into global singletons, then starts two coroutines. SetEpisodeUI loads the episode map
 * file, lays out stage icons, profiles, character and lock, and clears initializing. waitForInit
 * waits for that flag, then runs story cuts, mass messages and the tutorial in order. After that,
 * SetEpisodePopupState walks a popup chain that ends in SetEpisodeOtherStage, which plays the
 * stage-clear animation chosen from UIManager flags.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using JsonFx.Json;
using Spine.Unity;

/// <summary>
/// MonoBehaviour for the lounge scene; the public fields are scene references, and the private
/// flags below gate the start-up sequence across coroutines.
/// </summary>
public class PanelEpisode : MonoBehaviour {

	/// <summary>
	/// Filled in child order by Set_StagePosition, then re-sorted by y in Set_EpisodePanelPosition.
	/// Set_Profile and Cor_PlayStageAnimation index it after that sort, so position i means the
	/// i-th icon by height.
	/// </summary>
	[HideInInspector]
	public List<StageIcon> list_StageIcon;
	public UIPanel scrollViewPanel;
	public GameObject obj_Stage;
	public GameObject obj_Clearance;
	public MyProfile obj_MyProfile;
	public MyCha obj_MyCha;
	public EpisodeLock obj_EpisodeLock;
    public GameObject obj_FriendProfile;
    public BoxCollider collider_STBottom;
    public BoxCollider collider_STTop;
    public float originSTBottomY;
    public float originSTTopY;
    
    public EpisodeBG episodeBG;

    /// <summary>
    /// Instantiated under the popup front panel rather than under this object, so it is not
    /// destroyed with this object; OnDestroy destroys it explicitly.
    /// </summary>
    private GameObject bridgeCut;

	private List<FriendProfile> list_FriendProfile = new List<FriendProfile>();

	/// <summary>
	/// Stays -1 until the first lounge response, when InitStageMap sets it to userCurEpisode.
	/// </summary>
	public int focusEpisode = -1;

	/// <summary>
	/// Index into storyCuts of the cut now on screen; advanced both by showStoryCut and by
	/// onClickStoryCut.
	/// </summary>
	private int currentIdx = 0;
	/// <summary>
	/// Set false when the episodeLast tutorial starts and true when that tutorial's main step
	/// finishes.
	/// </summary>
	private bool isPrologueEnd = true;
	/// <summary>
	/// Instances made by showShortCut, shown one at a time by showStoryCut and destroyed when the
	/// sequence ends.
	/// </summary>
	private List<GameObject> storyCuts = new List<GameObject>();
	/// <summary>
	/// Handle to the running showStoryCut, kept so a click can stop it and start a fresh one at the
	/// next cut.
	/// </summary>
	private Coroutine storyCutCoroutine = null;
	/// <summary>
	/// Gate for waitForInit: set true at once when there are no cuts to play, otherwise only after
	/// the last cut is destroyed.
	/// </summary>
	private bool showStoryCutEnd = false;

	private UnityEngine.Object[] all_Assets;
	private int stageIconCount;
	private int epIndex;
	private SkeletonAnimation sp_MyCha;
	private int mapLoadedLastIndex = -1;

    /// <summary>
    /// Called by bridgeCutComplete once the bridge animation finishes; a null value is allowed and
    /// skipped.
    /// </summary>
    public Action bridgeComplete;
    /// <summary>
    /// Builds the hidden bridge cut before Start runs, so showBridgeCut can use it on the first
    /// Set_Episode call.
    /// </summary>
    void Awake()
    {
        initializing = false;
        initBridgeCut();
    }

    void OnDestroy()
    {
        Destroy(bridgeCut);
    }
	
	// Use this for initialization
	void Start () {
        // The int conversions run before Init, so maxStageInEpisode is set before InitUserState
        // multiplies it into maxStageCount.
        Singleton<PopupManager>.instance.onEscapeAction = onEscape;
        Singleton<UIManager>.instance.maxStageInEpisode = Convert.ToInt32(MasterData.instance.startTable["episode_maxstage"].startvalue);
        Singleton<UIManager>.instance.heartCoolTime = Convert.ToInt32(MasterData.instance.startTable["heart_cooltime"].startvalue);
        Singleton<UIManager>.instance.heartMaxCount = Convert.ToInt32(MasterData.instance.startTable["heart_max"].startvalue);

        EpisodeManager.InitEpisodeManager();
		Init (-1);
	}

	/// <summary>
	/// _episode is 0-based, and -1 means first entry. That case sets b_FirstEnterEpisodeScene, so
	/// InitStageMap jumps to the player's max episode.
	/// </summary>
	public void Init(int _episode = -1, bool _bridge = false){

		if (_episode == -1) {
			Singleton<UIManager>.instance.b_FirstEnterEpisodeScene = true;
		}
		// Returning from in-game overrides any argument with the episode last played and cancels
		// the first-entry jump, even when _episode was -1.
		if(Singleton<UIManager>.instance.b_EnterEpisodeFromInGame)
		{
			_episode = GlobalDataManager.UserData.userCurEpisode;
			Singleton<UIManager>.instance.b_FirstEnterEpisodeScene = false;
			Singleton<UIManager>.instance.b_EnterEpisodeFromInGame = false;
		}
        ToS_lounge param = new ToS_lounge();
        // The server counts episodes from 1, so a -1 argument sends 0 and episode index 2 sends 3.
        param.episode = _episode + 1;
        Singleton<UIManager>.instance.clickPushBoard = false;
        Singleton<NetworkManager>.instance.sendPacket(param, (response) => {
            ToC_lounge res = response as ToC_lounge;
            // Set before any init step. waitForInit blocks on this flag until SetEpisodeUI clears
            // it at its end.
            initializing = true;
            
            // Order matters: InitUserState sets userMaxEpisode and userMaxStage, which
            // InitStageMap copies on first entry. InitAchievedEPQuest then reads the
            // userCurEpisode that InitStageMap may have set.
            InitUserState(res);
            InitStageMap(res); 
            InitAchievedEPQuest(res);
            InitEventState(res);
            InitPackage(res);
            // Reset only after InitAchievedEPQuest has read it, so a true value suppresses the
            // quest push for this one response.
            Singleton<UIManager>.instance.ignorePushBoard = false;

			// Both run from the same callback. waitForInit cannot get past its first wait until
			// SetEpisodeUI finishes.
			StartCoroutine(SetEpisodeUI(_bridge));
			StartCoroutine(waitForInit());
        });
	}

	/// <summary>
	/// The server sends max stage and episode counting from 1; they are stored 0-based. For
	/// example, maxStage 19 becomes userMaxStage 18.
	/// </summary>
	void InitUserState(ToC_lounge res)
	{
		GlobalDataManager.UserData.userMaxStage = res.maxStage - 1;
		GlobalDataManager.UserData.userMaxEpisode = res.maxEpisode - 1;
		GlobalDataManager.UserData.userCharCode = res.curCharCode;
		GlobalDataManager.UserData.userChargedRuby = res.chargedRuby;
		GlobalDataManager.UserData.userFreeRuby = res.freeRuby;
		GlobalDataManager.UserData.userChargedCoin = res.chargedCoin;
		GlobalDataManager.UserData.userFreeCoin = res.freeCoin;

        GlobalDataManager.maxEpisodeCount = res.maxEpOfGame;
		// Total stage count is episodes times stages per episode, for example 5 episodes at 17
		// stages gives 85. Set_StagePosition uses it to park icons past the end.
		GlobalDataManager.maxStageCount = GlobalDataManager.maxEpisodeCount * Singleton<UIManager>.instance.maxStageInEpisode;
		GlobalDataManager.mapType = res.mapType;
	}

	void InitStageMap(ToC_lounge res)
	{
		Singleton<UIManager>.instance.list_StageData = res.stages;
		// Only on first entry does the view jump to the furthest reached episode and stage. The
		// flag is cleared so later Init calls keep the current position.
		if (Singleton<UIManager>.instance.b_FirstEnterEpisodeScene) {
			
			Singleton<UIManager>.instance.b_FirstEnterEpisodeScene = false;
			
			GlobalDataManager.UserData.userCurEpisode = GlobalDataManager.UserData.userMaxEpisode;
			GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userMaxStage;
		}
		Singleton<UIManager>.instance.b_EnterEpisodeFromInGame = false;
		focusEpisode = GlobalDataManager.UserData.userCurEpisode;
	}

	/// <summary>
	/// Adds one push summarising completed episode quests: the count of quests and the first one,
	/// with a 1-based episode number.
	/// </summary>
	void InitAchievedEPQuest(ToC_lounge res)
	{
        if (Singleton<UIManager>.instance.ignorePushBoard)
            return;

		if (res.quest != null && res.quest.Count > 0) {
			PushBoard.PushData data = new PushBoard.PushData();
			data.pushType = PushBoard.PushType.quest;
			data.episodeNum = GlobalDataManager.UserData.userCurEpisode + 1;
			data.questCompleteCount = res.quest.Count;
			data.questData = res.quest[0];
			// The push board may not exist yet; the push is then dropped, not queued.
			if(EpisodeManager.pushBoard != null)
				EpisodeManager.pushBoard.addPush(data);
		}
	}

    void InitEventState(ToC_lounge res)
	{
		// Each UIManager list is cleared before refilling, so calling Init again replaces the data
		// instead of appending to it.
		Singleton<UIManager>.instance.list_BannerDetail.Clear();
		foreach (int bannerId in res.sysBannerEvents)
		{
			Singleton<UIManager>.instance.list_BannerDetail.Add(bannerId);
		}
		Singleton<UIManager>.instance.list_Banner.Clear();
		foreach (int bannerId in res.bannerEvents)
		{
			Singleton<UIManager>.instance.list_Banner.Add(bannerId);
		}
		Singleton<UIManager>.instance.list_Event.Clear();
		foreach (EventInfoData eventInfo in res.eventList)
		{
			// Every event is stamped with the local Unix time at which this response was handled.
			eventInfo.updTime = GOHelper.GetUnixTimeAtNow();
			Singleton<UIManager>.instance.list_Event.Add(eventInfo.eventId, eventInfo);
		}

		//퀘스트완료
		if (res.epQuestRwdCount > 0) {
			EpisodeManager.uiLeft.obj_QuestNew.Set_Badge(GoodsBadgeType.NEW);
		} else {
			EpisodeManager.uiLeft.obj_QuestNew.Set_Badge(GoodsBadgeType.NONE, true);
		}
		
		//신규캐릭터 및 PI 완성
		if (res.newCharCount > 0 || res.setCompRwdConut > 0) {
			EpisodeManager.SetCharacterBadge(true);
		}
		else{
			EpisodeManager.SetCharacterBadge(false);
		}
		//출석체크
		if(res.loginEvent != null )
		{
			// The roulette button is shown with its cooltime only while time remains; otherwise it
			// is hidden, but completeFlag is still passed.
			if(res.loginEvent.rmnTime > 0 )
			{
				EpisodeManager.uiRight.showRouletteBtn(true, res.loginEvent.cooltime, res.loginEvent.completeFlag);
			}else
			{
                EpisodeManager.uiRight.showRouletteBtn(false, 0, res.loginEvent.completeFlag);
			}
		}
		//스테이지 클리어 이벤트
		Singleton<UIManager>.instance.list_EventStageClearData.Clear();
		if( res.stageClearEvent != null)
		{
			Singleton<UIManager>.instance.list_EventStageClearData.AddRange(res.stageClearEvent);
		}
		EpisodeManager.uiRight.ShowStageClearEventBtn();

		//챌린지 이벤트
		if(res.challengeEvent != null )
		{
			EpisodeManager.uiRight.showChallengeIcon(res.challengeEvent.rank, res.challengeEvent.rmnTime);
		}
		
		//우편함 업데이트		
		Singleton<UIManager>.instance.newGiftCount = res.mailCount;
		EpisodeManager.SetMailBoxBadge();


		//겟챠 이벤트
		if(res.specialGachaEvent != null)
		{
			Singleton<UIManager>.instance.specialGachaData = res.specialGachaEvent;
			// packetTime records when this gacha data arrived locally; the badge shows EVENT only
			// while rmnTime converted to int is above zero.
			Singleton<UIManager>.instance.specialGachaData.packetTime = GOHelper.GetUnixTimeAtNow();
			int eventCoolTime = 0;
			eventCoolTime = Convert.ToInt32(res.specialGachaEvent.rmnTime);
			
			if(eventCoolTime > 0)
			{
				EpisodeManager.uiBottom.obj_GachaNew.Set_Badge(GoodsBadgeType.EVENT);
			}else
			{
				EpisodeManager.uiBottom.obj_GachaNew.Set_Badge(GoodsBadgeType.NONE, true);
			}
		}
		
		//상점 쿨타임
		Singleton<UIManager>.instance.list_SellCoolTime.Clear();
		if(res.sellInfo != null)
		{
			foreach(SellInfoCoolTime sellinfo in res.sellInfo)
			{
				// Each cooldown entry is stamped with arrival time and stored under its
				// productCode.
				sellinfo.packetTime = GOHelper.GetUnixTimeAtNow();
                Singleton<UIManager>.instance.list_SellCoolTime.Add(sellinfo.productCode, sellinfo);
			}
		}
		//성지상판
		if( res.mysteryBoxEvent != null ){
			// keyBlockGen mirrors whether a mystery box event exists. showMysteryBox is called in
			// both cases, including with null.
			GlobalDataManager.keyBlockGen = true;
		}else{
            GlobalDataManager.keyBlockGen = false;
		}
		EpisodeManager.uiRight.showMysteryBox(res.mysteryBoxEvent);

		Singleton<UIManager>.instance.list_MassMessage.Clear();
		if(res.massMessage != null)
		{
			// Queued here and consumed one at a time by ShowMassMessage during waitForInit.
			Singleton<UIManager>.instance.list_MassMessage.AddRange(res.massMessage);
		}
		Singleton<Notificator>.instance.updTime = GOHelper.GetUnixTimeAtNow();
		Singleton<Notificator>.instance.charSetCompTime = res.setRmnTime;
		Singleton<Notificator>.instance.charSetId = res.setId;
	}

	/// <summary>
	/// Rebuilds the left-side package buttons. Existing buttons are destroyed first, so a response
	/// without packageInfo leaves none.
	/// </summary>
	public void InitPackage(ToC_lounge res)
	{
		EpisodeManager.uiLeft.destroyPackages();

		if(res.packageInfo == null)
			return;

        //패키지 정보 순서 정렬.
        List<PackageData> sort = new List<PackageData>();
        // Master data for each package is collected and sorted with PackageData's own ordering,
        // which sets the display order.
        foreach (PackageInfo info in res.packageInfo)
        {
            PackageData data = MasterData.instance.getPackageData(info.code);
            sort.Add(data);
        }
        sort.Sort();

        for(int i=0; i<sort.Count; i++)
        {
            PackageInfo info = null;
            // For each sorted entry, the first server PackageInfo with the same code is found by
            // linear search, so duplicate codes all map to that first info.
            foreach(PackageInfo pInfo in res.packageInfo)
            {
                if(pInfo.code == sort[i].pg_code)
                {
                    info = pInfo;
                    break;
                }
            }

            // A sorted entry with no matching info stops the loop; packages added before it stay
            // on screen.
            if(info == null)
            {
                Debug.LogError("find info is null");
                return;
            }

            EpisodeManager.uiLeft.addPackage(sort[i], info);
        }
    }

    /// <summary>
    /// initializing is true from the lounge response until SetEpisodeUI ends. b_CompleteMassMessage
    /// becomes true once the mass message queue is empty.
    /// </summary>
    bool initializing = false;
    bool b_CompleteMassMessage = false;
	/// <summary>
	/// Runs the post-load sequence in a fixed order: wait for layout, close loading, guard input,
	/// then story cuts and mass messages. The tutorial check waits for the messages, and the popup
	/// chain waits for the story cuts.
	/// </summary>
	IEnumerator waitForInit()
	{
		yield return new WaitUntil(()=>!initializing);
		// Waiting one more frame lets the laid-out lounge render before the loading popup closes.
		yield return new WaitForEndOfFrame();
		Singleton<SceneManager>.instance.closeLoadingPopup();
		Singleton<PopupManager>.instance.enableGuard(true);
		showShortCut();
		ShowMassMessage();

		yield return new WaitUntil(() => b_CompleteMassMessage);
		CheckTutorial();
		
		Singleton<PopupManager>.instance.showTopPanel(true);

        yield return new WaitUntil(()=> showStoryCutEnd == true);
        // With no tutorial pending, the chain starts at notice detail and passes through each
        // popup state. Otherwise it skips straight to END.
        if(TutorialManager.type1Step == TutorialManager.Type1Step.noNeed && !GlobalDataManager.clearFromFinale)
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.NOTICEDETAIL);
        }
        else
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.END);
        }
    }

	/// <summary>
	/// End of the popup chain. It lifts the input guard, then starts the clear animation, the
	/// friend ranking request, the push board and the delayed package animation.
	/// </summary>
	void SetEpisodeOtherStage()
	{
		Singleton<PopupManager>.instance.enableGuard(false);
		StartCoroutine (Cor_PlayStageAnimation ());
		ShowFriendList();
		EpisodeManager.pushBoard.startOpen();
		StartCoroutine (leftCharBtnStart ());
	}

	IEnumerator leftCharBtnStart()
	{
		// The package animation starts 0.25 seconds later and is skipped if uiLeft is null.
		yield return new WaitForSeconds (0.25f);
		if(EpisodeManager.uiLeft != null)
			EpisodeManager.uiLeft.enablePackageAnim();
	}

	/// <summary>
	/// Plays the story cuts only after a finale clear. The flag is cleared at once so they play a
	/// single time.
	/// </summary>
	void showShortCut()
	{
		if(GlobalDataManager.clearFromFinale == false)
		{
			showStoryCutEnd = true;
			return;
		}

		GlobalDataManager.clearFromFinale = false;
		// disableEscapeKey is a counter. This increment is matched by the decrement at the end of
		// showStoryCut, including when no cuts are found.
		++Singleton<PopupManager>.instance.disableEscapeKey;
		showStoryCutEnd = false;
		int episodeIdx = GlobalDataManager.UserData.userCurEpisode + 1;
		int cutIdx = 1;

		// Loads numbered cuts until a load returns null. For userCurEpisode 0 it tries
		// StoryCut/EP_1-1, then EP_1-2, and so on.
		while(true)
		{
			string cutName = string.Format("EP_{0}-{1}", episodeIdx, cutIdx);
			GameObject obj = Singleton<ResourceManager>.instance.Load<GameObject>("StoryCut/" + cutName, cutName, false);
			if(obj == null)
				break;

			GameObject cutObj = Instantiate(obj, Singleton<PopupManager>.instance.frontPanel);
            GOHelper.setLayerRecursive(cutObj, LayerMask.NameToLayer("PopupLayer"));

			// Each cut has its tween target cleared, gets onClickStoryCut as its click handler,
			// and starts hidden.
			UIButton button = cutObj.GetComponent<UIButton>();
			if(button.tweenTarget != null)
				button.tweenTarget = null;
			button.onClick.Add(new EventDelegate( this.onClickStoryCut ));
			cutObj.gameObject.SetActive(false);
			storyCuts.Add(cutObj);

			++cutIdx;
		}

		currentIdx = 0;
		storyCutCoroutine = StartCoroutine( showStoryCut() );
	}

	/// <summary>
	/// Fades the current cut out and stops the running coroutine, whose own index step never runs.
	/// It then advances one cut and restarts showStoryCut, so the next cut appears at once.
	/// </summary>
	public void onClickStoryCut()
	{

		GameObject currentCut = storyCuts[currentIdx];
		TweenAlpha ta = currentCut.GetComponent<TweenAlpha>();
		ta.enabled = true;
		ta.PlayReverse();

		if(storyCutCoroutine != null)
			StopCoroutine(storyCutCoroutine);
		
		++currentIdx;
		storyCutCoroutine = StartCoroutine( showStoryCut() );
	}

	IEnumerator showStoryCut()
	{
		// Each cut fades in and stays for 200 seconds before fading out on its own. In practice a
		// click usually moves to the next cut.
		while(currentIdx < storyCuts.Count)
		{
			GameObject cut = storyCuts[currentIdx];
			cut.gameObject.SetActive(true);

			TweenAlpha ta = cut.GetComponent<TweenAlpha>();
			ta.ResetToBeginning();
			ta.enabled = true;
			ta.PlayForward();

			yield return new WaitForSeconds( 200f );
			ta.enabled = true;
			ta.PlayReverse();

			++currentIdx;
		}

		// The cuts are destroyed only after the last one. Then the end flag releases waitForInit
		// and escape is re-enabled.
		foreach(GameObject cut in storyCuts)
		{
			Destroy(cut);
		}
		storyCutCoroutine = null;
		showStoryCutEnd = true;
		--Singleton<PopupManager>.instance.disableEscapeKey;
	}

    /// <summary>
    /// Loads and instantiates the bridge cut under the popup front panel and moves it to the popup
    /// layer.
    /// </summary>
    void initBridgeCut()
    {
        GameObject obj = Singleton<ResourceManager>.instance.Load<GameObject>("BridgeCut", "BridgeCut", true);
        bridgeCut = Instantiate(obj, Singleton<PopupManager>.instance.frontPanel);
		GOHelper.setLayerRecursive(bridgeCut, LayerMask.NameToLayer("PopupLayer"));

        SkeletonAnimation bgAnim = bridgeCut.transform.Find("BG").GetComponent<SkeletonAnimation>();
        SkeletonAnimation charAnim = bridgeCut.transform.Find("Character").GetComponent<SkeletonAnimation>();
        // The panel's depth is used as the base sorting order: depth 100 gives BG 101 and
        // Character 102, so the character draws over its background.
        int panelOrder = Singleton<PopupManager>.instance.frontPanel.GetComponent<UIPanel>().depth;
        bgAnim.GetComponent<MeshRenderer>().sortingOrder = panelOrder + 1;
        charAnim.GetComponent<MeshRenderer>().sortingOrder = panelOrder + 2;

        bridgeCut.SetActive(false);
    }

    /// <summary>
    /// Plays both bridge animations once from the start and blocks escape until bridgeCutComplete.
    /// </summary>
    public void showBridgeCut()
    {
        Singleton<SoundManager>.instance.PlaySound("bridge_cut_fx");
        ++Singleton<PopupManager>.instance.disableEscapeKey;
        bridgeCut.SetActive(true);

        SkeletonAnimation bgAnim = bridgeCut.transform.Find("BG").GetComponent<SkeletonAnimation>();
        SkeletonAnimation charAnim = bridgeCut.transform.Find("Character").GetComponent<SkeletonAnimation>();
        
        bgAnim.AnimationState.SetAnimation(0, "animation", false);
        charAnim.AnimationState.SetAnimation(0, "animation", false);

        // The renderers stay off for this frame; bridgeCutMeshRenderOn turns them back on after
        // one yield.
        bgAnim.GetComponent<MeshRenderer>().enabled = false;
        charAnim.GetComponent<MeshRenderer>().enabled = false;

        StartCoroutine(bridgeCutMeshRenderOn());

        // Only the BG track's completion ends the cut, so the BG animation's length decides when
        // bridgeComplete fires.
        bgAnim.AnimationState.Complete += bridgeCutComplete;
    }

    /// <summary>
    /// Undoes showBridgeCut: re-enables escape and hides the cut. It then unsubscribes, so handlers
    /// do not pile up on the next show, and finally invokes bridgeComplete.
    /// </summary>
    public void bridgeCutComplete(Spine.TrackEntry entry)
    {
        --Singleton<PopupManager>.instance.disableEscapeKey;
        bridgeCut.SetActive(false);
        SkeletonAnimation bgAnim = bridgeCut.transform.Find("BG").GetComponent<SkeletonAnimation>();
        bgAnim.AnimationState.Complete -= bridgeCutComplete;
        if (bridgeComplete != null)
            bridgeComplete();
    }

    IEnumerator bridgeCutMeshRenderOn()
    {
        yield return null;
        SkeletonAnimation bgAnim = bridgeCut.transform.Find("BG").GetComponent<SkeletonAnimation>();
        SkeletonAnimation charAnim = bridgeCut.transform.Find("Character").GetComponent<SkeletonAnimation>();
        
        bgAnim.GetComponent<MeshRenderer>().enabled = true;
        charAnim.GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Opens the PrologueUI tutorial for the current tutorial step; it does nothing once the step
    /// is noNeed.
    /// </summary>
    void CheckTutorial () {
		if(TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
		{
			if(Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf)
				Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);

			PrologueUI popup = Singleton<PopupManager>.instance.Open<PrologueUI> ();
			GameObject popupObj = Resources.Load("Prefabs/Popup/PrologueUI") as GameObject;
			popup.initialize();
			popup.setTarget((int)TutorialManager.type1Step);
			popup.setText ((int)TutorialManager.type1Step);

            // The parents and sorting order of the first stage child and the character are
            // recorded so the episodeLast branch can put them back. The sorting order defaults to
            // 10 when there is no character.
            Transform stageIcon = obj_Stage.transform.GetChild(0);
            SkeletonAnimation character = obj_MyCha.sp_MyCha;
            Transform originalCharacterParent = null;
            int originalCharacterSortingOrder = 10;
            if(character != null)
            {
                originalCharacterParent = character.transform.parent;
                originalCharacterSortingOrder = character.GetComponent<MeshRenderer>().sortingOrder;
            }
            Transform originalStageIconParent = stageIcon.parent;

			if(TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast){
				isPrologueEnd = false;
                // At sub-step 1 of episodeLast, the character and stage icon are moved onto the
                // front panel and popup layer. The character is set one order above the panel, so
                // both show above the tutorial overlay.
                popup.onSubStepChange(delegate {
                    Singleton<PopupManager>.instance.activeBlur(false);
                    if (TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast && popup.subStep == 1)
                    {
                        int panelOrder = Singleton<PopupManager>.instance.frontPanel.GetComponent<UIPanel>().sortingOrder;
                        
                        character.transform.SetParent(Singleton<PopupManager>.instance.frontPanel);
                        stageIcon.SetParent(Singleton<PopupManager>.instance.frontPanel);
                        character.GetComponent<MeshRenderer>().sortingOrder = panelOrder + 1;
                        GOHelper.setLayerRecursive(character.transform, LayerMask.NameToLayer("PopupLayer"));
                        GOHelper.setLayerRecursive(stageIcon, LayerMask.NameToLayer("PopupLayer"));
                            
                        GOHelper.toggleActiveTwice(stageIcon);
                    }
                });
			}

			popup.onMainStepChange(
				delegate {
					// episodeStart finishes by loading map 1 of Episode0, advancing the tutorial
					// step, turning key blocks off and switching to the Ingame scene.
					if(TutorialManager.type1Step == TutorialManager.Type1Step.episodeStart){
						Singleton<PopupManager>.instance.Close<PrologueUI>();
						GlobalDataManager.episodeFilename = "Episode0";
						GlobalDataManager.mapIndex = 1;
						TutorialManager.advancedType1Step();
						GlobalDataManager.keyBlockGen = false;
						Singleton<SceneManager>.instance.ChangeScene("Ingame");
					}
					else if(TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast){
						// episodeLast finishes by marking the tutorial done, restoring the top
						// panel, and putting the character and stage icon back on their original
						// parents, sorting order and UI layer.
						TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
						if(!Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf)
							Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(true);


                        character.transform.SetParent(originalCharacterParent);
                        stageIcon.SetParent(originalStageIconParent);
                        character.GetComponent<MeshRenderer>().sortingOrder = originalCharacterSortingOrder;
                        GOHelper.setLayerRecursive(character.transform, LayerMask.NameToLayer("UI"));
                        GOHelper.setLayerRecursive(stageIcon, LayerMask.NameToLayer("UI"));
                        GOHelper.toggleActiveTwice(stageIcon);


                        Singleton<PopupManager>.instance.Close<PrologueUI>();
						isPrologueEnd = true;
					}
				}
			);			
			if(TutorialManager.type1Step == TutorialManager.Type1Step.episodeStart){
				return;
			}
		}
	}

	/// <summary>
	/// Loads the episode map into UIManager.mapData. The test path reads EpisodeTest.ep and adds
	/// its level count to maxStageCount.
	/// </summary>
	public IEnumerator SetMapData(bool b_Test = false)
	{
		if (b_Test) {
			ThemeFile file = new ThemeFile();
			yield return file.loadFromPersistentData (string.Format ("{0}.ep", "EpisodeTest"));
			GlobalDataManager.maxStageCount += file.levels.Count;
			Singleton<UIManager>.instance.mapData = file;
			file = null;
			yield break;
		}else {
			// mapData is cleared first, so it stays null when the file is missing.
			Singleton<UIManager> .instance.mapData =null;
			ThemeFile file = new ThemeFile ();

            // The file name uses the 1-based episode: userCurEpisode 0 reads Episode1.ep from
            // persistentDataPath.
            string fileName = string.Format("Episode{0}.ep",(GlobalDataManager.UserData.userCurEpisode + 1).ToString());
			string filePath = string.Format("{0}/{1}",Application.persistentDataPath, fileName);
			
			if (File.Exists (filePath)) {
				yield return file.loadFromPersistentData (fileName);
				Singleton<UIManager>.instance.mapData = file;
				Logger.Log("<color=green> "+fileName+" Map Count = "+file.levels.Count+" </color>");
			}
			yield break;
		}

	}

	/// <summary>
	/// Loads the map, resets the scroll view, then calls Set_Episode. Set_Episode sets the panel
	/// position itself after the reset.
	/// </summary>
	private IEnumerator SetEpisodeUI(bool _bridge = false)
	{
		if(GlobalDataManager.episodeFilename.Equals("EpisodeTest"))
		{
			yield return StartCoroutine(SetMapData(true));
		}else
		{
			yield return StartCoroutine(SetMapData(false));
		}

		scrollViewPanel.GetComponent<UIScrollView>().ResetPosition();

		Set_Episode (GlobalDataManager.UserData.userCurEpisode, GlobalDataManager.UserData.userCurStage, _bridge);

		EpisodeManager.uiRight.SortRightBtn ();
		EpisodeManager.uiBottom.SetBottomSpine();


		// The quest button is hidden when viewing an episode past the furthest one reached.
		if(GlobalDataManager.UserData.userCurEpisode > GlobalDataManager.UserData.userMaxEpisode)
		{
			EpisodeManager.uiLeft.questBtn.SetActive(false);
		}else
		{
			EpisodeManager.uiLeft.questBtn.SetActive(true);
		}
		// Clearing this releases waitForInit; it must stay the last step.
		initializing = false;
	}

	/// <summary>
	/// Order matters: Set_StagePosition fills list_StageIcon, Set_EpisodePanelPosition sorts it by
	/// height, and Set_Profile pairs friend profiles with the sorted list.
	/// </summary>
	public void Set_Episode(int episodeIndex, int focusStage, bool _showBridgeCut) {
        if(_showBridgeCut)
            showBridgeCut();
        episodeBG.Set_EpBG(episodeIndex);

		obj_Stage.SetActive (true);
		Set_StagePosition(focusStage);
		Set_EpisodePanelPosition(focusStage);
		Set_Profile();

        // 스타일 변경시점에 set해야 함
        if (!string.IsNullOrEmpty(GlobalDataManager.UserData.userCharCode)) {
			obj_MyCha.Set_MyChaSpine(GlobalDataManager.UserData.userCharCode);
			obj_MyProfile.Set_Profile(GlobalDataManager.UserData.userMaxStage);
		}
		obj_MyCha.Set_MyChaPosition(GlobalDataManager.UserData.userMaxStage);
		obj_MyProfile.Set_ProfilePosition(episodeIndex, GlobalDataManager.UserData.userMaxStage);
		
		obj_EpisodeLock.gameObject.SetActive (true);
		obj_EpisodeLock.Set_Position (episodeIndex);
		// The next episode counts as unlocked when the viewed episode is below the max, or when
		// the last stage of the max episode is cleared. Stage index (maxEpisode+1)*17-1 with
		// maxEpisode 1 is 33, the 17th stage of the second episode.
		bool episodeUnlock = GlobalDataManager.UserData.userCurEpisode < GlobalDataManager.UserData.userMaxEpisode || Singleton<UIManager>.instance.Check_StageClear((GlobalDataManager.UserData.userMaxEpisode+1)*17-1 );
		// On the final episode the wormhole is set to its final state whatever the unlock result.
		if (GlobalDataManager.UserData.userCurEpisode == GlobalDataManager.maxEpisodeCount - 1) {
			obj_EpisodeLock.Set_WormHoleOpen (false, false, true);
		}
		else if (episodeUnlock == true) {
			obj_EpisodeLock.Set_WormHoleOpen (true, false, false);
		}
		
		else {
			obj_EpisodeLock.Set_WormHoleOpen (false, false, false);
		}

		if(episodeUnlock)
		{
			if (GlobalDataManager.UserData.userCurEpisode == GlobalDataManager.maxEpisodeCount - 1) {
				obj_MyCha.Set_Visible(true);
				obj_MyProfile.Set_Visible(true);
			} else {
				// With the next episode open, the character is hidden, friend profiles are turned
				// off, and the player's profile is placed 85 units below that episode's lock.
				obj_MyCha.Set_Visible(false);
				obj_MyProfile.Set_Visible(true);
				obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile (false);
				obj_MyProfile.Set_ProfilePosition (STAGEPOSITION.EpisodeLockPosition.GetLockPosition (GlobalDataManager.UserData.userCurEpisode) + new Vector3 (0f, -85f, 0f));

			}
		}else{ // 최대 에피소드보다 더 큰 값이면, 에피소드 잠금아이콘, 캐릭터, 캐릭터 이름표 모두 숨김.
			if (GlobalDataManager.UserData.userCurEpisode > GlobalDataManager.UserData.userMaxEpisode) {
				obj_MyProfile.Set_Visible (false);
				obj_MyCha.Set_Visible (false);

			}else{ // 성에피소드보다 이전 에피소드면, 캐릭터, 캐릭터 이름표 보임.
				obj_MyProfile.Set_Visible (true);
				obj_MyCha.Set_Visible (true);
			}
		}
	}

	/// <summary>
	/// Gives each child StageIcon a consecutive global stage index starting at
	/// curEpisode*maxStageInEpisode. With 17 per episode, episode 2 starts at 34.
	/// </summary>
	void Set_StagePosition(int _focusIndex)
	{
		list_StageIcon.Clear();
		int rangeStart = GlobalDataManager.UserData.userCurEpisode * Singleton<UIManager>.instance.maxStageInEpisode;
		foreach(StageIcon child in obj_Stage.transform.GetComponentsInChildren<StageIcon>()) {
			if(rangeStart < GlobalDataManager.maxStageCount ) {
				child.Set_StageIcon(Singleton<UIManager>.instance.GetStageData(rangeStart));
				child.Set_StagePosition(STAGEPOSITION.StagePosition.GetStagePosition(rangeStart));
			} else {
				// Icons past the game's last stage are parked off screen at x=1000 and get no
				// stage data.
				child.Set_StagePosition(new Vector3(1000, 0, 0));
			}
			list_StageIcon.Add(child);
			++rangeStart;
		}

		// Only uncleared stage-clear events mark an icon. The event's stage number is 1-based,
		// hence the comparison with index+1.
		foreach (EventStageClearData _data in Singleton<UIManager>.instance.list_EventStageClearData) {
			for (int i=0;i<list_StageIcon.Count;i++) {
				if (_data.clearFlag==0 && _data.stage==list_StageIcon [i].index+1) {
					list_StageIcon [i].Set_StageClearEvent (true);
				}
			}
		}
	}

	/// <summary>
	/// Friend profile children are collected once and cached on the first call.
	/// </summary>
	void Set_Profile(){
		if (list_FriendProfile.Count <= 0) {
			FriendProfile[] list = obj_FriendProfile.transform.GetComponentsInChildren<FriendProfile> ();
			foreach (var item in list) {
				list_FriendProfile.Add(item);
			}
		}
		// Profile i is paired with the i-th icon in the height-sorted list. The player's furthest
		// stage gets -1 (no friends), other stages get friends placed 70 units above the icon, and
		// extra profiles get -1.
		for(int i = 0; i < list_FriendProfile.Count; i++) {
			if(i < list_StageIcon.Count) { 
				if (list_StageIcon [i].index == GlobalDataManager.UserData.userMaxStage) {
					list_FriendProfile [i].SetProfilesForStage (-1);
				} else { 
					list_FriendProfile [i].SetProfilesForStage(list_StageIcon[i].index);
					list_FriendProfile[i].transform.localPosition = STAGEPOSITION.StagePosition.GetStagePosition(list_StageIcon[i].index) + new Vector3(0, 70.0F, 0);
				}
			} else {
				list_FriendProfile[i].SetProfilesForStage(-1);
			}
		}
	}

	/// <summary>
	/// The clearance object goes 250 units above stage 16 of episode focusIndex/17. The panel may
	/// scroll at most to 500 units below it.
	/// </summary>
	void Set_EpisodePanelPosition(int focusIndex) {
		obj_Clearance.transform.localPosition = new Vector3(0, STAGEPOSITION.StagePosition.GetStagePosition(focusIndex / 17, 16).y + 250, 0);
		float panelLimitValue = obj_Clearance.transform.localPosition.y - 500.0F;

		list_StageIcon.Sort( delegate(StageIcon t1, StageIcon t2) { return t1.transform.localPosition.y.CompareTo(t2.transform.localPosition.y); });
		
		Vector3 newPosition = STAGEPOSITION.StagePosition.GetStagePosition(focusIndex);
		// The panel's local position and clipOffset move by the same amount in opposite
		// directions, so the clipped view slides to the focus stage. With focus y 400 and limit
		// 1000, the panel sits at y -400 with clip offset 400.
		if(newPosition.y < 0) {
            // 목표 y좌표값이 구조물하단보다 위에 있으면 이동 없음
			scrollViewPanel.transform.localPosition = Vector3.zero;
			scrollViewPanel.clipOffset = Vector2.zero;
		} else if(newPosition.y > panelLimitValue) {
            // Case: 높은 곳
			scrollViewPanel.transform.localPosition = new Vector3(0, -1 * panelLimitValue, 0);
			scrollViewPanel.clipOffset = new Vector2(0, panelLimitValue);
		} else {
            // Case: 낮은 곳
			scrollViewPanel.transform.localPosition = new Vector3(0, -1 * newPosition.y, 0);
			scrollViewPanel.clipOffset = new Vector2(0, newPosition.y);
		}
        // Both scroll colliders are reset to fixed heights of plus and minus 1800 whatever the
        // focus.
        collider_STTop.transform.localPosition = new Vector3(0, 1800, 0);
        collider_STBottom.transform.localPosition = new Vector3(0, -1800, 0);
    }
    /// <summary>
    /// Shows the first queued mass message and removes it. Closing that popup calls this method
    /// again, so the queue drains one popup at a time until the empty case sets
    /// b_CompleteMassMessage.
    /// </summary>
    public void ShowMassMessage()
    {
        if(Singleton<UIManager>.instance.list_MassMessage.Count > 0)
        {
            MassMessage data = Singleton<UIManager>.instance.list_MassMessage[0];

            // STR_KEY messages pass a localisation key and flag it as such; other types pass the
            // literal input text.
            bool rewardTypeIsMsgKey = data.msgType.Equals("STR_KEY");
            string msgText = data.msgType.Equals("STR_KEY") ? data.msgKey : data.msgInput;
            // A message with no reward type opens as REWARD; one with a reward type opens as
            // SYSTEM_OK_REWARD.
            SYSTEMPOPUP_TYPE rewardTypeToPopupType = string.IsNullOrEmpty(data.rewardType) ? SYSTEMPOPUP_TYPE.REWARD : SYSTEMPOPUP_TYPE.SYSTEM_OK_REWARD;
            
            PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
            popup.Init(rewardTypeToPopupType, false, 0f, null, delegate (GameObject obj) {
                ShowMassMessage();
            });

            popup.SetGachaReward(msgText, string.Empty, data.rewardType, data.rewardCode, data.rewardCount, rewardTypeIsMsgKey);
            Singleton<UIManager>.instance.list_MassMessage.Remove(data);
        }
        else
        {
            b_CompleteMassMessage = true;
        }
    }

    /// <summary>
    /// Dispatches the popup chain: notice detail, notice list, mystery box, alarm, review, then
    /// END. Each step calls back into this method, directly or from a popup callback, to move on;
    /// states not listed do nothing.
    /// </summary>
    public void SetEpisodePopupState(EPISODEPOPUP_STATE state)
    {
        switch (state)
        {
            case EPISODEPOPUP_STATE.NOTICEDETAIL: ShowNoticeDetailPopup(); break;
            case EPISODEPOPUP_STATE.NOTICELIST: ShowNoticePopup(); break;
            case EPISODEPOPUP_STATE.MYSTERYBOX: ShowMysteryBox(); break;
            case EPISODEPOPUP_STATE.ALARM: ShowAlarm(); break;
            case EPISODEPOPUP_STATE.REVIEW: ShowReview(); break;
            case EPISODEPOPUP_STATE.END: SetEpisodeOtherStage(); break;
        }
    }

    /// <summary>
    /// Skipped once b_FirstNoticePopup has been cleared by ShowNoticePopup.
    /// </summary>
    public void ShowNoticeDetailPopup()
    {
        if(!Singleton<UIManager>.instance.b_FirstNoticePopup)
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.NOTICELIST);
            return;
        }
        
        // The stored short date and today's short date are split on '/' and compared. The default
        // 1/1/1970 makes the first visit show the popups.
        string date = PlayerPrefs.GetString("TodayNoticeDetail", "1/1/1970");
        string[] today = date.Split('/');

        DateTime now = DateTime.Now;
        string[] todayDate = now.ToShortDateString().Split('/');

        if (!today.SequenceEqual(todayDate))
        {
            if (Singleton<UIManager>.instance.list_BannerDetail.Count > 0)
            {
                // Shows one detail banner and removes it. The popup callback re-enters
                // NOTICEDETAIL, so each pass shows the next banner.
                PopupNotice popup = Singleton<PopupManager>.instance.Open<PopupNotice>();
                popup.Init( delegate {
                    SetEpisodePopupState(EPISODEPOPUP_STATE.NOTICEDETAIL);
                }, Singleton<UIManager>.instance.list_BannerDetail[0]);
                Singleton<UIManager>.instance.list_BannerDetail.RemoveAt(0);
            }
            else
            {
                // Today's date is saved only once the detail banners run out, so they are not
                // shown again today.
                PlayerPrefs.SetString("TodayNoticeDetail", now.ToShortDateString());
                SetEpisodePopupState(EPISODEPOPUP_STATE.NOTICELIST);
            }
        }
        else
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.NOTICELIST);
        }
    }

    /// <summary>
    /// Shows the banner list popup once per session by clearing b_FirstNoticePopup, which also
    /// stops later detail notices.
    /// </summary>
    public void ShowNoticePopup()
    {
        if(!Singleton<UIManager>.instance.b_FirstNoticePopup)
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.MYSTERYBOX);
            return;
        }
        else
        {
            Singleton<UIManager>.instance.b_FirstNoticePopup = false;
        }
        
        string date = PlayerPrefs.GetString("TodayNotice", "1/1/1970");
        string[] today = date.Split('/');

        DateTime now = DateTime.Now;
        string[] todayDate = now.ToShortDateString().Split('/');

        if (!today.SequenceEqual(todayDate))
        {
            if (Singleton<UIManager>.instance.list_Banner.Count > 0)
            {
                PopupNotice popup = Singleton<PopupManager>.instance.Open<PopupNotice>();
                // -1 is passed in place of a single banner id for the list view.
                popup.Init(delegate
                {
                    SetEpisodePopupState(EPISODEPOPUP_STATE.MYSTERYBOX);
                }, -1);
            }
            else
            {
                SetEpisodePopupState(EPISODEPOPUP_STATE.MYSTERYBOX);
            }
        }
        else
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.MYSTERYBOX);
        }
    }

    public void ShowMysteryBox()
    {
        // Shown at most once per install: the PlayerPrefs flag is set before the popup opens, and
        // only while uiRight has a box state.
        int complete = PlayerPrefs.GetInt("mysteryComplete", 0);
        if (complete == 0 && EpisodeManager.uiRight.currentBoxState != null)
        {
            PlayerPrefs.SetInt("mysteryComplete", 1);
            PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
            popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f,
                delegate {
                    SetEpisodePopupState(EPISODEPOPUP_STATE.ALARM);
                }, 
                delegate (GameObject obj) 
                {
                    SetEpisodePopupState(EPISODEPOPUP_STATE.ALARM);
                });
            popup.SetSystemText("TODAYS_BT_DESC_4");            
        }
        else
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.ALARM);
        }
    }

    /// <summary>
    /// Shows alarms from the end of the list backwards, one per popup. Each close re-enters ALARM
    /// until the list is empty, then the chain moves to REVIEW.
    /// </summary>
    public void ShowAlarm()
    {
        if(Singleton<UIManager>.instance.list_Alarm.Count > 0)
        {
            PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
            popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, delegate(GameObject obj) {
                SetEpisodePopupState(EPISODEPOPUP_STATE.ALARM);
            });

            object data = Singleton<UIManager>.instance.list_Alarm[Singleton<UIManager>.instance.list_Alarm.Count - 1];
            // The text is chosen by exact runtime type; an alarm of any other type opens the popup
            // without setting text.
            if(data.GetType() == typeof(SnsRegReward))
            {
                SnsRegReward reward = data as SnsRegReward;
                popup.SetSystemText("POP_FBFIRST_LOGIN", GOHelper.GetRewardText(reward.rewardType, reward.rewardCode, reward.rewardCount));
            }
            else if(data.GetType() == typeof(SkillReward))
            {
                SkillReward reward = data as SkillReward;
                popup.SetSystemText(string.Empty, GOHelper.GetRewardText("ITEM", reward.itemCode, reward.itemCount));
            }

            Singleton<UIManager>.instance.list_Alarm.RemoveAt(Singleton<UIManager>.instance.list_Alarm.Count - 1);
        }
        else
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.REVIEW);
        }
    }

    /// <summary>
    /// Asks for a review once at userMaxStage 18 and once at 37 (both 0-based). The second prompt
    /// also sets ReviewComplete, which stops further checks.
    /// </summary>
    public void ShowReview()
    {

        int complete = PlayerPrefs.GetInt("ReviewComplete", 0);
        int review18 = PlayerPrefs.GetInt("Review18", 0);
        int review37 = PlayerPrefs.GetInt("Review37", 0);

        if (complete == 0) { 
		if (review18 == 0 && GlobalDataManager.UserData.userMaxStage == 18)
		{
			PlayerPrefs.SetInt("Review18", 1);
			PopupReview popup = Singleton<PopupManager>.instance.Open<PopupReview>();
                popup.SetCallBack(delegate
                {
                    SetEpisodePopupState(EPISODEPOPUP_STATE.END);
                });
		}		
		else if(review37 == 0 && GlobalDataManager.UserData.userMaxStage == 37)
		{
			PlayerPrefs.SetInt("Review37", 1);
			PlayerPrefs.SetInt("ReviewComplete", 1);
			PopupReview popup = Singleton<PopupManager>.instance.Open<PopupReview>();
                popup.SetCallBack(delegate
                {
                    SetEpisodePopupState(EPISODEPOPUP_STATE.END);
                });
		}
		else
		{
			SetEpisodePopupState(EPISODEPOPUP_STATE.END);
		}
        }else
        {
            SetEpisodePopupState(EPISODEPOPUP_STATE.END);
        }
    }
    
	/// <summary>
	/// One-shot: clears the showFriendPopup flag before requesting the friend ranking.
	/// </summary>
	void ShowFriendList()
	{
		if (Singleton<UIManager>.instance.showFriendPopup) {
			Singleton<UIManager>.instance.showFriendPopup = false;
			PopupFriendRank.sendFriendRanking ();
		}
	}

    /// <summary>
    /// Set by the StageAni cases and read by Cor_PlayStageAnimation: the icon whose stars animate,
    /// the icon that opens, and its stage data.
    /// </summary>
    private StageIcon icon_OpenAni = null;
    private StageIcon icon_StarAni = null;
    StageData aniStageData;

    IEnumerator StageAni_Case1()
    {
        foreach (StageIcon stageIcon in list_StageIcon)
        {
            if (Singleton<UIManager>.instance.lastClearStageIndex == stageIcon.index)
            {
                stageIcon.Set_Star(Singleton<UIManager>.instance.lastStageData.star);
                icon_StarAni = stageIcon;
                aniStageData = Singleton<UIManager>.instance.GetStageData(stageIcon.index);
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Next-stage case: the cleared icon gets the player, the open style and zero stars so stars
    /// animate in. The following icon is shown closed so it can animate open; the loop stops there.
    /// </summary>
    IEnumerator StageAni_Case2()
    {
        foreach (StageIcon stageIcon in list_StageIcon)
        {
            if (Singleton<UIManager>.instance.lastClearStageIndex == stageIcon.index) {
                obj_MyProfile.Set_ProfilePosition(stageIcon);
                obj_MyCha.Set_MyChaPosition(stageIcon.index);
                stageIcon.Style_AlreadyOpenStage();
                stageIcon.Set_Star(0);
                icon_StarAni = stageIcon;
                aniStageData = Singleton<UIManager>.instance.GetStageData (stageIcon.index);
            }
            if (Singleton<UIManager>.instance.lastClearStageIndex + 1 == stageIcon.index) {
                stageIcon.Style_CloseStage();
                icon_OpenAni = stageIcon;
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Replay case: the icon shows the star count from the previous result, so the animation runs
    /// from the old count to the new one.
    /// </summary>
    IEnumerator StageAni_Case3()
    {
        foreach (StageIcon stageIcon in list_StageIcon)
        {
            if (Singleton<UIManager>.instance.lastClearStageIndex == stageIcon.index)
            {
                stageIcon.Style_AlreadyOpenStage();
                stageIcon.Set_Star(Singleton<UIManager>.instance.lastStageData.star);
                icon_StarAni = stageIcon;
                aniStageData = Singleton<UIManager>.instance.GetStageData (stageIcon.index);
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Episode-end case: the player moves to the cleared icon, which shows an empty star background
    /// ready for the star animation.
    /// </summary>
    IEnumerator StageAni_Case4()
    {
        foreach (StageIcon stageIcon in list_StageIcon)
        {
            if (Singleton<UIManager>.instance.lastClearStageIndex == stageIcon.index)
            {
                obj_MyProfile.Set_ProfilePosition(stageIcon);
                obj_MyCha.Set_MyChaPosition(stageIcon.index);
                stageIcon.Style_AlreadyOpenStage();
                stageIcon.img_StarBG.SetActive(true); 
				stageIcon.Set_Star(0);
                icon_StarAni = stageIcon;
                aniStageData = Singleton<UIManager>.instance.GetStageData (stageIcon.index);
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Final-stage case: the last stage of the game is styled open with empty stars; the player is
    /// not moved.
    /// </summary>
    IEnumerator StageAni_Case5()
    {
        foreach (StageIcon stageIcon in list_StageIcon)
        {
            if (Singleton<UIManager>.instance.lastClearStageIndex == stageIcon.index)
			{
				icon_StarAni = stageIcon;
				stageIcon.Style_OpenStage(false);
				stageIcon.Set_Star(0);
				stageIcon.img_StarBG.SetActive(true); 
                aniStageData = Singleton<UIManager>.instance.GetStageData(stageIcon.index);
                break;
            }
        }
        yield break;
    }

	/// <summary>
	/// Plays the clear animation once per clear: -1 means nothing new, and the index is reset to -1
	/// at the end. The branch comes from nextStageOpenFlag, then firstEpisodeOpenFlag, then whether
	/// the index is the game's last stage (84 with 5 episodes).
	/// </summary>
	IEnumerator Cor_PlayStageAnimation()
	{
		if(Singleton<UIManager>.instance.lastClearStageIndex == -1)
			yield break;		

		Singleton<PopupManager>.instance.enableGuard(true);

		if(Singleton<UIManager>.instance.nextStageOpenFlag != 0) {
            // Case: 스테이지 2~16
			yield return StartCoroutine(StageAni_Case2());
		} else if (Singleton<UIManager>.instance.firstEpisodeOpenFlag != 1) {
            // Case: 스테이지 1, 18, 35...
            yield return StartCoroutine(StageAni_Case3());
        } else if (Singleton<UIManager>.instance.lastClearStageIndex == GlobalDataManager.maxEpisodeCount*17-1) {
            // Case: 최종 스테이지
            yield return StartCoroutine(StageAni_Case5());
		} else {
            // Case: 그 외 스테이지 Ex) 19, 20
            yield return StartCoroutine(StageAni_Case4());
		}

		Singleton<PopupManager>.instance.enableGuard(false);
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		EpisodeManager.pushBoard.setToFrontPanel (true);

		if(Singleton<UIManager>.instance.nextStageOpenFlag != 0) {
            // Case: 스테이지 2~16

            // 집토끼 패널 활성화 전에 하는 게 맞을듯. 활성화 시 Start 실행됨
            obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile(false);

            // The list is height-sorted as in Set_Profile, so this index finds the friend profile
            // shown above the cleared stage. It is hidden during the animation and refilled
            // afterwards if it was visible.
            int profileIndex = list_StageIcon.IndexOf(icon_StarAni);
			bool profileActive = false;
            if(list_FriendProfile[profileIndex].gameObject.activeSelf)
			{
				profileActive = true;
				list_FriendProfile[profileIndex].gameObject.SetActive(false);
			}

            // Holds until SceneManager reports that loading has finished before starting the star
            // animation.
            while (Singleton<SceneManager>.instance.b_SceneLoading)
                yield return null;

            // Stars run from 0 to the new count, then the next stage opens. After 0.68 seconds the
            // character and profile move from the current stage to the next.
            yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, 0, aniStageData.star));
			yield return StartCoroutine(Cor_PlayStageOpen(icon_OpenAni));

			yield return new WaitForSeconds(0.68f);
			obj_MyCha.MoveTo_Cha(GlobalDataManager.UserData.userCurStage, GlobalDataManager.UserData.userCurStage + 1);
			obj_MyProfile.MoveTo_Profile(GlobalDataManager.UserData.userCurStage, GlobalDataManager.UserData.userCurStage + 1);

			yield return new WaitForSeconds(1.1f);
			if(profileActive) {
                list_FriendProfile[profileIndex].SetProfilesForStage(icon_StarAni.index);
			}

            obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile(true);

			GOHelper.setCharacterAnimation(obj_MyCha.sp_MyCha, "JOY", false, false, 0);
			obj_MyCha.sp_MyCha.state.AddAnimation (0, "IDLE", true, 0.0f);
			yield return new WaitForSeconds(1f);
			Singleton<PopupManager>.instance.enableFrontGuard(false);	
			EpisodeManager.pushBoard.setToFrontPanel(false);

			// playprofile에 정보 넘기고 popup 노출하기 (admin과 동일)
			if( Singleton<UIManager>.instance.lastClearStageIndex + 1 == Singleton<UIManager>.instance.lastOpenStageIndex && !Singleton<UIManager>.instance.clickPushBoard )
			{
				GlobalDataManager.UserData.userCurStage++;
				PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage , null , ()=>Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001), false);
			}
            Singleton<UIManager>.instance.nextStageOpenFlag = 0;
		} else if (Singleton<UIManager>.instance.firstEpisodeOpenFlag != 1) {
            // Case: 스테이지 1
            while (Singleton<SceneManager>.instance.b_SceneLoading)
                yield return null;

            // 튜토리얼 직후에는 ssp_star1이 적용된 배경이 없는 상태로 오므로 별주우욱까지만 보여주면 됨
            // ssp_star1이 부족하다면, 별주우우욱~ 하는시간을 늘려야 할수도 있음
            if (icon_StarAni != null) {
                yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, Singleton<UIManager>.instance.lastStageData.star, aniStageData.star));
                yield return new WaitForSeconds(0.18f);
            }
            yield return new WaitForSeconds(0.5f); 
			Singleton<PopupManager>.instance.enableFrontGuard(false);
			EpisodeManager.pushBoard.setToFrontPanel(false);

			// playprofile에 정보 넘기고 popup 노출하기 (admin과 동일)
			if(Singleton<UIManager>.instance.lastOpenStageIndex % 17 != 0 && Singleton<UIManager>.instance.lastClearStageIndex+1 == Singleton<UIManager>.instance.lastOpenStageIndex && !Singleton<UIManager>.instance.clickPushBoard) 
			{
				GlobalDataManager.UserData.userCurStage++;
				PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage , null , ()=>Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001), false);
			}
		} else {
            // Case: 18스테이지, 35스테이지
            if(Singleton<UIManager>.instance.lastClearStageIndex == GlobalDataManager.maxEpisodeCount*17-1) {
                obj_EpisodeLock.Set_WormHoleOpen(false, false, true);
                obj_MyCha.Set_Visible(true);
                obj_MyProfile.Set_Visible(true);

                yield return StartCoroutine(StageAni_Case5());
                yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, 0, aniStageData.star));
                yield return new WaitForSeconds(0.68f);
                GOHelper.setCharacterAnimation(obj_MyCha.sp_MyCha, "JOY", false, true, 0);
                obj_MyCha.sp_MyCha.state.AddAnimation(0, "IDLE", true, 0.0f);

            } else {
                
                // Episode end: the wormhole starts closed. After the stars it opens with the
                // second flag set, the character jumps, and the profile moves to 85 units below
                // the lock of episode index/17.
                obj_EpisodeLock.Set_WormHoleOpen(false, false, false);
                obj_MyCha.Set_Visible(true);
                obj_MyProfile.Set_Visible(true);
                obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile(false);

                while (Singleton<SceneManager>.instance.b_SceneLoading)
                    yield return null;

                yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, 0, aniStageData.star));
                yield return new WaitForSeconds(0.68f);

                obj_EpisodeLock.Set_WormHoleOpen(true, true, false);
                yield return new WaitForSeconds(0.8f);

                obj_MyCha.JumpTo_Cha(icon_StarAni.index);
                obj_MyProfile.MoveTo_Profile(STAGEPOSITION.StagePosition.GetStagePosition(icon_StarAni.index),
                    STAGEPOSITION.EpisodeLockPosition.GetLockPosition(icon_StarAni.index / 17) + new Vector3(0.0f, -85.0f, 0.0f));

                yield return new WaitForSeconds(1f);
                obj_EpisodeLock.CheckEpisoceUnlock();
            }
            Singleton<PopupManager>.instance.enableFrontGuard(false);
            EpisodeManager.pushBoard.setToFrontPanel(false);
            // The -1 value sends later plays to the first-episode-open branch instead of the
            // episode-end one.
            Singleton<UIManager>.instance.firstEpisodeOpenFlag = -1;
        }
		Singleton<UIManager>.instance.lastClearStageIndex = -1;
	}
    
    /// <summary>
    /// Picks one transition animation from the old and new star counts: pre 1 and cur 3 plays
    /// Play_StageStar_1_3 after 0.5 seconds. Other pairs, such as cur not above pre, play nothing
    /// without waiting. cur is always written back to lastStageData.star.
    /// </summary>
    private IEnumerator Cor_PlayStarAnimation(StageIcon _icon, int pre, int cur)
    {
        switch (pre)
        {
            case 0:
                if (cur == 1) { yield return new WaitForSeconds(0.5f); _icon.Play_StageStar_1(); }
                else if (cur == 2) { yield return new WaitForSeconds(0.5f); _icon.Play_StageStar_2(); }
                else if (cur == 3) { yield return new WaitForSeconds(0.5f); _icon.Play_StageStar_3(); }
                break;
            case 1:
                if (cur == 2) { yield return new WaitForSeconds(0.5f); _icon.Play_StageStar_1_2(); }
                else if (cur == 3) { yield return new WaitForSeconds(0.5f); _icon.Play_StageStar_1_3(); }
                break;
            case 2:
                if (cur == 3) { yield return new WaitForSeconds(0.5f); _icon.Play_StageStar_2_3(); }
                break;
        }
        Singleton<UIManager>.instance.lastStageData.star = cur;
        yield return null;
    }

    private IEnumerator Cor_PlayTrophyAnimation(StageIcon _icon)
    {
		yield return null;
    }

    /// <summary>
    /// Waits 0.5 seconds, then plays the open animation on the given icon.
    /// </summary>
    private IEnumerator Cor_PlayStageOpen(StageIcon _icon)
    {
        yield return new WaitForSeconds(0.5f);
        _icon.Play_StageOpen();
    }

    /// <summary>
    /// Registered as the escape handler in Start. It opens a confirm popup whose last callback
    /// quits the application.
    /// </summary>
    public void onEscape()
    {
        PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
        popup.SetSystemText("CONFIRM_GAME_END");
        popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, delegate (GameObject obj) {
            Application.Quit();
        });
    }
}
