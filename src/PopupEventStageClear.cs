/*
 * Shows the reward for clearing an event stage. SetReward hides all three reward groups, writes
 * the stage comment, then turns on exactly one group chosen by rewardType and fills its icon, name
 * and count. Clicked_Okay runs the stored callback and then closes the popup.
 */
using System;
using UnityEngine;

public class PopupEventStageClear : MonoBehaviour
{
    public BTLabel txt_Comment;
    public GameObject obj_RewardCharacter;
    public GameObject obj_RewardItem;
    public GameObject obj_RewardResource;

    public UISprite img_ItemIcon;
    public BTLabel txt_ItemName;
    public BTLabel txt_ItemCount;

    public UISprite img_ResourceIcon;
    public BTLabel txt_ResourceName;
    public BTLabel txt_ResourceCount;

    public UISprite img_CharacterIcon;
    public BTLabel txt_CharacterName;
    public BTLabel txt_CharacterCount;

    System.Action onOkayAction;

    public void SetReward(EventStageClearData _data, System.Action _onOkayAction)
    {
        this.onOkayAction = _onOkayAction;

        // An unknown rewardType leaves every group hidden, so only the comment shows.
        this.obj_RewardCharacter.SetActive(false);
        this.obj_RewardItem.SetActive(false);
        this.obj_RewardResource.SetActive(false);

        this.txt_Comment.Format("EVENT_SC_ALERT01", _data.stage);

        if (_data.rewardType == "CHAR")
        {
            this.obj_RewardCharacter.SetActive(true);

            // 캐릭터 정보를 가져온다.
            CharInfoData charInfodata = MasterData.instance.GetCharInfoData(_data.rewardCode);
            // If the character is missing from master data, the character group stays on but
            // unfilled.
            if (charInfodata == null)
            {
                Debug.LogError("Character not exist");
                return;
            }

            GOHelper.SetCharacterIcon(this.img_CharacterIcon, charInfodata.tier, charInfodata.charcode);
            this.setCharStarCount(charInfodata.tier);
            this.txt_CharacterName.text = charInfodata.charcode;
            // All three branches show the count through toMonetaryString with an X prefix.
            this.txt_CharacterCount.text = string.Format("X {0}", StringHelper.toMonetaryString(_data.rewardCount));
        }
        else if (_data.rewardType == "HEART" || _data.rewardType == "COIN" || _data.rewardType == "RUBY")
        {
            this.obj_RewardResource.SetActive(true);
            GOHelper.SetIcon(this.img_ResourceIcon, _data.rewardType);
            this.txt_ResourceName.text = GOHelper.GetStringKey(_data.rewardType);
            this.txt_ResourceCount.text = string.Format("X {0}", StringHelper.toMonetaryString(_data.rewardCount));

        }
        else if (_data.rewardType == "ITEM" || _data.rewardType == "BOOST")
        {
            this.obj_RewardItem.SetActive(true);
            PopupReward.setItemSprite(this.img_ItemIcon, _data.rewardCode);
            // The name is the string key rewardCode followed by _NM, so a code ABC gives ABC_NM.
            this.txt_ItemName.text = string.Format("{0}_NM", _data.rewardCode);
            this.txt_ItemCount.text = string.Format("X {0}", StringHelper.toMonetaryString(_data.rewardCount));
        }
    }

    /// <summary>
    /// Looks up Star0 to Star4 under OBJ_Stars and shows those whose one-based index is within the
    /// tier: tier 3 shows Star0, Star1 and Star2, tier 0 shows none, and any tier above 5 shows all
    /// five.
    /// </summary>
    private void setCharStarCount(int tier)
    {
        var t_starObjectsParent = this.obj_RewardCharacter.transform.Find("OBJ_Stars");
        for (int ii = 0; ii < 5; ii++)
        {
            var t_starObject = t_starObjectsParent.Find(string.Format("Star{0}", ii));
            if (ii + 1 <= tier)
            {
                t_starObject.gameObject.SetActive(true);
            }
            else
            {
                t_starObject.gameObject.SetActive(false);
            }
        }
    }

    public void Clicked_Okay()
    {
        // The callback runs before the close request.
        if (this.onOkayAction != null)
        {
            this.onOkayAction();
        }
        Singleton<PopupManager>.instance.Close(this.gameObject);
    }
}
