/*
 * Asks the player to rate the game (shown by the lobby at stages 18 and 37). Rate opens the store
 * page the gateway handed out and marks the request done for good (PlayerPrefs ReviewComplete);
 * Later only closes. However it closes, the callback set by SetCallBack runs, so the lobby goes on
 * with its next step.
 */
using System;
using UnityEngine;

public class PopupReview : MonoBehaviour
{
	Action callBack;

	public void SetCallBack(Action _callBack)
	{
		callBack = _callBack;
		Singleton<SoundManager>.instance.PlaySound("popup_basic");
	}

	public void Clicked_Review()
	{
		Application.OpenURL(BTBuildHelper.marketUrl);
		PlayerPrefs.SetInt("ReviewComplete", 1);
		PlayerPrefs.Save();
		Clicked_Later();
	}

	public void Clicked_Later()
	{
		Action action = callBack;
		callBack = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}

	// Closed by the back key: the callback runs once the popup is gone.
	void onPopupClose()
	{
		Action action = callBack;
		callBack = null;
		if (action != null)
			Singleton<UIManager>.instance.DelayOperation(0f, action);
	}
}
