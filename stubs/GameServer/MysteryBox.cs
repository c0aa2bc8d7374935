// Stand-in for the game's server: the mystery box (today's BT box). While it runs, the lounge sends
// mysteryBoxEvent (the game then drops a key box in every stage); the keys of key boxes burst in
// cleared stages (User.stageKeys) fill the box of the day's grade. A box opens with the master
// data's gachaprice G_BTBOX_0<grade+1> keys: those keys are spent, BoxRewards[grade] is given and
// the next grade comes; grade 5 is the day's last. A new day (UTC) starts again at grade 0; the keys
// stay. Setting: env GAME_SERVER_MYSTERY_BOX=1 (or Server.mysteryBox) turns it on.
using System;
using System.Linq;

namespace GameServer
{
	public partial class User
	{
		public DateTime boxDay;                                  // the day boxGrade counts
		public int boxGrade;
		public int boxKeysUsed;                                  // of stageKeys, spent on boxes
	}

	public partial class Server
	{
		public bool mysteryBox = Environment.GetEnvironmentVariable("GAME_SERVER_MYSTERY_BOX") == "1";
		public const int BoxGrades = 5;
		public static readonly (string type, string code, int count)[] BoxRewards = {
			("COIN", "", 300), ("ITEM", "BS_SWAP", 1), ("RUBY", "", 5), ("ITEM", "BS_CTBOMB", 2), ("RUBY", "", 20),
		};

		MysteryBoxEvent Box(User user)
		{
			if (user.boxDay != DateTime.UtcNow.Date) {
				user.boxDay = DateTime.UtcNow.Date;
				user.boxGrade = 0;
			}
			return new MysteryBoxEvent { boxGrade = user.boxGrade, key = user.stageKeys - user.boxKeysUsed,
				rmnTime = (long)(user.boxDay.AddDays(1) - DateTime.UtcNow).TotalSeconds };
		}

		void LoungeMysteryBox(User user, ToC_lounge res)
		{
			if (mysteryBox)
				res.mysteryBoxEvent = Box(user);
		}

		ToC_btboxreward btboxreward(User user, ToS_btboxreward req)
		{
			if (!mysteryBox)
				throw new ServerError(RuleRefused, "ERROR_NO_EVENT");
			MysteryBoxEvent box = Box(user);
			if (box.boxGrade >= BoxGrades)
				throw new ServerError(RuleRefused, "TODAYS_BT_COMPLETE");
			string gacha = "G_BTBOX_0" + (box.boxGrade + 1);
			int need = Convert.ToInt32(Master("SELECT sellcount FROM gachaprice WHERE gachacode = $0", gacha).Single()[0]);
			if (box.key < need)
				throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_KEY", box.key + "/" + need);

			var reward = BoxRewards[box.boxGrade];
			Give(user, reward.type, reward.code, reward.count);
			user.boxKeysUsed += need;
			user.boxGrade++;
			return new ToC_btboxreward { box = Box(user),
				reward = new BTBoxReward { gachaCode = gacha, resultType = reward.type, resultCode = reward.code, resultCount = reward.count } };
		}
	}
}
