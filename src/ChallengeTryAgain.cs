/*
 * Fills the end popup of a timed challenge with the score and rank, then after a tap waits 0.3 s,
 * stops the fail sound and loads the Challenge scene.
 */
using UnityEngine;

// End of a challenge (TIMELIMIT) stage: shows the score and the rank the server gave it.
public class ChallengeTryAgain : MonoBehaviour
{
    public BTLabel txt_Score;
    public BTLabel txt_Rank;

    bool b_ButtonClicked = false;

    public void showPopup(ToC_challengeend res)
    {
        gameObject.SetActive(true);
        b_ButtonClicked = false;

        // With no server reply, the local score is shown and the rank reads "-".
        int score = (res != null) ? res.score : GameManager.instance.statistics.Score;
        txt_Score.text = score.toMonetaryString();
        txt_Rank.text = (res != null && res.myRank != null) ? res.myRank.rank.ToString() : "-";

        Singleton<SoundManager>.instance.PlaySound("game_mission_fail", true);
    }

    public void Clicked_Close()
    {
        // Extra taps during the delay are ignored; showPopup resets the flag.
        if (b_ButtonClicked)
            return;
        b_ButtonClicked = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f, () => {
            Singleton<SoundManager>.instance.StopSound("game_mission_fail");
            Singleton<SceneManager>.instance.ChangeScene("Challenge");
        });
    }
}
