/*
 * The attendance roulette. initSpinPopup shows the wheel's rewards (the labels Slot0.. under
 * obj_Wheel), how many spins the event counted toward its completion reward and the time until
 * the next spin. Spin asks the server for a result, turns the wheel to the slot it names, shows
 * the reward and refreshes the lobby's roulette button; Reward claims the completion reward once
 * enough spins are counted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupSpinEvent : MonoBehaviour
{
	public Transform obj_Wheel;
	public BTLabel txt_Progress;
	public BTLabel txt_CompleteReward;
	public BTLabel txt_CoolTime;
	public GameObject btn_Spin;
	public GameObject btn_Reward;

	/// <summary>
	/// Entry i is the reward shown on the wheel label Slot i, and the server's resultOfRoulette
	/// indexes this list.
	/// </summary>
	List<Roulette> list_Roulette = new List<Roulette>();
	EventProc eventProc;
	/// <summary>
	/// Seconds left until the next spin as of packetTime; rmnTime only decides, through rmnTime
	/// &gt; 0, whether the lobby shows the roulette button.
	/// </summary>
	long coolTime;
	long rmnTime;
	/// <summary>
	/// Local Unix time when the server state arrived; the remaining cooldown is coolTime minus the
	/// seconds elapsed since then.
	/// </summary>
	long packetTime;
	/// <summary>
	/// True from a spin tap until the wheel stops; it keeps the spin button hidden, ignores further
	/// taps and blocks Clicked_Close.
	/// </summary>
	bool b_Spinning;
	float nextTick;

	public void initSpinPopup(ToC_logineventscene res)
	{
		// A missing list becomes empty, so no label is filled; each entry needs a child named
		// Slot0, Slot1 and so on under obj_Wheel.
		list_Roulette = res.roulette ?? new List<Roulette>();
		for (int i = 0; i < list_Roulette.Count; i++)
		{
			UILabel slot = obj_Wheel.Find("Slot" + i).GetComponent<UILabel>();
			slot.text = GOHelper.GetRewardText(list_Roulette[i].resultCode, string.Empty, list_Roulette[i].resultCount);
		}
		obj_Wheel.localEulerAngles = Vector3.zero;
		b_Spinning = false;
		SetState(res.cooltime, res.rmnTime, res.eventProc);
	}

	void SetState(long _coolTime, long _rmnTime, EventProc proc)
	{
		coolTime = _coolTime;
		rmnTime = _rmnTime;
		eventProc = proc;
		packetTime = GOHelper.GetUnixTimeAtNow();

		if (eventProc != null)
		{
			txt_Progress.applyText(string.Format("{0}/{1}", eventProc.procCount, eventProc.max));
			txt_CompleteReward.applyText(GOHelper.GetRewardText(eventProc.rewardType, string.Empty, eventProc.rewardCount));
		}
		// Shown only while the count has reached max and completeFlag is still 0; with no event
		// data it stays hidden.
		btn_Reward.SetActive(eventProc != null && eventProc.completeFlag == 0 && eventProc.procCount >= eventProc.max);
		RefreshCoolTime();

		if (EpisodeManager.uiRight != null)
			EpisodeManager.uiRight.showRouletteBtn(rmnTime > 0, coolTime, eventProc != null ? eventProc.completeFlag : 0);
	}

	void Update()
	{
		// Uses unscaled time, so the countdown refreshes once a second even when timeScale is 0.
		if (Time.unscaledTime < nextTick)
			return;
		nextTick = Time.unscaledTime + 1f;
		RefreshCoolTime();
	}

	void RefreshCoolTime()
	{
		// Example: coolTime 3600 received at packetTime 1000; at 1600 remain is 3000 and the timer
		// shows it, and from 4600 on the spin button appears and the text is cleared.
		long remain = coolTime - (GOHelper.GetUnixTimeAtNow() - packetTime);
		btn_Spin.SetActive(remain <= 0 && !b_Spinning);
		txt_CoolTime.applyText(remain > 0 ? GOHelper.GetTimeString((int)remain) : string.Empty);
	}

	public void Clicked_Spin()
	{
		// Repeats the cooldown test, so a tap between the once-a-second refreshes cannot spin
		// early.
		if (b_Spinning || coolTime - (GOHelper.GetUnixTimeAtNow() - packetTime) > 0)
			return;
		b_Spinning = true;
		btn_Spin.SetActive(false);

		Singleton<NetworkManager>.instance.sendPacket(new ToS_logineventproc(), (ToC_Base _res) => {
			ToC_logineventproc res = _res as ToC_logineventproc;
			StartCoroutine(Cor_Spin(res));
		});
	}

	// Three full turns, then the slot of the result under the pointer at the top.
	IEnumerator Cor_Spin(ToC_logineventproc res)
	{
		// The floor of 1 avoids dividing by zero on an empty list; the server's index is clamped
		// into range.
		int count = Mathf.Max(1, list_Roulette.Count);
		int result = Mathf.Clamp(res.resultOfRoulette, 0, count - 1);
		// Example: 8 slots and result 2 give 1080 + 90 = 1170 degrees.
		float endAngle = 360f * 3f + 360f * result / count;
		const float duration = 2f;

		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			float x = t / duration;
			// Ease-out: at x = 0.5 the wheel is already at 0.75 of endAngle, then it slows to
			// rest.
			obj_Wheel.localEulerAngles = new Vector3(0f, 0f, endAngle * (1f - (1f - x) * (1f - x)));
			yield return null;
		}
		// Snaps to the exact end, reduced below 360, so 1170 becomes 90.
		obj_Wheel.localEulerAngles = new Vector3(0f, 0f, endAngle % 360f);

		b_Spinning = false;
		SetState(res.cooltime, res.rmnTime, res.eventProc);
		Singleton<PopupManager>.instance.panelUITop.SetTopUI();

		// Skips the reward when the list was empty and result was clamped to 0.
		if (result < list_Roulette.Count)
			ShowReward(list_Roulette[result].resultCode, list_Roulette[result].resultCount);
	}

	public void Clicked_Reward()
	{
		Singleton<NetworkManager>.instance.sendPacket(new ToS_logineventreward(), (ToC_Base _res) => {
			ToC_logineventreward res = _res as ToC_logineventreward;
			// Kept before SetState replaces eventProc, so the popup shows the reward that was just
			// claimed.
			EventProc claimed = eventProc;
			SetState(res.cooltime, res.rmnTime, res.eventProc);
			Singleton<PopupManager>.instance.panelUITop.SetTopUI();
			if (claimed != null)
				ShowReward(claimed.rewardType, claimed.rewardCount);
		});
	}

	void ShowReward(string code, int count)
	{
		PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
		popup.SetSystemText("COM_REWARD_COUNT", GOHelper.GetRewardText(code), count);
	}

	public void Clicked_Close()
	{
		// Closing is refused while the wheel turns, so Cor_Spin can finish and apply the new
		// state.
		if (b_Spinning)
			return;
		Singleton<PopupManager>.instance.Close(gameObject);
	}
}
