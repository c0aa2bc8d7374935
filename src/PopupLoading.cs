/*
 * Loading screen that resets its progress bar and shows a random tip for the player's next episode
 * next to a random animated character. The character is rebuilt only when a different one is
 * drawn, while a new tip prefab replaces the old one on every Init. SetProgressValue is how callers
 * advance the bar.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Spine.Unity;

public class PopupLoading : MonoBehaviour
{
    public Transform characterPos;
	public UIProgressBar progress;    
    public Transform tipParent;
    
    public GameObject charObj = null;
    public string currentCharName = null;
    public string charcode = "Empty";
    
    public void Init()
    {
        SetProgressValue(0.0f);
        // Tips are looked up for the episode after the highest one reached; with none found, Init
        // stops after resetting the progress bar, showing no character or tip.
        List<TipData> stringList = MasterData.instance.getTipData(GlobalDataManager.UserData.userMaxEpisode + 1);
        if(stringList == null || stringList.Count <= 0)
            return;
        
        int randValue = UnityEngine.Random.Range (0, stringList.Count);

        TipData tipData = stringList[randValue];        
        
        int sortingOrder = this.GetComponent<UIPanel>().depth;
        #region Character
        int maxCharacterCount = 7;
        // The integer Random.Range excludes its upper bound, so the name runs from C_Move_0 to
        // C_Move_6.
        int characterIndex = UnityEngine.Random.Range(0, maxCharacterCount);
		string newCharName = string.Format("C_Move_{0}", characterIndex);
        // Drawing the same name as the last call keeps the existing character object.
        if(currentCharName != newCharName )
        {
            // 이전 캐릭 파괴.
            if(charObj != null)
                Destroy(charObj);
            // 다시 써준다.
            currentCharName = newCharName;
            // The character's sort order is one above the panel depth, so it draws over the
            // popup's panel.
            SkeletonAnimation spine = GOHelper.InstantiateCharacterForLoadingPopup(newCharName, characterPos, new Vector3(0, -10, 0), Vector3.one, sortingOrder + 1);
            charObj = spine.gameObject;
        }
        #region 팁 만들어줌
        // The tip prefab is loaded by its tipcode from ForLoadingPopup and parented under
        // tipParent, in place of the tip an earlier Init made.
        foreach (Transform oldTip in tipParent)
            Destroy(oldTip.gameObject);
        GameObject tip = Resources.Load<GameObject>(string.Format("ForLoadingPopup/{0}", tipData.tipcode));
        GameObject tipObject = GameObject.Instantiate(tip, tipParent);
        tipObject.SetActive(true);
        GOHelper.setLayerRecursive(tipObject, LayerMask.NameToLayer("PopupLayer"));

        
        Transform bottomParent = tipObject.transform.Find("Sub_Label");
        // A prefab without Sub_Label is logged, and Init returns before forcing high quality.
        if(bottomParent == null)
        {
            Debug.LogError("sub label transform is null. random : " + randValue + " show data : " + tipData);
            return;
        }
        BTLabel bottomText = bottomParent.GetComponent<BTLabel>();
        bottomText.text = tipData.tipcode;
        #endregion
        #endregion
        SetQualitySelectType.forceHighQuality(this.transform);
    }
    /// <summary>
    /// Activates every child named after the tip's tipcode and deactivates the rest; returns the
    /// last match, or null when none matches.
    /// </summary>
    public Transform setChildActive(Transform parent, TipData showData)
    {
        int childCount = parent.childCount;

        Transform retTransform = null;
        for(int i = 0 ; i < childCount ; ++i)
        {
            Transform child = parent.GetChild(i);
            if(child.name == showData.tipcode)
            {
                child.gameObject.SetActive(true);
                retTransform = child;
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        return retTransform;
    }

	public void SetProgressValue(float _value)
	{
		progress.value = _value;
	}
}
