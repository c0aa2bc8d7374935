/*
 * Drives the character lobby screen: on start it asks the server for the player's owned characters
 * and collection states, then fills the equipped-character panel, the tab visuals and one of two
 * scrolling tables from that reply. The two dictionaries hold server data keyed by code, and the
 * two target lists hold the rows the tables show, so a table's cell index always maps to the same
 * index in its target list. Tab, filter and sort clicks rebuild the target list first, then sort
 * it, then push the new count to the table, which calls back per visible cell to fill it.
 * Follow-up popups (level-cap break, draw, collection) re-run Init(false) or the list builders
 * when they close, so the screen redraws without losing the current tab, filter or sort.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PanelCharacterList : MonoBehaviour
{
    /// <summary>
    /// Which table is shown; the default value MyBuddy is what reservedTab holds when no tab was
    /// passed in.
    /// </summary>
    public enum CharacterTableType
    {
        MyBuddy,
        BuddyList
    }
    
    /// <summary>
    /// The declared order matters: Show_SortList highlights list_SortTypeTxt[(int)sortType], so
    /// that array must be laid out LATEST, GRADE, LEVEL.
    /// </summary>
    private enum CharacterSortType
    {
        LATEST,
        GRADE,
        LEVEL,
    }
    
    /// <summary>
    /// Shared filter for both tables: TOTAL shows every active master entry, OWN only entries the
    /// player holds.
    /// </summary>
    private enum CharacterDataType
    {
        TOTAL,
        OWN,
    }

    public BTLabel txt_TabMyBuddy;
    public UISprite img_TabMyBuddyBg;
    public BTLabel txt_TabBuddyList;
    public UISprite img_TabBuddyListBg;

    public BadgeEvent obj_BadgeSetEffect;

    //1. My Buddy
    public GameObject obj_MyChaInfo;
    public GameObject obj_MyChaPos;
    public Spine.Unity.SkeletonAnimation spine_MyCha;
    public BTLabel txt_Star;
    public BTLabel txt_Name;
    public BTLabel txt_Lv;
    public BTLabel txt_Exp;
    public UIProgressBar pb_ExpGauge;
    public BTLabel txt_Score;
    public BTLabel txt_Skill;
    public GameObject obj_LevelLook;
    
    //2. List
    public UISprite img_ToggleTotal;
    public UISprite img_ToggleOwn;
    public GameObject obj_SortList;
    public TweenPosition tp_SortList;
    public BTLabel txt_SortList;
    public BTLabel[] list_SortTypeTxt;
    public BoxCollider[] list_SortTypeBtn;
    public GameObject obj_OnceLook;
    public CharacterSelectItem obj_BuddySelectItem;
    public CharacterItem obj_BuddySelectedItem;

    public UITableView tb_Buddy;
    public UITableView tb_Collection;

    /// <summary>
    /// Tab requested by the previous scene; copied into tableType only on a full Init.
    /// </summary>
    private CharacterTableType reservedTab;
    private CharacterSortType sortType;
    private CharacterTableType tableType;
    /// <summary>
    /// The character table and the collection table each keep their own filter, so switching tabs
    /// restores each table's last choice.
    /// </summary>
    private CharacterDataType charDataType;
    private CharacterDataType collectDataType;

	/// <summary>
	/// True while the sort drop-down is open or opening.
	/// </summary>
	private bool b_OpenSortList;
	/// <summary>
	/// True while the drop-down tween runs; every sort click is ignored until OnFinishedSortList
	/// clears it.
	/// </summary>
	private bool b_TweenSortList;
    
    /// <summary>
    /// Owned characters from the server, keyed by charCode; a missing key means the character is
    /// not owned.
    /// </summary>
    public Dictionary<string, CharacterData> list_Buddy = new Dictionary<string, CharacterData>();
    /// <summary>
    /// Collection states from the server, keyed by setId; a missing key means that set has no
    /// progress.
    /// </summary>
    public Dictionary<string, CollectionData> list_Collection = new Dictionary<string, CollectionData>();
    /// <summary>
    /// Rows of the character table in display order; cell i of tb_Buddy shows element i.
    /// </summary>
    public List<CharInfoData> list_TargetBuddy = new List<CharInfoData>();
    /// <summary>
    /// Rows of the collection table in display order; cell i of tb_Collection shows element i.
    /// </summary>
    public List<SetEffectData> list_TargetCollection = new List<SetEffectData>();

    /// <summary>
    /// Reads the tab passed between scenes and registers sound setup to run once the loading popup
    /// closes, so the music starts only after loading ends.
    /// </summary>
    private void Awake()
    {
        //1. TabType을 InterSceneData을 통해 읽어온다.
        var tabType = InterSceneData.getData("tabType");
        // With no stored value, reservedTab keeps its default of MyBuddy.
        if (tabType != null)
            this.reservedTab = (CharacterTableType)tabType;

        Singleton<SceneManager>.instance.setLoadingPopupClose(() =>
        {
            //1. 사운드 적용
            Singleton<SoundManager>.instance.importCharacterSceneSound();
            Singleton<SoundManager>.instance.PlayBGM("bgm_character", true, false);
        });
    }

    /// <summary>
    /// Sets up the character scene manager before Init so later calls through
    /// CharacterSceneManager.characterList have a target, then maps the escape key to the back
    /// button.
    /// </summary>
    void Start()
    {
        CharacterSceneManager.InitCharacterManager();
        Singleton<PopupManager>.instance.onEscapeAction = () =>
        {
            // The handler clears itself before leaving, so a second escape press during the scene
            // change cannot start another back transition.
            Singleton<PopupManager>.instance.onEscapeAction = null;
            Clicked_Back();
        };
        Init();
    }
    
	/// <summary>
	/// Requests the lobby data and rebuilds every view from the reply; pass false to keep the
	/// current tab, sort and filters when refreshing after a popup.
	/// </summary>
	public void Init(bool initFlag = true)
    {
        //1. 상태 초기화: 초기 상태인 경우에만
        if (initFlag)
        {
            // Only a full start applies the reserved tab and resets sort to LATEST and both
            // filters to TOTAL.
            this.tableType = this.reservedTab;
            sortType = CharacterSortType.LATEST;
            charDataType = CharacterDataType.TOTAL;
            collectDataType = CharacterDataType.TOTAL;
        }

        //2. MyBuddy 정보 요청
        var reqMybuddyscene = new ToS_mybuddyscene();
        Singleton<NetworkManager>.instance.sendPacket(reqMybuddyscene, (res) =>
        {
            var resMybuddyscene = res as ToC_mybuddyscene;

            list_Buddy.Clear();
            // Dictionary.Add throws on a repeated key, so the reply must not hold the same
            // charCode or setId twice.
            foreach (var character in resMybuddyscene.myBuddy)
                list_Buddy.Add(character.charCode, character);

            list_Collection.Clear();
            foreach (var collection in resMybuddyscene.collection)
            {
                //1. 세트효과 갱신 시간을 추가함
                collection.updTime = GOHelper.GetUnixTimeAtNow();

                list_Collection.Add(collection.setId, collection);
            }

            // Depth and position are set before Set_NewCollectingBadge picks the badge state.
            obj_BadgeSetEffect.Set_Depth(10);
            obj_BadgeSetEffect.Set_Position(new Vector3(162f, -316f, 0f));
            Set_NewCollectingBadge();

            // Order matters: Set_Tab builds and sorts the list for the chosen tab, then Set_Toggle
            // draws the filter of that tab.
            Set_MyCha();
            Set_Tab();
            Set_Toggle();

            int t3char = PlayerPrefs.GetInt("t3char", -1);
            // -1 means the tutorial was never shown on this device; saving 1 afterwards makes it
            // show only once automatically.
            if (t3char == -1)
            {
                StartCoroutine(ShowTutorial());
                PlayerPrefs.SetInt("t3char", 1);
            }
            
			// Closed inside the reply handler, so the loading popup stays up until all views are
			// filled.
			Singleton<SceneManager>.instance.closeLoadingPopup();
        });
    }

    /// <summary>
    /// Shows the NEW badge when at least one collection has rwdState 1; the loop stops at the first
    /// such entry.
    /// </summary>
    public void Set_NewCollectingBadge()
    {
        bool isNew = false;
        foreach(var item in list_Collection)
        {
            //1. 세트효과 갱신 시간을 추가함
            item.Value.updTime = GOHelper.GetUnixTimeAtNow();

            if(item.Value.rwdState == 1)
            {
                isNew = true;
                break;
            }
        }

        if(isNew) obj_BadgeSetEffect.Set_Badge(GoodsBadgeType.NEW, false);
        else obj_BadgeSetEffect.Set_Badge(GoodsBadgeType.NONE, false);
    }

    /// <summary>
    /// Fills the equipped-character panel from list_Buddy, or hides it when the equipped code is
    /// not among the owned characters.
    /// </summary>
    public void Set_MyCha()
    {
        //1. 캐릭터 정보가 없는 경우: 0번 기본 인덱스의 캐릭터가 설정되지 않는다. 한번이라도 장착시켜두지 않으면...
        if (!list_Buddy.ContainsKey(GlobalDataManager.UserData.userCharCode))
        {
            this.obj_MyChaInfo.SetActive(false);
        }
        else
        {
            this.obj_MyChaInfo.SetActive(true);
            
            // Destroys the previous spine model first, so repeated refreshes after a break or draw
            // never stack models.
            if(this.spine_MyCha != null)
            {
                UnityEngine.GameObject.Destroy(this.spine_MyCha.gameObject);
                this.spine_MyCha = null;
            }
            
            CharacterData charData = list_Buddy[GlobalDataManager.UserData.userCharCode];
            // Level is derived from total exp and grade, while max_lv also depends on how many cap
            // breaks were done; max_break is the highest break count this grade allows.
            int current_lv = MasterData.instance.getLevel(charData.exp, charData.tierNo);
            int max_lv = MasterData.instance.getMaxLv(charData.tierNo, charData.breakCount);
            int max_break = MasterData.instance.GetCharGradeData(charData.tierNo).limitcount;

            //2. 창에 쓰일 내 캐릭터 설정
            this.spine_MyCha = GOHelper.InstantiateCharacter(
                charData.charCode,
                this.obj_MyChaPos.transform.parent,
                this.obj_MyChaPos.transform.localPosition,
                new Vector3(0.5f, 0.5f, 1f), 105
                );
                
            this.txt_Star.text = charData.tierNo.ToString();
            this.txt_Name.text = charData.charCode;
            MasterData.instance.setSkillData(txt_Skill, charData.charCode, charData.breakCount);
            this.obj_LevelLook.SetActive(false);
            // Both exp colors are reset on every call because the locked branch below overrides
            // them.
            this.txt_Exp.color = new Color(1f, 1f, 1f, 1f);
            this.txt_Exp.effectColor = new Color(0.4706f, 0.0196f, 0.0196f, 1f);
                
            //4. BreakUp을 기다려야 하는 경우를 확인
            if (current_lv > max_lv)
            {
                // This branch runs when exp would give more levels than the cap allows. Example:
                // exp worth level 32, cap 30: the stored level and its score are shown; with
                // breakCount 1 of max_break 3 the lock button appears and the gauge reads full,
                // while at breakCount 3 the max-level text is shown instead.
                this.txt_Lv.Format("COM_LV", charData.level);
                this.txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(charData.tierNo, charData.level));
                //break up 불가능한 경우가 최대 접근성 및 최대 레벨에 해당
                if (charData.breakCount == max_break)
                {
                    // No further cap break is possible, so the character is fully maxed.
                    this.txt_Exp.text = MasterData.instance.getString("BUDDY_LEVEL_MAX2");
                    this.pb_ExpGauge.value = 1f;
                }
                else
                {
                    // A break is still possible: shows the lock button that opens Clicked_LookLv,
                    // plus a full gauge with highlight colors.
                    this.obj_LevelLook.SetActive(true);
                    this.txt_Exp.text = string.Format("<<  {0:P0}", 1f);
                    this.txt_Exp.color = new Color(0.7843f, 0.2353f, 0.098f, 1f);
                    this.txt_Exp.effectColor = new Color(0.9882f, 0.9725f, 0.4392f, 1f);
                    this.pb_ExpGauge.value = 1f;
                }
            }
            //5. 일반 레벨인 경우
            else
            {
                // Within the cap: level and score come from the exp-derived level, and the gauge
                // shows progress in that level, e.g. a ratio of 0.45 prints as a whole percentage
                // of 45 and fills the bar to 0.45.
                this.txt_Lv.Format("COM_LV", current_lv);
                this.txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(charData.tierNo, current_lv));
                float lv_ratio = MasterData.instance.getCurrentExpRatio(charData.exp, charData.tierNo);
                this.txt_Exp.text = string.Format("{0:P0}", lv_ratio);
                this.pb_ExpGauge.value = lv_ratio;
            }
        }
    }
    
    /// <summary>
    /// Applies tab visuals, shows the matching table and widgets, and rebuilds that table's rows;
    /// the other table is hidden but keeps its data.
    /// </summary>
    void Set_Tab()
    {
        if (tableType == CharacterTableType.MyBuddy)
        {
            img_TabMyBuddyBg.spriteName = "tap_L_on";
            img_TabBuddyListBg.spriteName = "tap_R_off";

            txt_TabMyBuddy.color = new Color(252f/255f, 219f/255f, 61f/255f, 1f);
            txt_TabBuddyList.color = new Color(179f/255f, 210f/255f, 241f/255f, 1f);
            
            // Only the character table gets the sort button; the collection tab shows obj_OnceLook
            // instead.
            tb_Buddy.gameObject.SetActive(true);
            tb_Collection.gameObject.SetActive(false);
            obj_SortList.SetActive(true);
            obj_OnceLook.SetActive(false);
                        
            //1. 리스트 값 설정
            Set_CharacterListData();
            //2. 정렬 및 캐릭터 개수 설정
            Sort_CharacterList();
            //3. 선택된 캐릭터 리셋
            Clicked_UnselectedCharacter();
        }
        else
        {
            img_TabMyBuddyBg.spriteName = "tap_L_off";
            img_TabBuddyListBg.spriteName = "tap_R_on";

            txt_TabMyBuddy.color = new Color(179f/255f, 210f/255f, 241f/255f, 1f);
            txt_TabBuddyList.color = new Color(252f/255f, 219f/255f, 61f/255f, 1f);

            tb_Buddy.gameObject.SetActive(false);
            tb_Collection.gameObject.SetActive(true);
            obj_SortList.SetActive(false);
            obj_OnceLook.SetActive(true);
                        
            //1. 콜렉션 값 설정
            Set_CollectionListData();
            //2. 정렬 및 캐릭터 개수 설정
            Sort_CollectionList();
        }
        
        Set_Toggle();
    }
    
    void Set_Toggle()
    {
        // Chooses the filter of the tab in view, since each tab keeps its own.
        CharacterDataType t = tableType == CharacterTableType.MyBuddy ? charDataType : collectDataType;

        if(t == CharacterDataType.TOTAL)
        {
            this.img_ToggleTotal.gameObject.SetActive(true);
            this.img_ToggleOwn.gameObject.SetActive(false);
        }
        else
        {
            this.img_ToggleTotal.gameObject.SetActive(false);
            this.img_ToggleOwn.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Rebuilds the collection rows from master set-effect data, filtered by collectDataType, and
    /// resets the table to the first cell.
    /// </summary>
    void Set_CollectionListData()
    {
        //1. 리스트 값 설정
        Sort_CollectionList();

        list_TargetCollection.Clear();

        // Sorting the master list in place first means the copied rows already come out in display
        // order.
        if(collectDataType == CharacterDataType.TOTAL)
            list_TargetCollection.AddRange(MasterData.instance.getSetEffectData());
        else
        {
            // OWN keeps only sets whose setid has an entry in list_Collection.
            foreach (var item in MasterData.instance.getSetEffectData())
            {
                //1. 보유하고 있는 경우만
                if(list_Collection.ContainsKey(item.setid) == true)
                    list_TargetCollection.Add(item);
            }
        }
        
        // The cell count must follow the row rebuild, or the table would ask
        // UpdateCellForCollection for stale indexes.
        tb_Collection.SetCellCount(list_TargetCollection.Count);
        tb_Collection.SetFocusCellItemIndex(0, false);
    }

    /// <summary>
    /// Rebuilds the character rows in master-data order; Sort_CharacterList must follow to order
    /// them and update the table.
    /// </summary>
    void Set_CharacterListData()
    {
        //1. 캐릭터 리스트
        list_TargetBuddy.Clear();
        // Entries whose active value is not 1 are left out under both filters.
        if(charDataType == CharacterDataType.TOTAL)
        {
            //1. MasterData에 등록된 캐릭터 리스트를 통해서 순차적으로 리스트에 표시한다.
            foreach(var item in MasterData.instance.GetCharInfoDataList())
            {
                //1. 설정 값이 1인 경우에만
                if(item.active == 1)
                    list_TargetBuddy.Add(item);
            }
        }
        else
        {
            // OWN also needs the charcode in list_Buddy.
            foreach(var item in MasterData.instance.GetCharInfoDataList())
            {
                //1. 설정 값이 1이고, 보유한 경우에만
                if(item.active == 1 && list_Buddy.ContainsKey(item.charcode) == true)
                    list_TargetBuddy.Add(item);
            }
        }
    }

    /// <summary>
    /// Sorts list_TargetBuddy in place by the current sort type, then sets the table's cell count
    /// and focuses the first cell.
    /// </summary>
    void Sort_CharacterList()
    {
        // The label text is built from the enum name, e.g. GRADE gives "BUDDY_SORT_GRADE".
        this.txt_SortList.text = ("BUDDY_SORT_" + sortType.ToString());
        switch (sortType)
        {
            case CharacterSortType.LATEST:
                Sort_CharacterListOrderByLatest();
                break;
            case CharacterSortType.GRADE:
                Sort_CharacterListOrderByGrade();
                break;
            case CharacterSortType.LEVEL:
                Sort_CharacterListOrderByLevel();
                break;
        }

        // The count is set after sorting so the cell callbacks read rows in their final order.
        tb_Buddy.SetCellCount(list_TargetBuddy.Count);
        tb_Buddy.SetFocusCellItemIndex(0, false);
    }

    void Sort_CharacterListOrderByLatest()
    {
        // Owned characters come first, newest acqTime first; unowned ones follow, highest tier
        // first. Example: owned A (acqTime 200), owned B (100), unowned C (tier 5) sort as A, B,
        // C.
        list_TargetBuddy.Sort((CharInfoData a, CharInfoData b) => 
        {
            //1. 보유를 하지 않았다면 승급도 순으로
            if(list_Buddy.ContainsKey(a.charcode) == false)
            {
                if(list_Buddy.ContainsKey(b.charcode) == false)
                {
                    if (a.tier > b.tier)
                        return -1;
                
                    else if (a.tier == b.tier)
                        return 0;
                
                    else
                        return 1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                CharacterData aData = list_Buddy[a.charcode];

                if(list_Buddy.ContainsKey(b.charcode) == false)
                {
                    return -1;
                }
                else
                {
                    // A larger acqTime sorts earlier.
                    if (aData.acqTime > list_Buddy[b.charcode].acqTime)
                        return -1;
                
                    else if (aData.acqTime < list_Buddy[b.charcode].acqTime)
                        return 1;
                
                    else
                        return 0;
                }
            }
        });
    }

    void Sort_CharacterListOrderByGrade()
    {
        // Orders by tier only, highest first, whether or not the character is owned.
        list_TargetBuddy.Sort((CharInfoData a, CharInfoData b) => 
        {
            if (a.tier > b.tier)
                return -1;
		
            else if (a.tier < b.tier)
                return 1;
		
            else
                return 0;
        });
    }

    void Sort_CharacterListOrderByLevel()
    {
        // Owned characters come first, ordered by exp, which is what the level is derived from;
        // unowned follow by tier as in the latest sort.
        list_TargetBuddy.Sort((CharInfoData a, CharInfoData b) => 
        {
            //1. 보유를 하지 않았다면 승급도 순으로
            if(list_Buddy.ContainsKey(a.charcode) == false)
            {
                if(list_Buddy.ContainsKey(b.charcode) == false)
                {
                    if (a.tier > b.tier)
                        return -1;
                
                    else if (a.tier == b.tier)
                        return 0;
                
                    else
                        return 1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                CharacterData aData = list_Buddy[a.charcode];

                if(list_Buddy.ContainsKey(b.charcode) == false)
                {
                    return -1;
                }
                else
                {
                    // Example: owned exp 800 sorts ahead of owned exp 500.
                    if (aData.exp > list_Buddy[b.charcode].exp)
                        return -1;
                    
                    else if (aData.exp < list_Buddy[b.charcode].exp)
                        return 1;
                    
                    else
                    {
                        // Equal exp falls back to charcode comparison, the greater code first,
                        // e.g. "b" before "a".
                        if(a.charcode.CompareTo(b.charcode) > 0)
                            return -1;
                        else
                            return a.charcode.CompareTo(b.charcode) < 0 ? 1 : 0;
                    }
                }
            }
        });
    }
    
    /// <summary>
    /// Sorts MasterData's set-effect list itself in place, so the order stays in that shared list
    /// and Set_CollectionListData copies it as is.
    /// </summary>
    void Sort_CollectionList()
    {
        MasterData.instance.getSetEffectData().Sort((SetEffectData a, SetEffectData b) => 
        {
            CollectionData aData = null;
            CollectionData bData = null;

            if(list_Collection.ContainsKey(a.setid) == true)
                aData = list_Collection[a.setid];

            if(list_Collection.ContainsKey(b.setid) == true)
                bData = list_Collection[b.setid];

            // Both owned: rwdState 1 first, then 2, then any other state; within the same group
            // the higher tierNo comes first.
            if(aData != null && bData != null)
            {
                if(aData.rwdState == 1 && bData.rwdState == 1)
                {
                    if(aData.tierNo > bData.tierNo)
                        return -1;
                    else if(aData.tierNo == bData.tierNo)
                        return 0;
                    else
                        return 1;
                }
                else if(aData.rwdState == 1)
                {
                    return -1;
                }
                else if(bData.rwdState == 1)
                {
                    return 1;
                }
                else
                {
                    if(aData.rwdState == 2 && bData.rwdState == 2)
                    {
                        if(aData.tierNo > bData.tierNo)
                            return -1;
                        else if(aData.tierNo == bData.tierNo)
                            return 0;
                        else
                            return 1;
                    }
                    else if(aData.rwdState == 2)
                    {
                        return -1;
                    }
                    else if(bData.rwdState == 2)
                    {
                        return 1;
                    }
                    else
                    {
                        if(aData.tierNo > bData.tierNo)
                            return -1;
                        else if(aData.tierNo == bData.tierNo)
                            return 0;
                        else
                            return 1;
                    }
                }
            }
            else if(aData != null)
            {
                // An owned set always sorts ahead of one with no collection entry.
                return -1;
            }
            else if(bData != null)
            {
                return 1;
            }
            else
            {
                // Neither owned: ordered by the master tier, highest first.
                if (a.tier > b.tier)
                    return -1;
                else if (a.tier == b.tier)
                    return 0;
                else
                    return 1;
            }
        }); 
    }

	/// <summary>
	/// Highlights the current sort entry and starts the drop-down slide in from y 154 to 0.
	/// </summary>
	private void Show_SortList()
	{
        // Set before the tween so clicks are blocked until OnFinishedSortList runs.
        this.b_TweenSortList = true;
        
        // The highlight index is the enum value, e.g. GRADE highlights element 1.
        for (int i = 0; i < this.list_SortTypeTxt.Length; i++)
            if (i == (int)this.sortType)
                this.list_SortTypeTxt[i].color = new Color(255f/255f, 215f/255f, 55f/255f, 1f);
            else
                this.list_SortTypeTxt[i].color = new Color(255f/255f, 255f/255f, 255f/255f, 1f);

        // ResetToBeginning after setting from and to restarts the tween from the new start point.
        this.tp_SortList.from = new Vector3(0f, 154f, 0f);
		this.tp_SortList.to = new Vector3(0f, 0f, 0f);
		this.tp_SortList.enabled = true;
		this.tp_SortList.ResetToBeginning();
    }

	/// <summary>
	/// Slides the drop-down back from y 0 to 154, blocking clicks while it moves.
	/// </summary>
	private void Hide_SortList()
	{
        this.b_TweenSortList = true;

        this.tp_SortList.from = new Vector3(0f, 0f, 0f);
        this.tp_SortList.to = new Vector3(0f, 154f, 0f);
        this.tp_SortList.enabled = true;
        this.tp_SortList.ResetToBeginning();
	}

    /// <summary>
    /// Clears the busy flag and turns the sort buttons' colliders on only if the list is now open,
    /// so a hidden list takes no clicks.
    /// </summary>
    public void OnFinishedSortList()
    {
        this.b_TweenSortList = false;
        for (int i = 0; i < this.list_SortTypeBtn.Length; i++)
            this.list_SortTypeBtn[i].enabled = this.b_OpenSortList;
    }
    
    /// <summary>
    /// Shows the tutorial pages in a texture scroller popup after a short wait, with the escape key
    /// blocked until the scroller closes.
    /// </summary>
    public IEnumerator ShowTutorial()
    {
        // A counter rather than a flag; the close action lowers it by one, so nested blockers stay
        // balanced.
        Singleton<PopupManager>.instance.disableEscapeKey++;
        Singleton<PopupManager>.instance.enableFrontGuard(true);
        //1. 창이 닫힌 다음에 
        yield return new WaitForSeconds(0.3f);
        // The front guard blocks input only during the 0.3 second wait.
        Singleton<PopupManager>.instance.enableFrontGuard(false);
        
        string path = "Prefabs/TutorialType3/Character/";

        // The scroller is parented to PopupManager and moved to the popup layer so it draws with
        // other popups.
        var prefab = Resources.Load("Prefabs/Popup/TextureScroller") as GameObject;
        var tsObj = Singleton<ResourceManager>.instance.Instantiate(prefab, Singleton<PopupManager>.instance.transform);
        GOHelper.setLayerRecursive(tsObj, LayerMask.NameToLayer("PopupLayer"));
        var ts = tsObj.GetComponent<TextureScroller>();

        // Every page prefab in the folder is loaded; the array entries are then swapped for their
        // instances under the scroller, keeping each prefab's name.
        var objs = Resources.LoadAll<GameObject>(path);
        if(objs != null && objs.Length > 0)
        {
            for(int i = 0; i < objs.Length; ++i)
            {
                prefab = objs[i];
                objs[i] = Singleton<ResourceManager>.instance.Instantiate(prefab, ts.transform);
                objs[i].name = prefab.name;
            }
        }
        
        ts.initObjs(objs);
        // This is the only place the escape-key counter raised above is lowered.
        ts.closeAction = () =>
        {
            Singleton<PopupManager>.instance.disableEscapeKey--;
        };
        
        yield break;
    }

    /// <summary>
    /// Table callback that fills one character cell; indexes past the row list are ignored.
    /// </summary>
    public void UpdateCellForBuddy(int index, GameObject obj)
    {
        if(index < list_TargetBuddy.Count)
        {
            var slot = obj.GetComponent<CharacterItem>();
            if(slot != null)
            {
                slot.Set_CallBack(CallBackSelectedCharacter); //1. 한번만 설정해줬으면 되어서...
                // charData stays null for an unowned character, and the cell gets that null along
                // with the master entry.
                CharacterData charData = null;
                if(list_Buddy.ContainsKey(list_TargetBuddy[index].charcode) == true)
                    charData = list_Buddy[list_TargetBuddy[index].charcode];
                slot.Set_CharacterInfo(index, list_TargetBuddy[index], charData);
            }
        }
    }

    /// <summary>
    /// Table callback that fills one collection cell; collData is null when the set has no server
    /// entry.
    /// </summary>
    public void UpdateCellForCollection(int index, GameObject obj)
    {
        if(index < list_TargetCollection.Count)
        {
            var slot = obj.GetComponent<CollectionItem>();
            if(slot != null)
            {
                CollectionData collData = null;
                if(list_Collection.ContainsKey(list_TargetCollection[index].setid) == true)
                    collData = list_Collection[list_TargetCollection[index].setid];
                slot.Set_CollcectionInfo(index, list_TargetCollection[index], collData);
            }
        }
    }

    public void Clicked_Tutorial()
    {
        StartCoroutine(ShowTutorial());
    }

    /// <summary>
    /// Starts the guarded return to the episode scene; also run by the escape action set in Start.
    /// </summary>
    public void Clicked_Back()
    {
        StartCoroutine(Cor_ClickedBack());
    }

    IEnumerator Cor_ClickedBack()
    {
        // The guard blocks input for 0.3 seconds before the scene changes to "Episode".
        Singleton<PopupManager>.instance.enableFrontGuard(true);
        yield return new WaitForSeconds(0.3f);
        Singleton<PopupManager>.instance.enableFrontGuard(false);
        Singleton<SceneManager>.instance.ChangeScene("Episode", null);
    }

    /// <summary>
    /// Opens the level-cap break popup for the equipped character; does nothing if that character
    /// is not owned.
    /// </summary>
    public void Clicked_LookLv()
    {
        //1. 이미 보유하고 있는 캐릭터의 경우에만
        if(list_Buddy.ContainsKey(GlobalDataManager.UserData.userCharCode) == true)
        {
            CharacterData myData = list_Buddy[GlobalDataManager.UserData.userCharCode];
            var charBreak = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
            charBreak.Init(SYSTEMPOPUP_TYPE.CHARACTERBREAK, false, 0f, null, 
                (obj) => {
                    // The cost is for the next break. Example: breakCount 1 asks GetBreakCost(2);
                    // with 300 coins and a cost of 500 the shop path runs.
                    int gold = MasterData.instance.GetCharGradeData(myData.tierNo).GetBreakCost(myData.breakCount+1);
                    // Short on coins: the break popup is hidden and a buy prompt opens that leads
                    // to the coin shop.
                    if (GlobalDataManager.UserData.userCoin < gold)
                    {
                        charBreak.gameObject.SetActive(false);
                        var systemPop = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
                        systemPop.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, 
                            (shopObj) => {
                                MasterData.instance.GetListSellData("COIN");
                                var ShopPopup = Singleton<PopupManager>.instance.Open<PopupGoods>(false);
                                ShopPopup.Init(GoodsTableType.COIN, null, null);
                            });
                        systemPop.SetBuyCash("COIN", null);
                    }
                    else
                    {
                        // Enough coins: the server performs the break and returns the updated
                        // character.
                        var reqLimitbreakwithcoin = new ToS_limitbreakwithcoin();
                        reqLimitbreakwithcoin.charCode = myData.charCode;
                        Singleton<NetworkManager>.instance.sendPacket(reqLimitbreakwithcoin, (res) =>
                        {
                            var resLimitbreakwithcoin = res as ToC_limitbreakwithcoin;
                            // The returned record replaces the entry, so Set_MyCha draws the new
                            // cap at once.
                            list_Buddy[resLimitbreakwithcoin.myBuddy.charCode] = resLimitbreakwithcoin.myBuddy;
                            Set_MyCha();
                            // Init(false) fetches fresh data again while keeping the current tab,
                            // sort and filters.
                            CharacterSceneManager.characterList.Init(false);
                            // The draw popup plays the coin-break animation with the updated
                            // character.
                            var gacha = Singleton<PopupManager>.instance.Open<PopupGacha>(false);
                            gacha.SetGachaInfo(GachaAnimationType.BREAKCOIN, resLimitbreakwithcoin.myBuddy, true);
                            gacha.b_GiftBoxReward = true;
                            gacha.fromCoinBreak = true;
                        });
                    }
                });
            charBreak.SetCharacterBreak(myData);
        }
    }

    /// <summary>
    /// Switches to the character table and rebuilds its rows through Set_Tab.
    /// </summary>
    public void Clicked_TabMyBuddy()
    {
        tableType = CharacterTableType.MyBuddy;
        Set_Tab();
    }

    /// <summary>
    /// Switches to the collection table and rebuilds its rows through Set_Tab.
    /// </summary>
    public void Clicked_TabBuddyList()
    {
        tableType = CharacterTableType.BuddyList;
        Set_Tab();
    }

    /// <summary>
    /// Sets the TOTAL filter for the tab in view only; the other tab keeps its filter.
    /// </summary>
    public void Clicked_ToggleTotal()
    {
        if(tableType == CharacterTableType.MyBuddy)
        {
            charDataType = CharacterDataType.TOTAL;
            Set_CharacterListData();
            Sort_CharacterList();

            // Row indexes change after the rebuild, so the open selection menu is closed.
            Clicked_UnselectedCharacter();
        }
        else
        {
            // Set_CollectionListData already sorts, so the rows come out ordered either way.
            collectDataType = CharacterDataType.TOTAL;
            Set_CollectionListData();
            Sort_CollectionList();
        }
       
        Set_Toggle();
    }

    /// <summary>
    /// Sets the OWN filter for the tab in view only and rebuilds that table.
    /// </summary>
    public void Clicked_ToggleOwn()
    {
        if(tableType == CharacterTableType.MyBuddy)
        {
            // The open menu is closed because its slot index may no longer match the new rows.
            charDataType = CharacterDataType.OWN;
            Set_CharacterListData();
            Sort_CharacterList();
            
            Clicked_UnselectedCharacter();
        }
        else
        {
            collectDataType = CharacterDataType.OWN;
            Set_CollectionListData();
            Sort_CollectionList();
        }
                    
        Set_Toggle();
    }

    /// <summary>
    /// Toggles the sort drop-down, ignoring clicks while a slide is still running.
    /// </summary>
    public void Clicked_SortStart()
    {
		if (this.b_TweenSortList)
		{
			return;
		}
		this.b_OpenSortList = !this.b_OpenSortList;
		if (this.b_OpenSortList)
		{
			this.Show_SortList();
		}
		else
		{
			this.Hide_SortList();
		}
    }

    /// <summary>
    /// Closes the drop-down and re-orders the rows by newest first, ignored mid-slide.
    /// </summary>
    public void Clicked_SortLatest()
    {
		if (this.b_TweenSortList)
		{
			return;
		}
		this.b_OpenSortList = false;
        sortType = CharacterSortType.LATEST;
		this.Hide_SortList();
		// Rebuilding first puts the rows back in master order before the new sort.
		this.Set_CharacterListData();
        this.Sort_CharacterList();
    }

    /// <summary>
    /// Closes the drop-down and re-orders the rows by tier, ignored mid-slide.
    /// </summary>
    public void Clicked_SortGrade()
    {
        if (this.b_TweenSortList)
        {
			return;
        }
        this.b_OpenSortList = false;
        sortType = CharacterSortType.GRADE;
        this.Hide_SortList();
		this.Set_CharacterListData();
        this.Sort_CharacterList();
    }

    /// <summary>
    /// Closes the drop-down and re-orders the rows by exp, ignored mid-slide.
    /// </summary>
    public void Clicked_SortLevel()
    {
        if (this.b_TweenSortList)
        {
			return;
        }
        this.b_OpenSortList = false;
        sortType = CharacterSortType.LEVEL;
        this.Hide_SortList();
		this.Set_CharacterListData();
        this.Sort_CharacterList();
    }
        
    public void Clicked_Gacha()
    {
        //1. 간혹 클릭해서 PushBoard으로 가는 경우가 있어서...
        Singleton<UIManager>.instance.ignorePushBoard = true;
        StartCoroutine(Cor_ClickedGacha());
    }

    /// <summary>
    /// Opens the draw popup after the 0.3 second guard; its callback re-runs Init(false) so drawn
    /// characters appear without resetting the view.
    /// </summary>
    IEnumerator Cor_ClickedGacha()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(true);
        yield return new WaitForSeconds(0.3f);
        Singleton<PopupManager>.instance.enableFrontGuard(false);
        var gacha = Singleton<PopupManager>.instance.Open<PopupGacha>(false);
        gacha.SetGachaInfo(() => {
            CharacterSceneManager.characterList.Init(false);
        });
        gacha.SetAnimationType(GachaAnimationType.IDLE);
    }

    public void Clicked_AllCollection()
    {
        StartCoroutine(Cor_ClickedAllCollection());
    }

    /// <summary>
    /// Opens the full collection popup after the guard; its callback rebuilds the collection rows
    /// so reward changes show.
    /// </summary>
    IEnumerator Cor_ClickedAllCollection()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(true);
        yield return new WaitForSeconds(0.3f);
        Singleton<PopupManager>.instance.enableFrontGuard(false);
        var allCollection = Singleton<PopupManager>.instance.Open<PopupAllCollection>(false);
        allCollection.Init(() => {
            Set_CollectionListData();
        });
    }

    /// <summary>
    /// Refreshes the cells the table has loaded, from 0 up to loadCount, then closes the selection
    /// menu, e.g. after the equipped character changes.
    /// </summary>
    public void Callback_UseCharacter()
    {
        tb_Buddy.UpdateCellItemAtRange(0, tb_Buddy.loadCount);
        Clicked_UnselectedCharacter();
    }

    /// <summary>
    /// Plays the "TODAY" animation on the model once, then queues a looping "IDLE" on track 0 to
    /// play after it; ignored when no model exists.
    /// </summary>
    public void Clicked_Cha()
    {
        if (spine_MyCha == null)
            return;

        GOHelper.setCharacterAnimation(spine_MyCha, "TODAY", false, true);
        spine_MyCha.state.AddAnimation(0, "IDLE", true, 0f);
    }

    /// <summary>
    /// Closes the selection menu and puts the selected slot's badge back to depth 10.
    /// </summary>
    public void Clicked_UnselectedCharacter()
    {
        if(obj_BuddySelectItem.gameObject.activeSelf == true)
            obj_BuddySelectItem.gameObject.SetActive(false);

        if(obj_BuddySelectedItem != null)
        {
            obj_BuddySelectedItem.obj_BadgeEvent.Set_Depth(10);
            obj_BuddySelectedItem = null;
        }
    }

    /// <summary>
    /// Toggles the selection menu for a tapped character slot: a second tap on the same slot closes
    /// it, a tap on another moves it there.
    /// </summary>
    public void CallBackSelectedCharacter(GameObject obj)
    {
        //1. 이미 설정된 값이 있는 경우: 설정을 풀어주고...
        if(obj_BuddySelectedItem != null)
        {
            //1. 비교한 값이 같은 것으로 확인되면, 이미 메뉴가 열린거니까 메뉴를 닫아준다.
            if(obj.Equals(obj_BuddySelectedItem.gameObject) == true)
            {
                Clicked_UnselectedCharacter();
                return;
            }
            else
            {
                // The previously selected slot's badge goes back to depth 10 before the new slot
                // is chosen.
                obj_BuddySelectedItem.obj_BadgeEvent.Set_Depth(10);
                obj_BuddySelectedItem = null;
            }
        }
        
        var slot = obj.GetComponent<CharacterItem>();
        // The menu takes the slot's local position and is filled from the slot's row index.
        obj_BuddySelectItem.transform.localPosition = obj.transform.localPosition;
        obj_BuddySelectItem.Set_Info(slot.index);
        obj_BuddySelectedItem = slot;
        // The selected slot's badge is raised to depth 200 until the selection ends.
        obj_BuddySelectedItem.obj_BadgeEvent.Set_Depth(200);

        // Focuses the table on the selected row so the chosen slot stays in view.
        tb_Buddy.SetFocusCellItemIndex(slot.index, true);
    }
}
