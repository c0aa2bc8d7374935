/*
 * One recyclable cell of the bottom ranking strip: it shows a rank, medal, name, score and profile
 * picture for a StageRankData entry and remembers that entry's index. Profile sprites come from
 * UIManager; when one is not ready, a coroutine waits for it. When the cell enters a side trigger
 * it jumps five cells along and loads the entry five places away from
 * UIManager.list_StageRankData, so a fixed set of cells can cover a longer list.
 */
using UnityEngine;
using System.Collections;

public class BottomRankItem : MonoBehaviour {
	
	public UI2DSprite		img_Profile;
	public UISprite			img_PicEmpty;
	public UISprite			img_Frame;
	public UISprite			img_Mask;
	public UISprite			img_Rank;
	public BTLabel			txt_Rank;
	public BTLabel			txt_Name;
	public BTLabel			txt_Score;
	public int				index;

	Coroutine				corProfile = null;
	
	public void Set_Index(int _index)
	{
		index		= _index;
	}

	public void Set_Rank(StageRankData data, int _index)
	{
		index = _index;
		txt_Rank.text	= data.rank.ToString();
		txt_Score.text	= StringHelper.toMonetaryString(data.score);
		Set_Profile(data);
		Set_MedalImage(data.rank);
	}

	public void Set_Position(Vector3 _pos)
	{
		transform.localPosition	= _pos;
	}

	private void Set_Profile(StageRankData _data)
	{
		txt_Name.text		= _data.userName;

		// The current user's row gets a gold name and mask colour and a different frame, and its
		// rank is copied to UIManager.stageMyRank.
		if(_data.userId == GlobalDataManager.UserData.userID)
		{
			txt_Name.color			= new Color(0.988f, 0.858f, 0.239f);
			img_Frame.spriteName	= "img_map_user_pic";
			img_Mask.color			= new Color(1f, 0.7647f, 0.1725f, 1f);
			Singleton<UIManager>.instance.stageMyRank = _data.rank;
		}
		else
		{
			txt_Name.color			= new Color(0.415f, 0.745f, 0.96f);
			img_Frame.spriteName	= "img_map_friends_pic";
			img_Mask.color			= new Color(0.6118f, 0.6902f, 0.7333f, 1f);
		}

		if(_data.userType != SNSTYPE.Local && _data.snsId.Length > 0)
		{
			Sprite		sprite	= Singleton<UIManager>.instance.GetProfile(_data.snsId);

			if(sprite != null)
			{
				img_Profile.gameObject.SetActive(true);
				img_PicEmpty.gameObject.SetActive(false);
				img_Profile.sprite2D	= sprite;
			}
			else
			{
				img_Profile.gameObject.SetActive(false);
				img_PicEmpty.gameObject.SetActive(true);

				// Stopping the previous wait matters because cells are reused: an older coroutine
				// could otherwise later set a different user's sprite on this cell.
				if(corProfile != null)
				{
					StopCoroutine(corProfile);
				} 

				corProfile	= StartCoroutine(CorProfile(_data.snsId));
			}
		}
		else
		{
			img_Profile.gameObject.SetActive(false);
			img_PicEmpty.gameObject.SetActive(true);
		}
	}

	IEnumerator CorProfile(string snsId)
	{
		yield return new WaitUntil(() => Singleton<UIManager>.instance.list_Profile.ContainsKey(snsId));
		
		Sprite		sprite	= Singleton<UIManager>.instance.GetProfile(snsId);

		if(sprite != null)
		{
			img_Profile.gameObject.SetActive(true);
			img_PicEmpty.gameObject.SetActive(false);
			img_Profile.sprite2D	= sprite;
		}
		else // 프로필 다운로드 실패했다면 리스트에서 빠지게 한다.
		{
			Singleton<UIManager>.instance.list_Profile.Remove(snsId);
		}
		
		corProfile = null;
	}
	
	private void Set_MedalImage(int rank)
	{
		// Ranks 1 to 3 get their own medals, 1 and 3 sharing an outline colour; every other value,
		// including 0, falls to the default.
		switch(rank)
		{
		case 1:
			img_Rank.spriteName	= "icon_medal_01";
			txt_Rank.effectColor	= new Color(167/255f, 66/255f, 0, 1f);
			break;
		case 2:
			img_Rank.spriteName	= "icon_medal_02";
			txt_Rank.effectColor	= new Color(86/255f, 86/255f, 86/255f, 1f);
			break;
		case 3:
			img_Rank.spriteName	= "icon_medal_03";
			txt_Rank.effectColor	= new Color(167/255f, 66/255f, 0, 1f);
			break;
		default:
			img_Rank.spriteName	= "icon_medal_04";
			txt_Rank.effectColor	= new Color(0, 85/255f, 145/255f, 1f);
			break;
		}
	}

	public void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.CompareTag("ColliderLeft_FR"))
		{
			MoveRight_Episode();
		}
		else if(col.gameObject.CompareTag("ColliderRight_FR"))
		{
			MoveLeft_Episode();
		}
	}
	
	public void MoveRight_Episode()
	{
		if(Singleton<UIManager>.instance.list_StageRankData.Count == 0)
		{
			return;
		}
		
		// The 1030 step is five widths of 206, matching the five-entry index step; the move is
		// refused when index + 5 would be past the end of list_StageRankData.
		if(index + 5 >= Singleton<UIManager>.instance.list_StageRankData.Count)
		{
			return;
		}
		
		Set_Position(new Vector3(transform.localPosition.x +1030, 0, 0));
		Set_Rank(Singleton<UIManager>.instance.list_StageRankData[index + 5], index + 5);
	}
	
	public void MoveLeft_Episode()
	{
		if(Singleton<UIManager>.instance.list_StageRankData.Count == 0)
		{
			return;
		}
		
		// Likewise no move below entry 0, e.g. index 3 stays put.
		if(index - 5 < 0)
		{
			return;
		}
		
		Set_Position(new Vector3(transform.localPosition.x -1030, 0, 0));
		Set_Rank(Singleton<UIManager>.instance.list_StageRankData[index - 5], index - 5);
	}
}
