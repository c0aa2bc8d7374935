/*
 * The player's character standing on the episode map at the furthest stage. After a clear it
 * walks to the next stage (MoveTo_Cha) or, after an episode's last stage, jumps into the episode
 * lock (JumpTo_Cha). Positions are the stage icons' places, raised by standOffset.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

public class MyCha : MonoBehaviour
{
	public SkeletonAnimation sp_MyCha;

	public Vector3 standOffset = new Vector3(0f, 40f, 0f);
	public Vector3 characterScale = new Vector3(0.35f, 0.35f, 1f);
	public int sortingOrder = 10;

	public void Set_MyChaSpine(string charCode)
	{
		if (sp_MyCha != null)
			Destroy(sp_MyCha.gameObject);
		sp_MyCha = GOHelper.InstantiateCharacter(charCode, transform, Vector3.zero, characterScale, sortingOrder);
	}

	public void Set_MyChaPosition(int stage)
	{
		DOTween.Kill(transform);
		transform.localPosition = STAGEPOSITION.StagePosition.GetStagePosition(stage) + standOffset;
	}

	public void MoveTo_Cha(int fromStage, int toStage)
	{
		Set_MyChaPosition(fromStage);
		transform.DOLocalMove(STAGEPOSITION.StagePosition.GetStagePosition(toStage) + standOffset, 1f).SetEase(Ease.InOutQuad);
	}

	// Jumps in an arc from the stage to the lock of the stage's episode.
	public void JumpTo_Cha(int stage)
	{
		Vector3 from = STAGEPOSITION.StagePosition.GetStagePosition(stage) + standOffset;
		Vector3 to = STAGEPOSITION.EpisodeLockPosition.GetLockPosition(stage / 17) + standOffset;
		Vector3 top = (from + to) * 0.5f + new Vector3(0f, 150f, 0f);

		Set_MyChaPosition(stage);
		transform.DOPath(new Vector3[] { transform.position, transform.parent.TransformPoint(top), transform.parent.TransformPoint(to) }, 0.8f, PathType.CatmullRom);
	}

	public void Set_Visible(bool visible)
	{
		gameObject.SetActive(visible);
	}
}
