/*
 * Shows the score, goal and a star progress bar. Outside TIMELIMIT stages, SetScore animates the
 * bar fill with a coroutine and cancels any animation still running. When the animation ends,
 * CheckFillStar lights each star whose position the fill has reached. SetStarScore places stars 1
 * and 2 along the bar, relative to star 3.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ScoreUI : MonoBehaviour {
	public GameObject obj_Challenge;
    public GameObject obj_Bar;

    public BTLabel txt_Goal;

    public UISprite img_BarBG;
    public UISprite img_Bar;

    public GameObject particle_lastBonusScore;

    public BTLabel txt_Score;

    public GameObject chaBonusFx;
    public GameObject chaBonusScore;

    public List<UISprite> list_Star;
    private List<GameObject> list_StarOn;
    private List<GameObject> list_ChaBonusStarOn;

    private Coroutine barUI;

    private uint star3Score;
    private uint star2Score;
    private uint star1Score;

	void Awake () {
        setupUIElements();
    }

    private void setupUIElements() {
        // Both calls read UIManager.instance.stageType, so UIManager must exist when Awake runs.
        SetScore(0, 99999);

        SetGoal(10000);

        list_StarOn = new List<GameObject>();
        list_ChaBonusStarOn = new List<GameObject>();
        for(int i = 0; i < list_Star.Count; i++) {
            // Each star sprite needs child 0 as its lit marker and child 1 as its bonus marker;
            // GetChild throws if either is missing.
            list_StarOn.Add(list_Star[i].transform.GetChild(0).gameObject);
            list_ChaBonusStarOn.Add(list_Star[i].transform.GetChild(1).gameObject);
        }
    }

    public void TweenScaleScoreText(bool b_Enable) {
        TweenScale tw = txt_Score.GetComponent<TweenScale>();

        if(b_Enable) {
            tw.enabled = true;
            tw.ResetToBeginning();
        }
        else {
            tw.enabled = false;
        }
    }

    public void SetStyleScoreUI(string _style) {
        switch(_style) {
            case "normal":
                obj_Challenge.SetActive(false);
                obj_Bar.SetActive(true);

                txt_Score.transform.localPosition = new Vector3(84, 6, 0); 

                img_BarBG.spriteName = "bonus_bar_bg";
                img_BarBG.type = UIBasicSprite.Type.Simple;
                img_BarBG.MakePixelPerfect();
                img_BarBG.transform.localPosition = new Vector3(-7, -20, 0);
                break;

            case "finale":
                obj_Challenge.SetActive(false);
                obj_Bar.SetActive(true);

                txt_Score.transform.localPosition = new Vector3(84, 6, 0);

                img_BarBG.spriteName = "bonus_bar_bg";
                img_BarBG.type = UIBasicSprite.Type.Simple;
                img_BarBG.MakePixelPerfect();
                img_BarBG.transform.localPosition = new Vector3(-7, -20, 0);
                break;

            case "TIMELIMIT":
                obj_Challenge.SetActive(true);
                obj_Bar.SetActive(false);

                txt_Score.transform.localPosition = new Vector3(108, 28, 0);
                break;
        }
    }

    public void SetGoal(int _goal) {
        // In TIMELIMIT stages a goal of 0 shows a dash. Other stages show the formatted number,
        // even when it is 0.
        if(UIManager.instance.stageType == "TIMELIMIT") {
            if(_goal == 0) {
                txt_Goal.text = "-";
            }
            else {
                txt_Goal.text = StringHelper.toMonetaryString(_goal);
            }
        }
        else {
            txt_Goal.text = StringHelper.toMonetaryString(_goal);
        }
    }

    /// <param name="_Star3Point">별 3개일때 점수</param>
    public void SetScore(int _Score, uint _Star3Point) {
        txt_Score.text = StringHelper.toMonetaryString(_Score);

        if(UIManager.instance.stageType != "TIMELIMIT") {
            // Example: with _Star3Point 10000 the bar tops out at 11880, so a score of 5940 fills
            // half of it. Higher scores are capped at a full bar.
            float MaxScore = _Star3Point * 1.188f;
            float percent = _Score / MaxScore;
            percent = Mathf.Min(1, percent);

            // Stops the running animation so the new one starts from the current fill, not from
            // the old target.
            if(barUI != null)
                StopCoroutine(barUI);

            barUI = StartCoroutine(barAnimation(img_Bar.fillAmount, percent));
        }
    }

    IEnumerator barAnimation(float srcRatio, float destRatio) {
        const float animTime = 0.5f;
        float deltaTime = 0.0f;
        // Linear over 0.5 seconds from the fill at the time of the call. Example: going from 0.2
        // to 0.6, the fill is 0.4 after 0.25 seconds.
        float deltaRatio = destRatio - srcRatio;

        while(true) {
            deltaTime += Time.deltaTime;
            var ratio = deltaTime / animTime;

            ratio = Mathf.Min(1, ratio);

            img_Bar.fillAmount = srcRatio + (deltaRatio * ratio);

            if(ratio >= 1)
                break;

            yield return null;
        }

        // Cleared so SetScore does not stop a finished coroutine. Stars are checked only after the
        // animation has finished.
        barUI = null;

        CheckFillStar(img_Bar.fillAmount);
    }

    private void CheckFillStar(float _fillAmount) {
        for(int i = 0; i < list_Star.Count; i++) {
            // A star lights when the fill reaches its x divided by the bar width; for example, x
            // 150 on a 300-wide bar lights at 0.5. Stars are only turned on here, never off.
            if(_fillAmount >= list_Star[i].transform.localPosition.x / img_Bar.width) {
                if(!list_StarOn[i].activeSelf) {
                    list_StarOn[i].SetActive(true);
                }
            }
        }
    }

    public void CheckFillCharBonusScoreStar(bool b_Show) {
        for(int i = 0; i < list_Star.Count; i++) {
            // Changes only lit stars whose bonus marker is still inactive, so passing false never
            // hides a marker that is already shown.
            if(list_StarOn[i].activeSelf) {
                if(!list_ChaBonusStarOn[i].activeSelf) {
                    list_ChaBonusStarOn[i].SetActive(b_Show);
                }
            }
        }
    }

    /// <param name="_Star3point">별 3개 점수</param>
    public void SetStarScore(uint _Star3point) {
        for(int i = 0; i < list_Star.Count; i++) {
            // Grays every star sprite, but does not reset the lit children in list_StarOn.
            StarOff(list_Star[i]);
        }

        star3Score = _Star3point;
        star2Score = GetStar2(_Star3point);
        star1Score = GetStar1(_Star3point);

        SetStarPosition(star1Score, star2Score, star3Score);
    }

    private void SetStarPosition(uint _Star1Score, uint _Star2Score, uint _Star3Score) {
        // Star 3's x is used as the bar length and star 3 never moves. Example: with x 300 and
        // star3 10000, star 2 (7500, from the truncated 75%) goes to 225, and star 1 (1900, from
        // 19%) goes to 57.
        var barUIWidth = list_Star[2].transform.localPosition.x;

        // 2, 3 star
        float percent = (barUIWidth * _Star2Score) / _Star3Score;
        list_Star[1].transform.localPosition = new Vector3(percent, -11, 0);

        // 1 star
        percent = (barUIWidth * _Star1Score) / _Star3Score;
        list_Star[0].transform.localPosition = new Vector3(percent, -11, 0);
    }

    private void StarOn(UISprite _img) {
        _img.spriteName = "bonus_star";
    }

    private void StarOff(UISprite _img) {
        _img.spriteName = "bonus_star_gray";
    }

    public uint GetStar1(uint star3) {
        return (uint)(star3 * 0.19f);
    }

    public uint GetStar2(uint star3) {
        return (uint)(star3 * 0.75f);
    }

    public Vector3 getScoreUIPosition(){
		return txt_Score.transform.position;
	}
}
