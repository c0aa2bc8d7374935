/*
 * Shown when the SNS account the player signs in with already has a game account. It shows that
 * account's progress (SetInfo) and lets the player choose: load that account (trType 1) or keep
 * the progress of the guest account being played (trType 0), both passed to the choice callback;
 * Close keeps playing as a guest through the cancel callback.
 */
using System;
using UnityEngine;

public class PopupUserAccount : MonoBehaviour
{
	public BTLabel txt_Episode;
	public BTLabel txt_Stage;

	Action onCancel;
	Action<int> onSelect;

	public void Init(Action _onCancel, Action<int> _onSelect)
	{
		onCancel = _onCancel;
		onSelect = _onSelect;
	}

	// The SNS account's furthest episode and stage, 1-based as the server sends them.
	public void SetInfo(int maxEpisode, int maxStage)
	{
		txt_Episode.Format("COM_EPISODENUM", maxEpisode);
		txt_Stage.Format("COM_STAGENUM", maxStage);
	}

	public void Clicked_LoadAccount()
	{
		Select(1);
	}

	public void Clicked_KeepGuest()
	{
		Select(0);
	}

	void Select(int trType)
	{
		Action<int> action = onSelect;
		onSelect = null;
		onCancel = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, () => {
			if (action != null)
				action(trType);
		});
	}

	public void Clicked_Close()
	{
		Action action = onCancel;
		onCancel = null;
		onSelect = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}
}
