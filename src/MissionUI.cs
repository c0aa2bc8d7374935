/*
 * Shows the in-game mission counter and animates its changes. setMissionCount compares the new
 * value with prevCount, replays the pickup particle, starts AnimationMissionCount and records the
 * value as prevCount. That coroutine enlarges the counter, steps the text toward the target and
 * restores the counter's scale when done. The goal label is refreshed on every call, and the
 * static lookups map goal types to sprite names and localization keys for other screens.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MissionUI : MonoBehaviour
{
    public GameObject img_Board;
    public GameObject img_BG_Normal;
    public GameObject img_BG_Finale;
    public GameObject missionGetParticle;
    public UISprite img_GoalIcon;
    public BTLabel txt_Current;
    public BTLabel txt_Goal;
    public UISprite IMG_Board_Finale; //피니쉬 관문 모드일때 쓰는 UI 테두리.
    public GameObject parentCurrent; //미션게이지 부호화로 카운트가 줄때, 에니메이션 효과를 주기위해.
    public GameObject neon_02;

    /// <summary>
    /// Value the last animation was started toward; starts at 0, matching the "0" that Awake writes.
    /// </summary>
    int prevCount;
    /// <summary>
    /// The counter's own scale, read in Awake: every animation enlarges it from this and restores it.
    /// </summary>
    float originScale;

    void Awake()
    {
        txt_Current.text = "0";
        originScale = parentCurrent.transform.localScale.x;
    }

    /// <summary>
    /// A style other than these three leaves the panel as it was; TIMELIMIT hides the whole
    /// counter.
    /// </summary>
    public void SetStyleMissionUI(string _style)
    {
        switch (_style)
        {
            case "normal":
                transform.gameObject.SetActive(true);
                img_BG_Normal.SetActive(true);
                img_BG_Finale.SetActive(false);
                break;
            case "finale":
                transform.gameObject.SetActive(true);
                img_BG_Normal.SetActive(false);
                img_BG_Finale.SetActive(true);
                break;
            case "TIMELIMIT":
                transform.gameObject.SetActive(false);
                break;
        }
    }

    void setGoal(int goal)
    {
        txt_Goal.text = string.Format("/ {0}", goal);
    }

    public void setMissionCount(int _target, int _goal)
    {
        if (prevCount != _target)
        {
            // Deactivating first makes the activation take effect even when the particle object is
            // already active.
            missionGetParticle.SetActive(false);
            missionGetParticle.SetActive(true);

            StartCoroutine(AnimationMissionCount(prevCount, _target, 0.4f));
            prevCount = _target;
        }

        setGoal(_goal);
    }

    public void setGoalType(EN_CND goal)
    {
        img_GoalIcon.spriteName = getGoalSpriteName(goal);
    }

    /// <summary>
    /// Goal types without a mapping, such as DOLS, return an empty string rather than null.
    /// </summary>
    public static string getGoalSpriteName(EN_CND goal)
    {
        if (goal == EN_CND.MINERAL)
        {
            return "note";
        }
        else if (goal == EN_CND.NORMAL)
        {
            return "normal";
        }
        else if (goal == EN_CND.TITANIUM)
        {
            return "iron";
        }
        else if (goal == EN_CND.LIGHT)
        {
            return "mission_light";
        }
        else if (goal == EN_CND.NEUTRON)
        {
            return "rollipop";
        }

        return string.Empty;
    }

    public static string getGaolStringKey(EN_CND goal)
    {
        switch (goal)
        {
            case EN_CND.NEUTRON:
                return "POP_INGAMEGOAL06_STR_01";

            case EN_CND.DOLS:
                return "POP_INGAMEGOAL04_STR_01";

            case EN_CND.MINERAL:
                return "POP_INGAMEGOAL05_STR_01";

            case EN_CND.LIGHT:
                return "POP_INGAMEGOAL03_STR_01";

            case EN_CND.TITANIUM:
                return "POP_INGAMEGOAL07_STR_01";
        }

        return null;
    }

    public IEnumerator AnimationMissionCount(int _count, int _target, float _duration)
    {
        float largeScale = originScale * 1.3f;
        parentCurrent.transform.localScale = new Vector3(largeScale, largeScale, 1);

        // A change of exactly one swaps the text at the halfway point. Other changes, upward or
        // downward, step through Lerp values truncated to int: from 3 to 7 over 0.4 s, the text
        // shows 5 at 0.2 s. The loop exits before progress reaches 1, so the assignment after it
        // is what shows the target.
        if (((_count + 1) == _target))
        {
            yield return new WaitForSeconds(_duration / 2);
            txt_Current.text = _target.ToString();
            yield return new WaitForSeconds(_duration / 2);
        }
        else
        {
            float timer = 0f;

            while (timer < _duration)
            {
                float progress = timer / _duration;
                txt_Current.text = ((int)Mathf.Lerp(_count, _target, progress)).ToString();

                yield return null;
                timer += Time.deltaTime;
            }
        }

        txt_Current.text = _target.ToString();
        parentCurrent.transform.localScale = new Vector3(originScale, originScale, 1);
    }
}
