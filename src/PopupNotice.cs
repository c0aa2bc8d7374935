/*
 * The lobby's notices. Init(onClose, bannerId) shows one system notice (the detail notices the
 * lobby shows first, one at a time), or with -1 the list of event banners (UIManager.list_Banner)
 * to page through. Each banner is the picture "banner_<id>" with its text, the string table's
 * NOTICE_<id> (master data). "Not today" closes it and keeps it
 * away until tomorrow: PanelEpisode compares the saved date (TodayNotice for the list,
 * TodayNoticeDetail for the details) with today's. However it closes, the close callback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupNotice : MonoBehaviour
{
	public UISprite img_Banner;
	public BTLabel txt_Page;
	public BTLabel txt_Notice;
	public GameObject btn_Prev;
	public GameObject btn_Next;

	Action onClose;
	List<int> banners = new List<int>();
	int current;
	bool isList;

	public void Init(Action _onClose, int bannerId)
	{
		onClose = _onClose;
		isList = bannerId < 0;

		banners.Clear();
		if (isList)
			banners.AddRange(Singleton<UIManager>.instance.list_Banner);
		else
			banners.Add(bannerId);

		Singleton<SoundManager>.instance.PlaySound("popup_basic");
		ShowBanner(0);
	}

	void ShowBanner(int index)
	{
		current = index;
		bool any = banners.Count > 0;
		img_Banner.gameObject.SetActive(any);
		if (any)
			img_Banner.spriteName = "banner_" + banners[current];
		txt_Notice.text = any ? "NOTICE_" + banners[current] : string.Empty;

		txt_Page.applyText(banners.Count > 1 ? string.Format("{0}/{1}", current + 1, banners.Count) : string.Empty);
		btn_Prev.SetActive(current > 0);
		btn_Next.SetActive(current + 1 < banners.Count);
	}

	public void Clicked_Next()
	{
		if (current + 1 < banners.Count)
			ShowBanner(current + 1);
	}

	public void Clicked_Prev()
	{
		if (current > 0)
			ShowBanner(current - 1);
	}

	public void Clicked_TodayClose()
	{
		PlayerPrefs.SetString(isList ? "TodayNotice" : "TodayNoticeDetail", DateTime.Now.ToShortDateString());
		Clicked_Close();
	}

	public void Clicked_Close()
	{
		Action action = onClose;
		onClose = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}

	// Closed by the back key: the lobby's next popup still follows, once this one is gone.
	void onPopupClose()
	{
		Action action = onClose;
		onClose = null;
		if (action != null)
			Singleton<UIManager>.instance.DelayOperation(0f, action);
	}
}
