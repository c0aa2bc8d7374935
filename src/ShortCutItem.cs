/*
 * Draws one episode card in the episode shortcut list and jumps to that episode when tapped.
 * Set_ShortCutItem names the card, then either shows the coming-soon panel or picks one of three
 * panels by comparing the zero-based index with the user's highest and current episode. It fills
 * the chosen panel through the matching Set_*Info method, and these share the same thumbnail,
 * title-key, star and stage-range formatting. Clicked_ShortCutItem uses b_Send with a short
 * coroutine to ignore repeat taps.
 */
using DG.Tweening;
using System.Collections.Generic;

using UnityEngine;

public class ShortCutItem : MonoBehaviour
{
	// OBJECT
	public GameObject obj_CommingSoon;

	public GameObject obj_Enable;
	public GameObject obj_Current;
	public GameObject obj_Disable;

	// OBJECT: DISABLE
	public UISprite img_DisableThumb;
	public BTLabel txt_DisableTitle;
	public BTLabel txt_DisableCurrStar;
	public BTLabel txt_DisableMaxStar;
	public BTLabel txt_DisableStage;
	public UISprite img_DisableLockBg;

	// OBJECT: CURRENT
	public UISprite img_CurrentThumb;
	public BTLabel txt_CurrentTitle;
	public BTLabel txt_CurrentCurrStar;
	public BTLabel txt_CurrentMaxStar;
	public BTLabel txt_CurrentStage;

	// OBJECT: Enable
	public UISprite img_EnableThumb;
	public BTLabel txt_EnableTitle;
	public BTLabel txt_EnableCurrStar;
	public BTLabel txt_EnableMaxStar;
	public BTLabel txt_EnableStage;

	public FriendProfile obj_FriendProfile;

	public int index;
	private bool b_Send = false;
	/// <summary>
	/// Maximum stars per episode: 3 stars for each of 17 stages, so 51.
	/// </summary>
	private int maxStar = 3 * 17;

	public void Set_ShortCutItem(int _index, EpisodeData _data, bool _commingSoon = false)
	{
		b_Send = false;
		index = _index;
		// The object name is one-based, e.g. index 0 becomes SC_Item_1.
		transform.name = UIManager.instance.StringAdder("SC_Item_", (_index + 1).ToString());

		// COMMING SOON
		if (_commingSoon)
		{
			obj_CommingSoon.SetActive(true);
			obj_Enable.SetActive(false);
			obj_Disable.SetActive(false);
			obj_Current.SetActive(false);

			// Friend profiles are set with -1 for coming-soon cards and with the episode index
			// otherwise.
			obj_FriendProfile.SetProfilesForEpisode(-1);
		}
		else
		{
			obj_CommingSoon.SetActive(false);
			// All panels are hidden before one is chosen, so a reused card ends with only one
			// panel on.
			obj_Enable.SetActive(false);
			obj_Disable.SetActive(false);
			obj_Current.SetActive(false);

			obj_FriendProfile.SetProfilesForEpisode(index);

			// Disable
			if (index > GlobalDataManager.UserData.userMaxEpisode)
			{
				// Disable을 켜주고
				obj_Disable.SetActive(true);

				// info 를 셋하고
				Set_DisableInfo(_data);
			}
			// Current
			else if (index == GlobalDataManager.UserData.userCurEpisode)
			{
				// The current-episode panel applies only when the index is not beyond
				// userMaxEpisode; other episodes up to the max get the enabled panel.
				Set_CurrentInfo(_data);

				// Current를 켜주고
				obj_Current.SetActive(true);
			}
			// Enable
			else
			{
				Set_EnableInfo(_data);

				// Enable을 켜주고
				obj_Enable.SetActive(true);
			}
		}
	}

	private void Set_DisableInfo(EpisodeData _data)
	{
		// A null record leaves the panel active but its texts and sprites untouched.
		if (_data == null)
		{
			return;
		}

		// Atlas 체크
		if (img_DisableThumb.atlas == null)
		{
			// The shortcut atlas is loaded only when none is assigned yet.
			img_DisableThumb.atlas = ResourceManager.instance.Load<UIAtlas>("shortcut", "shortcut_new");
		}
		if (img_DisableLockBg.atlas == null)
		{
			img_DisableLockBg.atlas = ResourceManager.instance.Load<UIAtlas>("shortcut", "shortcut_new");
		}

		// sprite names
		img_DisableThumb.spriteName = string.Format("ep_map_{0:00}", index + 1);
		img_DisableLockBg.spriteName = string.Format("ep_map_{0:00}", index + 1);
		// Title
		txt_DisableTitle.text = string.Format("WORLDMAP_EPI_NM_{0}", index + 1);
		// CurrStar
		txt_DisableCurrStar.text = _data.star.ToString();
		// MaxStar
		txt_DisableMaxStar.text = maxStar.ToString();
		// Stage
		txt_DisableStage.text = (((_data.episode - 1) * 17) + 1) + "~" + (_data.episode * 17);
	}

	/// <summary>
	/// Same layout as the disabled panel without the lock background. The stage range is built from
	/// _data.episode, not index: episode 2 gives 18~34.
	/// </summary>
	private void Set_CurrentInfo(EpisodeData _data)
	{
		if (_data == null)
		{
			return;
		}
		// Atlas 체크
		if (img_CurrentThumb.atlas == null)
		{
			img_CurrentThumb.atlas = ResourceManager.instance.Load<UIAtlas>("shortcut", "shortcut_new");
		}

		// Thumb Img
		img_CurrentThumb.spriteName = string.Format("ep_map_{0:00}", index + 1);
		// Title
		txt_CurrentTitle.text = string.Format("WORLDMAP_EPI_NM_{0}", index + 1);
		// CurrStar
		txt_CurrentCurrStar.text = _data.star.ToString();
		// MaxStar
		txt_CurrentMaxStar.text = maxStar.ToString();
		// Stage
		txt_CurrentStage.text = (((_data.episode - 1) * 17) + 1) + "~" + (_data.episode * 17);
	}

	public void Set_EnableInfo(EpisodeData _data)
	{
		if (_data == null)
		{
			return;
		}
		// Atlas 체크
		if (img_EnableThumb.atlas == null)
		{
			img_EnableThumb.atlas = ResourceManager.instance.Load<UIAtlas>("shortcut", "shortcut_new");
		}

		// Thumb Img
		img_EnableThumb.spriteName = string.Format("ep_map_{0:00}", index + 1);

		// Title
		txt_EnableTitle.text = string.Format("WORLDMAP_EPI_NM_{0}", index + 1);
		// CurrStar
		txt_EnableCurrStar.text = _data.star.ToString();
		// MaxStar
		txt_EnableMaxStar.text = maxStar.ToString();
		// Stage
		txt_EnableStage.text = (((_data.episode - 1) * 17) + 1) + "~" + (_data.episode * 17);
	}

	public void Clicked_ShortCutItem()
	{
		// Btn enable FALSE
		if (b_Send)
			return;
		// The flag blocks further taps until Cor_EnableBtn clears it 0.4 seconds later.
		b_Send = true;

		GlobalDataManager.UserData.userCurEpisode = index;
		EpisodeManager.episode.focusEpisode = index;
		// The current stage becomes the episode index times stages per episode, e.g. episode index
		// 2 with 17 stages per episode gives 34.
		GlobalDataManager.UserData.userCurStage = (GlobalDataManager.UserData.userCurEpisode * UIManager.instance.maxStageInEpisode);
		EpisodeManager.episode.Init(GlobalDataManager.UserData.userCurEpisode, true);
		EpisodeManager.shortcut.Close_ShortCut();

		StartCoroutine(Cor_EnableBtn());
	}

	private System.Collections.IEnumerator Cor_EnableBtn()
	{
		// Btn enable True
		yield return new WaitForSeconds(0.4f);
		b_Send = false;
	}
}
