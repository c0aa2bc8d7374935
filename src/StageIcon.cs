/*
 * One stage button on the episode map. PanelEpisode hands each icon its stage (Set_StageIcon) and
 * place; the icon shows the stage number, whether it is open (up to the player's furthest stage)
 * and the stars won. The Play_ calls animate a change the player just made: stars appearing one
 * by one from the count before to the count after (Play_StageStar_1_3: from one star to three),
 * or the next stage opening. Tapping an open stage opens its start popup.
 */
using System.Collections;
using UnityEngine;

public class StageIcon : MonoBehaviour
{
	public int index;

	public BTLabel txt_StageNum;
	public GameObject obj_Open;
	public GameObject obj_Close;
	public GameObject obj_OpenEffect;
	public GameObject img_StarBG;
	public GameObject obj_Star1;
	public GameObject obj_Star2;
	public GameObject obj_Star3;
	public GameObject obj_ClearEvent;

	bool b_Open;

	public void Set_StageIcon(StageData data)
	{
		index = data.stage - 1;
		txt_StageNum.applyText((index + 1).ToString());
		obj_OpenEffect.SetActive(false);
		obj_ClearEvent.SetActive(false);

		if (index <= GlobalDataManager.UserData.userMaxStage)
			Style_AlreadyOpenStage();
		else
			Style_CloseStage();
		Set_Star(data.star);
	}

	public void Set_StagePosition(Vector3 pos)
	{
		transform.localPosition = pos;
	}

	public void Set_Star(int star)
	{
		img_StarBG.SetActive(b_Open);
		obj_Star1.SetActive(b_Open && star >= 1);
		obj_Star2.SetActive(b_Open && star >= 2);
		obj_Star3.SetActive(b_Open && star >= 3);
	}

	public void Set_StageClearEvent(bool show)
	{
		obj_ClearEvent.SetActive(show);
	}

	public void Style_AlreadyOpenStage()
	{
		b_Open = true;
		obj_Open.SetActive(true);
		obj_Close.SetActive(false);
		img_StarBG.SetActive(true);
	}

	public void Style_CloseStage()
	{
		b_Open = false;
		obj_Open.SetActive(false);
		obj_Close.SetActive(true);
		Set_Star(0);
	}

	// The open look; animate plays the opening burst with it.
	public void Style_OpenStage(bool animate)
	{
		Style_AlreadyOpenStage();
		if (animate)
			StartCoroutine(Cor_OpenEffect());
	}

	public void Play_StageOpen()
	{
		Style_OpenStage(true);
		Set_Star(0);
	}

	IEnumerator Cor_OpenEffect()
	{
		obj_OpenEffect.SetActive(true);
		Singleton<SoundManager>.instance.PlaySound("main_stage_open");
		yield return new WaitForSeconds(0.5f);
		obj_OpenEffect.SetActive(false);
	}

	public void Play_StageStar_1() { StartCoroutine(Cor_PlayStar(0, 1)); }
	public void Play_StageStar_2() { StartCoroutine(Cor_PlayStar(0, 2)); }
	public void Play_StageStar_3() { StartCoroutine(Cor_PlayStar(0, 3)); }
	public void Play_StageStar_1_2() { StartCoroutine(Cor_PlayStar(1, 2)); }
	public void Play_StageStar_1_3() { StartCoroutine(Cor_PlayStar(1, 3)); }
	public void Play_StageStar_2_3() { StartCoroutine(Cor_PlayStar(2, 3)); }

	IEnumerator Cor_PlayStar(int from, int to)
	{
		Set_Star(from);
		for (int star = from + 1; star <= to; star++)
		{
			yield return new WaitForSeconds(0.2f);
			Set_Star(star);
			Singleton<SoundManager>.instance.PlaySound("main_star");
		}
	}

	public void Clicked_Stage()
	{
		if (!b_Open || index >= GlobalDataManager.maxStageCount)
			return;

		Singleton<SoundManager>.instance.PlaySound("worldmap_tap");
		GlobalDataManager.UserData.userCurStage = index;
		PopupGameStart.sendStagePopup(index, null, () => Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001));
	}
}
