/*
 * Runs the game's tutorials from shared static state: type1Step tracks progress through the first
 * guided episode, and type2Tutorials holds the ids of tutorials waiting to be shown.
 * getTutorialData looks each id up in MasterData and keeps the ones whose appear type matches a
 * moment in play. showTutorialPopup opens a popup with those entries and registers
 * destroyCurrentType2 as its end action, so the escape-key lock taken on open is released on
 * close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TutorialManager {
public const string gachaType3Key = "t3gacha";
public const string characterType3Key = "t3char";
public enum Type1Step{
    noNeed = -1,
    episodeStart = 0,
    ingameBlockFocusFirst,
    ingameDrawFirst,
    ingameExplainBurstFirst,
    
    ingameBlockFocusSecond,
    ingameDrawSecond,
    ingameExplainBurstSecond,
    
    ingameBlockFocusThird,
    ingameDrawThird,
    ingameExplainBurstThird,
    ingameGift,
    episodeLast
}

public enum Type2AppearType{
	ENTERANCE_OPEN = 0,// １章はじめに入るとき(初めてでない以降)
	BEFORE_START = 1,// マップ上でステージを開いたとき(マップにいるとき及び開く前)
	AFTER_START = 2,// ステージが開始したとき(マップ消し和活の動作完了以降)
	
	SUCCESS_OPEN = 3,// ステージクリアのとき
	FAIL_OPEN = 4,// ステージ失敗のとき
	USE_IT_CTPWR = 5,// 一応ctuを使ったとき
	USE_IT_MINIHAM = 6,// ミニハン使った時
	USE_IT_SGLBLOCK = 7,// ブロック１掃使った時
	USE_IT_CHANGE = 8,// プレモ交換使った時
	BUDDY_OPEN = 9,// 相棒スキル解放時
	GACHA_OPEN = 10,// ガチャオープン時
	BTBOX_OPEN = 11,// 報酬オープン時
    KEYUI_OPEN = 12//キー解放時
}

    

    
    public static bool forceDimmed = false;
    public static Type1Step type1Step = Type1Step.noNeed;
    public static List<int> type2Tutorials = new List<int>();
    public static int missionCount ;
    public static List<int> showCompleteTutorials =  new List<int>();
    
    /**
        次のステップ
        */   
    public static void advancedType1Step(){
        // Enum arithmetic moves to the next declared member, so from noNeed (-1) it goes to
        // episodeStart (0); no upper bound is checked past episodeLast.
        type1Step = type1Step + 1;
    }
    public static List<TutorialData> getTutorialData (Type2AppearType type) {
        List<TutorialData> td = new List<TutorialData>();
        // A null id list gives null, while a list with no matches gives an empty list, so callers
        // must handle both.
        if(type2Tutorials == null){
            return null;
        }
        
        foreach(int id in type2Tutorials){
            
            TutorialData d = MasterData.instance.getTutorialData(id);
            // Matches by the enum member's name, so a row must store exactly, for example,
            // "BEFORE_START"; results keep the order of type2Tutorials.
            if(d.appeartype.Equals(type.ToString())){
                td.Add(d);
            }
        }
        return td;
        
    }
    
    public static TutorType2 currentType2 = null;
    
    
    
    
    
    
    
    /**
        Type2opentutorial
        */   
    public static TutorType2 showTutorialPopup (Type2AppearType type,Action<string,bool> highlightAction){
        List<TutorialData> td = getTutorialData(type);
        if(td == null || td.Count == 0){
            return null;
        }
        // Blocks the escape key while the popup is open, and destroyCurrentType2 undoes this once.
        Singleton<PopupManager>.instance.disableEscapeKey++;
        var prefab = Resources.Load("Prefabs/Popup/TutorType2") as GameObject;
        
        var managerObj = GameObject.Find("PopupManager");
            var popupObj = Singleton<ResourceManager>.instance.Instantiate(prefab, managerObj.transform, false, false);
            currentType2 = popupObj.GetComponent<TutorType2>();

            // Moves the whole popup hierarchy onto PopupLayer so every child renders with the
            // popup.
            GOHelper.setLayerRecursive(currentType2.gameObject, LayerMask.NameToLayer("PopupLayer"));
            
            currentType2.setHighlightObj(highlightAction);
            currentType2.setTutorials(td);
            currentType2.setTutorialEndAction(destroyCurrentType2);
            

            

        return currentType2;
    }
    
    
    public static void destroyCurrentType2 () {
        if(currentType2 != null){
            UnityEngine.Object.Destroy(currentType2.gameObject);
        
            // Decrements only when a popup is tracked, so a second call leaves the counter
            // unchanged.
            Singleton<PopupManager>.instance.disableEscapeKey--;
            currentType2 = null;
        }
    }
    
    public static bool existHighlightObject (Type2AppearType type,string booster) {
        var list = getTutorialData(type);
        foreach(var x in list){
            // Compares the booster name to the row's highlight object by exact string match.
            if(x.hilightobject == booster){
                return true;
            }
        }
            return false;
    }
    
    
    
}
