using System.Collections.Generic;
using UnityEngine;

// Local notifications: while the game is in the background it schedules "hearts are full" and
// "collection set is complete", as the player allowed them in the settings (PlayerPrefs
// pushHeart / pushCollection); coming back cancels them. Scheduled ones are kept in a list.
public class Notificator : Singleton<Notificator>
{
	public class Notification
	{
		public string messageKey;
		public long fireTime;	// unix seconds
	}

	public List<Notification> scheduled = new List<Notification>();

	// Set from the lobby reply: when it came, and how long the collection set still takes.
	public long updTime;
	public long charSetCompTime;
	public string charSetId;

	bool initialized;

	public void InitNotificator()
	{
		initialized = true;
		ClearNotificator();
	}

	public void ClearNotificator()
	{
		scheduled.Clear();
	}

	void OnApplicationPause(bool pause)
	{
		if (!initialized)
			return;

		if (!pause)
		{
			ClearNotificator();
			return;
		}

		UIManager ui = Singleton<UIManager>.instance;
		int missingHearts = ui.heartMaxCount - GlobalDataManager.UserData.userHeart;
		if (PlayerPrefs.GetInt("pushHeart", 1) == 1 && missingHearts > 0 && ui.heartCoolTime > 0)
		{
			schedule("PUSH_HEART_FULL", GlobalDataManager.UserData.packetUpdTime + (long)missingHearts * ui.heartCoolTime);
		}

		if (PlayerPrefs.GetInt("pushCollection", 1) == 1 && charSetCompTime > 0 && !string.IsNullOrEmpty(charSetId))
		{
			schedule("PUSH_COLLECTION_COMPLETE", updTime + charSetCompTime);
		}
	}

	void schedule(string messageKey, long fireTime)
	{
		if (fireTime <= GOHelper.GetUnixTimeAtNow())
			return;

		Notification n = new Notification();
		n.messageKey = messageKey;
		n.fireTime = fireTime;
		scheduled.Add(n);
	}
}
