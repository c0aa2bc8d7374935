// The shop (PopupGoods): tabs and tables, rubies through the billing stand-in, coins with rubies,
// hearts with rubies or coins.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Paths of the shop popup clone and of the top bar, whose Ruby, Coin and Heart counts the
	/// purchase tests read.
	/// </summary>
	const string Root = "PopupManager/PopupGoods(Clone)";
	const string Top = "PopupManager/Panel_UITop(Clone)";

	static void Tap(Action action)
	{
		// Runs the handler as the engine runs host calls, then half a second so its replies and
		// popups arrive before the next check.
		EngineHost.Invoke(action);
		EngineHost.Run(0.5f);
	}

	// A new guest in the lobby, once the lobby's lounge reply is in.
	static GameServer.User LobbyReady()
	{
		GameServer.User user = TitleTests.GuestInEpisode();
		// RunUntil waits up to five seconds for the HEART_COIN cool time, which the
		// hearts-with-coins test later changes and reads.
		Assert.True(EngineHost.RunUntil(() => Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey("HEART_COIN"), 5f));
		return user;
	}

	// A new guest in the lobby with the shop opened from the top bar's amount of that tab.
	static PopupGoods OpenShop(GoodsTableType tab, out GameServer.User user)
	{
		user = LobbyReady();
		PanelUITop top = TestGame.Find<PanelUITop>(Top);
		// The top bar button picks the tab: RUBY and COIN map to their own buttons, and any other
		// tab maps to the heart button.
		Tap(tab == GoodsTableType.RUBY ? (Action)top.Clicked_Ruby : tab == GoodsTableType.COIN ? top.Clicked_Coin : top.Clicked_Heart);
		return TestGame.Find<PopupGoods>(Root);
	}

	static bool Active(string path)
	{
		GameObject go = TestGame.Find(Root + "/" + path);
		return go != null && go.activeInHierarchy;
	}

	static string Text(string path) => TestGame.Find<UILabel>(path).text;

	// The system popup up now (closed ones are kept for reuse).
	static PopupSystem SystemPopup {
		get {
			PopupSystem up = null;
			// Closed system popups stay under PopupManager, only inactive, so the last active
			// clone found is the one on screen, or null when none is.
			foreach (Transform t in TestGame.Find("PopupManager").transform)
				if (t.name == "PopupSystem(Clone)" && t.gameObject.activeSelf)
					up = t.GetComponent<PopupSystem>();
			return up;
		}
	}

	static string SystemText => SystemPopup.txt_Desc.text;

	/// <summary>
	/// With no system popup up, SystemPopup is null and Ok and SystemText throw.
	/// </summary>
	static void Ok() => Tap(SystemPopup.OnClickOk);

	static void Buy(string row) => Tap(TestGame.Find<GoodsItem>(Root + "/" + row).Clicked_Buy);

	// The purses of both sides, set as a reply would bring them.
	static void SetPurse(GameServer.User user, int freeRuby, int hearts)
	{
		user.freeRuby = freeRuby;
		user.heart = hearts;
		// The client ruby total is free plus charged rubies of the server user, so the top bar can
		// show the amount the server holds.
		GlobalDataManager.UserData.userRuby = user.freeRuby + user.chargedRuby;
		GlobalDataManager.UserData.userHeart = hearts;
	}

	[Fact]
	public void ShopPopupShowsTabsAndFillsTablesFromSellData()
	{
		GameServer.User user;
		PopupGoods shop = OpenShop(GoodsTableType.RUBY, out user);
		Assert.True(Active("Ruby"));
		Assert.False(Active("Coin"));
		Assert.Equal("tap_C_on", TestGame.Find<UISprite>(Root + "/BTN_Ruby").spriteName);
		List<SellData> rubies = Singleton<UIManager>.instance.list_GoodsData;
		// Only two ruby products exist, so Item_1 is the last active row and Item_2 stays hidden.
		Assert.Equal(new[] { "RUBY_01", "RUBY_02" }, rubies.ConvertAll(s => s.productcode));
		Assert.True(Active("Ruby/RubyTable/Item_1"));
		Assert.False(Active("Ruby/RubyTable/Item_2"));
		// The bonus row is worked out in the paid test below: 50 charged rubies plus 10 percent, 5
		// free, gives the 55 shown.
		Assert.Equal("x10", Text(Root + "/Ruby/RubyTable/Item_0/txt_ChargeValue"));
		Assert.Equal("x55", Text(Root + "/Ruby/RubyTable/Item_1/obj_Bonus/txt_CurValue"));
		Assert.Equal("+10%", Text(Root + "/Ruby/RubyTable/Item_1/obj_Bonus/txt_BonusPercent"));
		Assert.Equal(Singleton<Purchaser>.instance.GetPriceWithID("RUBY_01"), Text(Root + "/Ruby/RubyTable/Item_0/BTN_Buy/Money/Price"));
		// The price is the Purchaser's store price for the product id and is expected to start
		// with a dollar sign.
		Assert.StartsWith("$", Text(Root + "/Ruby/RubyTable/Item_0/BTN_Buy/Money/Price"));

		Tap(shop.Clicked_TabCoin);
		Assert.False(Active("Ruby"));
		Assert.Equal("tap_R_on", TestGame.Find<UISprite>(Root + "/BTN_Coin").spriteName);
		Assert.Equal("shop_coin_02", TestGame.Find<UISprite>(Root + "/Coin/CoinTable/Item_1/img_Icon").spriteName);
		Assert.Equal("50", Text(Root + "/Coin/CoinTable/Item_1/BTN_Buy/Ruby/Price"));
		// Coins are sold for rubies, so the coin row shows a ruby price and hides the money price.
		Assert.False(Active("Coin/CoinTable/Item_1/BTN_Buy/Money"));

		Tap(shop.Clicked_TabHeart);
		Assert.True(Active("Heart"));
		Assert.Equal("5", Text(Root + "/Heart/Content/Ruby/BTN_Buy/Price"));
		Assert.Equal("300", Text(Root + "/Heart/Content/Coin/BTN_Buy/Price"));
		Assert.True(Active("Heart/Content/Coin/BTN_Buy"));

		Tap(shop.Clicked_Close);
		EngineHost.Run(0.5f);
		Assert.False(TestGame.Find(Root).activeSelf);
		// The message lists every logged error, so a failing run shows what went wrong.
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	[Fact]
	public void BuyRubiesUnpaidCancelsAndPaidAddsThem()
	{
		GameServer.User user;
		OpenShop(GoodsTableType.RUBY, out user);
		Buy("Ruby/RubyTable/Item_1");
		// Without UnityPurchasingStandIn.Paid the purchase ends cancelled after OK, no rubies
		// arrive and b_Purchasing is cleared.
		Ok();
		EngineHost.Run(0.5f);
		Assert.Equal("The purchase was cancelled.", SystemText);
		Assert.False(Singleton<Purchaser>.instance.b_Purchasing);
		Assert.Equal(0, user.chargedRuby + user.freeRuby);
		Ok();

		// Paid is static, so the finally resets it whatever the purchase does.
		UnityPurchasingStandIn.Paid = true;
		try {
			Buy("Ruby/RubyTable/Item_1");
			Ok();
			EngineHost.Run(3f);
		}
		finally {
			UnityPurchasingStandIn.Paid = false;
		}
		// Item_1 gives 50 charged rubies plus the 5 free bonus: 55 on the client and in the top
		// bar.
		Assert.Equal(50, user.chargedRuby);
		Assert.Equal(5, user.freeRuby);
		Assert.Equal(55, GlobalDataManager.UserData.userRuby);
		Assert.Equal(50, GlobalDataManager.UserData.userChargedRuby);
		Assert.Equal("55", Text(Top + "/Ruby/Count"));
		Assert.Single(user.orders);        // the cancelled purchase's token, never used
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	[Fact]
	public void BuyCoinsWithRubiesOrOfferRubies()
	{
		GameServer.User user;
		PopupGoods shop = OpenShop(GoodsTableType.COIN, out user);
		int coins = user.freeCoin;
		Buy("Coin/CoinTable/Item_0");
		// A new user has fewer than the 10 rubies the first coin row costs, so the shop offers
		// rubies, and OK moves to the Ruby tab.
		Assert.Equal("Not enough rubies. Buy some in the shop?", SystemText);
		Ok();
		Assert.True(Active("Ruby"));
		Assert.Equal("RUBY_01", Singleton<UIManager>.instance.list_GoodsData[0].productcode);

		Tap(shop.Clicked_TabCoin);
		// With 12 free rubies the 10-ruby row is affordable; after OK 2 remain and 1000 coins
		// reach the server, the client and the top bar.
		SetPurse(user, 12, 5);
		Buy("Coin/CoinTable/Item_0");
		Assert.Equal("Buy 1000 coins for 10 rubies?", SystemText);
		Ok();
		EngineHost.Run(3f);
		Assert.Equal(2, user.freeRuby);
		Assert.Equal(coins + 1000, user.freeCoin);
		Assert.Equal(coins + 1000, GlobalDataManager.UserData.userCoin);
		Assert.Equal((coins + 1000).toMonetaryString(), Text(Top + "/Coin/Count"));
		Assert.Equal("2", Text(Top + "/Ruby/Count"));
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	[Fact]
	public void BuyHeartsWithRubiesAndWithCoinsAfterCooldown()
	{
		GameServer.User user;
		PopupGoods shop = OpenShop(GoodsTableType.HEART, out user);
		int coins = user.freeCoin;
		Tap(shop.Clicked_BuyHeart);
		// The first heart buy is refused outright; only after SetPurse sets 2 hearts does the shop
		// ask about rubies.
		Assert.Equal("Could not buy hearts.", SystemText);
		Ok();

		SetPurse(user, 0, 2);
		Tap(shop.Clicked_BuyHeart);
		Assert.Equal("Not enough rubies. Buy some in the shop?", SystemText);
		Tap(SystemPopup.OnClickClose);

		// 7 free rubies cover the 5-ruby price: hearts go from 2 to 3 and 2 rubies remain.
		SetPurse(user, 7, 2);
		Tap(shop.Clicked_BuyHeart);
		Assert.Equal("Buy 1 hearts for 5 rubies?", SystemText);
		Ok();
		EngineHost.Run(3f);
		Assert.Equal(3, user.heart);
		Assert.Equal(2, user.freeRuby);
		Assert.Equal(3, GlobalDataManager.UserData.userHeart);

		shop = Reopen();
		Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"].packetTime -= 7200;      // the lobby's reply came two hours ago
		Tap(shop.Clicked_BuyCoinHeart);
		Ok();
		EngineHost.Run(3f);
		Assert.Equal(4, user.heart);
		Assert.Equal(coins - 300, user.freeCoin);
		// After a coin heart the cool time is about an hour; the range allows a few seconds for
		// the reply.
		Assert.InRange(Singleton<UIManager>.instance.list_SellCoolTime["HEART_COIN"].limitCooltime, 3600, 3605);

		shop = Reopen();
		// While the cool time runs, the coin button is swapped for the disabled one, and a tap
		// only tells when coins can buy hearts again.
		Assert.False(Active("Heart/Content/Coin/BTN_Buy"));
		Assert.True(Active("Heart/Content/Coin/BTN_Disabled"));
		Tap(shop.Clicked_BuyCoinHeart);
		Assert.StartsWith("Hearts can be bought with coins again in ", SystemText);
		Assert.Equal(4, user.heart);
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	// The shop opened again from the top bar (a purchase's flying icon closed it).
	static PopupGoods Reopen()
	{
		// The heart counter is tapped only when the shop is inactive; an open shop is returned as
		// it is.
		if (!TestGame.Find(Root).activeSelf)
			Tap(TestGame.Find<PanelUITop>(Top).Clicked_Heart);
		return TestGame.Find<PopupGoods>(Root);
	}

	const string Left = "UI Root/UICam/Panel_UILeft";
	const string CharPopup = "PopupManager/PopupCharPackage(Clone)";

	// A lobby package button's tap, as its UIButton's onClick runs it.
	static void TapPackage(string button)
	{
		GameObject btn = TestGame.Find(Left + "/" + button);
		Tap(() => {
			// NGUI sets UIButton.current while a click runs, so it is set here before
			// onPackageClick, as a real tap would set it.
			UIButton.current = btn.GetComponent<UIButton>();
			EpisodeManager.uiLeft.onPackageClick();
		});
		EngineHost.Run(0.5f);
	}

	static void BuyPackage(Action onPurchaseBtn, bool paid)
	{
		// Paid decides whether the store reports the payment; the finally resets it to false for
		// later purchases.
		UnityPurchasingStandIn.Paid = paid;
		try {
			Tap(onPurchaseBtn);
			Ok();
			EngineHost.Run(2f);
		}
		finally {
			UnityPurchasingStandIn.Paid = false;
		}
	}

	[Fact]
	public void PackagesFromLobbyButtonsBoughtThroughTheStore()
	{
		GameServer.User user = LobbyReady();
		// The lobby package buttons show the first package's price and sale badge, and the time
		// left on the character package, ending in h.
		Assert.Equal("$4.99", Text(Left + "/PackageBtn_First(Clone)/Time/txt"));
		Assert.Equal("50%", Text(Left + "/PackageBtn_First(Clone)/Sale/Badge/Per"));
		Assert.EndsWith("h", Text(Left + "/PackageBtn_Char(Clone)/Time/txt"));

		TapPackage("PackageBtn_Char(Clone)");
		PopupCharPackage popup = TestGame.Find<PopupCharPackage>(CharPopup);
		Assert.Equal("RJ", Text(CharPopup + "/Panels/Panel0/TXT_Char_Name"));
		Assert.Equal("RJ Package", Text(CharPopup + "/Main/Name"));
		Tap(() => {
			// The third panel's select button switches to another character's package, changing
			// its name and price.
			UIButton.current = TestGame.Find<UIButton>(CharPopup + "/Panels/Panel2/BTN_Select");
			popup.onClickCharacter();
		});
		Assert.Equal("MANG Package", Text(CharPopup + "/Main/Name"));
		Assert.Equal("$19.99", Text(CharPopup + "/Main/BTN_Buy/Price"));
		Assert.True(TestGame.Find(CharPopup + "/Main/Stars/Star").transform.parent.GetChild(1).gameObject.activeSelf);

		// An unpaid attempt leaves boughtPackages empty; the paid one records the package id, adds
		// 120 charged rubies and the character, and marks only that panel as bought.
		BuyPackage(popup.onPurchaseBtn, false);
		Assert.Equal("The purchase was cancelled.", SystemText);
		Ok();
		Assert.Empty(user.boughtPackages);

		BuyPackage(popup.onPurchaseBtn, true);
		Assert.Null(SystemPopup);        // "Package bought." closes by itself
		Assert.Equal(new[] { "PG_CHAR_04_1999" }, user.boughtPackages);
		Assert.Equal(120, user.chargedRuby);
		Assert.True(user.characters.ContainsKey("C_CH04_001"));
		Assert.True(TestGame.Find(CharPopup + "/Panels/Panel2/IMG_Purcharced").activeSelf);
		Assert.False(TestGame.Find(CharPopup + "/Panels/Panel0/IMG_Purcharced").activeSelf);
		Assert.True(TestGame.Find(CharPopup + "/Main/BTN_Bought").activeSelf);
		Tap(popup.onCloseBtn);

		TapPackage("PackageBtn_First(Clone)");
		Assert.Equal("First Purchase Package", Text("PopupManager/PopupFirstPackage(Clone)/Title"));
		BuyPackage(TestGame.Find<PopupFirstPackage>("PopupManager/PopupFirstPackage(Clone)").onPurchaseBtn, true);
		// The first purchase package adds 100 more charged rubies, from 120 to 220, and its lobby
		// button is removed.
		Assert.Equal(220, user.chargedRuby);
		Assert.False(TestGame.Find("PopupManager/PopupFirstPackage(Clone)").activeSelf);
		Assert.Null(TestGame.Find(Left + "/PackageBtn_First(Clone)"));

		// The sale ends: the popup's countdown removes the button and closes the popup.
		user.packageSaleEnd = DateTime.UtcNow.AddSeconds(0.5);
		// With half a second of sale left, the one second of engine time below lets the countdown
		// pass the end.
		TapPackage("PackageBtn_Char(Clone)");
		EngineHost.Run(1f);
		Assert.False(TestGame.Find(CharPopup).activeSelf);
		Assert.Null(TestGame.Find(Left + "/PackageBtn_Char(Clone)"));
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	[Fact]
	public void BoosterBoughtWithRubiesBeforeAStage()
	{
		const string Buy = "PopupManager/PopupBuyItem(Clone)";
		GameServer.User user = LobbyReady();
		// plus3 is static and is cleared before and after so other tests start without it.
		GlobalDataManager.plus3 = false;
		List<SellData> offers = new List<SellData>();
		// Only BS_ADDTURN offers from the master sell data go into the popup.
		foreach (SellData s in MasterData.instance.sellData.Values)
			if (s.producttype == "BS_ADDTURN")
				offers.Add(s);
		bool closed = false;
		PopupBuyItem popup = null;
		Tap(() => {
			popup = Singleton<PopupManager>.instance.Open<PopupBuyItem>();
			popup.InitBuyItem(offers, false, () => closed = true);
		});
		Assert.Equal("Extra turns", Text(Buy + "/Main/Name"));
		Assert.Equal("x 6", Text(Buy + "/Items/Item2/Count"));
		Assert.Equal("12", Text(Buy + "/Items/Item2/BTN_Select/Price"));
		Assert.False(TestGame.Find(Buy + "/Items/Item3").activeSelf);

		Tap(TestGame.Find<BuyItemInfo>(Buy + "/Items/Item1").Clicked_Item);
		Assert.True(TestGame.Find(Buy + "/SelectBuyItem").activeSelf);
		Assert.Equal("x 3", Text(Buy + "/SelectBuyItem/Item/Count"));
		SelectBuyItemUI select = TestGame.Find<SelectBuyItemUI>(Buy + "/SelectBuyItem");
		Tap(select.Clicked_BuyItem);
		// Too few rubies asks to buy more; the 10 free rubies set next cover the price and leave
		// 2, so the chosen pack of 3 costs 8.
		Assert.Equal("Not enough rubies. Buy some in the shop?", SystemText);
		Tap(SystemPopup.OnClickClose);

		SetPurse(user, 10, 5);
		Tap(select.Clicked_BuyItem);
		EngineHost.Run(1f);
		Assert.Equal("Purchase complete.", SystemText);
		Ok();
		Assert.Equal(2, user.freeRuby);
		Assert.Equal(3, user.itemStock["BS_ADDTURN"]);
		// A bought extra-turn booster sets plus3, runs the close callback given to InitBuyItem and
		// closes the popup.
		Assert.True(GlobalDataManager.plus3);
		Assert.True(closed);
		Assert.False(TestGame.Find(Buy).activeSelf);
		Assert.Equal("2", Text(Top + "/Ruby/Count"));
		GlobalDataManager.plus3 = false;
		Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
	}

	[Fact]
	public void PurchaseInfoShowsPaidAndFreeRubiesAndCoins()
	{
		LobbyReady();
		GlobalDataManager.UserData.userChargedRuby = 1200;
		GlobalDataManager.UserData.userFreeRuby = 5;
		GlobalDataManager.UserData.userChargedCoin = 30;
		GlobalDataManager.UserData.userFreeCoin = 1000;
		Tap(() => TestGame.Find<PanelUIRight>("UI Root/UICam/Panel_UIRight").onSettingClick());
		Tap(TestGame.Find<PopupSetting>("PopupManager/PopupSetting(Clone)").Clicked_PhrchaseInfo);
		const string Info = "PopupManager/PopupSettingPurchase(Clone)";
		// Amounts over 999 get a thousands separator: 1200 shows as 1,200 and 1000 as 1,000.
		Assert.Equal("1,200", Text(Info + "/Ruby/Paid"));
		Assert.Equal("5", Text(Info + "/Ruby/Free"));
		Assert.Equal("30", Text(Info + "/Coin/Paid"));
		Assert.Equal("1,000", Text(Info + "/Coin/Free"));
		Tap(TestGame.Find<PopupSettingPurchase>(Info).Clicked_Close);
		Assert.False(TestGame.Find(Info).activeSelf);
	}
}
