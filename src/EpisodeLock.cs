/*
 * Drives the wormhole and lock graphics between episodes and the unlock step. Set_WormHoleOpen
 * picks which of the on, off and end objects show; CheckEpisoceUnlock either asks the server to
 * open the next episode or, when it is already unlocked, just moves focus to it. b_Unlocking
 * blocks repeated clicks while either path runs.
 */
using UnityEngine;
using System.Collections;

public class EpisodeLock : MonoBehaviour {
	
	public GameObject			obj_WormHoleOn;
	public GameObject			obj_WormHoleOff;
	public GameObject			obj_WormHoleEnd;
	public GameObject			obj_Cloud;

	private EpisodeData			epData;
	private bool				b_OpenState;
	private bool				b_Unlocking;

	public void Set_Position(int _index)
	{
		transform.localPosition	= STAGEPOSITION.EpisodeLockPosition.GetLockPosition(_index);
	}

	public void Set_WormHoleOpen(bool _open, bool _animate, bool _end = false)
	{
		obj_Cloud.SetActive(false);
		obj_WormHoleEnd.SetActive(false);

		if(_open)
		{
			obj_WormHoleOn.SetActive(true);

			// An animated opening shows the off and on objects together and hides off after 0.4
			// seconds; _end only has effect when _open is false.
			if(_animate)
			{
				Singleton<SoundManager>.instance.PlaySound("main_portal", false, 0f, true);					// 웜홀 사운드 추가

				obj_WormHoleOff.SetActive(true);
				StartCoroutine(Cor_OpenWormHole());
			}
			else
			{
				obj_WormHoleOff.SetActive(false);
			}
		}
		else
		{
			obj_WormHoleOn.SetActive(false);
			if(_end)
			{
				obj_Cloud.SetActive(true);
				obj_WormHoleEnd.SetActive(true);
				obj_WormHoleOff.SetActive(false);
			}
			else
			{
				obj_WormHoleOff.SetActive(true);
			}
		}
	}

	IEnumerator Cor_OpenWormHole()
	{
		yield return new WaitForSeconds(0.4f);
		obj_WormHoleOff.SetActive(false);
	}

	public void CheckEpisoceUnlock()
	{
		// 에피소드 잠금해제를 체크 하려고 함. 잠금해제가 이미 진행되면 패스
		if(b_Unlocking) return;
		// 최종 에피소드라면 패스
		if(EpisodeManager.episode.focusEpisode == GlobalDataManager.maxEpisodeCount - 1) return;
		// 포커스가 유저의 최대 에피소드이고 최종 스테이지를 클리어 했을때만 서버에 요청
		if(EpisodeManager.episode.focusEpisode == GlobalDataManager.UserData.userMaxEpisode &&
		   GlobalDataManager.UserData.userMaxStage == EpisodeManager.episode.focusEpisode * 17 + 16 &&
		   Singleton<UIManager>.instance.GetStageData(GlobalDataManager.UserData.userMaxStage).star > 0)
		{
			// Episodes have 17 stages, so the last stage of zero-based episode e is e x 17 + 16;
			// for e 2 that is stage 50, which must have at least one star before the server
			// request.
			b_Unlocking = true;
			RequestEpisodeOpen();
		}
		else if(EpisodeManager.episode.focusEpisode < GlobalDataManager.UserData.userMaxEpisode)
		{
			// 다음 에피소드를 열어준다.
			b_Unlocking = true;
			EpisodeManager.episode.focusEpisode = GlobalDataManager.UserData.userCurEpisode + 1;
			GlobalDataManager.UserData.userCurEpisode++;
			// The first stage of the new episode is episode x 17, e.g. 51 for episode 3.
			GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userCurEpisode * 17;
			EpisodeManager.episode.Init(GlobalDataManager.UserData.userCurEpisode, true);
			b_Unlocking = false;
		}
	}

	void RequestEpisodeOpen()
	{
		ToS_episodeopen			request	= new ToS_episodeopen();

		Singleton<NetworkManager>.instance.sendPacket(request, res =>
		{
			PanelEpisode pe = EpisodeManager.episode;
			pe.bridgeComplete = () =>{
				ToC_episodeopen response = res as ToC_episodeopen;
				// Response counts are stored one lower, matching the zero-based numbers compared
				// above. The update waits in bridgeComplete, which clears b_Unlocking and itself
				// before the scene change.
				GlobalDataManager.UserData.userMaxEpisode = response.maxEpisode-1;
				GlobalDataManager.UserData.userMaxStage = response.maxStage-1;
				GlobalDataManager.UserData.userCurEpisode = response.maxEpisode-1;
				GlobalDataManager.UserData.userCurStage = response.maxStage-1;
				Singleton<UIManager>.instance.b_UnlockFlag = true;
				EpisodeManager.Guard.SetActive(false);
				b_Unlocking = false;

				pe.bridgeComplete = null;
				Singleton<SceneManager>.instance.ChangeScene("Episode", null);
			};
			pe.showBridgeCut();
		});
	}

	public void Clicked_EpisodeLock()
	{
		CheckEpisoceUnlock();
	}
}
