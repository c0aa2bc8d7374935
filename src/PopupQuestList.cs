/*
 * The quest list of an episode: one QuestItem row per quest with its progress and reward.
 * sendEpisodeQuest(episode) asks the server for a 1-based episode's quests and opens the list.
 * An achieved quest's receive button (Clicked_Receive, on the row's button) collects its reward:
 * the purses and the list are refreshed, the reward is announced and the lobby's quest badge
 * follows the count of rewards left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupQuestList : MonoBehaviour
{
	public BTLabel txt_Title;
	public UITableView tb_Quest;

	List<QuestData> list_Quest = new List<QuestData>();

	public static void sendEpisodeQuest(int episode)
	{
		ToS_episodequest req = new ToS_episodequest();
		req.episode = episode;
		Singleton<NetworkManager>.instance.sendPacket(req, delegate(ToC_Base response)
		{
			ToC_episodequest res = response as ToC_episodequest;
			PopupQuestList popup = Singleton<PopupManager>.instance.Open<PopupQuestList>();
			popup.Init(res.episode, res.quest);
		});
	}

	// The tapped row's receive button.
	public void Clicked_Receive()
	{
		QuestItem item = UIButton.current != null ? UIButton.current.GetComponentInParent<QuestItem>() : null;
		if (item == null || item.questData == null || item.questData.completeFlag == (int)COMPLETE_TYPE.FINISH_DELIVERY
			|| item.questData.completeFlag == (int)COMPLETE_TYPE.CANT_CLEAR)
			return;

		ToS_questreward req = new ToS_questreward();
		req.questId = item.questData.questId;
		Singleton<NetworkManager>.instance.sendPacket(req, delegate(ToC_Base response)
		{
			ToC_questreward res = response as ToC_questreward;
			Singleton<PopupManager>.instance.panelUITop.SetTopUI();
			Init(res.episode, res.quest);

			if (EpisodeManager.uiLeft != null)
				EpisodeManager.uiLeft.obj_QuestNew.Set_Badge(res.epQuestRwdCount > 0 ? GoodsBadgeType.NEW : GoodsBadgeType.NONE, true);

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
			popup.SetSystemText("POP_ACCEPT_STR_01", GOHelper.GetRewardText(string.IsNullOrEmpty(res.reward.rewardCode) ? res.reward.rewardType : res.reward.rewardCode),
				res.reward.rewardCount);
		});
	}

	public void Init(int episode, List<QuestData> quests)
	{
		list_Quest = quests ?? new List<QuestData>();
		txt_Title.Format("COM_EPISODENUM", episode);

		tb_Quest.SetCellCount(list_Quest.Count);
		tb_Quest.SetFocusCellItemIndex(0, false);
	}

	public void OnUpdateTableForQuest(int index, GameObject obj)
	{
		QuestItem item = obj.GetComponent<QuestItem>();
		if (item != null && index < list_Quest.Count)
			item.Set_Quest(list_Quest[index]);
	}

	public void Clicked_Close()
	{
		Singleton<PopupManager>.instance.Close(gameObject);
	}
}
