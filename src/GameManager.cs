using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

/*
 * Runs one stage of the Ingame scene. Rules:
 * - A turn: the player taps a board cell and the current shape is placed with its anchor
 *   (bottom-left cell) there, when all its cells are empty board cells. One turn is used.
 * - Every full row (all its board cells hold a block) bursts. A block with vitality (JUNK,
 *   TITANIUM, MUSICNOTE, BAC, CRACKER) takes 1 damage (a BOSS 10) and bursts when it reaches 0;
 *   any other block bursts at once. Blocks do not fall.
 * - A bursting bomb bursts its area: VERT its column, HORZ its row, CUBE 3x3, SUPER 5x5,
 *   THREEVERT its column and the two beside it. A cell hit by a burst is lit.
 * - Score: 10 per block burst, 100 x n x n for n rows bursting together, 300 per turn left at
 *   the clear; each gain gets the character's bonus percent.
 * - Goal: bursts of the goal's kind (EN_CND); a level with no goal count asks for the 1-star score.
 *   Stars: ScoreUI's thresholds (19% / 75% / 100% of the 3-star score), at least 1 on a clear.
 * - Clear when the goal is done. Fail when no turn is left (TurnEnd) or the current shape fits
 *   nowhere and the pocket shape does not either (NoRoom). TIMELIMIT stages count no turns and
 *   have no goal: they end when the time runs out (NoTime) or on NoRoom.
 * - Key box: when GlobalDataManager.keyBlockGen is set, one KEYBOX drops on the highest empty
 *   cell at the start; bursting it counts a key.
 * - Boosters chosen in the stage popup (GlobalDataManager flags, used up by the stage): plus3 gives
 *   3 more turns, superBomb makes the first shape a super bomb, boosterDoubleBlk counts every goal
 *   burst twice, swap shows the swap button (current and next shape change places, no turn used).
 * - In-game items (buttons under itemRoot named by item code, counts from UIManager.list_ItemStateData):
 *   none owned opens PopupBuyItem and a purchase uses the item at once; IT_MGCBRUSH (block change)
 *   is taken by the server on use and opens BlockChangeUI in the bottom tip; placing the shape or the
 *   tip's close button closes it. The pocket (PocketUI) keeps the current shape aside, no item needed.
 * - TIMELIMIT: a second of play is a TimeMission tick; its speed steps set how long a placed shape's
 *   drop takes before the rows burst (0.8 s at the start), and each step checks for room.
 */
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    // the challenge stage being played (TIMELIMIT), set by whoever starts it
    public static ChallengeStageInfo challengeStage;

    public Board board;
    public ShapeManager shapeManager;
    public Statistics statistics;

    public BlockUI blockUI;
    public BottomItemTipUI bottomItemTipUI;
    public HammerUI hammerUI;
    public ClearFailScreen CFScreen;
    public ChallengeTryAgain challengeTryAgain;
    public MissionUI missionUI;
    public MissionPopup missionPopup;
    public ScoreUI scoreUI;
    public TimeUI timeUI;
    public ClearUI clearUI;
    public FailUI failUI;
    public RankUpUI rankUpUI;
    public BTLabel txt_Turn;
    public BlockChangeUI blockChangeUI;
    public PocketUI pocketUI;
    public GameObject btn_Swap;
    public Transform itemRoot;
    public TimeMission timeMission = new TimeMission();

    public GameObject dimmed;           // over the board
    public GameObject dimmedUI;         // over the UI
    public GameObject skillDescBalloon;
    public Transform effectRoot;
    public Transform characterPos;
    public TouchCharacter touchCharacter;

    public GameState gameState = GameState.GS_BEGIN;
    GameState prevGameState = GameState.GS_BEGIN;

    public EN_CND goal;
    public bool pause;
    public int sparkBlockCount;
    public EndReason endReason = EndReason.NA;

    string stageType = "normal";
    bool doubleGoal;
    uint star3Score;
    float remainTime;
    IN_STAT pausedInput;

    const string FrontLayerName = "IngameFront";
    const string FrontUILayerName = "PopupLayer";
    Dictionary<GameObject, int> orgLayers = new Dictionary<GameObject, int>();

    void Awake()
    {
        instance = this;
        shapeManager = new ShapeManager(this);
        statistics = new Statistics();

        if (effectRoot == null)
        {
            effectRoot = new GameObject("EffectRoot").transform;
            effectRoot.SetParent(transform, false);
        }
        EffectHelper.effectRoot = effectRoot;
    }

    void Start()
    {
        // the top bar (coins, hearts, rubies) is made again for this scene, hidden until a shop needs it
        PopupManager pm = Singleton<PopupManager>.instance;
        pm.initPopupManager();
        pm.panelUITop.gameObject.SetActive(false);
        pm.onEscapeAction = Clicked_Pause;
        StartCoroutine(Cor_StartStage());
    }

    public static void cleanup()
    {
        if (instance != null)
        {
            instance.StopAllCoroutines();
            instance.gameObject.SetActive(false);   // the board's blocks stop with it
            if (Singleton<PopupManager>.instance.onEscapeAction == instance.Clicked_Pause)
                Singleton<PopupManager>.instance.onEscapeAction = null;
        }

        instance = null;
        EffectHelper.cleanup();
    }

    #region Stage start

    bool isTimeLimit()
    {
        return stageType == "TIMELIMIT";
    }

    IEnumerator Cor_StartStage()
    {
        ChangeGameStatus(GameState.GS_BEGIN);

        foreach (var ui in new Component[] { clearUI, failUI, hammerUI, challengeTryAgain, bottomItemTipUI, missionPopup, CFScreen })
            ui.gameObject.SetActive(false);
        dimmed.SetActive(false);
        dimmedUI.SetActive(false);

        UIManager uiManager = Singleton<UIManager>.instance;
        uiManager.lastClearStageIndex = -1;
        if (string.IsNullOrEmpty(uiManager.stageType) == false)
            stageType = uiManager.stageType;

        Level level = null;
        yield return StartCoroutine(loadLevel(lv => level = lv));
        Singleton<SceneManager>.instance.closeLoadingPopup();
        if (level == null)
        {
            Logger.LogError("no level for stage " + GlobalDataManager.UserData.userCurStage);
            yield break;
        }

        setupStage(level);
        setupTutorials(level);
        playGameBGM();

        ChangeGameStatus(GameState.GS_READY);
        if (isGuideTutorial())
        {
            ChangeGameStatus(GameState.GS_PLAY);
            startGuideTutorial();
            yield break;
        }

        if (isTimeLimit() == false)
        {
            missionPopup.setupPopup(goal);
            missionPopup.show(true);
            yield return new WaitForSeconds(1.5f);
            missionPopup.show(false);
        }

        var tutorial = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.AFTER_START, onTutorialHighlight);
        if (tutorial != null)
            yield return tutorial.waitForTutorEnd();

        ChangeGameStatus(GameState.GS_PLAY);
        checkStageEnd();
    }


    // The stage's level: the tutorial's own map file, else the episode map's level for the stage.
    IEnumerator loadLevel(Action<Level> done)
    {
        ThemeFile map = Singleton<UIManager>.instance.mapData;
        int perEpisode = Singleton<UIManager>.instance.maxStageInEpisode > 0 ? Singleton<UIManager>.instance.maxStageInEpisode : 17;
        int idx = GlobalDataManager.UserData.userCurStage % perEpisode;

        if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed && string.IsNullOrEmpty(GlobalDataManager.episodeFilename) == false)
        {
            map = new ThemeFile();
            yield return map.loadFromPersistentData(GlobalDataManager.episodeFilename + ".ep");
            idx = GlobalDataManager.mapIndex - 1;
        }

        if (isTimeLimit() && challengeStage != null)
        {
            map = new ThemeFile();
            yield return map.loadFromPersistentData("Challenge.ep");
            idx = challengeStage.stage - 1;
        }

        bool found = map != null && map.levels != null && idx >= 0 && idx < map.levels.Count;
        done(found ? map.levels[idx] : null);
    }

    void setupStage(Level level)
    {
        goal = (EN_CND)level.goal;
        star3Score = (uint)Mathf.Max(0, level.star3Score);
        board.init(level.tiles, level.blocks);

        CharInfoData charData = MasterData.instance.GetCharInfoData(GlobalDataManager.UserData.userCharCode);
        var playCha = GlobalDataManager.UserData.playChaData;
        float ratio = (playCha != null) ? PopupGameStart.computeSkillScoreBonus(playCha.tierNo, playCha.level) : 0f;
        statistics.init(level.goalCount, level.turn, charData, ratio);
        SkillManager.setSkill(charData != null ? charData.skillcode : null, charData != null ? charData.skillvalue : null);

        shapeManager.init(level.shapes);
        if (GlobalDataManager.keyBlockGen)
            supplyKeyBox();
        timeMission.initTimeMission(level);
        applyBoosters();
        if (PopupGameStart.stageItems != null)
            Singleton<UIManager>.instance.list_ItemStateData = PopupGameStart.stageItems;
        PopupGameStart.stageItems = null;
        refreshItems();

        missionUI.SetStyleMissionUI(stageType);
        missionUI.setGoalType(goal);
        if (isTimeLimit() == false)
            missionUI.setMissionCount(0, statistics.MissionGoalCount);

        scoreUI.SetStyleScoreUI(stageType);
        scoreUI.SetStarScore(star3Score);
        scoreUI.SetGoal(isTimeLimit() ? (challengeStage != null ? challengeStage.score : 0) : (int)star3Score);
        scoreUI.SetScore(0, star3Score);

        timeUI.SetStyleTimeUI(stageType);
        if (isTimeLimit())
        {
            remainTime = (challengeStage != null) ? challengeStage.timeLimit : 0;
            timeUI.SetTimeUI((int)remainTime);
        }

        refreshTurn();
        setCharacter();
    }

    void supplyKeyBox()
    {
        List<CellInfo> empty = board.getEmptyCells();
        if (empty.Count == 0)
            return;

        CellInfo cell = empty[empty.Count - 1];
        Block block = board.createBlock(cell.x, cell.y, EN_DOL.KEYBOX, 0);
        block.PlaySupply(Board.idxToPosition(cell.x, cell.y), true);
        block.SetFirm(FirmType.firm);
        shapeManager.FindRcdPositionAgain();
    }

    void setCharacter()
    {
        skillDescBalloon.SetActive(false);

        string code = GlobalDataManager.UserData.userCharCode;
        if (string.IsNullOrEmpty(code))
            return;

        // the balloon TouchCharacter shows: the buddy's skill, with its value
        CharacterData playCha = GlobalDataManager.UserData.playChaData;
        MasterData.instance.setSkillData(skillDescBalloon.GetComponentInChildren<BTLabel>(true), code, playCha != null ? playCha.breakCount : 0);

        SkeletonAnimation sa = GOHelper.InstantiateCharacter(code, characterPos, Vector3.zero, new Vector3(0.5f, 0.5f, 1f), 16);
        if (sa == null)
            return;

        GOHelper.setCharacterAnimation(sa, "IDLE", true, false);
        touchCharacter.SetPositionButton(sa);
    }

    // A type-2 tutorial's highlight: the named object of the scene (e.g. "MissionUI") over the dimmed UI.
    void onTutorialHighlight(string objName, bool show)
    {
        GameObject go = string.IsNullOrEmpty(objName) ? null : GameObject.Find(objName);
        if (go != null)
            setFrontUILayer(go, show);
    }

    // The stage's type-2 tutorials (its level's list, less those shown already); {0} in their text
    // is the goal count.
    void setupTutorials(Level level)
    {
        TutorialManager.type2Tutorials = waitingTutorials(level.tutorials);
        TutorialManager.missionCount = statistics.MissionGoalCount;
    }

    // The tutorials of ids still waiting to be shown: known to the master data, not shown before.
    public static List<int> waitingTutorials(IEnumerable<int> ids)
    {
        var waiting = new List<int>();
        if (ids != null)
            foreach (int id in ids)
                if (MasterData.instance.getTutorialData(id) != null && TutorialManager.showCompleteTutorials.Contains(id) == false)
                    waiting.Add(id);
        return waiting;
    }

    #endregion

    #region Guide tutorial

    // The first play's guided stage (TutorialManager.type1Step from ingameBlockFocusFirst to
    // ingameGift): PrologueUI explains each step; the board takes a shape only in the draw steps,
    // each placement moves to the next step, and the stage neither clears nor fails.
    PrologueUI prologue;

    static bool isGuideTutorial()
    {
        return TutorialManager.type1Step >= TutorialManager.Type1Step.ingameBlockFocusFirst
            && TutorialManager.type1Step <= TutorialManager.Type1Step.ingameGift;
    }

    static bool isDrawStep()
    {
        var step = TutorialManager.type1Step;
        return step == TutorialManager.Type1Step.ingameDrawFirst
            || step == TutorialManager.Type1Step.ingameDrawSecond
            || step == TutorialManager.Type1Step.ingameDrawThird;
    }

    void startGuideTutorial()
    {
        prologue = Singleton<PopupManager>.instance.Open<PrologueUI>();
        prologue.initialize();
        prologue.onSubStepChange(() => prologue.onTutorialStep(this));
        prologue.onMainStepChange(nextGuideStep);
        setDimmedMode(false, false, false);
        showGuideStep();
    }

    // The dimmed mode and the front layers PrologueUI asks for stay on through the later steps.
    void showGuideStep()
    {
        blockUI.showBlockSprite(true);
        prologue.setTarget((int)TutorialManager.type1Step);
        prologue.onTutorialStep(this);
        shapeManager.inputStatus = isDrawStep() ? IN_STAT.READY : IN_STAT.BLOCK;
        if (TutorialManager.type1Step == TutorialManager.Type1Step.ingameGift)
            StartCoroutine(Cor_GuideGiftEnd());
    }

    // The gift: once the buddy is chosen (the server ends the prologue and PrologueUI hides) and its
    // reveal is closed, the map's prologue goes on with its last step.
    IEnumerator Cor_GuideGiftEnd()
    {
        yield return new WaitUntil(() => prologue.gameObject.activeSelf == false);
        yield return new WaitUntil(() => Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() == null);
        TutorialManager.advancedType1Step();
        Singleton<SceneManager>.instance.ChangeScene("Episode");
    }

    void nextGuideStep()
    {
        if (TutorialManager.type1Step >= TutorialManager.Type1Step.ingameGift)
            return;

        TutorialManager.advancedType1Step();
        showGuideStep();
    }

    #endregion

    #region State

    public void ChangeGameStatus(GameState state)
    {
        prevGameState = gameState;
        gameState = state;
    }

    public void revertGameStatus()
    {
        GameState state = prevGameState;
        prevGameState = gameState;
        gameState = state;
    }

    public void setPause(bool _pause, Action onClosed = null)
    {
        PopupManager pm = Singleton<PopupManager>.instance;

        if (_pause)
        {
            if (pause || gameState == GameState.GS_END)
                return;

            pause = true;
            pausedInput = shapeManager.inputStatus;
            shapeManager.inputStatus = IN_STAT.BLOCK;
            pm.Open<PauseUI>();
            return;
        }

        bool open = pm.FindOpenPopup<PauseUI>() != null;
        pause = false;
        shapeManager.inputStatus = pausedInput;

        if (open)
            pm.Close<PauseUI>(0f, onClosed);
        else if (onClosed != null)
            onClosed();
    }

    public void Clicked_Pause()
    {
        if (gameState == GameState.GS_PLAY && shapeManager.inputStatus == IN_STAT.READY)
            setPause(true);
    }

    // show: dimmed on/off; withUI: the UI is dimmed too; blockInput: no board input while dimmed.
    public void setDimmedMode(bool show, bool withUI, bool blockInput)
    {
        dimmed.SetActive(show);
        dimmedUI.SetActive(show && withUI);

        if (show && blockInput)
            shapeManager.inputStatus = IN_STAT.BLOCK;
    }

    // Moves a board object (tile, block) over the dimmed board, or back.
    public void setFrontLayer(GameObject go, bool front = true)
    {
        moveLayer(go, front, FrontLayerName);
    }

    // Moves a UI object over the dimmed UI, or back.
    public void setFrontUILayer(GameObject go, bool front)
    {
        moveLayer(go, front, FrontUILayerName);
    }

    // Going back restores the layer the object had, and that of anything moved under it.
    void moveLayer(GameObject go, bool front, string layerName)
    {
        if (go == null)
            return;

        if (front)
        {
            if (orgLayers.ContainsKey(go) == false)
                orgLayers[go] = go.layer;
            GOHelper.setLayerRecursive(go, LayerMask.NameToLayer(layerName));
            return;
        }

        List<GameObject> moved = new List<GameObject>();
        foreach (GameObject obj in orgLayers.Keys)
        {
            if (obj == null || obj == go || obj.transform.IsChildOf(go.transform))
                moved.Add(obj);
        }
        restoreLayers(moved);
    }

    void restoreLayers(List<GameObject> moved)
    {
        foreach (GameObject obj in moved)
        {
            if (obj != null)
                GOHelper.setLayerRecursive(obj, orgLayers[obj]);
            orgLayers.Remove(obj);
        }
    }

    public void playGameBGM()
    {
        Singleton<SoundManager>.instance.PlayBGM(stageType == "finale" ? "bgm_ingame_finale" : "bgm_ingame", true);
    }

    public IEnumerator CorPlayClearBGM(float delay)
    {
        Singleton<SoundManager>.instance.StopBGM();
        yield return new WaitForSeconds(delay);
        Singleton<SoundManager>.instance.PlayBGM("bgm_mission_clear", true);
    }

    void refreshTurn()
    {
        txt_Turn.text = isTimeLimit() ? "-" : statistics.RemainTurnCount.ToString();
    }

    void Update()
    {
        if (isTimeLimit() == false || pause || gameState != GameState.GS_PLAY)
            return;

        int before = Mathf.CeilToInt(remainTime);
        remainTime = Mathf.Max(0f, remainTime - Time.deltaTime);
        if (Mathf.CeilToInt(remainTime) != before)
        {
            timeUI.SetTimeUI(Mathf.CeilToInt(remainTime));
            if (timeMission.checkNextPeriod() && shapeManager.inputStatus == IN_STAT.READY && remainTime > 0f)
                checkStageEnd();
        }

        if (remainTime <= 0f && shapeManager.inputStatus == IN_STAT.READY)
            stageFail(EndReason.NoTime);
    }

    #endregion

    #region Turn

    // Player input: "x,y" of a board cell.
    public void tapCell(string xy)
    {
        string[] p = xy.Split(',');
        onCellTap(int.Parse(p[0].Trim()), int.Parse(p[1].Trim()));
    }

    public void onCellTap(int x, int y)
    {
        if (gameState == GameState.GS_BIGKINGHAMMER)
        {
            hammerUI.showSelect(Board.idxToPosition(x, y));
            return;
        }

        placeShape(x, y);
    }

    // Places the current shape with its anchor on (x, y); false when it cannot be placed now.
    public bool placeShape(int x, int y)
    {
        if (gameState != GameState.GS_PLAY || pause || shapeManager.inputStatus != IN_STAT.READY)
            return false;

        EN_CNST cnst = shapeManager.cnst0;
        if (shapeManager.canPlace(cnst, x, y) == false)
            return false;

        shapeManager.inputStatus = IN_STAT.BLOCK;
        if (bottomItemTipUI.gameObject.activeSelf)
            closeItemTip();
        float drop = isTimeLimit() ? timeMission.getFallingTime() : 0.2f;

        Vector3 from = blockUI.getCurrentPosition();
        foreach (Vector2 v in ShapeManager.getCells(cnst))
        {
            int cx = x + (int)v.x, cy = y + (int)v.y;
            Block block = board.createBlock(cx, cy, ShapeManager.getDolKind(cnst), 0, true);
            block.InitPosition(from);
            block.PlayMove(Board.idxToPosition(cx, cy), drop, false, true);
            block.SetFirm(FirmType.firm);
        }
        Singleton<SoundManager>.instance.PlaySound("game_block_drop");

        statistics.UsedTurnCount++;
        if (isTimeLimit() == false)
            statistics.RemainTurnCount--;
        refreshTurn();

        shapeManager.changeCurrentCnst();
        StartCoroutine(Cor_ProcessBurst(drop + 0.05f));
        return true;
    }

    IEnumerator Cor_ProcessBurst(float wait)
    {
        yield return new WaitForSeconds(wait);

        ChangeGameStatus(GameState.GS_BURST);
        if (burstFullRows() > 0)
            yield return new WaitForSeconds(0.3f);

        ChangeGameStatus(GameState.GS_PLAY);
        checkStageEnd();
    }

    int burstFullRows()
    {
        List<Vector2> hits = new List<Vector2>();
        int rows = 0;
        for (int y = 0; y < IngameDefines.ySize; ++y)
        {
            if (board.isRowFull(y) == false)
                continue;

            rows++;
            for (int x = 0; x < IngameDefines.xSize; ++x)
                hits.Add(new Vector2(x, y));
        }

        if (rows == 0)
            return 0;

        statistics.BurstCount += rows;
        statistics.addScore(100 * rows * rows);
        Singleton<SoundManager>.instance.PlaySound("game_line_burst");

        hitCells(hits, false);
        return rows;
    }

    static bool hasVitality(EN_DOL kind)
    {
        switch (kind)
        {
            case EN_DOL.JUNK:
            case EN_DOL.TITANIUM:
            case EN_DOL.MUSICNOTE:
            case EN_DOL.CRACKER_RED:
            case EN_DOL.CRACKER_BLUE:
            case EN_DOL.CRACKER_TURN:
            case EN_DOL.CRACKER_THUNDER:
                return true;
        }
        return kind.ToString().StartsWith("BAC") || kind.ToString().StartsWith("BOSS");
    }

    // Hits the cells (and the areas of the bombs that burst among them); crush: burst whatever the vitality.
    void hitCells(List<Vector2> cells, bool crush)
    {
        Queue<Vector2> queue = new Queue<Vector2>(cells);
        HashSet<Vector2> done = new HashSet<Vector2>();

        while (queue.Count > 0)
        {
            Vector2 idx = queue.Dequeue();
            if (done.Add(idx) == false)
                continue;

            CellInfo cell = board.getCellInfo((int)idx.x, (int)idx.y);
            if (cell == null || cell.dolStat == DOLSTAT.WALL)
                continue;

            lightCell(cell);
            if (cell.block == null)
                continue;

            Block block = cell.block;
            int damage = block.dolKind.ToString().StartsWith("BOSS") ? 10 : 1;
            if (crush == false && hasVitality(block.dolKind) && block.dealDamage(damage))
                continue;

            EN_DOL kind = block.dolKind;
            countBurst(kind);
            statistics.addScore(10);
            board.removeBlock(cell.x, cell.y);

            foreach (Vector2 v in bombArea(kind, cell.x, cell.y))
                queue.Enqueue(v);
        }

        refreshScoreAndMission();
    }

    static List<Vector2> bombArea(EN_DOL kind, int bx, int by)
    {
        List<Vector2> area = new List<Vector2>();
        for (int y = 0; y < IngameDefines.ySize; ++y)
        for (int x = 0; x < IngameDefines.xSize; ++x)
        {
            int dx = Mathf.Abs(x - bx), dy = Mathf.Abs(y - by);
            bool hit = false;
            switch (kind)
            {
                case EN_DOL.BOMB_VERT:      hit = dx == 0; break;
                case EN_DOL.BOMB_HORZ:      hit = dy == 0; break;
                case EN_DOL.BOMB_CUBE:      hit = dx <= 1 && dy <= 1; break;
                case EN_DOL.BOMB_SUPER:     hit = dx <= 2 && dy <= 2; break;
                case EN_DOL.BOMB_THREEVERT: hit = dx <= 1; break;
            }
            if (hit)
                area.Add(new Vector2(x, y));
        }
        return area;
    }

    void lightCell(CellInfo cell)
    {
        if (cell.lit)
            return;

        cell.lit = true;
        if (goal == EN_CND.LIGHT)
            statistics.MissionCount++;
    }

    void countBurst(EN_DOL kind)
    {
        if (kind == EN_DOL.KEYBOX)
            statistics.GainKeyBoxCount++;

        bool counts = false;
        switch (goal)
        {
            case EN_CND.NORMAL:   counts = kind == EN_DOL.NORMAL; break;
            case EN_CND.MINERAL:  counts = kind == EN_DOL.MUSICNOTE; break;
            case EN_CND.TITANIUM: counts = kind == EN_DOL.TITANIUM; break;
            case EN_CND.NEUTRON:  counts = kind == EN_DOL.ELECTRON; break;
            case EN_CND.DOLS:     counts = kind.ToString().StartsWith("BAC") || kind.ToString().StartsWith("BOSS"); break;
        }
        if (counts)
            statistics.MissionCount += doubleGoal ? 2 : 1;
    }

    void refreshScoreAndMission()
    {
        scoreUI.SetScore(statistics.Score, star3Score);
        if (isTimeLimit() == false)
            missionUI.setMissionCount(Mathf.Min(statistics.MissionCount, statistics.MissionGoalCount), statistics.MissionGoalCount);
    }

    bool isGoalDone()
    {
        if (isTimeLimit())
            return false;
        if (statistics.MissionGoalCount <= 0)
            return statistics.Score >= scoreUI.GetStar1(star3Score);
        return statistics.isGoalDone();
    }

    // After a turn: clear, fail, or the next input.
    void checkStageEnd()
    {
        if (gameState != GameState.GS_PLAY)
            return;

        if (prologue != null)
        {
            shapeManager.FindRcdPositionAgain();
            if (isDrawStep())
                prologue.advanceStep();
            shapeManager.inputStatus = isDrawStep() ? IN_STAT.READY : IN_STAT.BLOCK;
            return;
        }

        if (isGoalDone())
        {
            stageClear();
            return;
        }

        if (isTimeLimit() == false && statistics.RemainTurnCount <= 0)
        {
            stageFail(EndReason.TurnEnd);
            return;
        }

        shapeManager.FindRcdPositionAgain();
        bool pocketFits = shapeManager.pocketBlock != EN_CNST.NA && shapeManager.isExistSpace(shapeManager.pocketBlock);
        if (shapeManager.hasRcdPosition == false && pocketFits == false)
        {
            stageFail(EndReason.NoRoom);
            return;
        }

        shapeManager.inputStatus = IN_STAT.READY;
    }

    public int computeStar()
    {
        int score = statistics.Score;
        int star = 1;
        if (score >= scoreUI.GetStar2(star3Score)) star = 2;
        if (score >= star3Score) star = 3;
        return Mathf.Min(star, IngameDefines.maxStarCnt);
    }

    #endregion

    #region Items

    // King hammer: every block of the three rows centred on idx.y bursts, whatever its vitality.
    public void kingHammerBurst3Line(Vector2 idx)
    {
        int cy = (int)idx.y;
        List<Vector2> hits = new List<Vector2>();
        for (int y = cy - 1; y <= cy + 1; ++y)
        for (int x = 0; x < IngameDefines.xSize; ++x)
            if (Board.isInside(x, y))
                hits.Add(new Vector2(x, y));

        hitCells(hits, true);
        Singleton<SoundManager>.instance.PlaySound("game_fail_hammer_burst");

        endReason = EndReason.NA;
        ChangeGameStatus(GameState.GS_PLAY);
        checkStageEnd();
    }

    // Brings up the king hammer: the next board taps choose its row (HammerUI).
    public IEnumerator BigKingHammer(bool show)
    {
        ChangeGameStatus(GameState.GS_BIGKINGHAMMER);
        hammerUI.b_UseKingHammer = false;
        hammerUI.gameObject.SetActive(show);

        GameObject effect = EffectHelper.instantiateEffect("Item_kinghammer_big");
        setFrontUILayer(effect, true);
        yield return new WaitForSeconds(0.5f);
        Destroy(effect);
    }

    // Adds turns (the paid continue gives 5) and goes on playing.
    public IEnumerator Cor_ProcessBoosterTurnPlus(int turns, bool fromContinue)
    {
        ChangeGameStatus(GameState.GS_TURN);
        if (fromContinue)
            endReason = EndReason.NA;

        yield return new WaitForSeconds(0.5f);
        statistics.RemainTurnCount += turns;
        refreshTurn();
        Singleton<SoundManager>.instance.PlaySound("game_turn_plus");
        yield return new WaitForSeconds(0.3f);

        ChangeGameStatus(GameState.GS_PLAY);
        checkStageEnd();
    }

    #endregion

    #region Boosters and items

    // The boosters chosen before the stage take effect, once.
    void applyBoosters()
    {
        if (GlobalDataManager.plus3)
        {
            statistics.RemainTurnCount += 3;
            refreshTurn();
        }
        if (GlobalDataManager.superBomb)
            shapeManager.insertCurrent(EN_CNST.BOMB_SUPER);
        doubleGoal = GlobalDataManager.boosterDoubleBlk;
        btn_Swap.SetActive(GlobalDataManager.swap);
        PopupGameStart.clearBoosterFlags();
    }

    bool canUseInput()
    {
        return gameState == GameState.GS_PLAY && pause == false && shapeManager.inputStatus == IN_STAT.READY;
    }

    // Swap booster: the current and the next shape change places.
    public void Clicked_Swap()
    {
        if (canUseInput() == false)
            return;

        EN_CNST cur = shapeManager.cnst0;
        shapeManager.ModifyCnstWindow(0, shapeManager.getNextCnst(), true);
        shapeManager.ModifyCnstWindow(1, cur, true);
        shapeManager.ApplyCnstWindows();
        shapeManager.FindRcdPositionAgain();
    }

    public static ItemStateData itemState(string code)
    {
        return Singleton<UIManager>.instance.list_ItemStateData.Find(i => i.itemCode == code);
    }

    void refreshItems()
    {
        foreach (Transform item in itemRoot)
        {
            ItemStateData state = itemState(item.name);
            UILabel count = item.GetComponentInChildren<UILabel>(true);
            count.text = (state != null && state.itemAmount > 0) ? state.itemAmount.ToString() : "+";
        }
    }

    // An item button (named by its item code): used when owned, else offered for sale.
    public void Clicked_Item()
    {
        if (UIButton.current != null)
            tapItem(UIButton.current.name);
    }

    public void tapItem(string code)
    {
        if (canUseInput() == false)
            return;

        ItemStateData state = itemState(code);
        if (state != null && state.itemAmount > 0)
        {
            useItem(code);
            return;
        }

        MasterData.instance.GetListSellData(code);
        List<SellData> offers = new List<SellData>(Singleton<UIManager>.instance.list_GoodsData);
        if (offers.Count == 0)
            return;

        ChangeGameStatus(GameState.GS_MENU);
        shapeManager.inputStatus = IN_STAT.BLOCK;
        Singleton<UIManager>.instance.onBuyItemAfterUse = () =>
        {
            if (itemState(code) == null)
                Singleton<UIManager>.instance.list_ItemStateData.Add(new ItemStateData { itemCode = code });
            ItemInfoPopup bought = Singleton<UIManager>.instance.list_Item.Find(i => i.itemCode == code);
            itemState(code).itemAmount = bought != null ? bought.itemAmount : itemState(code).itemAmount + 1;
            useItem(code);
        };
        Singleton<UIManager>.instance.list_Item.RemoveAll(i => i.itemCode == code);
        Singleton<UIManager>.instance.list_Item.Add(new ItemInfoPopup { itemCode = code });
        Singleton<PopupManager>.instance.Open<PopupBuyItem>().InitBuyItem(offers, true);
    }

    void useItem(string code)
    {
        ToS_stageitem req = new ToS_stageitem();
        req.stage = GlobalDataManager.UserData.userCurStage + 1;
        req.itemCode = code;
        shapeManager.inputStatus = IN_STAT.BLOCK;
        Action<ToC_Base> onUsed = (res) =>
        {
            ToC_stageitem used = res as ToC_stageitem;
            itemState(code).itemAmount = used != null ? used.itemAmount : itemState(code).itemAmount - 1;
            refreshItems();
            shapeManager.inputStatus = IN_STAT.READY;
            if (code == ITEM_CODE.IT_MGCBRUSH.ToString())
                openBlockChange();
        };
        if (sendChallengeProc(code, onUsed) == false)
            Singleton<NetworkManager>.instance.sendPacket(req, onUsed);
    }

    void openBlockChange()
    {
        ChangeGameStatus(GameState.GS_CHANGE_BLOCK);
        setDimmedMode(true, false, false);
        blockUI.ShowItemUseDisplay(true);
        bottomItemTipUI.gameObject.SetActive(true);
        blockChangeUI.setupBlocks();
        TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.USE_IT_CHANGE, onTutorialHighlight);
    }

    // The bottom tip closes: the item use is over.
    public void closeItemTip()
    {
        blockUI.ShowItemUseDisplay(false);
        bottomItemTipUI.CloseTipUI();
    }

    // Pocket: an empty pocket offers to keep the current shape (PocketUI's tip); a full one gives it back on its own button.
    public void Clicked_Pocket()
    {
        if (canUseInput() == false || shapeManager.pocketBlock != EN_CNST.NA)
            return;

        ChangeGameStatus(GameState.GS_POCKET_USE);
        setDimmedMode(true, true, false);
        setFrontUILayer(blockUI.gameObject, true);
        setFrontUILayer(pocketUI.gameObject, true);
        pocketUI.showTip(true);
    }

    #endregion

    #region Stage end

    void stageClear()
    {
        ChangeGameStatus(GameState.GS_END);
        shapeManager.inputStatus = IN_STAT.BLOCK;
        Singleton<SoundManager>.instance.StopSound("game_bomb_spark");
        StartCoroutine(Cor_StageClear());
    }

    IEnumerator Cor_StageClear()
    {
        // last bonus: every turn left gives points
        while (statistics.RemainTurnCount > 0)
        {
            statistics.RemainTurnCount--;
            statistics.addScore(300);
            refreshTurn();
            scoreUI.SetScore(statistics.Score, star3Score);
            yield return new WaitForSeconds(0.1f);
        }

        int star = computeStar();
        UIManager uiManager = Singleton<UIManager>.instance;
        StageData before = uiManager.GetStageData(GlobalDataManager.UserData.userCurStage);

        sendStageEnd(2, (res) =>
        {
            ToC_stageend end = res as ToC_stageend;
            uiManager.lastClearStageIndex = GlobalDataManager.UserData.userCurStage;
            uiManager.lastStageData = before;
            uiManager.nextStageOpenFlag = end.nextStageOpenFlag;
            uiManager.firstEpisodeOpenFlag = end.firstEpisodeOpenFlag;

            ChangeGameStatus(GameState.GS_ENDUI);
            CFScreen.setCharacter("JOY", new Vector3(0.5f, 0.5f, 1f));
            int tier = statistics.characterData != null ? statistics.characterData.tier : 1;
            CFScreen.setLevelExp(MasterData.instance.getLevel(end.curExp, tier), tier, end.prevExp, end.curExp);
            CFScreen.showClearScreen(() => openClearUI(end, star));
        });
    }

    void openClearUI(ToC_stageend res, int star)
    {
        clearUI.gameObject.SetActive(true);
        clearUI.FrontClearUICloseCallBack(() => CFScreen.gameObject.SetActive(false));
        clearUI.setStageNum();
        clearUI.setNextBtn();
        clearUI.setScore(statistics.Score);
        clearUI.setChaBonusScore(res.myBuddy);
        clearUI.setCoinPoint(res.coin);
        clearUI.setSkillBonusCoin();
        clearUI.setKeyCount(res.key);
        clearUI.setKeyBonus();
        clearUI.StartCoroutine(clearUI.Cor_SetStar(star));
        sendStageRanking(clearUI.BottomFriendRank);

        // an event stage's first clear: its reward, then the notice that it went to the mailbox
        EventStageClearData ev = res.stageClearEvent;
        if (ev != null)
            Singleton<PopupManager>.instance.Open<PopupEventStageClear>().SetReward(ev, () =>
                Singleton<PopupManager>.instance.Open<PopupGiftBox>().initGiftBoxPopup(
                    string.IsNullOrEmpty(ev.rewardCode) ? ev.rewardType : ev.rewardCode, ev.rewardCount, null, null));

        // the key's tutorial (a mystery box event's clear shows the key) follows the clear's
        TutorType2 success = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.SUCCESS_OPEN, null);
        Action key = () => { if (GlobalDataManager.keyBlockGen) TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.KEYUI_OPEN, onTutorialHighlight); };
        if (success != null) success.setTutorialEndAction(key); else key();
    }

    void sendStageRanking(BottomFriendRank rank)
    {
        ToS_stageranking packet = new ToS_stageranking();
        packet.stage = GlobalDataManager.UserData.userCurStage + 1;
        packet.episode = GlobalDataManager.UserData.userCurEpisode + 1;

        Singleton<NetworkManager>.instance.sendPacket(packet, (res) =>
        {
            ToC_stageranking ranking = res as ToC_stageranking;
            if (ranking.ranking.Count == 0)
                rank.Set_NoFriend();
            else if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
                rank.Set_RankList(ranking.ranking);
            else
                rank.Set_Guest(ranking.ranking[0]);
            showRankUp(ranking.ranking);
        });
    }

    // A clear that passed a friend's score (above the best score the stage had before) shows the
    // friend it passed first: the one of the highest score below the new one.
    void showRankUp(List<StageRankData> ranking)
    {
        long me = GlobalDataManager.UserData.userID;
        StageRankData mine = ranking.Find(r => r.userId == me);
        StageRankData passed = ranking.Find(r => r.userId != me && r.score > GlobalDataManager.bestScore && r.score < statistics.Score);
        if (mine == null || passed == null || rankUpUI == null)
            return;

        rankUpUI.gameObject.SetActive(true);
        rankUpUI.ShowRankUpUI(mine, passed, null);
    }

    void stageFail(EndReason reason)
    {
        endReason = reason;
        ChangeGameStatus(GameState.GS_END);
        shapeManager.inputStatus = IN_STAT.BLOCK;
        Singleton<SoundManager>.instance.StopSound("game_bomb_spark");

        if (reason == EndReason.NoTime)
        {
            sendStageEndChallenge(1, (res) => challengeTryAgain.showPopup(res as ToC_challengeend));
            return;
        }

        CFScreen.showFailScreen(reason, () => openFailUI(reason));
    }

    void openFailUI(EndReason reason)
    {
        ChangeGameStatus(GameState.GS_ENDUI);
        if (reason == EndReason.NoRoom)
            CFScreen.ResetFocusNextBlockUI();

        failUI.FrontClearUICloseCallBack(() => CFScreen.gameObject.SetActive(false));
        failUI.ShowContinuePopup(reason);
        failUI.setMission(goal, statistics.MissionCount, statistics.MissionGoalCount);

        TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.FAIL_OPEN, null);
    }

    // flag: 0 = failed, 1 = given up, 2 = cleared.
    public void sendStageEnd(int flag, Action<ToC_Base> onReply)
    {
        ToS_stageend packet = new ToS_stageend();
        packet.episode = GlobalDataManager.UserData.userCurEpisode + 1;
        packet.stage = GlobalDataManager.UserData.userCurStage + 1;
        packet.flag = flag;
        packet.score = statistics.Score;
        packet.star = (flag == 2) ? computeStar() : 0;
        packet.causeOfFail = (int)endReason;
        packet.key = statistics.GainKeyBoxCount;
        packet.lineCrushes = statistics.BurstCount;
        packet.usedTurns = statistics.UsedTurnCount;

        Singleton<NetworkManager>.instance.sendPacket(packet, (res) =>
        {
            ToC_stageend end = res as ToC_stageend;
            if (end != null && end.maxStage > 0)
            {
                GlobalDataManager.UserData.userMaxStage = end.maxStage - 1;
                GlobalDataManager.UserData.userMaxEpisode = end.maxEpisode - 1;
            }
            Singleton<UIManager>.instance.b_EnterEpisodeFromInGame = true;

            if (onReply != null)
                onReply(res);
        });
    }

    // flag: the stopFlag of the challenge end (1 = the play stopped).
    public void sendStageEndChallenge(int flag, Action<ToC_Base> onReply)
    {
        ToS_challengeend packet = new ToS_challengeend();
        packet.eventTplId = (challengeStage != null) ? challengeStage.eventTplId : 0;
        packet.stage = (challengeStage != null) ? challengeStage.stage : GlobalDataManager.UserData.userCurStage + 1;
        packet.stopFlag = flag;
        packet.causeOfFail = (int)endReason;
        packet.usedTurns = statistics.UsedTurnCount;
        packet.lineCrushes = statistics.BurstCount;
        packet.score = statistics.Score;
        packet.items = challengeItems;

        Singleton<NetworkManager>.instance.sendPacket(packet, onReply);
    }

    // the in-game items used in this challenge play, sent with its end
    List<ItemInfo> challengeItems = new List<ItemInfo>();

    // An in-game item used in a challenge stage goes to the server as challengeproc (one of it);
    // false, and nothing sent, in any other stage.
    public bool sendChallengeProc(string itemCode, Action<ToC_Base> onReply)
    {
        if (isTimeLimit() == false || challengeStage == null)
            return false;

        ToS_challengeproc packet = new ToS_challengeproc();
        packet.eventTplId = challengeStage.eventTplId;
        packet.stage = challengeStage.stage;
        packet.item = new ItemInfo { itemCode = itemCode, itemAmount = 1 };
        Singleton<NetworkManager>.instance.sendPacket(packet, (res) =>
        {
            ItemInfo used = challengeItems.Find(i => i.itemCode == itemCode);
            if (used == null)
                challengeItems.Add(used = new ItemInfo { itemCode = itemCode });
            used.itemAmount++;
            if (onReply != null)
                onReply(res);
        });
        return true;
    }

    #endregion
}
