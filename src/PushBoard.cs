/*
 * The notice cards that slide in under the lobby's top bar: completed episode quests, a mystery box
 * ready to open, the roulette ready to spin. addPush queues a card (a newer card of the same kind
 * replaces the waiting one); once the lobby is ready (startOpen) the cards show one after another,
 * each for showTime seconds. Tapping a card does what its button in the lobby does.
 * setToFrontPanel lifts the board above the guard during the map's animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushBoard : MonoBehaviour
{
	public enum PushType
	{
		quest,
		misteryBox,
		shooky,
	}

	public class PushData
	{
		public PushType pushType;
		public int episodeNum;
		public int questCompleteCount;
		public QuestData questData;
		public int mysteryBoxGrade;
	}

	public GameObject obj_Board;
	public BTLabel txt_Push;
	public UISprite img_Icon;
	public float showTime = 3f;

	List<PushData> list_Push = new List<PushData>();
	PushData current;
	bool b_Open;
	Transform originalParent;
	Coroutine corShow;

	void Awake()
	{
		obj_Board.SetActive(false);
	}

	// showNow: show the card at once, even before the lobby opened the board.
	public void addPush(PushData data, bool showNow = false)
	{
		list_Push.RemoveAll(p => p.pushType == data.pushType);
		list_Push.Add(data);

		if (showNow)
			b_Open = true;
		if (b_Open && current == null)
			ShowNext();
	}

	public void startOpen()
	{
		b_Open = true;
		if (current == null)
			ShowNext();
	}

	void ShowNext()
	{
		current = null;
		obj_Board.SetActive(false);
		if (list_Push.Count == 0 || !gameObject.activeInHierarchy)
			return;

		current = list_Push[0];
		list_Push.RemoveAt(0);

		switch (current.pushType)
		{
			case PushType.quest:
				txt_Push.Format("PUSH_QUEST_COMPLETE", current.episodeNum, current.questCompleteCount);
				img_Icon.spriteName = "icon_push_quest";
				break;
			case PushType.misteryBox:
				txt_Push.Format("PUSH_MYSTERYBOX_OPEN", current.mysteryBoxGrade + 1);
				img_Icon.spriteName = "icon_push_mysterybox";
				break;
			case PushType.shooky:
				txt_Push.Format("PUSH_ROULETTE_OPEN");
				img_Icon.spriteName = "icon_push_roulette";
				break;
		}
		obj_Board.SetActive(true);
		corShow = StartCoroutine(Cor_Show());
	}

	IEnumerator Cor_Show()
	{
		yield return new WaitForSeconds(showTime);
		corShow = null;
		ShowNext();
	}

	public void Clicked_Push()
	{
		if (current == null)
			return;

		PushData data = current;
		if (corShow != null)
			StopCoroutine(corShow);
		corShow = null;
		ShowNext();

		Singleton<UIManager>.instance.clickPushBoard = true;
		switch (data.pushType)
		{
			case PushType.quest: EpisodeManager.uiLeft.onQuestBtnClick(); break;
			case PushType.misteryBox: EpisodeManager.uiRight.onBtBoxClick(); break;
			case PushType.shooky: EpisodeManager.uiRight.onRouletteBtn(); break;
		}
	}

	public void setToFrontPanel(bool front)
	{
		Transform frontPanel = Singleton<PopupManager>.instance.frontPanel;
		if (front && transform.parent != frontPanel)
			originalParent = transform.parent;
		if (!front && originalParent == null)
			return;
		transform.SetParent(front ? frontPanel : originalParent, false);
		GOHelper.setLayerRecursive(gameObject, LayerMask.NameToLayer("PopupLayer"));
	}

	// Hides the board and drops the waiting cards, for a screen that covers the lobby.
	public void turnOff()
	{
		if (corShow != null)
			StopCoroutine(corShow);
		corShow = null;
		list_Push.Clear();
		current = null;
		b_Open = false;
		obj_Board.SetActive(false);
	}
}
