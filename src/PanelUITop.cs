/*
 * The bar over every lobby screen with the player's hearts, coins and rubies, loaded once by
 * PopupManager. SetTopUI shows the amounts of GlobalDataManager.UserData. The heart counter ticks
 * each second: while unlimited hearts last it shows their time left, else the time to the next
 * heart. Replies carry no heart time, so hearts regained since the last reply are estimated from
 * heart_cooltime until the next reply brings the server's count. Tapping an amount opens the shop
 * on that tab, with the bar raised above it.
 */
using System;
using UnityEngine;

public class PanelUITop : MonoBehaviour
{
	public GameObject obj_Heart;
	public GameObject obj_Coin;
	public GameObject obj_Ruby;

	public BTLabel txt_Heart;
	public BTLabel txt_HeartTime;
	public BTLabel txt_Coin;
	public BTLabel txt_Ruby;

	public FlyingIcon flyingIcon;

	public PanelTopType topType = PanelTopType.NORMAL;

	float nextHeartTick;

	public void SetTopUI()
	{
		txt_Coin.applyText(StringHelper.toMonetaryString(GlobalDataManager.UserData.userCoin));
		txt_Ruby.applyText(StringHelper.toMonetaryString(GlobalDataManager.UserData.userRuby));
		RefreshHeart();
	}

	void Update()
	{
		if (Time.unscaledTime < nextHeartTick)
			return;
		nextHeartTick = Time.unscaledTime + 1f;
		RefreshHeart();
	}

	void RefreshHeart()
	{
		long elapsed = GlobalDataManager.UserData.packetUpdTime > 0 ? Math.Max(0, GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime) : 0;
		int infRemain = GlobalDataManager.UserData.userinfHeartTime - (int)elapsed;
		if (infRemain > 0)
		{
			txt_Heart.applyText("∞");
			txt_HeartTime.applyText(GOHelper.GetTimeString(infRemain));
			return;
		}

		int maxCount = Singleton<UIManager>.instance.heartMaxCount;
		int coolTime = Singleton<UIManager>.instance.heartCoolTime;
		int hearts = GlobalDataManager.UserData.userHeart;
		string timeText = string.Empty;

		if (hearts < maxCount && coolTime > 0)
		{
			// Recharge starts when the unlimited time ran out, if it ran out after the last reply.
			long recharging = elapsed - Math.Max(0, GlobalDataManager.UserData.userinfHeartTime);
			hearts = (int)Math.Min(maxCount, hearts + recharging / coolTime);
			if (hearts < maxCount)
				timeText = GOHelper.GetTimeString(coolTime - (int)(recharging % coolTime));
		}
		if (hearts >= maxCount)
			timeText = "MAX";

		txt_Heart.applyText(hearts.ToString());
		txt_HeartTime.applyText(timeText);
	}

	public void SetPanelDepth(int depth)
	{
		UIPanel panel = GetComponent<UIPanel>();
		GOHelper.addPanelDepthRecursive(transform, depth - panel.depth);
	}

	public void showCoin(bool show)
	{
		obj_Coin.SetActive(show);
	}

	public void showHeart(bool show)
	{
		obj_Heart.SetActive(show);
	}

	public void showRuby(bool show)
	{
		obj_Ruby.SetActive(show);
	}

	// The draw screen shows what draws are paid with, rubies and coins; hearts come back with NORMAL.
	public void setPanelTopType(PanelTopType _type)
	{
		topType = _type;
		showHeart(_type == PanelTopType.NORMAL);
		showCoin(true);
		showRuby(true);
		SetTopUI();
	}

	// An icon of the bought goods flies from startWorldPos to its amount on the bar, which then
	// shows the new amount; onEnd runs when it landed.
	public void ShowFlyingIcon(string productType, Vector3 startWorldPos, Action onEnd)
	{
		GameObject target = obj_Coin;
		if (productType == "RUBY")
			target = obj_Ruby;
		else if (productType == "HEART" || productType == "HEART_FREE")
			target = obj_Heart;

		flyingIcon.ShowIcon(productType, startWorldPos, target.transform.position, onEnd);
	}

	public void Clicked_Heart()
	{
		OpenShop(GoodsTableType.HEART, null);
	}

	public void Clicked_Coin()
	{
		OpenShop(GoodsTableType.COIN, "COIN");
	}

	public void Clicked_Ruby()
	{
		OpenShop(GoodsTableType.RUBY, "RUBY");
	}

	// PopupGoods puts the bar back to depth 5001 when it closes.
	void OpenShop(GoodsTableType tab, string sellKind)
	{
		if (sellKind != null)
			MasterData.instance.GetListSellData(sellKind);

		SetPanelDepth(10001);
		PopupGoods popup = Singleton<PopupManager>.instance.Open<PopupGoods>();
		popup.Init(tab, null, null);
	}
}
