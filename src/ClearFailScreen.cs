/*
 * Drives the end-of-stage overlay, which shows either a clear screen with an animated experience
 * bar or a fail screen chosen by the end reason. On a clear, setLevelExp stores the level, tier
 * and experience values and sets the starting bar, and showClearScreen then starts
 * ExpBarAnimation, which reads those stored fields. Call setLevelExp before showClearScreen, or
 * the animation runs on the -1 defaults. A no-room fail brings empty board cells and the
 * next-block preview above a dim layer, and the public Reset methods undo that. onClick hides
 * every panel and then runs the callback given to the show method.
 */
using System;
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class ClearFailScreen : MonoBehaviour
{
    public GameObject clearScreen = null;
    public GameObject failScreen = null;

    public GameObject dimmed = null;
    public GameObject Btn_Next = null;
    
    public GameObject eff_LvUp;

    //clearScreen
	public BTLabel txt_Level = null;
    public BTLabel txt_Tier = null;
    
    public UIProgressBar img_ExpBar = null;
    public UISprite img_UpExpBar;
    public BTLabel txt_ExpValue = null;
    public BTLabel txt_ExpUpAmount = null;
    public BTLabel txt_CharName = null;
    public GameObject obj_ScoreUp = null;
    public BTLabel txt_Before = null;
    public BTLabel txt_After = null;

    public GameObject obj_NoTurn;
    public GameObject obj_NoSpace;

    public BTLabel txt_LevelUpDesc;

    public GameObject obj_max = null;
    public GameObject img_MaxLock = null;

    public GameObject obj_Speech;

    /// <summary>
    /// Character spawned by setCharacter; its scale also places the speech bubble.
    /// </summary>
    SkeletonAnimation sa = null;
    Action onClickAction = null;
    int level = -1;
    int tier = -1;
    int prevExp = -1;
    int curExp = -1;

    /// <summary>
    /// Starts with every panel hidden so only a show method can reveal one.
    /// </summary>
    void Awake()
    {
        dimmed.SetActive(false);
        Btn_Next.SetActive(false);

        clearScreen.SetActive(false);
        failScreen.SetActive(false);

        obj_NoTurn.SetActive(false);
        obj_NoSpace.SetActive(false);
    }

	/// <summary>
	/// Hides the same objects as Awake before the stored callback runs, so the callback sees a
	/// closed overlay.
	/// </summary>
	public void onClick()
	{
		dimmed.SetActive(false);
		Btn_Next.SetActive(false);
		
		clearScreen.SetActive(false);
		failScreen.SetActive(false);
		
		obj_NoTurn.SetActive(false);
		obj_NoSpace.SetActive(false);
        
        if (onClickAction != null)
            onClickAction();
	}
    
	/// <summary>
	/// The bar fill starts from whatever value setLevelExp left on img_ExpBar, and the fill only
	/// begins after a 0.5 second wait.
	/// </summary>
	public void showClearScreen(Action clickAction)
	{
		gameObject.SetActive(true);
        dimmed.SetActive(true);
        Btn_Next.SetActive(true);
        
        onClickAction = clickAction;

		clearScreen.gameObject.SetActive(true);
        obj_ScoreUp.SetActive(false);



		SoundManager.instance.PlaySound("fanfare_mission_clear");
		StartCoroutine(GameManager.instance.CorPlayClearBGM(2f));
        
        StartCoroutine(ExpBarAnimation());
    }
    
    //failScreen
    public void showFailScreen(EndReason endReason, Action clickAction)
	{
	    // Unlike the clear screen, this leaves the dim layer off. A no-room fail in a TIMELIMIT
	    // stage sends the stage-end request and shows the retry popup from its response instead of
	    // the no-space effect.
	    var gm = GameManager.instance;
		    
        gameObject.SetActive(true);
        dimmed.SetActive(false);
        Btn_Next.SetActive(true);
            
        onClickAction = clickAction;

        failScreen.gameObject.SetActive(true);

        if (endReason == EndReason.NoRoom) {
            if (UIManager.instance.stageType != "TIMELIMIT")
                StartCoroutine(ProcessNoSpace());
            else
                gm.sendStageEndChallenge(
                    1,
                    (ToC_Base res) =>
                    {
                        gm.challengeTryAgain.showPopup(res as ToC_challengeend);
                    }
                );

        } else if (endReason == EndReason.TurnEnd) {
            obj_NoTurn.SetActive(true);
            SoundManager.instance.PlaySound("game_fail_zero", delay:1.7f);

            //Notenough Character
            var characterEff = EffectHelper.effectRoot.Find("TurnCha_Notenough").gameObject;
            characterEff.SetActive(false);
            StartCoroutine(CreateNoturn_Vanmon());
        }
    }

    IEnumerator CreateNoturn_Vanmon()
    {
        // The fail character is parented under obj_NoTurn, so it hides whenever that panel hides.
        var vanmon_NoTurn = GOHelper.InstantiateCharacter(
            "Vanmon_NoTurn",
            obj_NoTurn.transform,
            new Vector3(-75, -15, 0),
            Vector3.one,
            31
        );

        // The 1.5 second wait gives the turn-end panel time to appear before the looping FAIL
        // animation starts on track 0.
        yield return new WaitForSeconds(1.5f);
        vanmon_NoTurn.AnimationState.SetAnimation(0, "FAIL", loop:true);
    }

    IEnumerator ProcessNoSpace()
    {
        // The board is dimmed first so that the cells and the preview raised by the two calls
        // below stand out.
        GameManager.instance.setDimmedMode(true, true, false);

        yield return new WaitForSeconds(0.5f);
        SoundManager.instance.PlaySound("game_fail_block_drop");

        CreateEmptyBlockUI();
        SetFocusNextBlockUI();

        obj_NoSpace.SetActive(true);
    }

    /// <summary>
    /// Cells whose dolStat is NONE count as empty. Each one shows its space layer, that layer's
    /// "spaceLayer" child is moved to the front layer, and then this screen is raised too.
    /// </summary>
    void CreateEmptyBlockUI()
    {
        var gm = GameManager.instance;

        for (int y = 0; y < IngameDefines.ySize; ++y)
        for (int x = 0; x < IngameDefines.xSize; ++x)
        if (gm.board.cells[x, y].dolStat == DOLSTAT.NONE)
        {
            gm.board.cells[x, y].tile.showSpaceLayer(true);

            var spaceLayerObj = gm.board.cells[x, y].tile.transform.Find("spaceLayer").gameObject;
            gm.setFrontLayer(spaceLayerObj, true);
        }

        gm.setFrontUILayer(transform.gameObject, true);
    }

    /// <summary>
    /// Only cells that are still NONE when this runs are reset, so the board should not change
    /// between CreateEmptyBlockUI and this call.
    /// </summary>
    public void ResetEmptyBlockUI() {
        var gm = GameManager.instance;

        for (int y = 0; y < IngameDefines.ySize; ++y)
        for (int x = 0; x < IngameDefines.xSize; ++x)
        if (gm.board.cells[x, y].dolStat == DOLSTAT.NONE)
        {
            var cell = gm.board.cells[x, y];

            cell.tile.showSpaceLayer(false);
            gm.setFrontLayer(cell.tile.gameObject, false);
        }

        gm.setFrontUILayer(transform.gameObject, false);
    }

    void SetFocusNextBlockUI() {
        GameManager.instance.blockUI.getNextBGShadowObject().SetActive(false);
        GameManager.instance.setFrontUILayer(GameManager.instance.blockUI.getNextObject(), true);
    }

    /// <summary>
    /// Turning the next-block object off and on again re-runs its Unity OnDisable and OnEnable
    /// handlers after it leaves the front layer.
    /// </summary>
    public void ResetFocusNextBlockUI() {
        GameManager.instance.blockUI.getNextBGShadowObject().SetActive(true);
        GameManager.instance.setDimmedMode(false, true, false);
        
        GameManager.instance.setFrontUILayer(
            GameManager.instance.blockUI.getNextObject(),
            false
        );

        GameManager.instance.blockUI.getNextObject().SetActive(false);
        GameManager.instance.blockUI.getNextObject().SetActive(true);
    }
    
    /// <summary>
    /// Spawns the player's character at (0, -155) and returns the voice name from
    /// setCharacterAnimation. It also fills in the character name and the tier label.
    /// </summary>
    public string setCharacter(string animName, Vector3 localScale)
    {
        string voice = null;
        sa = GOHelper.InstantiateCharacter(
            GlobalDataManager.UserData.userCharCode,
            transform,
            new Vector3(0.0f, -155.0f, 0),
            localScale,
            21
        );
        // Codes that contain "SK" get a fixed bubble height. For any other code the bubble rises
        // as the scale shrinks: scale 0.5 gives y = (1 - 0.5) * 80 = 40, and scale 1 gives 0.
        if(GlobalDataManager.UserData.userCharCode.Contains("SK"))
        {
            obj_Speech.transform.localPosition = new Vector3(0f, -35f, 0f);
        }
        else
        {
            obj_Speech.transform.localPosition = new Vector3(0f, (1f - sa.transform.localScale.x) * 80f, 0f);
        }
        CharInfoData charData = MasterData.instance.GetCharInfoData(GlobalDataManager.UserData.userCharCode);
        txt_CharName.text = charData.charcode;
        voice = GOHelper.setCharacterAnimation(sa, animName, true);
        setStarCount(charData.tier);
        
        return voice;
    }

 	public void setStarCount(int starCount)	{
	    txt_Tier.text = starCount.ToString();
 	}

    /// <summary>
    /// The label colours are reset first because the max branch replaces them. If the character was
    /// already above its level cap, the bar is shown full with the max badge. Otherwise the gain is
    /// shown, for example prevExp 120 and curExp 170 give "+50", and the bar starts at the ratio
    /// for prevExp.
    /// </summary>
    public void setLevelExp(int _Level, int _tier, int _prevExp, int _curExp)
    {
        prevExp = _prevExp;
        curExp = _curExp;
        tier = _tier;
        level = _Level;
        var prevLevel = MasterData.instance.getLevel(prevExp, tier);
        var curLevel = MasterData.instance.getLevel(curExp, tier);
        var maxLevel = MasterData.instance.getMaxLv(tier, GlobalDataManager.UserData.playChaData.breakCount);
        var maxTier = MasterData.instance.GetCharGradeData(tier).limitcount;
        
        txt_ExpValue.color = new Color(1f, 1f, 1f, 1f);
        txt_ExpValue.effectColor = new Color(0.47f, 0.02f, 0.02f, 1f);

        if (prevLevel > maxLevel)
        {
            img_ExpBar.value = 1f;
            txt_ExpValue.text = $"{100}%";
            txt_Level.Format("COM_LV", maxLevel);
            txt_ExpValue.color = new Color(0.78f, 0.23f, 0.10f, 1f);
            txt_ExpValue.effectColor = new Color(0.98f, 0.97f, 0.43f, 1f);  
            obj_max.SetActive(true);
            // The lock stays visible while the level is below the cap reachable at the grade's
            // full limitcount.
            if (prevLevel >= MasterData.instance.getMaxLv(_tier, maxTier)) {
                img_MaxLock.SetActive(false);
            }
            else {
                img_MaxLock.SetActive(true);
            }
        }
        else
        {
            var addExp = curExp - prevExp;
            var expStr = $"+{addExp}";
            txt_ExpUpAmount.text = expStr;
            txt_Level.Format("COM_LV", MasterData.instance.getLevel(prevExp, tier));

            setExpBarValue(MasterData.instance.getCurrentExpRatio(prevExp, tier));
        }
    }

    public void setExpBarValue(float ratio)
    {
        img_ExpBar.value = ratio;
        // The cast truncates the ratio rather than rounding it: 0.456 gives "45%".
        txt_ExpValue.text = $"{(int)(ratio * 100f)}%";
    }

    /// <summary>
    /// A full bar takes durationTime (0.6 s). Setting curTime to curVal * durationTime resumes a
    /// partial bar at the same rate: a bar at 0.5 starts at 0.3 s and fills in the remaining 0.3 s.
    /// </summary>
    IEnumerator ExpBarAnimation()
    {
        yield return new WaitForSeconds(0.5f);

        int prevLv = MasterData.instance.getLevel(prevExp, tier);
        var curLv = MasterData.instance.getLevel(curExp, tier);
        var maxLv = MasterData.instance.getMaxLv(tier, GlobalDataManager.UserData.playChaData.breakCount);
        var maxBreak = MasterData.instance.GetCharGradeData(tier).limitcount;

        var durationTime = 0.6f;

        var curVal = img_ExpBar.value;
        var curTime = curVal* durationTime;

        var targetVal = 1.0f;
        var targetTime = durationTime;

        //Max level case
        if (prevLv > maxLv)
            yield break;

        // When the gain passes the cap, the bar only fills to 1, and the intermediate level-ups
        // are not played.
        if (curLv > maxLv)
        {
            targetVal = 1f;
            targetTime = durationTime * targetVal / 1f;

            // Mathf.Min clamps curVal to exactly targetVal, which is what lets this exact float
            // comparison end the loop.
            while (curVal != targetVal)
            {
                curTime += Time.deltaTime;

                curVal = targetVal * curTime / targetTime;
                curVal = Mathf.Min(targetVal, curVal);

                img_ExpBar.value = curVal;
                txt_ExpValue.text = $"{(int)(curVal * 100f)}%";
                SoundManager.instance.PlaySound("game_EXP", true);
                yield return null;
            }

            txt_ExpValue.color = new Color(0.78f, 0.23f, 0.10f, 1f);
            txt_ExpValue.effectColor = new Color(0.98f, 0.97f, 0.43f, 1f);
            obj_max.SetActive(true);
            if (prevLv >= MasterData.instance.getMaxLv(tier, maxBreak)) {
                img_MaxLock.SetActive(false);
            }
            else {
                img_MaxLock.SetActive(true);
            }
            SoundManager.instance.StopSound("game_EXP", pause:false);
            yield break;
        }

        // Each pass through the level gap fills the bar to 1 and then resets it to 0. For example,
        // going from level 3 to level 5 fills the bar twice before the final partial fill.
        while (prevLv != curLv)
        {
            curTime += Time.deltaTime;

            curVal = targetVal * curTime / targetTime;
            curVal = Mathf.Min(1f, curVal);

            img_ExpBar.value = curVal;
            txt_ExpValue.text = $"{(int)(curVal * 100f)}%";
            SoundManager.instance.PlaySound("game_EXP", true);

            // This is reached only because Mathf.Min clamps the value to exactly 1.
            if (curVal == 1f) {
                yield return new WaitForSeconds(0.1f);

				SoundManager.instance.PlaySound("vc_ui_level_up");
				SoundManager.instance.PlaySound("buddy_lvup");
				SoundManager.instance.PlaySound("fanfare_levelup");

                prevLv += 1;
                
                if (eff_LvUp.activeSelf == false) eff_LvUp.SetActive(true);
                txt_LevelUpDesc.gameObject.SetActive(true);

                img_ExpBar.value = 0f;
                txt_ExpValue.text = "0%";

                // When the increment reaches the current cap, the label shows the level computed
                // from curExp and the bar text reads "MAX".
                if (prevLv == MasterData.instance.getMaxLv(tier, GlobalDataManager.UserData.playChaData.breakCount)) {
                    txt_Level.Format("COM_LV", MasterData.instance.getLevel(curExp, tier));
                    txt_ExpValue.text = "MAX";
                }
                else {
                    txt_Level.Format("COM_LV", prevLv);
                }

                curVal = 0f;
                curTime = 0f;

                obj_ScoreUp.SetActive(true);
                // The score-up panel compares the skill score bonus at the old level and the new
                // level, shown with one decimal place.
                txt_Before.text = $"+{PopupGameStart.computeSkillScoreBonus(tier, prevLv - 1):F1}%";
                txt_After.text = $"+{PopupGameStart.computeSkillScoreBonus(tier, prevLv):F1}%";
            }

            yield return null;
        }

        // targetTime scales with the target, so the speed matches a full fill: a ratio of 0.25
        // takes 0.15 s. When the target is 0 after a level-up, curVal is already 0 and the loop is
        // skipped.
        targetVal = MasterData.instance.getCurrentExpRatio(curExp, tier);
        targetTime = durationTime * targetVal / 1f;

        while (curVal != targetVal)
        {
            if (SoundManager.instance.IsPlayingSound("game_EXP") == false) {
                SoundManager.instance.PlaySound("game_EXP", true);
            }

            curTime += Time.deltaTime;

            curVal = targetVal * curTime / targetTime;
            curVal = Mathf.Min(targetVal, curVal);

            img_ExpBar.value = curVal;
            txt_ExpValue.text = $"{(int)(curVal * 100f)}%";
            yield return null;
        }
        SoundManager.instance.StopSound("game_EXP", pause:false);
    }

    static Action<GameObject> tw = null;

    /// <summary>
    /// Opens a system OK popup with the max-level tip; its close callback does nothing.
    /// </summary>
    public void Clicked_Max()
    {
        PopupSystem popup = PopupManager.instance.Open<PopupSystem>();
        popup.Init(
             SYSTEMPOPUP_TYPE.SYSTEM_OK,
             false, 
             0.0f,
             null,
             (GameObject obj) => {
            }  
        );

        popup.SetSystemText("CHAR_MAX_TIP");
    }
}
