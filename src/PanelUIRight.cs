/*
 * Drives the right column: the daily piece box, the challenge icon, the stage clear event button,
 * the roulette button and settings. It also provides timeCheck, a shared countdown coroutine that
 * PanelUILeft uses too. Each timed element keeps its coroutine handle, stops the old one before
 * starting another and hides or reveals itself in the countdown's end action. showMysteryBox draws
 * the box's grade and key progress. A click opens the complete or incomplete popup, or claims the
 * reward and redraws with the next box once the reward popup closes. SortRightBtn stacks the
 * active buttons in a fixed order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PanelUIRight : MonoBehaviour
{
    public GameObject obj_Btns;
    public BadgeEvent obj_TodayBTNew;

    public Transform challengeBtn;
    public Transform btBtn;
    public MysteryBoxEvent currentBoxState;
    public GameObject ingPanel; // 상태판
    public GameObject mysteryBoxParticle;

    // 스테이지 클리어 이벤트
    public GameObject stageClearBtn;
    public BTLabel stageClearTimeTxt;

    // 룰렛
    public GameObject rouletteBtn;
    public BTLabel rouletteRemainLabel;

    /// <summary>
    /// Handles for the running countdowns, kept so a new call can stop the old one.
    /// </summary>
    Coroutine mysteryBoxTimeCheck;
    Coroutine challengeTime;
    Coroutine _rouletteTimeCheck;

    /// <summary>
    /// Top-to-bottom order used by SortRightBtn; names not found under obj_Btns are skipped.
    /// </summary>
    private List<string> list_RightBtnName = new List<string>()
    {
        "TodayBTBtn",
        "ChallengeBtn",
        "SpinEventBtn",
        "StageClearEventtBtn"
    };

    /// <summary>
    /// The roulette button stays hidden until showRouletteBtn is called.
    /// </summary>
    void Start()
    {
        // 룰렛은 기본적으로 꺼둔다.
        rouletteBtn.SetActive(false);

    }
    
    public void onBtBoxClick()
    {
        Singleton<SoundManager>.instance.PlaySound("tap");

        // 조각 숫자
        int collectPieceCount = getRequireCount(currentBoxState);
        // Grade 5 is tested first because getRequireCount returns int.MaxValue for it. Below 5,
        // too few keys open the incomplete popup, and enough keys claim the reward.
        if (currentBoxState.boxGrade == 5)
        {
            Singleton<PopupManager>.instance.Open<PopupBtBoxComplete>();
        }
        else if (currentBoxState.key < collectPieceCount)
        {
            var ui = Singleton<PopupManager>.instance.Open<PopupBtBoxIncomplete>();
            ui.setPopup(currentBoxState);
        }
        else
        {
            // 상자가 열림
            var req = new ToS_btboxreward();
            Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base _res) =>
            {
                var res = _res as ToC_btboxreward;
                // 다음 상자를 불러옴.
                currentBoxState = res.box;
                // The reply's box is the next one, one grade higher, so the reward popup gets
                // grade - 1; claiming at grade 2 returns a grade 3 box and shows the grade 2
                // reward.
                var popup = Singleton<PopupManager>.instance.Open<PopupReward>();
                // 상자의 등급이 현재 정보 보다 1이 높다
                // 보상에 대한 정보를 넘김 
                popup.setReward(currentBoxState.boxGrade - 1,res.reward, () =>
                {
                    // 팝업이 닫히면
                    // 오브젝트 정보 새로 처리
                    showMysteryBox(res.box);
                }); 
            });
        }

    }

    public void onSettingClick()
    {
        var ui = Singleton<PopupManager>.instance.Open<PopupSetting>();
        ui.Init();
    }

    /// <summary>
    /// Maps grades 0 to 4 onto the sellcount of the five G_BTBOX price entries; grade 1, for
    /// example, uses G_BTBOX_02. Any other grade, including 5, keeps int.MaxValue, which no key
    /// count reaches.
    /// </summary>
    public static int getRequireCount(MysteryBoxEvent boxState)
    {
        GachaPriceData normalBoxPriceData = MasterData.instance.getGachaPriceData("G_BTBOX_01");
        GachaPriceData bronzeBoxPriceData = MasterData.instance.getGachaPriceData("G_BTBOX_02");
        GachaPriceData silverPriceData = MasterData.instance.getGachaPriceData("G_BTBOX_03");
        GachaPriceData goldBoxPriceData = MasterData.instance.getGachaPriceData("G_BTBOX_04");
        GachaPriceData diamondBoxPriceData = MasterData.instance.getGachaPriceData("G_BTBOX_05");

        int collectPieceCount = int.MaxValue;
        // 상자의 등급이 현재 정보 보다 1이 높다
        if (boxState.boxGrade == 0)
            collectPieceCount = normalBoxPriceData.sellcount;
        else if (boxState.boxGrade == 1)
            collectPieceCount = bronzeBoxPriceData.sellcount;
        else if (boxState.boxGrade == 2)
            collectPieceCount = silverPriceData.sellcount;
        else if (boxState.boxGrade == 3)
            collectPieceCount = goldBoxPriceData.sellcount;
        else if (boxState.boxGrade == 4)
            collectPieceCount = diamondBoxPriceData.sellcount;
        return collectPieceCount;
    }
    // 조각 조립 게임 상자 보여주기
    public void showMysteryBox(MysteryBoxEvent boxEvent)
    {
        // Passing null stops the countdown and hides the box button.
        currentBoxState = boxEvent;

        if (mysteryBoxTimeCheck != null)
        {
            StopCoroutine(mysteryBoxTimeCheck);
            mysteryBoxTimeCheck = null;
        }

        // NullCheck
        if (currentBoxState == null)
        {
            btBtn.gameObject.SetActive(false);
            return;
        }

        GlobalDataManager.keyBoxGrade = boxEvent.boxGrade;

        btBtn.gameObject.SetActive(true);
        Transform box = btBtn.Find("box");
        Transform countBG = btBtn.Find("CountBG");

        box.gameObject.SetActive(true);
        countBG.gameObject.SetActive(true);

        // All box sprites are hidden so only the one matching the grade is shown.
        foreach (Transform child in box)
        {
            child.gameObject.SetActive(false);
        }

        //1. 모양 처리
        int gradeIndex = currentBoxState.boxGrade + 1;
        // gradeIndex is grade + 1 capped at 5: grade 0 shows Today_box01, and grades 4 and 5 both
        // show Today_box05. The same index picks the background below.
        if (currentBoxState.boxGrade == 5)
        {
            gradeIndex--;
        }

        string statusName = string.Format("Today_box0{0}", gradeIndex);
        Transform boxObject = box.Find(statusName);
        boxObject.gameObject.SetActive(true);

        //2. 숫자 처리
        //3. 상자가 다 채워 졌다면 파티클 처리

        BTLabel label = ingPanel.transform.Find("Txt").GetComponent<BTLabel>();
        // The countdown has no label; when the box's time ends, it hides the button through
        // showMysteryBox(null).
        mysteryBoxTimeCheck = StartCoroutine(timeCheck(GOHelper.GetUnixTimeAtNow(), currentBoxState.rmnTime, null, () =>
        {
            showMysteryBox(null);
        }));
        
        ingPanel.SetActive(true);
        int collectPieceCount = getRequireCount(currentBoxState);

        // Three label states: complete at grade 5, a tap prompt with particles when keys meet the
        // requirement, otherwise a count.
        if (boxEvent.boxGrade == 5)
        {
            // 모든 보상을 획득함.
            label.usingStrTable = true;
            label.text = "TODAYS_BT_COMPLETE";
            mysteryBoxParticle.gameObject.SetActive(false);
        }
        else if (collectPieceCount <= currentBoxState.key)
        {
            mysteryBoxParticle.gameObject.SetActive(true);

            label.usingStrTable = true;
            label.text = "QUEST_EP_BTN_TAP";
            // 상자 보상 받음.
            if (!Singleton<UIManager>.instance.ignorePushBoard)
            {
                // A push card for the box is added only when the UI manager is not ignoring the
                // push board.
                PushBoard.PushData data = new PushBoard.PushData();
                data.mysteryBoxGrade = boxEvent.boxGrade;
                data.pushType = PushBoard.PushType.misteryBox;

                EpisodeManager.pushBoard.addPush(data);
            }
        }
        else
        {
            label.usingStrTable = false;
            // For example 3 keys toward a requirement of 10 shows "3/10".
            label.text = string.Format("{0}/{1}", currentBoxState.key, collectPieceCount);
            mysteryBoxParticle.gameObject.SetActive(false);
        }

        // Exactly one of the five backgrounds, the one at gradeIndex, stays active.
        for (int i=1; i<=5; ++i)
        {
            string objName = string.Format("OBJ_BG/IMG_BG_0{0}", i);
            Transform bg = ingPanel.transform.Find(objName);
            if (i == gradeIndex)
            {
                bg.gameObject.SetActive(true);
            }
            else
            {
                bg.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rank 1 shows the First badge, rank 0 shows "..." with extra line spacing, and any other rank
    /// shows its number.
    /// </summary>
    public void showChallengeIcon(int rank, long remainTime)
    {
        challengeBtn.gameObject.SetActive(true);
        Transform first = challengeBtn.Find("Badge/First");
        Transform normal = challengeBtn.Find("Badge/Normal");
        first.gameObject.SetActive(rank == 1);
        normal.gameObject.SetActive(rank != 1);
        if (rank != 1)
        {
            UILabel rankLabel = normal.Find("txt").GetComponent<UILabel>();
            if (rank == 0)
            {
                rankLabel.text = "...";
                rankLabel.spacingY = 10;
            }
            else
            {
                rankLabel.spacingY = 0;
                rankLabel.text = rank.ToString();
            }
        }

        BTLabel timeLabel = challengeBtn.Find("Time/txt").GetComponent<BTLabel>();
        
        // Stopping the old countdown keeps two coroutines from writing the same label.
        if (challengeTime != null)
        {
            StopCoroutine(challengeTime);
        }
        challengeTime = StartCoroutine(timeCheck(GOHelper.GetUnixTimeAtNow(), remainTime, timeLabel, () =>
        {
            // 타임 오버시
            showOffChallengeIcon();
        }));
        
    }

    public void showOffChallengeIcon()
    {
        if (challengeTime != null)
        {
            StopCoroutine(challengeTime);
            challengeTime = null;
        }

        challengeBtn.gameObject.SetActive(false);
    }


    /// <summary>
    /// Recomputes the remaining time from the clock on every pass instead of subtracting waits, so
    /// long waits do not drift. It waits an hour plus 10 seconds while days remain, a minute plus 3
    /// while hours remain, and 1 second otherwise. Each wait is shorter than the unit being shown,
    /// so the remaining time cannot pass zero unseen. The exit test uses the value from before the
    /// wait: with 2 seconds left it shows 2, 1 and 0, then ends one second after showing 0.
    /// </summary>
    public static IEnumerator timeCheck(long startTime, long remainTime, BTLabel targetLabel, Action timeEnd)
    {
        while (true)
        {
            long deltaTime = GOHelper.GetUnixTimeAtNow() - startTime;
            long currentRemainTime = remainTime - deltaTime;

            var ct = MathHelper.convertToCustomTime(currentRemainTime);
            if(targetLabel != null)
            {
                targetLabel.usingStrTable = false;
                targetLabel.text = StringHelper.convertTimeToStrDHMS(ct);
            }


            float waitTime = 1.0f;
            if (ct.day != 0)
            {
                waitTime = MathHelper.hourInSec + 10;
            }
            else if (ct.hour != 0)
            {
                waitTime = MathHelper.minInSec + 3;
            }
            else
            {
                waitTime = 1.0f;
            }

            yield return new WaitForSeconds(waitTime);

            if (currentRemainTime <= 0)
            {
                break;
            }

        }

        // The end action is optional and runs once, after the loop exits.
        if (timeEnd != null)
        {
            timeEnd();
        }
    }

    public void onChallengeBtn()
    {
        var req = new ToS_challengescene();

        Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base _res) =>
        {
            var res = _res as ToC_challengescene;
            // The reply is stored in GlobalDataManager before the scene changes.
            GlobalDataManager.challengeResponse = res;
            // 챌린지 모드 씬으로 넘어감.
            Singleton<SceneManager>.instance.ChangeScene("Challenge");
        });
    }

    public void ShowStageClearEventBtn()
    {
        int count = Singleton<UIManager>.instance.list_EventStageClearData.Count;
        if (count > 0)
        {
            stageClearBtn.SetActive(true);

            // 이벤트 클리어 조건 갯수들 중 클리어 한 갯수
            int clearFlagCount = 0;
            // Counts entries whose clearFlag is exactly 1; all cleared shows the complete text,
            // otherwise a count such as "2/5".
            for (int i = 0; i < Singleton<UIManager>.instance.list_EventStageClearData.Count; ++i)
            {
                // 이 아이템을 클리어 했으면
                if (Singleton<UIManager>.instance.list_EventStageClearData[i].clearFlag == 1)
                {
                    clearFlagCount++;
                }
            }

            if (clearFlagCount == Singleton<UIManager>.instance.list_EventStageClearData.Count)
            {
                // 스테이지 클리어 한 모든 데이터 갯수와 클리어 한 갯수가 같은 경우
                stageClearTimeTxt.usingStrTable = true;
                stageClearTimeTxt.text = "TODAYS_BT_COMPLETE";
            }
            else
            {
                stageClearTimeTxt.usingStrTable = false;
                stageClearTimeTxt.text = string.Format("{0}/{1}", clearFlagCount, Singleton<UIManager>.instance.list_EventStageClearData.Count);
            }
        }
        else
        {
            stageClearBtn.SetActive(false);
        }
    }

    public void onStageClearEventBtn()
    {
        // STAGE_CLEAR 타입 이벤트 찾기
        PopupEventStageClearList ui = Singleton<PopupManager>.instance.Open<PopupEventStageClearList>();
        // Initialises the popup with the first EV_STAGE_CLEAR event; if none exists, the popup
        // stays open without Init.
        foreach (var item in Singleton<UIManager>.instance.list_Event)
        {
            if (item.Value.eventType.Equals("EV_STAGE_CLEAR"))
            {
                ui.Init(item.Value);
                break;
            }
        }
    }


    public void refreshRouletteBtnBadge(int flag)
    {
        GameObject eventBadge = rouletteBtn.transform.Find("OBJ_EventBadge").gameObject;
        // Only a flag of 1 shows the badge.
        eventBadge.SetActive(flag == 1);
    }

    public void rouletteTimeCheck(long startTime, long remainTime)
    {
        GameObject glowEffect = rouletteBtn.transform.Find("OpenEffect").gameObject;

        if (_rouletteTimeCheck != null)
        {
            StopCoroutine(_rouletteTimeCheck);
        }
        _rouletteTimeCheck = StartCoroutine(timeCheck(startTime, remainTime, rouletteRemainLabel, () =>
        {
            // Clearing the handle marks the countdown finished; the glow, the go label and a push
            // card then show the roulette is ready.
            _rouletteTimeCheck = null;
            // 타임 오버시
            // 열리는 이펙트
            // 코루틴 종료
            glowEffect.SetActive(true);

            rouletteRemainLabel.usingStrTable = true;
            rouletteRemainLabel.text = "EVENT_LG_BTN_GO";

            // 레드닷 푸쉬카드
            PushBoard.PushData data = new PushBoard.PushData();
            data.pushType = PushBoard.PushType.shooky;
            EpisodeManager.pushBoard.addPush(data, true);
        }));

        // StartCoroutine runs the countdown's first step immediately, so the label already shows
        // the time when the glow is switched off here.
        glowEffect.SetActive(false);
    }

    public void showRouletteBtn(bool show, long remainTime, int completeFlag)
    {
        // 룰렛 버튼 띄우기 / 숨기기
        rouletteBtn.SetActive(show);

        // 열리는 이펙트
        GameObject glowEffect = rouletteBtn.transform.Find("OpenEffect").gameObject;
        // 레드닷

        refreshRouletteBtnBadge(completeFlag);
        if (show)
        {
            // Zero or negative time goes straight to the ready state that the countdown would
            // otherwise reach on expiry.
            if (remainTime <= 0)
            {
                if (!Singleton<UIManager>.instance.ignorePushBoard)
                {
                    // 레드닷 푸쉬카드
                    PushBoard.PushData data = new PushBoard.PushData();
                    data.pushType = PushBoard.PushType.shooky;
                    EpisodeManager.pushBoard.addPush(data);
                }

                // 타임 오버시
                // 문구 바꿔주기
                // 열리는 이펙트
                glowEffect.SetActive(true);

                rouletteRemainLabel.usingStrTable = true;
                rouletteRemainLabel.text = "EVENT_LG_BTN_GO";
            }
            else
            {
                // 타임 센서
                rouletteRemainLabel.usingStrTable = false;
                rouletteTimeCheck(GOHelper.GetUnixTimeAtNow(), remainTime);
            }
        }
    }


    public void onRouletteBtn()
    {
        var req = new ToS_logineventscene();
        Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base _res) => 
        {
            var res = _res as ToC_logineventscene;

            var spinPopup = Singleton<PopupManager>.instance.Open<PopupSpinEvent>();
            spinPopup.initSpinPopup(res);
        });
    }

    /// <summary>
    /// Each active button is placed 125 units below the previous active one; if only TodayBTBtn and
    /// SpinEventBtn are active, they land at y 0 and -125. activeSelf ignores whether a parent is
    /// hidden.
    /// </summary>
    public void SortRightBtn()
    {
        float gap = 125.0f;
        float posY = 0.0f;
        for (int i = 0; i < list_RightBtnName.Count; i++)
        {
            var obj = obj_Btns.transform.Find(list_RightBtnName[i]);
            if (obj != null && obj.gameObject.activeSelf)
            {
                obj.localPosition = new Vector3(0, posY, 0);
                posY -= gap;
            }
        }
    }
}
