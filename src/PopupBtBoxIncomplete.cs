/*
 * Shows a mystery box that is not yet complete. setPopup fills the title from the box grade and
 * shows the key count over the required count. It turns on only the box model for that grade,
 * restarts its open animation and shows the remaining time. The box sound started in setPopup is
 * stopped only in onPopupClose.
 */
using UnityEngine;

public class PopupBtBoxIncomplete : MonoBehaviour {

    public BTLabel title;
    public BTLabel titleShadow;
    public BTLabel current;
    public BTLabel max;
    public Transform character;
    public BTLabel characterName;
    public BTLabel remainTime;

    public void onOnKay() {
        Singleton<PopupManager>.instance.Close(gameObject, 0.3f);
    }

    void playBox() {
        Singleton<SoundManager>.instance.PlaySound("box_nomal");
    }

    public void setPopup(MysteryBoxEvent currentBoxState) {

        playBox();
        // boxGrade is zero-based: grade 0 gives title number 1 and the child Today_box01.
        title.Format("TITLE_MYSTERY_BOX", currentBoxState.boxGrade + 1);
        titleShadow.Format("TITLE_MYSTERY_BOX", currentBoxState.boxGrade + 1);
        current.text = currentBoxState.key.ToString();
        max.text = string.Format("/ {0}", PanelUIRight.getRequireCount(currentBoxState));

        Transform boxPivot = transform.Find("Today_popup_box_pivot/Today_popup_box/Today_box");
        // Every grade's box is hidden first so that only the one turned on below stays visible; a
        // grade with no matching child makes Find return null and the next line throw.
        foreach (Transform trans in boxPivot) {
            trans.gameObject.SetActive(false);
        }
        Transform currentBox = boxPivot.Find( string.Format("Today_box0{0}", currentBoxState.boxGrade + 1) );
        currentBox.gameObject.SetActive(true);
        GOHelper.setParticleSortOrderRecursive(currentBox, 2004);
        Animator anim = currentBox.GetComponent<Animator>();
        // Plays layer 0 from normalized time 0, so the animation restarts each time the popup is
        // filled.
        anim.Play("Today_popup_on", 0, 0f);

        remainTime.text = StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime(currentBoxState.rmnTime));
    }

    public void onPopupClose() {
        Singleton<SoundManager>.instance.StopSound("box_nomal");
    }

    /// <summary>
    /// Maps two-letter character codes to string keys; any other code gives null.
    /// </summary>
    public static string getCharacterStrKey(string code) {
        switch (code) {
            case "RJ":
                return "COM_RJ";
            case "TT":
                return "COM_TATA";
            case "CH":
                return "COM_CHIMMY";
            case "CK":
                return "COM_COOKY";
            case "KY":
                return "COM_KOYA";
            case "SK":
                return "COM_SHOOKY";
            case "MA":
                return "COM_MANG";
        }
        return null;
    }
}
