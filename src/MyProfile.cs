/*
 * The player's own name tag on the episode map: the player's picture over the furthest stage,
 * with the pictures of the friends who reached the same stage (obj_FriendProfile). It follows the
 * character: stage places are raised by tagOffset, while positions given as vectors are used as
 * they are.
 */
using DG.Tweening;
using UnityEngine;

public class MyProfile : MonoBehaviour
{
	public ProfileItem obj_MyProfileItem;
	public FriendProfile obj_FriendProfile;

	public Vector3 tagOffset = new Vector3(0f, 130f, 0f);

	public void Set_Profile(int stage)
	{
		string snsId = string.IsNullOrEmpty(GlobalDataManager.UserData.userSnsID) ? null : GlobalDataManager.UserData.userSnsID;
		obj_MyProfileItem.SetCharIcon(GlobalDataManager.UserData.userCharCode);
		obj_MyProfileItem.SetProfile(snsId, true, Color.white);
		obj_MyProfileItem.ShowProfile(true);
		obj_FriendProfile.SetProfilesForStage(stage);
	}

	public void Set_ProfilePosition(StageIcon icon)
	{
		Set_ProfilePosition(icon.transform.localPosition + tagOffset);
	}

	public void Set_ProfilePosition(int episode, int stage)
	{
		Set_ProfilePosition(StagePlace(stage));
	}

	public void Set_ProfilePosition(Vector3 pos)
	{
		DOTween.Kill(transform);
		transform.localPosition = pos;
	}

	public void MoveTo_Profile(int fromStage, int toStage)
	{
		MoveTo_Profile(StagePlace(fromStage), StagePlace(toStage));
	}

	public void MoveTo_Profile(Vector3 from, Vector3 to)
	{
		Set_ProfilePosition(from);
		transform.DOLocalMove(to, 1f).SetEase(Ease.InOutQuad);
	}

	Vector3 StagePlace(int stage)
	{
		return STAGEPOSITION.StagePosition.GetStagePosition(stage) + tagOffset;
	}

	public void Set_Visible(bool visible)
	{
		gameObject.SetActive(visible);
	}
}
