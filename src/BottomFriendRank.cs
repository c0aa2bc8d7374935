/*
 * Shows the bottom strip of a stage ranking in one of three modes: a scrolling friend list, a
 * no-friend message or a single guest entry. Set_RankList finds the current user's row, scrolls
 * the clipped panel to it with Set_Focus, sizes the scroll range with Set_BaseLine, and fills a
 * small pool of BottomRankItem views with Set_ItemList starting near that row. friendCount and
 * focus are stored first because the later steps read them. The pool items then recycle themselves
 * as they hit the side colliders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BottomFriendRank : MonoBehaviour {
	public UIPanel				panel;
	public GameObject			obj_Scroll;
	public GameObject			obj_NoFriend;
	public GameObject			obj_Guest;
	public UI2DSprite			img_GuestProfile;
	public GameObject			img_GuestDummy;
	public BTLabel				txt_GuestMyScore;
	public BTLabel				txt_GuestMyName;
	public BTLabel				txt_GuestDesc;
	public List<BottomRankItem>	list_FrinedRank;
	public Transform			baseLine_Left;
	public Transform			baseLine_Right;
	public BoxCollider			col_Left;
	public BoxCollider			col_Right;

	Coroutine					corProfile = null;
	int							friendCount;
	int 						focus;
	float 						itemWidth = 206;

	void OnDisable()
	{
		transform.localPosition	= new Vector3(0, -700, 0);
	}

	public void Set_RankList(List<StageRankData> _data)
	{
		obj_Guest.SetActive(false);
		obj_NoFriend.SetActive(false);
		obj_Scroll.SetActive(true);

		friendCount	= _data.Count;

		focus		= 0;
		for(int index = 0; index < _data.Count; index++)
		{
			if(_data[index].userId == GlobalDataManager.UserData.userID)
			{
				focus = index;
				Set_Focus(focus);
				break;	
			}
		}

		// When the user is at index 0 or absent from the list, focus stays 0 and the panel scrolls
		// to the start.
		if(focus == 0) Set_Focus(0);
		Set_BaseLine();
		Set_ItemList(_data);

		transform.GetComponent<TweenPosition>().enabled = true;
		transform.GetComponent<TweenPosition>().ResetToBeginning();
	}

	public void Set_NoFriend()
	{
		obj_Guest.SetActive(false);
		obj_Scroll.SetActive(false);
		obj_NoFriend.SetActive(true);

		transform.localPosition			= new Vector3(0, -486, 0);
		obj_NoFriend.transform.localPosition	= new Vector3(0, -17, 0);

		BTLabel		txt = obj_NoFriend.transform.Find("TXT_NoFriend").GetComponent<BTLabel>();

		if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK) {
			txt.text = "SCE_FRRANK_STR_02";
		} else {
			txt.text = "SCE_FRRANK_STR_01";
		}
	}

	public void Set_Guest(StageRankData _data)
	{
		obj_Scroll.SetActive(false);
		obj_NoFriend.SetActive(false);
		obj_Guest.SetActive(true);

		if(_data.userType != SNSTYPE.Local && !string.IsNullOrEmpty(_data.snsId))
		{
			Sprite		sprite	= Singleton<UIManager>.instance.GetProfile(_data.snsId);

			if(sprite != null)
			{
				img_GuestDummy.SetActive(false);
				img_GuestProfile.gameObject.SetActive(true);
				img_GuestProfile.sprite2D	= sprite;
			}
			else
			{
				img_GuestDummy.SetActive(true);
				img_GuestProfile.gameObject.SetActive(false);

				// Only one profile wait runs at a time; a new guest call stops the previous one
				// before starting its own.
				if(corProfile != null)
				{
					StopCoroutine(corProfile);
				}

				corProfile	= StartCoroutine(CorProfile(_data.snsId));
			}
		}
		else
		{
			img_GuestDummy.SetActive(true);
			img_GuestProfile.gameObject.SetActive(false);
		}

		transform.localPosition			= new Vector3(0, -486, 0);
		obj_Guest.transform.localPosition		= new Vector3(0, -17, 0);

		txt_GuestMyScore.text			= StringHelper.toMonetaryString(_data.score);
		txt_GuestMyName.text			= _data.userName;
	}

	IEnumerator CorProfile(string snsId)
	{
		yield return new WaitUntil(() => Singleton<UIManager>.instance.list_Profile.ContainsKey(snsId));

		Sprite		sprite	= Singleton<UIManager>.instance.GetProfile(snsId);

		if(sprite != null)
		{
			img_GuestDummy.SetActive(false);
			img_GuestProfile.gameObject.SetActive(true);
			img_GuestProfile.sprite2D	= sprite;
		}
		else // 프로필 다운로드 실패했다면 리스트에서 빠지게 한다.
		{
			Singleton<UIManager>.instance.list_Profile.Remove(snsId);
		}

		corProfile = null;
	}

	// 여기서 목록의 x 좌표를 처리함.	
	void Set_BaseLine()
	{
		// Fewer than four entries use a fixed 432 span; otherwise the right bound is the last
		// item's x, e.g. 10 entries give 9 x 206 = 1854.
		if(friendCount < 4)
		{
			baseLine_Left.localPosition		= new Vector3(0, 0, 0);
			baseLine_Right.localPosition	= new Vector3(432, 0, 0);
		}
		else
		{
			baseLine_Left.localPosition		= Vector3.zero;
			baseLine_Right.localPosition	= new Vector3((friendCount-1) * itemWidth, 0, 0); // 목록의 갯수-1 x 목록의 너비
		}
	}

	// 여기서 아이템의 로드가 처리됨.
	void Set_ItemList(List<StageRankData> _data)
	{
		int index;

		if(focus == 0) // 포커스의 대상이 첫번째라면 첫번째 목록부터
		{
			index = 0;
		}
		else if(friendCount >= list_FrinedRank.Count) // 목록의 갯수가 최대 표시목록 갯수보다 많다.
		{
			if(friendCount - 3 == focus) // 뒤에서 세번째
			{
				index		= focus - 2;
			}
			else if(friendCount - 2 == focus) // 뒤에서 두번째
			{
				index		= focus - 3;
			}
			else if(friendCount - 1 == focus) // 뒤에서 첫번째
			{
				index		= focus - 4;
			}
			else // 나머지
			{
				index		= focus - 1;
			}
		}
		else // 그외엔 처음부터
		{
			index = 0;
		}

		for(int j = 0; j < list_FrinedRank.Count; j++) 
		{
			if(j < _data.Count)
			{
				list_FrinedRank[j].gameObject.SetActive(true);
				list_FrinedRank[j].Set_Rank(_data[index + j], index + j);
				// Each item sits at its data index times itemWidth, e.g. entry 6 at x 1236, which
				// keeps items aligned with the panel offsets from Set_Focus.
				list_FrinedRank[j].Set_Position(new Vector3(itemWidth * (index + j), 0, 0));
			}
			else
			{
				list_FrinedRank[j].gameObject.SetActive(false);
				list_FrinedRank[j].Set_Position(Vector3.zero);
			}
		}
	}

	void Set_Focus(int focus)
	{
		// Panel position and clipOffset move by equal and opposite amounts so the clip window
		// stays put while the content slides. With 10 entries, focus 5 shifts by 4 x 206 = 824;
		// focus 8 or 9 shifts by 7 x 206 - 22 = 1420, pinning the list end.
		if(focus < 2) // 0, 1 번째 목록을 표시
		{
			panel.transform.localPosition	= Vector3.zero;
			panel.clipOffset		= Vector2.zero;
		}
		else if(friendCount - 2 <= focus) // 뒤에서 첫/두번째
		{
			panel.transform.localPosition		= new Vector3(-itemWidth * (friendCount - 3) + 22, 0, 0);
			panel.clipOffset			= new Vector2(itemWidth * (friendCount - 3) - 22, 0);
		}
		else
		{
			panel.transform.localPosition		= new Vector3(-itemWidth * (focus - 1), 0, 0);
			panel.clipOffset			= new Vector2(itemWidth * (focus - 1), 0);
		}
	}
}
