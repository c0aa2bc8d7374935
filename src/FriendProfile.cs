/*
 * Shows the friends who reached an episode or stage as a pile of profile pictures on the map, and
 * fans them out in a row when tapped. Both setters hide the whole object when there are no friend
 * records. Otherwise they activate one ProfileItem per record, in list order, and start in the
 * closed pile. ClickedProfile toggles between the pile and the row, and the box collider is
 * resized with each state. Entry 0 is the one kept visible in the pile and centred in the row.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendProfile : MonoBehaviour
{
  public ProfileItem[] list_Profile;
  public BoxCollider boxCollider;

  bool b_OpenFriends = false;
  int friendCount = 0;

  public int index = -1;
  float openMarginX = 58f;

  public void SetProfilesForEpisode(int episode)
  {
    index = episode;
    openMarginX = 78f;

    b_OpenFriends = false;
    friendCount = 0;

    if (episode == -1)
    {
      gameObject.SetActive(false);
    }
    else
    {
      //친구 기록 set
      if (episode < GlobalDataManager.maxEpisodeCount)
      {
        List<StageFriendData> list_StageData = Singleton<UIManager>.instance.list_EpisodeData[episode].friends;
        if (list_StageData == null || list_StageData.Count <= 0)
        {
          gameObject.SetActive(false);
        }
        else
        {
          gameObject.SetActive(true);

          for (int i = 0; i < list_Profile.Length; i++)
          {
            list_Profile[i].gameObject.SetActive(false);
          }

          friendCount = list_StageData.Count;
          for (int i = 0; i < friendCount; i++)
          {
            // Records with userType 0 pass a null SNS id to SetProfile, and isMine marks the
            // player's own record.
            string snsID = list_StageData[i].userType == 0 ? null : list_StageData[i].snsId;
            bool isMine = GlobalDataManager.UserData.userID == list_StageData[i].userId;

            list_Profile[i].gameObject.SetActive(true);
            // Only the episode view sets character icons and spaces the open row 78 apart; the
            // stage view shows pictures alone, with a greyer mask, 58 apart.
            list_Profile[i].SetCharIcon(list_StageData[i].curCharCode);
            list_Profile[i].SetProfile(snsID, isMine, new Color(0.6118f, 0.6902f, 0.7333f, 1f));
          }
          ShowCloseFriend();
        }
      }
      else
      {
        gameObject.SetActive(false);
      }
    }
  }

  public void SetProfilesForStage( int stage)
  {
    index = stage;
    openMarginX = 58f;

    b_OpenFriends = false;
    friendCount = 0;

    // The stage is folded into the range used by GetStageData, while index keeps the unfolded
    // value. C# remainder keeps the sign, so -1 stays -1 and still hides the object, while 18
    // becomes 1.
    stage = stage % 17;

    if (stage == -1)
    {
      gameObject.SetActive(false);
    }
    else
    {
      List<StageFriendData> list_StageData = Singleton<UIManager>.instance.GetStageData(stage).friends;
      if (list_StageData == null || list_StageData.Count <= 0)
      {
        gameObject.SetActive(false);
      }
      else
      {
        gameObject.SetActive(true);

        for (int i = 0; i < list_Profile.Length; i++)
        {
          list_Profile[i].gameObject.SetActive(false);
        }

        friendCount = list_StageData.Count;
        for (int i = 0; i < friendCount; i++)
        {
          string snsID = list_StageData[i].userType == 0 ? null : list_StageData[i].snsId;
          bool isMine = GlobalDataManager.UserData.userID == list_StageData[i].userId;

          list_Profile[i].gameObject.SetActive(true);
          list_Profile[i].SetProfile(snsID, isMine, new Color(0.5177f, 0.5726f, 0.596f, 1f));
        }
        ShowCloseFriend();
      }
    }
  }

	/// <summary>
	/// 본인만 빼고 나머지 프로필 사진 show/hide
	/// </summary>
	public void SetVisibleFriendProfile( bool _visible)
	{
		// The loop starts at 1, so entry 0 is left as it is, and only entries below friendCount
		// are touched.
		for (int i = 1; i < friendCount; i++ ) {
			list_Profile [i].gameObject.SetActive (_visible);
		}
	}

  public void ClickedProfile()
  {
    b_OpenFriends = !b_OpenFriends;

    if (b_OpenFriends)
    {
      ShowOpenFriend();
    }
    else
    {
      ShowCloseFriend();
    }
  }

  void ShowOpenFriend()
  {
    // While the row is open, the hit area is enlarged to 2000 by 2000, so a tap well outside the
    // row still reaches this collider and closes it.
    boxCollider.size = new Vector3(2000f, 2000f, 0f);
    
    // halfIndex is friendCount/2 rounded up. Entries below it go left of centre and the rest go
    // right, skipping the centre slot held by entry 0. With 5 friends and a margin of 58,
    // halfIndex is 3, so entries 1 to 4 land at -116, -58, 58 and 116.
    int halfIndex = friendCount/2;
    halfIndex += (friendCount % 2 == 1) ? 1 : 0;
    for (int i = 0; i < friendCount; i++)
    {
      list_Profile[i].ShowProfile(true);

      if (i == 0)
      {
        list_Profile[i].transform.localPosition = new Vector3(0f, 0f, 0f);
      }
      else
      {
        if (i < halfIndex)
        {
          list_Profile[i].transform.localPosition = new Vector3(openMarginX * (i - halfIndex) , 0f, 0f);
        }
        else
        {
          list_Profile[i].transform.localPosition = new Vector3(openMarginX * ((i+1) - halfIndex), 0f, 0f);
        }

        
      }
    }
  }

  void ShowCloseFriend()
  {
    boxCollider.size = new Vector3(76f, 75f, 0f);

    // When closed, the pictures overlap 8 units apart behind entry 0, and all but entry 0 are
    // hidden.
    float margin = 8f;
    for (int i = 0; i < friendCount; i++)
    {
      list_Profile[i].transform.localPosition = new Vector3(margin * i, 0f, 0f);
      
      if (i != 0)
      {
        list_Profile[i].ShowProfile(false);
      }
    }
  }
}
