/*
 * Runs the event stage-clear popup. Init plays the open sound, restarts a countdown that writes
 * the event's remaining time into the timer label, sizes the table view from the event stage list
 * shared through UIManager, and shows the spine character. The table view then calls OnUpdateTable
 * for each row it draws, and the first row with clearFlag 0 is drawn as the current stage. Closing
 * hides the character once the close finishes, so a later Init turns the same instance back on
 * instead of creating another.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using System;

public class PopupEventStageClearList : MonoBehaviour {

	public Transform OBJ_Char;

	public BTLabel txt_Timer;
	public UITableView obj_TableView;
	public GameObject obj_TableViewShadow;

	private SkeletonAnimation spine_Tata;

	private bool b_CurStage = false;

	public void Init(EventInfoData data)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic");

		// Stops any timer left from an earlier Init, so two coroutines never write to the same
		// label.
		StopAllCoroutines();

		b_CurStage = false;

		if(data == null)	return;

		// The server's rmnTime was valid at updTime, so the time since then is subtracted. For
		// example, rmnTime 3600, updTime 1000 and now 1600 give 3000 seconds.
		long remainingTime = data.rmnTime - (GOHelper.GetUnixTimeAtNow() - data.updTime);

		StartCoroutine(timeCheck(remainingTime, txt_Timer, null));

		obj_TableView.SetCellCount(Singleton<UIManager>.instance.list_EventStageClearData.Count);
        obj_TableView.SetFocusCellItemIndex (0, false);

		if(Singleton<UIManager>.instance.list_EventStageClearData.Count>0){
			obj_TableViewShadow.SetActive(true);
		}else{
			obj_TableViewShadow.SetActive(false);
		}

		SetCharacter();

	}
	private void SetCharacter()
	{
		int depth = this.transform.GetComponent<UIPanel>().depth;

		if(spine_Tata == null){
			//캐릭터 생성
			spine_Tata = GOHelper.InstantiateCharacter ("PlayPlay_TATA", OBJ_Char.transform, new Vector3(-158, -348, 0), new Vector3 (1, 1, 0), depth + 3);

		} else {
			spine_Tata.gameObject.SetActive(true);
		}
	}


	/// <summary>
	/// Counts down from remainTime using Time.time. The label is refreshed every hour plus 10 s
	/// while days remain, every minute plus 3 s while hours remain, and otherwise every second. The
	/// loop ends only after a tick whose value was at or below zero, and then timeEnd runs if one
	/// was given.
	/// </summary>
	public IEnumerator timeCheck(long remainTime, UILabel targetLabel, Action timeEnd)
	{
		float startTime	= Time.time;

		while(true)
		{
			float deltaTime			= Time.time - startTime;
			long currentRemainTime	= remainTime - (long) deltaTime;

			MathHelper.CustomTime ct	= MathHelper.convertToCustomTime(currentRemainTime);

			targetLabel.text				= StringHelper.convertTimeToStrDHMS(ct);

			float waitTime				= 1f;

			if( ct.day != 0 )
			{
				waitTime				= MathHelper.hourInSec + 10; // 1시간 10초
			}
			else if( ct.hour != 0 )
			{
				waitTime				= MathHelper.minInSec + 3; // 1분 3초
			}
			else
			{
				waitTime				= 1f; // 1초
			}

			yield return new WaitForSeconds(waitTime);

			if(currentRemainTime <= 0) break;
		}

		if(timeEnd!=null)
		{
			timeEnd();
		}
	}

	public void Clicked_Close()
	{
		Singleton<PopupManager>.instance.Close(gameObject, 0.3f, ()=>{
			if(spine_Tata!=null){
				spine_Tata.gameObject.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Rows past the shared list's end are ignored. Only the first row with clearFlag 0 gets true,
	/// so at most one cell is highlighted.
	/// </summary>
	public void OnUpdateTable (int index, GameObject obj)
	{
		if(index >= Singleton<UIManager>.instance.list_EventStageClearData.Count)	return;

		StageClearEventItem cell = obj.GetComponent<StageClearEventItem>();
		EventStageClearData row = Singleton<UIManager>.instance.list_EventStageClearData[index];

		if(row.clearFlag == 0 && Singleton<UIManager>.instance.list_EventStageClearData.FindIndex(d => d.clearFlag == 0) == index){
			b_CurStage = true;
			cell.SetData( row, true);
		}else{
			cell.SetData( row, false);
		}

		// Each cell's go button closes this popup at once, with no delay and no callback.
		cell.SetGoCallBack( ()=>{
			Singleton<PopupManager>.instance.Close(gameObject, 0, null);
		
		});

	}
}
