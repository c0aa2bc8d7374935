/*
 * The stage entry popup. sendStagePopup asks the server for the stage's friend ranking, keeps it
 * in UIManager.list_StageRankData and opens the popup for the stage: its number, the stars won
 * and the ranking. Start enters the stage; Close runs the caller's close callback. Boosters and
 * the heart check belong to the in-game flow and are not part of this popup yet.
 * computeSkillScoreBonus is the score bonus, in percent, of a character of a grade at a level.
 */
using System;
using System.Text;
using UnityEngine;

public class PopupGameStart : MonoBehaviour
{
	public BTLabel txt_StageNum;
	public BTLabel txt_Ranking;
	public GameObject[] list_Star;

	int stage;
	Action onClose;
	bool starting;

	// Score bonus in percent: a tenth of a percent per level for each grade step, so a grade 3
	// character at level 10 adds 3%.
	public static float computeSkillScoreBonus(int tier, int level)
	{
		return Mathf.Max(0, tier) * Mathf.Max(0, level) * 0.1f;
	}

	// stage is 0-based. onOpen runs once the popup is up, onClose when it closes without starting.
	// The top bar is raised over the popup while it is open; showTopPanel also switches it on.
	public static void sendStagePopup(int stage, Action onOpen = null, Action onClose = null, bool showTopPanel = true)
	{
		int perEpisode = Singleton<UIManager>.instance.maxStageInEpisode > 0 ? Singleton<UIManager>.instance.maxStageInEpisode : 17;

		ToS_stageranking req = new ToS_stageranking();
		req.stage = stage + 1;
		req.episode = stage / perEpisode + 1;
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) => {
			ToC_stageranking resRank = res as ToC_stageranking;
			if (resRank.ranking != null)
				Singleton<UIManager>.instance.list_StageRankData = resRank.ranking;

			PopupGameStart popup = Singleton<PopupManager>.instance.Open<PopupGameStart>();
			popup.Init(stage, onClose);
			if (showTopPanel)
				Singleton<PopupManager>.instance.showTopPanel(true);
			Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10001);
			if (onOpen != null)
				onOpen();
		});
	}

	public void Init(int _stage, Action _onClose)
	{
		stage = _stage;
		onClose = _onClose;
		starting = false;

		txt_StageNum.Format("COM_STAGENUM", stage + 1);

		int star = Singleton<UIManager>.instance.GetStageData(stage).star;
		for (int i = 0; i < list_Star.Length; i++)
			list_Star[i].SetActive(i < star);

		StringBuilder sb = new StringBuilder();
		foreach (StageRankData rank in Singleton<UIManager>.instance.list_StageRankData)
			sb.AppendFormat("{0}. {1} {2}\n", rank.rank, rank.userName, StringHelper.toMonetaryString(rank.score));
		txt_Ranking.applyText(sb.ToString().TrimEnd('\n'));
	}

	public void Clicked_Start()
	{
		if (starting)
			return;
		starting = true;

		GlobalDataManager.UserData.userCurStage = stage;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, null, true);
		Singleton<SceneManager>.instance.ChangeScene("Ingame");
	}

	public void Clicked_Close()
	{
		Action action = onClose;
		onClose = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}

	// The bar goes back down. Closed by the back key, the close callback runs once it is gone.
	void onPopupClose()
	{
		Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
		Action action = onClose;
		onClose = null;
		if (action != null)
			Singleton<UIManager>.instance.DelayOperation(0f, action);
	}
}
