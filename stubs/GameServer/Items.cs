// Stand-in for the game's server: the boosters offered before a stage, spent at its start, and the in-game items used in it.
// Rules: every stage offers the four boosters (BoosterCodes) with how many the user owns (bought in
// the shop, the mailbox or an event: User.itemStock). A start takes one of each booster chosen, and refuses one not owned.
// An in-game item (block change) is taken one per use; none owned is refused.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class User
	{
		public Dictionary<string, int> itemStock = new Dictionary<string, int>();      // items owned (item code -> count)
	}

	public partial class Server
	{
		public static readonly string[] BoosterCodes = { "BS_ADDTURN", "BS_CTBOMB", "BS_DBLBLOCK", "BS_SWAP" };

		int ItemCount(User user, string code)
		{
			int n;
			user.itemStock.TryGetValue(code ?? "", out n);
			return n;
		}

		List<ItemInfoPopup> BoosterOffer(User user)
		{
			return BoosterCodes.Select(c => new ItemInfoPopup { itemCode = c, itemAmount = ItemCount(user, c) }).ToList();
		}

		List<ItemStateData> ItemStates(User user)
		{
			return user.itemStock.Select(kv => new ItemStateData { itemCode = kv.Key, itemAmount = kv.Value }).ToList();
		}

		void TakeItem(User user, string code)
		{
			if (ItemCount(user, code) <= 0)
				throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_ITEM", "item " + code);
			user.itemStock[code]--;
		}

		// The boosters chosen for the start, each taken once (take: false only checks they are owned).
		List<ItemInfo> SpendBoosters(User user, List<ItemInfo> chosen, bool take)
		{
			var codes = (chosen ?? new List<ItemInfo>()).Select(b => b.itemCode).Distinct().ToList();
			foreach (string c in codes)
				if (!BoosterCodes.Contains(c) || ItemCount(user, c) <= 0)
					throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_ITEM", "booster " + c);
			if (take)
				codes.ForEach(c => TakeItem(user, c));
			return codes.Select(c => new ItemInfo { itemCode = c, itemAmount = 1 }).ToList();
		}

		ToC_stageitem stageitem(User user, ToS_stageitem req)
		{
			if (user.stagePlaying == 0 || req.stage != user.stagePlaying)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "not playing stage " + req.stage);
			if (BoosterCodes.Contains(req.itemCode))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "booster " + req.itemCode);
			TakeItem(user, req.itemCode);
			return new ToC_stageitem { itemCode = req.itemCode, itemAmount = ItemCount(user, req.itemCode) };
		}
	}
}
