/*
 * Shows time as mm:ss, and only in TIMELIMIT-style stages.
 */
using UnityEngine;

public class TimeUI : MonoBehaviour {
    public BTLabel txt_Time;

    int minute;
    int second;

    /// <summary>
    /// Any unknown style leaves the active state unchanged.
    /// </summary>
    public void SetStyleTimeUI(string _style) {
        switch(_style) {
            case "normal":
            case "finale":
                transform.gameObject.SetActive(false);
                break;

            case "TIMELIMIT":
                transform.gameObject.SetActive(true);
                break;
        }
    }

    public void SetTimeUI(int _Time) {
        // Example: 125 gives 02:05. At 5 seconds or less the label switches to a second color.
        minute = (_Time / 60);
        second = (_Time % 60);

        if(_Time <= 5) {
            txt_Time.color = new Color(0.984f, 0.294f, 0.309f);
        }
        else {
            txt_Time.color = new Color(0.988f, 0.858f, 0.239f);
        }

        txt_Time.text = string.Format("{0:00}:{1:00}", minute, second);
    }
}
