/*
 * The Challenge scene. It shows the challengescene reply (GlobalDataManager.challengeResponse, from
 * the lobby's challenge button; asked again when the scene is entered without one, as after a
 * play): the event's time left, its stages (list_Stage, in the reply's order: number, time limit and
 * target score), the ranking and the user's rank. A booster slot (list_Booster, named by its item
 * code; Count shows how many are owned, Check whether it is chosen) chooses or drops an owned
 * booster. A stage's button sends ToS_challengestart with the boosters chosen; the boosters the
 * server took become GlobalDataManager's flags for the stage, the stage goes to
 * GameManager.challengeStage as a TIMELIMIT stage and the Ingame scene loads it. The play's end
 * comes back here. Back (and the end of the event) returns to the lobby.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ChallengeScene : MonoBehaviour
{
	public BTLabel txt_Time;
	public BTLabel txt_Ranking;
	public BTLabel txt_MyRank;
	public GameObject[] list_Stage;
	public GameObject[] list_Booster;

	List<ChallengeStageInfo> stages = new List<ChallengeStageInfo>();
	List<string> chosen = new List<string>();
	bool leaving;

	void Start()
	{
		PopupManager pm = Singleton<PopupManager>.instance;
		pm.initPopupManager();
		pm.onEscapeAction = Clicked_Back;
		Singleton<SceneManager>.instance.setLoadingPopupClose(() => Singleton<SoundManager>.instance.PlayBGM("bgm_lobby", true));
		GameManager.challengeStage = null;

		if (GlobalDataManager.challengeResponse != null)
		{
			show(GlobalDataManager.challengeResponse);
			return;
		}

		Singleton<NetworkManager>.instance.sendPacket(new ToS_challengescene(), (ToC_Base res) => {
			GlobalDataManager.challengeResponse = res as ToC_challengescene;
			show(GlobalDataManager.challengeResponse);
		});
	}

	void show(ToC_challengescene res)
	{
		ChallengeInfo info = res.challengeInfo ?? new ChallengeInfo();
		stages = info.stages ?? new List<ChallengeStageInfo>();
		for (int i = 0; i < list_Stage.Length; i++)
		{
			Transform slot = list_Stage[i].transform;
			slot.gameObject.SetActive(i < stages.Count);
			if (i >= stages.Count)
				continue;

			slot.Find("txt_Stage").GetComponent<BTLabel>().Format("COM_STAGENUM", stages[i].stage);
			slot.Find("txt_Time").GetComponent<BTLabel>().applyText(string.Format("{0:00}:{1:00}", stages[i].timeLimit / 60, stages[i].timeLimit % 60));
			slot.Find("txt_Score").GetComponent<BTLabel>().applyText(StringHelper.toMonetaryString(stages[i].score));
		}

		StringBuilder sb = new StringBuilder();
		foreach (StageRankData rank in info.ranking ?? new List<StageRankData>())
			sb.AppendFormat("{0}. {1} {2}\n", rank.rank, rankName(rank), StringHelper.toMonetaryString(rank.score));
		txt_Ranking.applyText(sb.ToString().TrimEnd('\n'));

		StageRankData me = info.myRank;
		txt_MyRank.applyText((me != null && me.rank > 0) ? string.Format("{0}. {1}", me.rank, StringHelper.toMonetaryString(me.score)) : "-");

		Singleton<UIManager>.instance.list_ItemStateData = res.items ?? new List<ItemStateData>();
		chosen.Clear();
		refreshBoosters();

		StartCoroutine(PanelUIRight.timeCheck(GOHelper.GetUnixTimeAtNow(), res.rmnTime, txt_Time, Clicked_Back));
		Singleton<SceneManager>.instance.closeLoadingPopup();
	}

	static string rankName(StageRankData rank)
	{
		return string.IsNullOrEmpty(rank.userName) ? rank.userId.ToString() : rank.userName;
	}

	static int owned(string code)
	{
		ItemStateData state = GameManager.itemState(code);
		return state != null ? state.itemAmount : 0;
	}

	void refreshBoosters()
	{
		foreach (GameObject slot in list_Booster)
		{
			slot.transform.Find("Count").GetComponent<UILabel>().text = owned(slot.name).ToString();
			slot.transform.Find("Check").gameObject.SetActive(chosen.Contains(slot.name));
		}
	}

	// A booster slot's button (the slot itself): only an owned booster can be chosen.
	public void Clicked_Booster()
	{
		string code = UIButton.current != null ? UIButton.current.name : null;
		if (Array.Exists(list_Booster, b => b.name == code) == false)
			return;

		if (chosen.Remove(code) == false && owned(code) > 0)
			chosen.Add(code);
		refreshBoosters();
	}

	// A stage's button (the stage slot itself).
	public void Clicked_Stage()
	{
		int idx = Array.IndexOf(list_Stage, UIButton.current != null ? UIButton.current.gameObject : null);
		if (idx >= 0 && idx < stages.Count)
			startStage(stages[idx]);
	}

	public void startStage(ChallengeStageInfo stage)
	{
		if (leaving)
			return;
		leaving = true;

		ToS_challengestart req = new ToS_challengestart();
		req.eventTplId = stage.eventTplId;
		req.stage = stage.stage;
		req.boosters = chosen.ConvertAll(code => new ItemInfo { itemCode = code, itemAmount = 1 });
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) => {
			List<ItemInfo> used = (res as ToC_challengestart).boosters ?? new List<ItemInfo>();
			PopupGameStart.clearBoosterFlags();
			foreach (ItemInfo booster in used)
			{
				PopupGameStart.boosterFlag(booster.itemCode, true);
				ItemStateData state = GameManager.itemState(booster.itemCode);
				if (state != null)
					state.itemAmount -= booster.itemAmount;
			}

			PopupGameStart.stageItems = Singleton<UIManager>.instance.list_ItemStateData;    // the stage's item counts (the scene change clears the list)
			GameManager.challengeStage = stage;
			Singleton<UIManager>.instance.stageType = stage.stageType;
			GlobalDataManager.challengeResponse = null;     // the ranking is asked again after the play
			Singleton<SceneManager>.instance.ChangeScene("Ingame");
		});
	}

	public void Clicked_Back()
	{
		if (leaving)
			return;
		leaving = true;

		Singleton<PopupManager>.instance.onEscapeAction = null;
		GlobalDataManager.challengeResponse = null;
		Singleton<UIManager>.instance.stageType = "normal";
		Singleton<SceneManager>.instance.ChangeScene("Episode");
	}
}
