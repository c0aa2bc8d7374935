// Stand-in for the game's server: one user's state. Other parts add their fields in partial classes.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GameServer
{
	public partial class User
	{
		public long userId;
		public string accessToken;
		public byte[] hmacKey;
		public string guestKey;
		public string snsId;
		public int snsType;
		public string userName;

		public int chargedRuby;
		public int freeRuby;
		public int chargedCoin;
		public int freeCoin = 1000;
		public int heart = 5;
		public DateTime heartTime = DateTime.UtcNow;            // where the refill of the next heart counts from
		public DateTime infHeartEnd = DateTime.MinValue;
		public int gachaTicket;
		public int coinGachaTicket;

		public void NewSession()
		{
			accessToken = Guid.NewGuid().ToString("N");
			hmacKey = RandomNumberGenerator.GetBytes(32);
		}

		// The user's current purses, sent with every reply to a signed-in request.
		public void FillCommon(ToC_UBase reply)
		{
			reply.userChargedRuby = chargedRuby;
			reply.userFreeRuby = freeRuby;
			reply.userRuby = chargedRuby + freeRuby;
			reply.userChargedCoin = chargedCoin;
			reply.userFreeCoin = freeCoin;
			reply.userCoin = chargedCoin + freeCoin;
			reply.userHeart = heart;
			reply.userinfHeartTime = Math.Max(0, (int)(infHeartEnd - DateTime.UtcNow).TotalSeconds);
			reply.userGachaTicket = gachaTicket;
			reply.userCoinGachaTicket = coinGachaTicket;
		}
	
		// Takes cost from a purse, the free part first; false (nothing taken) when it holds too little.
		public bool PayRubies(int cost) => Pay(ref freeRuby, ref chargedRuby, cost);

		public bool PayCoins(int cost) => Pay(ref freeCoin, ref chargedCoin, cost);

		static bool Pay(ref int free, ref int charged, int cost)
		{
			if (free + charged < cost)
				return false;
			int fromFree = Math.Min(free, cost);
			free -= fromFree;
			charged -= cost - fromFree;
			return true;
		}
	}
}
