/*
 * The quest list of an episode: one QuestItem row per quest with its progress and reward.
 * sendEpisodeQuest(episode) opens it for a 1-based episode. The request for the episode's quests
 * and the reward claim come with the quest work; until then the list opens with the quests it is
 * given (none from sendEpisodeQuest).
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
		PopupQuestList popup = Singleton<PopupManager>.instance.Open<PopupQuestList>();
		popup.Init(episode, null);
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
