/*
 * Runs the pause screen. Awake fills in the stage number, the sound and effect switches from
 * SoundManager's current state, the goal help text and the stage hint. The toggle handlers flip
 * the SoundManager setting first, then redraw the switch from the stored value with a tween. The
 * close, restart and main-menu handlers share b_Closing, so only one runs at a time, each acting
 * 0.3 seconds after the tap. Restart and main ask for confirmation in a system popup and unpause
 * through GameManager.setPause.
 */
using UnityEngine;
using DG.Tweening;

public class PauseUI : MonoBehaviour
{
	public BTLabel txt_StageNum;
    public BTLabel txt_shadow;

	public BTLabel txt_Help;

	public UIButton soundButton;
	public UIButton effectButton;

    public GameObject obj_HintBoard;
    public UISprite img_HintAlert;
    public UISprite img_HintIcon;
    public BTLabel txt_HintDesc;

    /// <summary>
    /// Guard for the button handlers; the confirm popup's close callback clears it, so cancelling
    /// makes the buttons usable again.
    /// </summary>
    bool b_Closing = false;

	void Awake()
	{
		setupUIElements();
	}

	void setupUIElements()
	{
		txt_StageNum.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
        txt_shadow.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);

		setSound (Singleton<SoundManager>.instance.bgmEnable);
		setEffect (Singleton<SoundManager>.instance.sfxEnable);
        SetHelpText(GameManager.instance.goal);
        // The hint is looked up by the zero-based current stage, while the displayed stage number
        // adds 1.
        SetHint(MasterData.instance.hintData[GlobalDataManager.UserData.userCurStage]);
    }

    /// <summary>
    /// Goals without a mapping, such as NORMAL, leave the help label set to null.
    /// </summary>
    void SetHelpText(EN_CND _goal)
    {
        string str = null;

        switch (_goal)
        {
            case EN_CND.DOLS:   str = "POP_PAUSE_MISSION_01"; break;
            case EN_CND.MINERAL: str = "POP_PAUSE_MISSION_02"; break;
            case EN_CND.NEUTRON: str = "POP_PAUSE_MISSION_03"; break;
            case EN_CND.LIGHT: str = "POP_PAUSE_MISSION_04"; break;
            case EN_CND.TITANIUM: str = "POP_PAUSE_MISSION_05"; break;
        }

        txt_Help.text = str;
    }

    void SetHint(HintData _hintData)
    {
        // An empty hint key hides the whole hint board; the key must not be null, since Equals is
        // called on it.
        if (_hintData.hintstringkey.Equals(string.Empty))
        {
            obj_HintBoard.SetActive(false);
            return;
        }

        obj_HintBoard.SetActive(true);
        txt_HintDesc.text = _hintData.hintstringkey;
        img_HintIcon.spriteName = _hintData.image;
        img_HintIcon.MakePixelPerfect();
    }

	/// <summary>
	/// The bar sits at local x 40 when on and -33 when off; with tween it moves there over 0.5 s
	/// through DOTween, otherwise it jumps. The Bar, On, Off and Bar/IMG_Btn_Toggle children must
	/// exist under these names, and setEffect repeats this for the effect button.
	/// </summary>
	public void setSound(bool isOn, bool tween = false)
	{
		Transform bar = soundButton.transform.Find ("Bar");
		Transform on = soundButton.transform.Find ("On");
		Transform off = soundButton.transform.Find ("Off");
		Transform toggle = soundButton.transform.Find ("Bar/IMG_Btn_Toggle");

		if (isOn)
		{
			Vector3 onPos = new Vector3 (40, -6);
			if (tween)
			{
				bar.DOLocalMove (onPos, 0.5f);
			}
			else
			{
				bar.transform.localPosition = onPos;
			}

			on.gameObject.SetActive (true);
			off.gameObject.SetActive (false);

			toggle.GetComponent<UISprite> ().spriteName = "toggle_on";
		}
		else
		{
			Vector3 offPos = new Vector3 (-33, -6);
			if (tween)
			{
				bar.DOLocalMove (offPos, 0.5f);
			}
			else
			{
				bar.transform.localPosition = offPos;
			}

			on.gameObject.SetActive (false);
			off.gameObject.SetActive (true);

			toggle.GetComponent<UISprite> ().spriteName = "toggle_off";
		}
	}

	public void setEffect(bool isOn, bool tween = false)
	{
		Transform bar = effectButton.transform.Find ("Bar");
		Transform on = effectButton.transform.Find ("On");
		Transform off = effectButton.transform.Find ("Off");
		Transform toggle = effectButton.transform.Find ("Bar/IMG_Btn_Toggle");

		if (isOn)
		{
			Vector3 onPos = new Vector3 (40, -6);
			if (tween)
			{
				bar.DOLocalMove (onPos, 0.5f);
			}
			else
			{
				bar.transform.localPosition = onPos;
			}

			on.gameObject.SetActive (true);
			off.gameObject.SetActive (false);

			toggle.GetComponent<UISprite> ().spriteName = "toggle_on";
		}
		else
		{
			Vector3 offPos = new Vector3 (-33, -6);
			if (tween)
			{
				bar.DOLocalMove (offPos, 0.5f);
			}
			else
			{
				bar.transform.localPosition = offPos;
			}

			on.gameObject.SetActive (false);
			off.gameObject.SetActive (true);

			toggle.GetComponent<UISprite> ().spriteName = "toggle_off";
		}
	}

	/// <summary>
	/// Music is restarted only when it was just enabled; turning it off calls nothing beyond
	/// setBgmEnable here.
	/// </summary>
	public void onSoundToggle()
	{
		Singleton<SoundManager>.instance.setBgmEnable (!Singleton<SoundManager>.instance.bgmEnable);

		setSound (Singleton<SoundManager>.instance.bgmEnable, true);

		if (Singleton<SoundManager>.instance.bgmEnable)
		{
			Singleton<SoundManager> .instance.PlayBGM ();
		}
	}

	/// <summary>
	/// The tap sound is requested only after effects are switched on, so it confirms the new state.
	/// </summary>
	public void onEffectToggle()
	{
		Singleton<SoundManager>.instance.setSfxEnable (!Singleton<SoundManager>.instance.sfxEnable);

		if (Singleton<SoundManager>.instance.sfxEnable)
		{
			Singleton<SoundManager>.instance.PlaySound ("tap");
		}

		setEffect (Singleton<SoundManager>.instance.sfxEnable, true);
	}

	/// <summary>
	/// Restores input and clears pause directly on GameManager rather than through setPause.
	/// </summary>
	public void onPopupClose()
	{
		GameManager.instance.shapeManager.inputStatus = IN_STAT.READY;
		GameManager.instance.pause = false;

	}

    public void Clicked_Close()
    {
        if (b_Closing) return;
        b_Closing = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
			()=>{
                b_Closing = false;
                GameManager.instance.setPause(false);
            }
        );
    }

	public void Clicked_Restart()
	{
        if (b_Closing) return;
        b_Closing = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
			()=>{
                // OK ends the stage with 1, unpauses and opens the start popup for the same stage;
                // closing that popup goes through onCloseStartPopup to the Episode scene. The
                // popup's close callback only clears the guard.
                PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();

                popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0, 
                ()=>{
                    b_Closing = false;
                }
                , 
                obj =>
                {
                    GameManager.instance.sendStageEnd(1, (res) =>
                    {
                        b_Closing = false;
                        GameManager.instance.setPause(false);
                        PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, () =>
                        {
                            Singleton<PopupManager>.instance.showTopPanel(true);
                        }, onCloseStartPopup );
                    });
                });

                popup.SetSystemText("POP_PAUSE_USEHEART");
            }
        );
	}

	public void onCloseStartPopup()
    {
        Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);
        Singleton<SceneManager>.instance.ChangeScene("Episode");
    }

	public void Clicked_Main()
	{
        if (b_Closing) return;
        b_Closing = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
			()=>{

                PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();

                popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0, 
                ()=>{
                    b_Closing = false;
                }
                , 
                obj =>
                {
                    GameManager gm = GameManager.instance;

                    // TIMELIMIT stages end through sendStageEndChallenge and return to the
                    // Challenge scene, and all others end through sendStageEnd and return to
                    // Episode. In both cases the scene changes only inside setPause's callback.
                    if (Singleton<UIManager>.instance.stageType != "TIMELIMIT")
                    {
                        gm.sendStageEnd(1, (res) =>
                        {
                            b_Closing = false;
                            gm.setPause(false, () =>
                            {
                                Singleton<SceneManager>.instance.ChangeScene("Episode");
                            });
                        });
                    }
                    else
                    {
                        gm.sendStageEndChallenge(1, (res) =>
                        {
                            b_Closing = false;
                            gm.setPause(false, () =>
                            {
                                Singleton<SceneManager>.instance.ChangeScene("Challenge");
                            });
                        });
                    }
                });

                popup.SetSystemText("POP_PAUSE_USEHEART");
            }
        );
	}

	/// <summary>
	/// Behaves exactly like Clicked_Close: it clears the guard and unpauses after the delay.
	/// </summary>
	public void Clicked_Continue()
	{
        if (b_Closing) return;
        b_Closing = true;

        Singleton<UIManager>.instance.DelayOperation(0.3f,
			()=>{
                b_Closing = false;
                GameManager.instance.setPause(false);
            }
        );
	}

    public void Clicked_Clear()
    {

    }

    public void Clicked_NoTurn()
    {
        
    }

    public void Clicked_NoSpace()
    {
        
    }
}
