/*
 * Plays a click sound for an NGUI button passed to prevClick, unless the enable flag is off or the
 * button is skipped. A button is skipped if it has its own UIPlaySound or if isSoundPassBtn
 * matches it. The sound is chosen from the button's name; a close button gets tap_back, and every
 * other button gets the generic tap.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIClickListener {
    // NGUI 버튼의 클릭 이벤트를 동의 없이 엿듣는 리스너.

    public static bool enable = true;
    public static Dictionary<string, string> exceptionMap = new Dictionary<string, string>();

    public static void prevClick(UIButton button) {
        if(!enable)
            return;

        // A button with its own UIPlaySound is skipped so the click does not play a second sound
        // here.
        if(button.GetComponent<UIPlaySound>() != null)
            return;

        if(isSoundPassBtn(button))
            return;

        var filename = getSoundFilename(button);

        // Fallback order: the sound mapped from the name, then tap_back for BTN_Close, then the
        // plain tap.
        if(filename != null) {
            SoundManager.instance.PlaySound(filename, false);
        }
        else {
            if(isCloseBtn(button)) {
                SoundManager.instance.PlaySound("tap_back", false);
            }
            else {
                SoundManager.instance.PlaySound("tap", false);
            }
        }
    }

    public static void afterClick(UIButton button) {
        if(!enable)
            return;
    }

    static public string getSoundFilename(UIButton button) {
        // Matches on the GameObject name only, so renaming a button changes its sound. A null
        // result makes prevClick use its default sounds.
        switch(button.name) {
            case "BTN_Character":
                return "character_tap";

            case "BTN_Friends":
                return "ranking_tap";

            case "BTN_Gacha":
                return "gacha_tap";

            case "BTN_GiftBox":
                return "giftbox_tap";

            case "BTN_Setting":
                return "setting_tap";

            case "BTN_Stage":
            case "BTN_Star":
            case "BTN_Game":
            case "BTN_Support":
            case "BTN_Gift":
            case "BTN_Message":
            case "BTN_Heart":
            case "BTN_Ruby":
            case "BTN_Coin":
            case "BTN_MyBuddy":
            case "BTN_BuddyList":
                return "butten_tap";

            case "TS_Swap":
                return "it_change_block_use";
        }

        return null;
    }

    static public bool isSoundPassBtn(UIButton button) {
        // Component checks run first. A stage icon, item setting or block-change item stays silent
        // whatever its name is.
        if(button.GetComponent<StageIcon>() != null)
            return true;

        if(button.GetComponent<ItemSetting>() != null)
            return true;

        if(button.GetComponent<BlockChangeItem>() != null)
            return true;

        if(button.name.Equals("OBJ_MyBuddy"))
            return true;

        // Skips buttons whose grandparent holds a ShortCutItem. Each parent is null-checked
        // because a button near the scene root may have no parent or grandparent.
        if(button.transform.parent != null && button.transform.parent.parent != null
            && button.transform.parent.parent.GetComponent<ShortCutItem>() != null) {
            return true;
        }

        switch(button.name) {
            case "BTN_ShortCut":
                return true;
        }

        return false;
    }

    static public bool isCloseBtn(UIButton button) {
        if(button.name == "BTN_Close")
            return true;
        else
            return false;
    }
}
