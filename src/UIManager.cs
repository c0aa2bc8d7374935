/*
 * Screen state shared by the scenes' UI: the lists the lobby, mailbox, shop and ranking screens
 * fill from replies, the downloaded profile pictures, and flags that carry over between scenes.
 * Episodes and stages are 0-based indexes here (StageData.stage is the 1-based stage number).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : Singleton<UIManager>
{
	public LOGINTYPE loginType = LOGINTYPE.GUEST;
	public Localizer.Locale tempLocale;	// the language picked in the language popup, before OK
	public bool b_TitleLogin;
	public bool isFlistExpired;

	// snsId -> profile picture; a key appears once its download ended, with null when it failed.
	public Dictionary<string, Sprite> list_Profile = new Dictionary<string, Sprite>();
	HashSet<string> profileLoading = new HashSet<string>();
	public List<SNSFriendInfo> list_SNSFriendInfo = new List<SNSFriendInfo>();
	public List<object> list_Alarm = new List<object>();	// SnsRegReward / SkillReward shown in the lobby

	public List<RankFriendData> list_FriendRanking = new List<RankFriendData>();
	public List<StageRankData> list_StageRankData = new List<StageRankData>();
	public int stageMyRank;
	public List<MailBoxData> list_GiftData = new List<MailBoxData>();
	public List<ItemStateData> list_ItemStateData = new List<ItemStateData>();
	public int newGiftCount;
	public List<SellData> list_GoodsData = new List<SellData>();
	public Dictionary<string, SellInfoCoolTime> list_SellCoolTime = new Dictionary<string, SellInfoCoolTime>();
	public List<ItemInfoPopup> list_Item = new List<ItemInfoPopup>();	// items of the stage about to start

	public List<EpisodeData> list_EpisodeData = new List<EpisodeData>();
	public List<StageData> list_StageData = new List<StageData>();	// stages of the shown episode
	public List<int> list_Banner = new List<int>();
	public List<int> list_BannerDetail = new List<int>();
	public Dictionary<int, EventInfoData> list_Event = new Dictionary<int, EventInfoData>();
	public List<EventStageClearData> list_EventStageClearData = new List<EventStageClearData>();
	public List<MassMessage> list_MassMessage = new List<MassMessage>();
	public SpecialGachaEvent specialGachaData;
	public ThemeFile mapData;

	public int maxStageInEpisode = 17;
	public int heartCoolTime;
	public int heartMaxCount = 5;
	public string stageType = "normal";	// "normal", "finale" or "TIMELIMIT"

	public bool b_FirstEnterEpisodeScene = true;
	public bool b_EnterEpisodeFromInGame;
	public bool b_FirstNoticePopup = true;	// the lobby shows the notices once a session
	public bool b_UnlockFlag;
	public bool clickPushBoard;
	public bool ignorePushBoard;
	public bool showFriendPopup;

	// The last stage result, for the lobby's star and stage-open animations.
	public int lastClearStageIndex = -1;
	public int lastOpenStageIndex = -1;
	public StageData lastStageData = new StageData();
	public int nextStageOpenFlag;
	public int firstEpisodeOpenFlag;

	// Runs once after a booster bought from the shortage popup was applied (set by its opener).
	public Action onBuyItemAfterUse;

	public string StringAdder(string a, string b)
	{
		return string.Concat(a, b);
	}

	public string StringArrayAdder(string[] parts)
	{
		return string.Concat(parts);
	}

	public void DelayOperation(float delay, Action operation)
	{
		StartCoroutine(Cor_DelayOperation(delay, operation));
	}

	IEnumerator Cor_DelayOperation(float delay, Action operation)
	{
		yield return new WaitForSeconds(delay);
		if (operation != null)
			operation();
	}

	// The picture of an SNS user, or null. When there is none yet, its download from the friend
	// list's picture url starts here and the key appears in list_Profile when it ends.
	public Sprite GetProfile(string snsId)
	{
		if (string.IsNullOrEmpty(snsId))
			return null;

		Sprite sprite;
		if (list_Profile.TryGetValue(snsId, out sprite))
			return sprite;

		if (profileLoading.Contains(snsId))
			return null;

		SNSFriendInfo info = list_SNSFriendInfo.Find(f => f.snsId == snsId);
		if (info == null || string.IsNullOrEmpty(info.url))
		{
			list_Profile[snsId] = null;
			return null;
		}

		profileLoading.Add(snsId);
		Singleton<NetworkManager>.instance.sendDownloadImg(info.url, (Texture2D texture) => {
			profileLoading.Remove(snsId);
			list_Profile[snsId] = (texture != null) ? Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), Vector2.zero) : null;
		});
		return null;
	}

	// A stage by its 0-based index, or by its index within the shown episode (index % 17). A stage
	// the reply did not list comes back empty (no star, no friends).
	public StageData GetStageData(int stage)
	{
		StageData data = null;
		if (list_StageData != null)
		{
			data = list_StageData.Find(s => s.stage - 1 == stage);
			if (data == null && stage >= 0)
				data = list_StageData.Find(s => (s.stage - 1) % maxStageInEpisode == stage % maxStageInEpisode);
		}

		if (data == null)
		{
			data = new StageData();
			data.stage = stage + 1;
			data.friends = new List<StageFriendData>();
		}
		return data;
	}

	public bool Check_StageClear(int stage)
	{
		return GetStageData(stage).star > 0;
	}

	public void onFinishedBuyItemAfterUse()
	{
		PopupManager popupManager = Singleton<PopupManager>.instance;
		if (popupManager.panelUITop != null)
			popupManager.panelUITop.SetTopUI();

		Action action = onBuyItemAfterUse;
		onBuyItemAfterUse = null;
		if (action != null)
			action();
	}

	// Drops the lists a screen fills for itself when the scene changes.
	public void ClearList()
	{
		list_FriendRanking = new List<RankFriendData>();
		list_StageRankData = new List<StageRankData>();
		list_GiftData = new List<MailBoxData>();
		list_ItemStateData = new List<ItemStateData>();
		list_GoodsData = new List<SellData>();
		list_EpisodeData = new List<EpisodeData>();
	}
}
