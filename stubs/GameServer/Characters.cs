// Stand-in for the game's server: characters and draws (the character scene, equipping, coin limit
// breaks, the gacha, the prologue's first buddy).
// Rules: every user owns C_CH01_001 from the start; the seven friends form the set SET_01, whose
// collection entry exists once a member is owned and waits for its reward (rwdState 1) when all
// seven are. A limit break costs the grade's breakcost for the next break, free coins first, and
// needs the level cap reached. A draw (purchaseType 1: a ticket, else gacha_ruby_price rubies;
// 2: a coin ticket, else gacha_coin_price coins) gives a random active character: a new one, or
// a known one gains exp. prologend ends the prologue once and hands over the first buddy. The
// lounge counts the characters got since the last character scene visit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class User
	{
		public Dictionary<string, CharacterData> characters = new Dictionary<string, CharacterData> {
			{ "C_CH01_001", new CharacterData { charCode = "C_CH01_001", tierNo = 1, level = 1, acqTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() } },
		};
		public HashSet<string> newChars = new HashSet<string>();  // got since the last character scene visit
	}

	public partial class Server
	{
		public const string FirstSet = "SET_01";
		public const int SetSize = 7;
		public const int DuplicateExp = 100;                    // exp a known character gains per tier when drawn again
		public Random gachaRandom = new Random();

		Dictionary<string, int> charTiers;                      // active characters of the master data
		Dictionary<int, string[]> breakCosts;                   // chargrade.breakcost by tier
		Dictionary<int, int[]> gradeCaps;                       // tier -> maxlevel, breaklevel, limitcount
		Dictionary<string, string> startValues;

		void ReadCharacterMaster()
		{
			if (charTiers != null)
				return;
			charTiers = Master("SELECT charcode, tier FROM charinfo WHERE active = 1").ToDictionary(r => (string)r[0], r => Convert.ToInt32(r[1]));
			breakCosts = Master("SELECT tier, breakcost FROM chargrade").ToDictionary(r => Convert.ToInt32(r[0]), r => ((string)r[1]).Split(','));
			gradeCaps = Master("SELECT tier, maxlevel, breaklevel, limitcount FROM chargrade").ToDictionary(r => Convert.ToInt32(r[0]), r => new[] { Convert.ToInt32(r[1]), Convert.ToInt32(r[2]), Convert.ToInt32(r[3]) });
			startValues = Master("SELECT startkey, startvalue FROM startdata").ToDictionary(r => (string)r[0], r => (string)r[1]);
			levelExp = Master("SELECT tier, level, exp FROM charlevel ORDER BY level").GroupBy(r => Convert.ToInt32(r[0])).ToDictionary(g => g.Key, g => g.Select(r => Convert.ToInt32(r[2])).ToArray());
		}
		Dictionary<int, int[]> levelExp;                        // tier -> exp of levels 1..n

		public int StartValue(string key)
		{
			ReadCharacterMaster();
			string v;
			return startValues.TryGetValue(key, out v) ? Convert.ToInt32(v) : 0;
		}

		// The level the character's exp reaches, held at its cap; the packet's level.
		public int CharLevel(CharacterData c)
		{
			ReadCharacterMaster();
			int[] exps = levelExp[c.tierNo], cap = gradeCaps[c.tierNo];
			int level = exps.Count(e => e <= c.exp);
			return Math.Max(1, Math.Min(level, cap[0] + cap[1] * c.breakCount));
		}

		CharacterData Packet(User user, CharacterData c, string action)
		{
			c.level = CharLevel(c);
			return new CharacterData {
				charCode = c.charCode, tierNo = c.tierNo, exp = c.exp, level = c.level, breakCount = c.breakCount,
				acqTime = c.acqTime, action = action, setId = FirstSet, setQty = user.characters.Count,
			};
		}

		// Gives the user a character (new) or its exp (known); the reply's action says which.
		public CharacterData GiveCharacter(User user, string charCode)
		{
			ReadCharacterMaster();
			CharacterData c;
			if (user.characters.TryGetValue(charCode, out c)) {
				c.exp += DuplicateExp * c.tierNo;
				return Packet(user, c, "Exp");
			}
			c = new CharacterData { charCode = charCode, tierNo = charTiers[charCode], acqTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
			user.characters[charCode] = c;
			user.newChars.Add(charCode);
			return Packet(user, c, "Get");
		}

		// The lobby's character badge: new characters, and the completed set's waiting reward.
		void LoungeCharacters(User user, ToC_lounge res)
		{
			res.newCharCount = user.newChars.Count;
			res.setCompRwdConut = user.characters.Count >= SetSize ? 1 : 0;
		}

		ToC_mybuddyscene mybuddyscene(User user, ToS_mybuddyscene req)
		{
			user.newChars.Clear();
			var res = new ToC_mybuddyscene {
				myBuddy = user.characters.Values.Select(c => Packet(user, c, null)).ToList(),
				collection = new List<CollectionData>(),
			};
			if (user.characters.Count > 0)
				res.collection.Add(new CollectionData { setId = FirstSet, tierNo = 1, rwdState = user.characters.Count >= SetSize ? 1 : 0 });
			return res;
		}

		ToC_usecharacter usecharacter(User user, ToS_usecharacter req)
		{
			if (req.charCode == null || !user.characters.ContainsKey(req.charCode))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "not owned: " + req.charCode);
			user.curCharCode = req.charCode;
			return new ToC_usecharacter { curCharCode = user.curCharCode };
		}

		ToC_limitbreakwithcoin limitbreakwithcoin(User user, ToS_limitbreakwithcoin req)
		{
			ReadCharacterMaster();
			CharacterData c;
			if (req.charCode == null || !user.characters.TryGetValue(req.charCode, out c))
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "not owned: " + req.charCode);
			int[] cap = gradeCaps[c.tierNo];
			if (c.breakCount >= cap[2] || CharLevel(c) < cap[0] + cap[1] * c.breakCount)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "no break possible");
			string[] costs = breakCosts[c.tierNo];
			int cost = Convert.ToInt32(costs[Math.Min(c.breakCount + 1, costs.Length) - 1].Trim());
			if (!user.PayCoins(cost))
				throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_COIN");
			c.breakCount++;
			return new ToC_limitbreakwithcoin { myBuddy = Packet(user, c, null) };
		}

		ToC_gettinggacha gettinggacha(User user, ToS_gettinggacha req)
		{
			ReadCharacterMaster();
			if (req.purchaseType == 1) {
				if (user.gachaTicket > 0)
					user.gachaTicket--;
				else if (!user.PayRubies(StartValue("gacha_ruby_price")))
					throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_RUBY");
			}
			else if (req.purchaseType == 2) {
				if (user.coinGachaTicket > 0)
					user.coinGachaTicket--;
				else if (!user.PayCoins(StartValue("gacha_coin_price")))
					throw new ServerError(RuleRefused, "ERROR_NOT_ENOUGH_COIN");
			}
			else {
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "purchaseType " + req.purchaseType);
			}
			// Rare draws favour the higher grades: each character weighs its tier (rubies) or 1 (coins).
			var pool = charTiers.OrderBy(kv => kv.Key, StringComparer.Ordinal).ToList();
			int total = pool.Sum(kv => req.purchaseType == 1 ? kv.Value : 1), pick = gachaRandom.Next(total);
			foreach (var kv in pool) {
				pick -= req.purchaseType == 1 ? kv.Value : 1;
				if (pick < 0)
					return new ToC_gettinggacha { myBuddy = new List<CharacterData> { GiveCharacter(user, kv.Key) } };
			}
			throw new InvalidOperationException("empty character pool");
		}

		ToC_prologend prologend(User user, ToS_prologend req)
		{
			if (user.prologDone)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "prologue already ended");
			user.prologDone = true;
			CharacterData first = user.characters["C_CH01_001"];
			return new ToC_prologend { myBuddy = Packet(user, first, "Get") };
		}
	}
}
