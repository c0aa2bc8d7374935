/*
 * The stage entry popup. sendStagePopup asks the server for the stage (ToS_stagepopup), keeps the
 * friends' ranking in UIManager.list_StageRankData, the boosters on offer in list_Item, the stage
 * type in UIManager.stageType and the best score in GlobalDataManager.bestScore, and opens the
 * popup for the stage: its number, goal, best score, the stars won and the ranking. Start needs a
 * heart (or unlimited hearts; else the heart shop opens), sends ToS_stagestart, which spends it,
 * and loads the Ingame scene; Close runs the caller's close callback.
 * computeSkillScoreBonus is the score bonus, in percent, of a character of a grade at a level.
 * Booster slots (list_Booster, one per offered booster in list_Item's order): a booster owned is
 * chosen or dropped by its slot (GlobalDataManager's flag; the start spends one); one not owned
 * opens PopupBuyItem with its offers, and a purchase chooses it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PopupGameStart : MonoBehaviour
{
	public BTLabel txt_StageNum;
	public BTLabel txt_Ranking;
	public StageFriendRank stageFriendRank;
	public BTLabel txt_Goal;
	public BTLabel txt_BestScore;
	public GameObject[] list_Star;
	public GameObject[] list_Booster;      // each: Icon (UISprite), Count (UILabel: owned, "+" for none), Check (chosen)

	// The items owned at the start, for the stage (the scene change drops UIManager's lists).
	public static List<ItemStateData> stageItems;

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

		ToS_stagepopup req = new ToS_stagepopup();
		req.stage = stage + 1;
		req.episode = stage / perEpisode + 1;
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) => {
			ToC_stagepopup info = res as ToC_stagepopup;
			UIManager uiManager = Singleton<UIManager>.instance;
			uiManager.list_StageRankData = info.ranking ?? new List<StageRankData>();
			uiManager.list_Item = info.items ?? new List<ItemInfoPopup>();
			uiManager.stageType = string.IsNullOrEmpty(info.stageType) ? "normal" : info.stageType;
			GlobalDataManager.bestScore = info.bestScore;
			clearBoosterFlags();

			PopupGameStart popup = Singleton<PopupManager>.instance.Open<PopupGameStart>();
			popup.Init(stage, onClose);
			popup.setStageInfo(info);
			if (showTopPanel)
				Singleton<PopupManager>.instance.showTopPanel(true);
			Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10001);
			if (onOpen != null)
				onOpen();
			popup.showTutorials(stage % perEpisode, info.goalCount);
		});
	}

	// The stage's type-2 tutorials, from its level in the episode map (idx: within the episode);
	// those shown before the start highlight a booster slot by its item code.
	void showTutorials(int idx, int goalCount)
	{
		ThemeFile map = Singleton<UIManager>.instance.mapData;
		Level level = (map != null && map.levels != null && idx < map.levels.Count) ? map.levels[idx] : null;
		TutorialManager.type2Tutorials = GameManager.waitingTutorials(level != null ? level.tutorials : null);
		TutorialManager.missionCount = goalCount;
		TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.BEFORE_START, (code, show) => {
			List<ItemInfoPopup> items = Singleton<UIManager>.instance.list_Item;
			for (int i = 0; i < list_Booster.Length && i < items.Count; i++)
				if (items[i].itemCode == code)
					list_Booster[i].transform.Find("Highlight").gameObject.SetActive(show && TutorialManager.existHighlightObject(TutorialManager.Type2AppearType.BEFORE_START, code));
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

	void setStageInfo(ToC_stagepopup info)
	{
		StageData data = Singleton<UIManager>.instance.GetStageData(stage);
		int star = Mathf.Max(info.star, data.star);
		stageFriendRank.Set_StageFriendRank(data.friends);
		for (int i = 0; i < list_Star.Length; i++)
			list_Star[i].SetActive(i < star);

		txt_Goal.Format(MissionUI.getGaolStringKey((EN_CND)info.goal) ?? "POP_INGAMEGOAL01_STR_01", info.goalCount);
		txt_BestScore.text = StringHelper.toMonetaryString(info.bestScore);
		refreshBoosters();
	}

	// The flag of a booster chosen for the stage (set: choose or drop it).
	public static bool boosterFlag(string code, bool? set = null)
	{
		switch (code)
		{
			case "BS_ADDTURN":  if (set.HasValue) GlobalDataManager.plus3 = set.Value; return GlobalDataManager.plus3;
			case "BS_CTBOMB":   if (set.HasValue) GlobalDataManager.superBomb = set.Value; return GlobalDataManager.superBomb;
			case "BS_DBLBLOCK": if (set.HasValue) GlobalDataManager.boosterDoubleBlk = set.Value; return GlobalDataManager.boosterDoubleBlk;
			case "BS_SWAP":     if (set.HasValue) GlobalDataManager.swap = set.Value; return GlobalDataManager.swap;
		}
		return false;
	}

	// No booster chosen.
	public static void clearBoosterFlags()
	{
		GlobalDataManager.plus3 = GlobalDataManager.superBomb = GlobalDataManager.boosterDoubleBlk = GlobalDataManager.swap = false;
	}

	void refreshBoosters()
	{
		List<ItemInfoPopup> items = Singleton<UIManager>.instance.list_Item;
		for (int i = 0; i < list_Booster.Length; i++)
		{
			Transform slot = list_Booster[i].transform;
			slot.gameObject.SetActive(i < items.Count);
			if (i >= items.Count)
				continue;

			GOHelper.SetIcon(slot.Find("Icon").GetComponent<UISprite>(), items[i].itemCode);
			slot.Find("Count").GetComponent<UILabel>().text = items[i].itemAmount > 0 ? items[i].itemAmount.ToString() : "+";
			slot.Find("Check").gameObject.SetActive(boosterFlag(items[i].itemCode));
		}
	}

	// A booster slot's button (the slot itself).
	public void Clicked_Booster()
	{
		int idx = Array.IndexOf(list_Booster, UIButton.current != null ? UIButton.current.gameObject : null);
		List<ItemInfoPopup> items = Singleton<UIManager>.instance.list_Item;
		if (starting || idx < 0 || idx >= items.Count)
			return;

		ItemInfoPopup item = items[idx];
		if (boosterFlag(item.itemCode) || item.itemAmount > 0)
		{
			boosterFlag(item.itemCode, !boosterFlag(item.itemCode));
			refreshBoosters();
			return;
		}

		MasterData.instance.GetListSellData(item.itemCode);
		List<SellData> offers = new List<SellData>(Singleton<UIManager>.instance.list_GoodsData);
		if (offers.Count == 0)
			return;
		Singleton<UIManager>.instance.onBuyItemAfterUse = refreshBoosters;
		Singleton<PopupManager>.instance.Open<PopupBuyItem>().InitBuyItem(offers, false);
	}

	static bool hasHeart()
	{
		long infRemain = GlobalDataManager.UserData.userinfHeartTime - (GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
		return GlobalDataManager.UserData.userHeart > 0 || infRemain > 0;
	}

	public void Clicked_Start()
	{
		if (starting)
			return;

		PopupManager pm = Singleton<PopupManager>.instance;
		if (hasHeart() == false)
		{
			pm.Open<PopupGoods>().Init(GoodsTableType.HEART, () => pm.panelUITop.SetTopUI());
			return;
		}
		starting = true;

		ToS_stagestart req = new ToS_stagestart();
		req.stage = stage + 1;
		req.episode = stage / Mathf.Max(1, Singleton<UIManager>.instance.maxStageInEpisode) + 1;
		req.charCode = GlobalDataManager.UserData.userCharCode;
		req.boosters = new List<ItemInfo>();
		foreach (ItemInfoPopup item in Singleton<UIManager>.instance.list_Item)
			if (boosterFlag(item.itemCode))
				req.boosters.Add(new ItemInfo { itemCode = item.itemCode, itemAmount = 1 });
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) => {
			GlobalDataManager.UserData.userCurStage = stage;
			GlobalDataManager.UserData.userCurEpisode = req.episode - 1;
			stageItems = (res as ToC_stagestart).items ?? new List<ItemStateData>();
			pm.Close(gameObject, 0f, null, true);
			Singleton<SceneManager>.instance.ChangeScene("Ingame");
		});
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
