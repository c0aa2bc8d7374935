/*
 * Shows as many rank slots as there are friends, hides the rest, and ignores friends beyond the
 * slot count; slot contents are not filled here.
 */
using System.Collections.Generic;

using UnityEngine;

public class StageFriendRank : MonoBehaviour
{
    public List<GameObject> list_StageFriendRank;

    public void Set_StageFriendRank(List<StageFriendData> _friendsRank)
    {
        for (int i = 0; i < list_StageFriendRank.Count; ++i)
        {
            if (i < _friendsRank.Count)
            {
                list_StageFriendRank[i].SetActive(true);
            }
            else
            {
                list_StageFriendRank[i].SetActive(false);
            }
        };
    }
}
