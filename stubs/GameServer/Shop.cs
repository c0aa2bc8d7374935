// Stand-in for the game's server: the shop (order tokens, goods bought with cash, rubies or coins)
// packages, and the shop's part of the lounge (sell cool-downs, package buttons).
// Rules: a cash product is paid for in the store; its order token (devPayload) is good for one
// purchase of that product, and the receipt must come from a paid purchase carrying that token.
// Rubies and coins are spent free ones first. Items (boosters) are counted per item code. Hearts can be bought only up to heart_max and not
// while unlimited hearts last; products with a cool-down (HEART_COIN) wait that long between buys.
// Packages (packagedata) are sold once each, in a week from the user's start; a group (pg_group is
// the package type: FIRST, CHAR) shows one lobby button while any of its packages is unsold. A
// package gives its rubies (chargecount2, paid) and its character (producttype1).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class User
	{
		public Dictionary<string, string> orders = new Dictionary<string, string>();      // devPayload -> product code
		public HashSet<string> usedTransactions = new HashSet<string>();
		public Dictionary<string, DateTime> sellCoolEnd = new Dictionary<string, DateTime>();
		public DateTime loungeTime = DateTime.UtcNow;               // when the last lounge reply left
		public HashSet<string> boughtPackages = new HashSet<string>();
		public DateTime packageSaleEnd = DateTime.UtcNow.AddDays(7);    // a new user's packages are on sale for a week
	}

	public partial class Server
	{
		public int HeartMax => StartValue("heart_max");
		// Seconds between two purchases of a product.
		public static readonly Dictionary<string, int> SellCooltime = new Dictionary<string, int> { { "HEART_COIN", 3600 } };

		Dictionary<string, SellData> sellRows;
		List<PackageData> packageRows;

		// The master data's selldata and packagedata rows.
		public Dictionary<string, SellData> SellRows()
		{
			if (sellRows == null)
				sellRows = Master("SELECT productcode, producttype, pricetype, price, chargecount, freecount FROM selldata").ToDictionary(r => (string)r[0], r => new SellData {
					productcode = (string)r[0], producttype = (string)r[1], pricetype = (string)r[2], price = Convert.ToInt32(r[3]), chargecount = Convert.ToInt32(r[4]), freecount = Convert.ToInt32(r[5]) });
			return sellRows;
		}

		public List<PackageData> PackageRows()
		{
			if (packageRows == null)
				packageRows = Master("SELECT pg_code, pg_group, sortorder, ui, producttype1, chargecount2 FROM packagedata ORDER BY sortorder").ConvertAll(r => new PackageData {
					pg_code = (string)r[0], pg_group = r[1] as string ?? "", sortorder = Convert.ToInt32(r[2]), ui = (string)r[3], producttype1 = r[4] as string, chargecount2 = Convert.ToInt32(r[5]) });
			return packageRows;
		}

		SellData Product(string code)
		{
			SellData p;
			if (code == null || !SellRows().TryGetValue(code, out p))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "product " + code);
			return p;
		}

		// A new order token for one store purchase of a cash product.
		public string NewOrder(User user, string productCode)
		{
			string payload = Guid.NewGuid().ToString("N");
			user.orders[payload] = productCode;
			return payload;
		}

		// Accepts the receipt of a paid store purchase of the product made with one of the user's
		// order tokens, once; the token is used up.
		public void CheckReceipt(User user, string productCode, string receipt, string devPayload)
		{
			JObject r = null;
			try { r = JObject.Parse(receipt ?? ""); }
			catch (Exception) { }
			string code;
			string payload = r == null ? null : (string)r["Payload"];
			string transaction = r == null ? null : (string)r["TransactionID"];
			if (r == null || (bool?)r["Paid"] != true || payload != devPayload || transaction == null || user.usedTransactions.Contains(transaction)
				|| !user.orders.TryGetValue(payload ?? "", out code) || code != productCode)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_RECEIPT");
			user.orders.Remove(payload);
			user.usedTransactions.Add(transaction);
		}

		ToC_getordertoken getordertoken(User user, ToS_getordertoken req)
		{
			SellData p = Product(req.productCode);
			if (p.pricetype != "cash")
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "not a cash product " + p.productcode);
			return new ToC_getordertoken { productCode = p.productcode, devPayload = NewOrder(user, p.productcode) };
		}

		ToC_buyinggoods buyinggoods(User user, ToS_buyinggoods req)
		{
			SellData p = Product(req.productCode);
			DateTime coolEnd;
			if (user.sellCoolEnd.TryGetValue(p.productcode, out coolEnd) && coolEnd > DateTime.UtcNow)
				throw new ServerError(RuleRefused, "POP_BUYHEART_COIN_NO");
			if (p.producttype == "HEART" && (user.heart + p.chargecount > HeartMax || user.infHeartEnd > DateTime.UtcNow))
				throw new ServerError(RuleRefused, "POP_BUYHEART_FAIL");

			bool paid = false;
			switch (p.pricetype) {
			case "cash":
				CheckReceipt(user, p.productcode, req.receipt, req.devPayload);
				paid = true;
				break;
			case "ruby":
				paid = user.freeRuby < p.price;
				if (!user.PayRubies(p.price))
					throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_RUBY");
				break;
			case "coin":
				if (!user.PayCoins(p.price))
					throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_COIN");
				break;
			default:
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "price type " + p.pricetype);
			}

			// Bought with money or paid rubies: the charge counts as paid, the bonus as free.
			switch (p.producttype) {
			case "RUBY":
				if (paid) user.chargedRuby += p.chargecount; else user.freeRuby += p.chargecount;
				user.freeRuby += p.freecount;
				break;
			case "COIN":
				if (paid) user.chargedCoin += p.chargecount; else user.freeCoin += p.chargecount;
				user.freeCoin += p.freecount;
				break;
			case "HEART":
				user.heart += p.chargecount + p.freecount;
				break;
			default:
				// An item (booster): the reply's count is how many the user has now.
				int have;
				user.itemStock.TryGetValue(p.producttype, out have);
				user.itemStock[p.producttype] = have + p.chargecount + p.freecount;
				break;
			}

			// The game counts a cool-down from its last lounge: the limit is given from then.
			int cool;
			int limit = 0;
			if (SellCooltime.TryGetValue(p.productcode, out cool)) {
				user.sellCoolEnd[p.productcode] = DateTime.UtcNow.AddSeconds(cool);
				limit = cool + (int)(DateTime.UtcNow - user.loungeTime).TotalSeconds;
			}
			int count;
			if (!user.itemStock.TryGetValue(p.producttype, out count))
				count = p.chargecount + p.freecount;
			return new ToC_buyinggoods { product = new BT21Product { productCode = p.productcode, productType = p.producttype, count = count, limitCooltime = limit } };
		}

		// The user's unsold packages of a group, while the sale lasts.
		public List<PackageData> PackagesOnSale(User user, string group)
		{
			if (user.packageSaleEnd <= DateTime.UtcNow)
				return new List<PackageData>();
			return PackageRows().FindAll(p => p.pg_group == group && !user.boughtPackages.Contains(p.pg_code));
		}

		List<PackageSceneInfo> PackageScene(User user, string group)
		{
			long rmn = (long)(user.packageSaleEnd - DateTime.UtcNow).TotalSeconds;
			return PackagesOnSale(user, group).ConvertAll(p => new PackageSceneInfo { code = p.pg_code, group = p.pg_group, rmnTime = rmn });
		}

		PackageData PackageOnSale(User user, string code)
		{
			PackageData p = PackageRows().Find(x => x.pg_code == code);
			if (p == null || !PackagesOnSale(user, p.pg_group).Contains(p))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "package " + code);
			return p;
		}

		ToC_packagescene packagescene(User user, ToS_packagescene req)
		{
			return new ToC_packagescene { packageInfo = PackageScene(user, req.packageType) };
		}

		ToC_getpackageordertoken getpackageordertoken(User user, ToS_getpackageordertoken req)
		{
			PackageData p = PackageOnSale(user, req.productCode);
			return new ToC_getpackageordertoken { productCode = p.pg_code, devPayload = NewOrder(user, p.pg_code) };
		}

		ToC_buyingpackage buyingpackage(User user, ToS_buyingpackage req)
		{
			PackageData p = PackageOnSale(user, req.productCode);
			CheckReceipt(user, p.pg_code, req.receipt, req.devPayload);
			user.boughtPackages.Add(p.pg_code);
			var components = new List<BT21Product>();
			if (p.chargecount2 > 0) {
				user.chargedRuby += p.chargecount2;
				components.Add(new BT21Product { productCode = "RUBY", productType = "RUBY", count = p.chargecount2 });
			}
			if (!string.IsNullOrEmpty(p.producttype1)) {
				GiveCharacter(user, p.producttype1);
				components.Add(new BT21Product { productCode = p.producttype1, productType = "CHAR", count = 1 });
			}
			return new ToC_buyingpackage { components = components, packageInfo = PackageScene(user, p.pg_group) };
		}

		// One lobby button per package group with packages unsold: the first of them, the group's
		// unsold characters (their spine names: C_CH02_001 -> CH02) and the sale's time left.
		void LoungePackages(User user, ToC_lounge res)
		{
			foreach (string group in PackageRows().ConvertAll(p => p.pg_group).Distinct()) {
				List<PackageData> onSale = PackagesOnSale(user, group);
				if (onSale.Count == 0)
					continue;
				string[] chars = onSale.Where(p => !string.IsNullOrEmpty(p.producttype1)).Select(p => p.producttype1.Split('_')[1]).ToArray();
				res.packageInfo.Add(new PackageInfo { code = onSale[0].pg_code, packageType = group, characters = chars.Length > 0 ? chars : null,
					rmnTime = (long)(user.packageSaleEnd - DateTime.UtcNow).TotalSeconds });
			}
		}

		// Every product with a cool-down, with the seconds left (0: can be bought).
		void LoungeShop(User user, ToC_lounge res)
		{
			user.loungeTime = DateTime.UtcNow;
			foreach (string code in SellCooltime.Keys) {
				DateTime end;
				user.sellCoolEnd.TryGetValue(code, out end);
				res.sellInfo.Add(new SellInfoCoolTime { productCode = code, limitCooltime = Math.Max(0, (int)Math.Ceiling((end - DateTime.UtcNow).TotalSeconds)) });
			}
		}
	}
}
