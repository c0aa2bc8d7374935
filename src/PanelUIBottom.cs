/*
 * Sets up the bottom button bar of the episode screen. Awake gives all four "new" badges the same
 * offset and depth and resets them to the NONE badge type. SetBottomSpine spawns one Spine
 * character under each of the four buttons. The click handlers either change scene, open a popup
 * or ask the server first. The gift box handler appends the mailbox reply to the UI manager's
 * shared gift and item lists and stamps every gift with the current time. It then opens the
 * mailbox popup, whose close action empties both lists again.
 */
using UnityEngine;
using Spine.Unity;

public class PanelUIBottom : MonoBehaviour
{
    public BadgeEvent obj_CharacterNew;
    public BadgeEvent obj_FriendsNew;
    public BadgeEvent obj_GachaNew;
    public BadgeEvent obj_MailBoxNew;

    /// <summary>
    /// Holds only the last character spawned; SetBottomSpine uses it solely to tell whether it has
    /// already run.
    /// </summary>
    SkeletonAnimation bottomSpine;
    UIPanel panel;
    private bool b_Send = false;

    void Awake()
    {
        panel = transform.GetComponent<UIPanel>();

        obj_CharacterNew.Set_Position(new Vector3(-35.0f, 85.0f, 0.0f));
        obj_CharacterNew.Set_Depth(10);
        obj_CharacterNew.Set_Badge(GoodsBadgeType.NONE, true, true);

        obj_FriendsNew.Set_Position(new Vector3(-35.0f, 85.0f, 0.0f));
        obj_FriendsNew.Set_Depth(10);
        obj_FriendsNew.Set_Badge(GoodsBadgeType.NONE, true, true);

        obj_GachaNew.Set_Position(new Vector3(-35.0f, 85.0f, 0.0f));
        obj_GachaNew.Set_Depth(10);
        obj_GachaNew.Set_Badge(GoodsBadgeType.NONE, true, true);

        obj_MailBoxNew.Set_Position(new Vector3(-35.0f, 85.0f, 0.0f));
        obj_MailBoxNew.Set_Depth(10);
        obj_MailBoxNew.Set_Badge(GoodsBadgeType.NONE, true, true);
    }

    /// <summary>
    /// Depth and sorting order are always set to the same value.
    /// </summary>
    public void SetPanelDepth(int depth)
    {
        panel.depth = depth;
        panel.sortingOrder = depth;
    }

    public void SetBottomSpine()
    {
        // After the first call this holds the gift box character, so later calls return without
        // spawning duplicates.
        if(bottomSpine != null)
        {
            return;
        }

        // Each button's character is parented to the child found by path, with small x offsets
        // that differ per button.
        bottomSpine = GOHelper.InstantiateCharacter(
            "Spine_Cha"
            , transform.Find("OBJ_BTNs/BTN_Character")
            , Vector3.zero
            , Vector3.one, 301
        );

        bottomSpine = GOHelper.InstantiateCharacter(
             "Spine_Friend"
            , transform.Find("OBJ_BTNs/BTN_Friends")
            , new Vector3(5,0,0)
            , Vector3.one, 301
        );

        bottomSpine = GOHelper.InstantiateCharacter(
             "Spine_Gacha"
            , transform.Find("OBJ_BTNs/BTN_Gacha")
            , new Vector3(10,0,0)
            , Vector3.one, 301
        );

        bottomSpine = GOHelper.InstantiateCharacter(
             "Spine_GiftBox"
            , transform.Find("OBJ_BTNs/BTN_GiftBox")
            , new Vector3(11,0,0)
            , Vector3.one, 301
        );
    }

    #region ButtonControl

    public void Clicked_Challenge()
    {
        Singleton<SceneManager>.instance.ChangeScene("Challenge");
    }

    public void Clicked_FacebookLogin()
    {

    }

    public void Clicked_Gacha()
    {
        // The push board is switched off before the gacha popup opens.
        PushBoard push = EpisodeManager.pushBoard;
        push.turnOff();

        var gachaUI = Singleton<PopupManager>.instance.Open<PopupGacha>();
        gachaUI.SetGachaInfo(null);
        gachaUI.SetAnimationType(GachaAnimationType.IDLE);
    }

    public void Clicked_Mission()
    {
        
    }

    public void Clicked_Character()
    {
        Singleton<SceneManager>.instance.ChangeScene("Character");
    }

    public void Clicked_Menu()
    {

    }

    public void Clicked_Friends()
    {
        // The friend ranking request and popup are handled entirely by PopupFriendRank.
        PopupFriendRank.sendFriendRanking();
    }

    public void Clicked_GiftBox()
    {
        var req = new ToS_mailbox();

        Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base response) =>
        {
            var res = response as ToC_mailbox;

            //응답 검사
            if (res.gift != null && res.gift.Count>0)
            {
                // AddRange appends rather than replaces, so these lists depend on the popup's
                // close action to empty them; without it a second reply would add the same gifts
                // again.
                Singleton<UIManager>.instance.list_GiftData.AddRange(res.gift);        
            }
            if (res.items != null && res.items.Count > 0)
            {
                Singleton<UIManager>.instance.list_ItemStateData.AddRange(res.items);
            }

            // Every gift in the shared list gets the same current Unix time as its update time.
            foreach (var item in Singleton<UIManager>.instance.list_GiftData)
            {
                item.updTime = GOHelper.GetUnixTimeAtNow();
            }

            //팝업 띄우기
            var ui = Singleton<PopupManager>.instance.Open<PopupMailBoxList>();
            // The action passed to Init empties both shared lists.
            ui.Init(()=>
            {
                Singleton<UIManager>.instance.list_GiftData.Clear();
                Singleton<UIManager>.instance.list_ItemStateData.Clear();
            }); // popupClose Event   
        });

     
    }
    #endregion


}
