/*
 * Fills a mission intro popup for one goal type: the icon comes from MissionUI.getGoalSpriteName,
 * the description from getGaolStringKey's key formatted with the mission goal count, and an "X n"
 * label shows the same count.
 */
using UnityEngine;

public class MissionPopup : MonoBehaviour
{
    public BTLabel desc;
    public BTLabel count;
    public UISprite icon;
    public GameObject panel;

    public void show(bool show)
    {
        this.gameObject.SetActive(show);
    }

    public void setupPopup(EN_CND goal)
    {
        var spriteName = MissionUI.getGoalSpriteName(goal);
        icon.spriteName = spriteName;

        var desc_str = getGaolStringKey(goal);
        desc.Format(desc_str, GameManager.instance.statistics.MissionGoalCount);

        count.text = string.Format("X {0}", GameManager.instance.statistics.MissionGoalCount);
    }

    /// <summary>
    /// Goals not listed, such as NORMAL, return null; these keys differ from
    /// MissionUI.getGaolStringKey's for the same goal.
    /// </summary>
    public static string getGaolStringKey(EN_CND goal)
    {
        switch (goal)
        {
            case EN_CND.NEUTRON:
                return "POP_INTOGAME_STR_06";

            case EN_CND.DOLS:
                return "POP_INTOGAME_STR_04";

            case EN_CND.MINERAL:
                return "POP_INTOGAME_STR_05";

            case EN_CND.LIGHT:
                return "POP_INTOGAME_STR_03";

            case EN_CND.TITANIUM:
                return "POP_INTOGAME_STR_07";
        }

        return null;
    }
}
