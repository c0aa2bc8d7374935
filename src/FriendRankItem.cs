/*
 * Fills one row of the friend ranking list and drives its heart buttons. Set_Friend stores the
 * row's index, which must match the friend's position in UIManager's list_FriendRanking. The
 * cool-time refresh and both heart clicks read and update that shared entry by this index. The
 * player's own row is styled apart, the top three show medals, and the score shows stage or stars
 * by table type. Heart clicks ask for confirmation, send a packet, copy the server's heart state
 * into the list entry and redraw the buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendRankItem : MonoBehaviour
{
  public GameObject obj_MyBG;
  public GameObject obj_FriendBG;

  public UISprite img_Rank;
  public BTLabel txt_Rank;

  public UISprite img_Frame;
  public UISprite img_Mask;
  public UI2DSprite img_Profile;
  public UISprite img_ProfileChar;

  public UISprite img_CHA;

  public BTLabel txt_Name;
  public BTLabel txt_ScoreTitle;
  public BTLabel txt_Score;

  public BTLabel txt_SendCoolTime;
  public GameObject btn_HeartSend;
  public GameObject btn_HeartMessage;
  public GameObject btn_heartCooltime;
  public GameObject btn_HeartDisable;

  public int index;
  public int coolTime;
  public bool showCoolTime;
  Coroutine corProfile;

  CharInfoData characterData;

  public void Set_Friend(int _index, RankFriendData _data, FriendTableType type)
  {
    // These are reset before the null check, so a reused row never keeps an old countdown.
    coolTime = 0;
    showCoolTime = false;

    if (_data == null)
      return;

    index = _index;
    transform.name = Singleton<UIManager>.instance.StringAdder("OBJ_FriendItem_", (_index + 1).ToString());

    Set_CellItemType(_data);
    Set_Rank();
    Set_Profile(_data);
    Set_CHA(_data.charCode);
    Set_Heart(_data);

    txt_Name.text = _data.userName;
    if (type == FriendTableType.STAGE)
    {
      txt_ScoreTitle.text = "FRIENDS_STAGE";
      txt_Score.text = _data.maxStage.ToString();
    }
    else
    {
      txt_ScoreTitle.text = "FRIENDS_STAR";
      txt_Score.text = _data.star.ToString();
    }
  }

  public void Set_CellItemType(RankFriendData _data)
  {
    if (_data.userId == GlobalDataManager.UserData.userID)
    {
      //본인
      obj_MyBG.SetActive(true);
      obj_FriendBG.SetActive(false);

      txt_Name.color = Color.white;
      txt_ScoreTitle.effectColor = Color.black;
      txt_Score.effectColor = Color.black;
    }
    else
    {
      //타 유저
      obj_MyBG.SetActive(false);
      obj_FriendBG.SetActive(true);

      txt_Name.color = new Color(0.0f, 0.251f, 0.4941f, 1.0f);
      txt_ScoreTitle.effectColor = new Color(0.149f, 0.3373f, 0.5176f, 1.0f);
      txt_Score.effectColor = new Color(0.149f, 0.3373f, 0.5176f, 1.0f);
    }
  }

  public void Set_Rank()
  {
    int rank = index + 1;

    switch (rank)
    {
      case 1:
      case 2:
      case 3:
        txt_Rank.gameObject.SetActive(false);
        img_Rank.gameObject.SetActive(true);
        // Ranks 1 to 3 use a medal sprite named with a two-digit number, so index 1 gives rank 2
        // and icon_ranking_medal_02. Other ranks show the number as text.
        img_Rank.spriteName = string.Format("icon_ranking_medal_{0:00}", rank);
        break;
      default:
        img_Rank.gameObject.SetActive(false);
        txt_Rank.gameObject.SetActive(true);
        txt_Rank.text = rank.ToString();
        break;
    }
  }

  public void Set_Profile(RankFriendData _data)
  {
    if (_data.userId == GlobalDataManager.UserData.userID)
    {
			img_Frame.spriteName = "img_map_user_pic";
			img_Mask.color = new Color(1f, 0.7647f, 0.1725f, 1f);
    }
    else
    {
      //타 유저
      img_Frame.spriteName = "img_map_friends_pic";
      img_Mask.color = new Color(0.6118f, 0.6902f, 0.7333f, 1f);
    }

    // Only SNS users with a non-empty snsId get a picture; everyone else keeps the character
    // placeholder.
    if (_data.userType != 0 && _data.snsId.Length > 0)
    {
      Sprite sprite = Singleton<UIManager>.instance.GetProfile(_data.snsId);
      if (sprite != null)
      {
        img_Profile.gameObject.SetActive(true);
        img_ProfileChar.gameObject.SetActive(false);
        img_Profile.sprite2D = sprite;
      }
      else
      {
        img_Profile.gameObject.SetActive(false);
        img_ProfileChar.gameObject.SetActive(true);

        // A row can be reused for another friend, so a pending wait is stopped first to keep an
        // older picture from arriving later.
        if (corProfile != null)
        {
          StopCoroutine(corProfile);
        }

        corProfile = StartCoroutine(CorProfile(_data.snsId));
      }
    }
    else
    {
      img_Profile.gameObject.SetActive(false);
      img_ProfileChar.gameObject.SetActive(true);
    }
  }

  IEnumerator CorProfile(string snsId)
  {
    // WaitUntil checks every frame until other code puts this snsId into list_Profile.
    yield return new WaitUntil(() =>
    {
      return Singleton<UIManager>.instance.list_Profile.ContainsKey(snsId);
    });

    Sprite curProfile = Singleton<UIManager>.instance.GetProfile(snsId);
    if (curProfile != null)
    {
      img_Profile.gameObject.SetActive(true);
      img_ProfileChar.gameObject.SetActive(false);
      img_Profile.sprite2D = curProfile;
    }
    else
    {
      // A key whose picture comes back null is dropped from list_Profile, and the placeholder
      // stays.
      Singleton<UIManager>.instance.list_Profile.Remove(snsId);
    }

    corProfile = null;
  }

  public void Set_CHA(string _charCode)
  {
    GOHelper.SetCharacterIcon(img_CHA, _charCode);
  }

  public void Set_Heart(RankFriendData _data)
  {
    btn_HeartSend.SetActive(false);
    btn_HeartMessage.SetActive(false);
    btn_heartCooltime.SetActive(false);
    btn_HeartDisable.SetActive(false);

    // heartFlag 0 shows the disabled button, 1 the send button and 2 a waiting state; any other
    // value leaves all four hidden. In state 2 the remaining seconds are cooltime minus the time
    // since updtime, floored at 0. For example, a cooltime of 3600 with updtime 1000 seconds ago
    // gives 2600.
    switch (_data.heartFlag)
    {
      case 0:
        btn_HeartDisable.SetActive(true);
        break;
      case 1:
        btn_HeartSend.SetActive(true);
        break;
      case 2:
        coolTime = Mathf.Max(_data.cooltime - (int)(GOHelper.GetUnixTimeAtNow() - _data.updtime), 0);

        // With no request cool time left, the request button is offered; otherwise the countdown
        // button and its label are shown.
        if (_data.reqCooltime <= 0)
        {
          btn_HeartMessage.SetActive(true);
        }
        else
        {
          btn_heartCooltime.SetActive(true);
          showCoolTime = true;
        }
        break;
    }
  }

  public void Set_CoolTime()
  {
    if (showCoolTime)
    {
      txt_SendCoolTime.text = GOHelper.GetTimeString(coolTime);
    }

    // Once coolTime is at or below zero, the shared list entry is switched to flag 1 and the row
    // is redrawn with the send button.
    if (coolTime <= 0)
    {
      //신청가능으로 갱신
      RankFriendData tmpFriend = Singleton<UIManager>.instance.list_FriendRanking[index];
      tmpFriend.heartFlag = 1;
      Set_Heart(tmpFriend);
    }
  }

  public void Clicked_SendHeart()
  {
    PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
    // The packet is sent only from the popup's confirm callback. The reply's friend fields then
    // overwrite the list entry, so later refreshes see the server's state.
    popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (obj) =>
        {
          ToS_sendingheart param = new ToS_sendingheart();
          param.friendId = Singleton<UIManager>.instance.list_FriendRanking[index].userId;

          Singleton<NetworkManager>.instance.sendPacket(param, (res) =>
              {
                ToC_sendingheart sendingheart = res as ToC_sendingheart;

                RankFriendData tmpFriend = Singleton<UIManager>.instance.list_FriendRanking[index];
                tmpFriend.heartFlag = sendingheart.friend.heartFlag;
                tmpFriend.cooltime = sendingheart.friend.cooltime;
                tmpFriend.reqCooltime = sendingheart.friend.reqCooltime;
                Set_Heart(tmpFriend);
              });
        });
    popupSystem.SetSystemText("POP_FRIEND_SEND");
  }

  public void Clicked_ReqeustHeart()
  {
    PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
    popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (obj) =>
        {
          ToS_requestingheart param = new ToS_requestingheart();
          param.friendId = Singleton<UIManager>.instance.list_FriendRanking[index].userId;

          Singleton<NetworkManager>.instance.sendPacket(param, (res) =>
              {
                // The request reply carries the same friend heart fields as a send and updates the
                // row the same way.
                ToC_requestingheart requestingheart = res as ToC_requestingheart;

                RankFriendData tmpFriend = Singleton<UIManager>.instance.list_FriendRanking[index];
                tmpFriend.heartFlag = requestingheart.friend.heartFlag;
                tmpFriend.cooltime = requestingheart.friend.cooltime;
                tmpFriend.reqCooltime = requestingheart.friend.reqCooltime;
                Set_Heart(tmpFriend);
              });
        });
    popupSystem.SetSystemText("POP_FRIEND_REQUEST");
  }
}
