/*
 * Drives a staged prologue tutorial overlay built from child groups "Type0" to "Type11", each
 * holding numbered sub-panels. initialize must run before setTarget, which makes one group the
 * mainStep, collects its numbered children as subTypes and shows the first. refreshSubTypes then
 * finds that panel's speech bubble, and setText sizes the bubble and types the string out one
 * character at a time in a coroutine. onClick either finishes the typing at once or calls
 * advanceStep, which fades out the current panel, moves on, and fires the sub-step or main-step
 * callback. onTutorialStep switches highlights, draw guides, front layers and click input for each
 * in-game tutorial step, and onCharSelOkay ends the prologue with a network request.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PrologueUI : MonoBehaviour {
	/// <summary>
	/// Seconds between typed characters; fadeinTiming is the delay before typing starts.
	/// </summary>
	float tadadaTiming = 0.1f;
	float fadeinTiming = 0.5f;
	/// <summary>
	/// Number of Type groups that initialize looks up; setTarget rejects any typeNum at or above
	/// it.
	/// </summary>
	const int maxcount = 12;
	Transform[] types;
	Transform[] subTypes;
	int selectIdx = -1;

	public GameObject blockHighlight;

	public GameObject drawI2;
	public GameObject drawO4;
	public GameObject drawV3;

	public GameObject highlightEffect;

	public UISprite blockSprite;
	public UISprite dimmed;
	public UIButton bgBtn;

	public Transform[] characterTrans;
	public UIButton okayBtn;

	public BTLabel scoreBonus;

	// prologue
	BTLabel speech;
	UISprite textBG;

	/// <summary>
	/// Index of the active Type group, set by setTarget; the special cases for groups 2, 3, 5, 8,
	/// 10 and 11 read it.
	/// </summary>
	int mainStep = 0;
	/// <summary>
	/// Index into subTypes of the visible panel; advanceStep increments it, and reaching
	/// subTypes.Length means the group is finished.
	/// </summary>
	public int subStep = 0;
	string completeText;
	/// <summary>
	/// True while TadadaCoroutine is still typing; onClick uses it to choose between completing the
	/// text and advancing.
	/// </summary>
	bool isTadada = false;
	int currentTadadaIdx = 0;
	Coroutine tadadaCoroutine;

	public Transform nextIndicator;

	System.Action mainStepChangeAction;
	System.Action subStepChangeAction;
	
	
	/// <summary>
	/// Caches the child transforms Type0 to Type11 and hides them all; each of the twelve children
	/// must exist under this transform.
	/// </summary>
	public void initialize() {
		types = new Transform[maxcount];
		for( int i = 0; i < maxcount; ++i ) {
			string typeName = string.Format("Type{0}", i);
			types[i] = transform.Find(typeName);
			types[i].gameObject.SetActive(false);
		}
	}

	public void showBlockHighlight(bool show) {
		blockHighlight.SetActive(show);
	}
	public void showDrawI2(bool show) {
        drawI2.SetActive(show);
    }
	public void showDrawV3(bool show) {
		drawV3.SetActive(show);
	}
	public void showDrawO4(bool show) {
		drawO4.SetActive(show);
	}

	/// <summary>
	/// Activates only the chosen group, resets subStep to 0, and gathers its children named "0",
	/// "1" and so on as subTypes, all hidden before refreshSubTypes shows panel 0.
	/// </summary>
	public void setTarget(int typeNum) {
		if( types.Length <= typeNum ) {
			Debug.LogError("invalid type num.");
			return;
		}

		Transform target = null;
		for( int i = 0; i < types.Length; ++i ) {
			if( i == typeNum ) {
				target = types[i];
				types[i].gameObject.SetActive(true);
			}
			else {
				types[i].gameObject.SetActive(false);
			}
		}


		mainStep = typeNum;
		subStep = 0;

		int count = target.childCount;
		// select character
		if( mainStep == 10 ) {
			count--;
		}
		subTypes = new Transform[count];
		for( int i = 0; i < count; ++i ) {
			subTypes[i] = target.Find(i.ToString());
			// A missing numbered child stops the loop, so later entries stay null and
			// refreshSubTypes is not run.
			if( subTypes[i] == null ) {
				Debug.LogError("invalid child name. subType. index : " + i);
				return;
			}
			subTypes[i].gameObject.SetActive(false);
		}

		refreshSubTypes();
	}

	/// <summary>
	/// Shows the current panel and disables its TweenAlpha so the panel is not faded while it is
	/// shown.
	/// </summary>
	public void refreshSubTypes() {
		Transform now = subTypes[subStep];

		now.gameObject.SetActive(true);
		TweenAlpha tween = now.GetComponent<TweenAlpha>();
		if( tween != null ) {
			tween.enabled = false;
		}

		// Panels without a "TextBG" child get no speech text, and speech and textBG keep pointing
		// at the previous panel's bubble.
		Transform bgTransform = now.Find("TextBG");
		
		if( mainStep == 11 && subStep == 1) {
			nextIndicator.gameObject.SetActive(false);
		}

		if( bgTransform != null ) {
			textBG = bgTransform.GetComponent<UISprite>();
			Color bgColor = textBG.color;
			bgColor.a = 0;
			textBG.color = bgColor;
			speech = now.Find("TextBG/text").GetComponent<BTLabel>();
			setText(mainStep);			
		}
	}

	/// <summary>
	/// Builds the key from a one-based step and the sub-step, both padded to two digits: step 3 at
	/// subStep 1 gives "TUTORIAL_TYPE1_04_01".
	/// </summary>
	public void setText(int step) {
		setText(string.Format("TUTORIAL_TYPE1_{0:D2}_{1:D2}", step + 1, subStep));
	}
	public void setText(string str) {
		string text = MasterData.instance.getString(str);

		// An empty or missing string ends the dialogue for this panel: any pending showNext is
		// cancelled, the indicator is hidden, and no typing starts.
		if( string.IsNullOrEmpty(text) ) {
			CancelInvoke("showNext");
			nextIndicator.gameObject.SetActive(false);
			return;
		}

		completeText = text;
		speech.usingStrTable = false;

		// The full text is assigned briefly so CalculateBounds can measure it, then cleared so the
		// coroutine can reveal it from empty.
		UILabel label = speech.GetComponent<UILabel>();
		label.text = completeText;
		// get bounds of string
		Bounds bounds = label.CalculateBounds();
		label.text = string.Empty;
		
		// get size of string
		Vector3 size = bounds.size;
		// calc scale
		size.x *= label.transform.localScale.x;
		size.y *= label.transform.localScale.y;

		// The bubble is the scaled text height plus 40, and the label sits 28 below its top edge;
		// a scaled text height of 60 gives a bubble of 100 and a label y of 72.
		textBG.height = (int)size.y + 40;

		int height = textBG.height - 28;
		// These steps never schedule the next indicator; every other step shows it 0.7 seconds
		// after the text is set.
		if( mainStep == 2 || mainStep == 5 || mainStep == 8 ||
		    (mainStep == 10 && subStep == 1) ||
		    (mainStep == 11 && subStep == 1) )
		{
			CancelInvoke("showNext");
		}
		else {
			CancelInvoke("showNext");
			Invoke("showNext", 0.7f);
        
			// Step 3 places the indicator 125 in from the bubble's right edge; other steps place
			// it 20 in from the left edge. Both sit 20 above the bubble's top.
			if( mainStep == 3 ) {
				nextIndicator.localPosition = textBG.transform.localPosition + new Vector3(textBG.width * 0.5f - 20 - 105, textBG.height + 20);
			}
			else {
				nextIndicator.localPosition = textBG.transform.localPosition + new Vector3(-textBG.width * 0.5f + 20, textBG.height + 20);
			}
		}
		Vector3 vec = label.transform.localPosition;
		label.transform.localPosition = new Vector3(vec.x, height, 0);

		isTadada = true;
		currentTadadaIdx = 0;

		// Hidden here even after the Invoke, so the indicator reappears only when showNext fires.
		nextIndicator.gameObject.SetActive(false);
		tadadaCoroutine = StartCoroutine(TadadaCoroutine());
	}

	public void showNext() {
		nextIndicator.gameObject.SetActive(true);
		var tween = nextIndicator.GetComponent<TweenAlpha>();
		tween.enabled = true;
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	/// <summary>
	/// Waits fadeinTiming, then reveals completeText one character per tadadaTiming and plays the
	/// typing sound each time. Spaces are skipped with no pause or sound, and findTagEnd jumps over
	/// a bracketed tag so the tag appears whole in one step.
	/// </summary>
	IEnumerator TadadaCoroutine()
	{
		yield return new WaitForSeconds(fadeinTiming);
		speech.forceFont(completeText);
		while( currentTadadaIdx < completeText.Length ) {
			if( completeText[currentTadadaIdx] == ' ' ) {
				currentTadadaIdx++;
			}
			else {
				findTagEnd();
				speech.text = completeText.Substring(0, currentTadadaIdx + 1);
				Singleton<SoundManager>.instance.PlaySound("typing", false, 0, true);
				yield return new WaitForSeconds(tadadaTiming);
				currentTadadaIdx++;
			}
		}
		isTadada = false;
	}

	/// <summary>
	/// When the current character is '[', moves currentTadadaIdx to the matching ']' so a revealed
	/// substring never ends inside a tag; for "[b]Hi" at index 0 the index becomes 2 and the first
	/// reveal is "[b]".
	/// </summary>
	void findTagEnd() {
		int iter = currentTadadaIdx;
		if( completeText[currentTadadaIdx] != '[' ) {
			return;
		}
		bool find = false;
		while( iter < completeText.Length ) {
			iter++;
			if( completeText[iter] == ']' ) {
				find = true;
				break;
			}
		}
		if( find ) {
			currentTadadaIdx = iter;
		}
	}

	/// <summary>
	/// Each call replaces the previous callback instead of adding to it.
	/// </summary>
	public void onMainStepChange(Action action) {
		mainStepChangeAction = action;
	}
	public void onSubStepChange(Action action) {
		subStepChangeAction = action;
	}

	/// <summary>
	/// A tap during typing shows the full text at once; only a tap after typing has finished
	/// advances.
	/// </summary>
	public void onClick() {
		if( isTadada ) {
			StopCoroutine(tadadaCoroutine);
			currentTadadaIdx = completeText.Length;
			isTadada = false;

			speech.text = completeText;
		}
		else {
			advanceStep();
		}
	}
	/// <summary>
	/// Starts the current panel's fade-out and hides the panel when the tween finishes, then moves
	/// to the next sub-step. Past the last panel it calls mainStepChangeAction instead of
	/// refreshing, and later calls return at once because subStep is already out of range.
	/// </summary>
	public void advanceStep() {
		if( subTypes.Length <= subStep ) {
			return;
		}
		TweenAlpha ta = subTypes[subStep].GetComponent<TweenAlpha>();
		if( ta != null ) {
			ta.ResetToBeginning();
			ta.enabled = true;
			ta.PlayForward();

			
			ta.onFinished.Add(new EventDelegate(()=> {
				ta.gameObject.SetActive(false);
			}));
		}
		subStep++;
		if( subTypes.Length <= subStep ) {
			if( mainStepChangeAction != null ) {
				mainStepChangeAction();
			}
			return;
		}
		
		refreshSubTypes();
		if( subStepChangeAction != null ) {
			subStepChangeAction();
		}
	}

	public void showHighlightEffect(bool show) {
		highlightEffect.SetActive(show);
	}

	/// <summary>
	/// Shows the sprite for the given block and resizes the widget to the sprite's native size.
	/// </summary>
	public void setBlockImg(EN_CNST block) {
		string spriteName = BlockUI.getBlockSpriteName(block);
		blockSprite.spriteName = spriteName;

		blockSprite.MakePixelPerfect();
	}

	/// <summary>
	/// Turns the background button on or off; the steps that need a drawing gesture switch it off.
	/// </summary>
	public void enableClick(bool enableClick) {
		bgBtn.enabled = enableClick;
	}

	/// <summary>
	/// Sends the prologue-end request. In the reply, a buddy with tierNo above 4 gets the SUPER
	/// gacha animation and any other buddy the TEN_PLUS one, and this overlay is deactivated right
	/// after the popup opens. The popup's close callback restores the lobby music and the top
	/// panel.
	/// </summary>
	public void onCharSelOkay() {
		ToS_prologend param = new ToS_prologend();
		Singleton<NetworkManager>.instance.sendPacket(param, (_res) => {
			ToC_prologend res = _res as ToC_prologend;

			var popup = Singleton<PopupManager>.instance.Open<PopupGacha>();
			popup.SetGachaInfo((res.myBuddy.tierNo > 4)? GachaAnimationType.SUPER : GachaAnimationType.TEN_PLUS,
                               res.myBuddy, false, () => {
				Singleton<SoundManager>.instance.PlayBGM("bgm_lobby", true, true);
				Singleton<PopupManager>.instance.showTopPanel(true);
				Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.NORMAL);
			});
			popup.fromPrologue = true;
			popup.b_GiftBoxReward = true;

			gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Applies the visual setup for TutorialManager.type1Step, then shows text keyed by the enum's
	/// integer value. setText(int) adds one to it, so a value of 0 reads "TUTORIAL_TYPE1_01_"
	/// followed by the sub-step.
	/// </summary>
	public void onTutorialStep(GameManager manager) {
		var shapeManager = manager.shapeManager;
		var board = manager.board;

		dimmed.gameObject.SetActive(false);

		setBlockImg( shapeManager.cnst0 );
	
		switch( TutorialManager.type1Step ) {
			case TutorialManager.Type1Step.ingameBlockFocusFirst:
				if( subStep == 0 ) {
					manager.setDimmedMode( true, false, false );	// already enable block
					enableClick( true );
				}
				if( subStep == 1 ) {
					manager.setDimmedMode( true, true, false );
					showBlockHighlight( true );
					showHighlightEffect( true );
					enableClick( true );
				}
				break;

			case TutorialManager.Type1Step.ingameDrawFirst:
				showBlockHighlight( true );
				showHighlightEffect( false );
				showDrawI2( true );
				enableClick( false );
				
				// Brings the two lowest valid rows, validBtm and validBtm + 1, to the front layer;
				// only tiles on row validBtm + 1 pass true as the second argument.
				for( int x=0 ; x < IngameDefines.xSize ; ++x ) {
					
					CellInfo info = board.getCellInfo( x, board.validBtm + 1 );
					CellInfo info2 = board.getCellInfo( x, board.validBtm );
					
					if( info.tile != null ) {
						manager.setFrontLayer( info.tile.gameObject, true );
					}
					if( info.block != null ) {
						manager.setFrontLayer( info.block.gameObject );
					}
					if( info2.tile != null ) {
						manager.setFrontLayer( info2.tile.gameObject );
					}
					if( info2.block != null ) {
						manager.setFrontLayer( info2.block.gameObject );
					}
				}
				
				break;

			case TutorialManager.Type1Step.ingameExplainBurstFirst:
				showBlockHighlight( false );
				showHighlightEffect( false );
				showDrawI2( false );
				enableClick( true );
				manager.blockUI.showBlockSprite( false );
				// Brings the effect root, the board border and every tile and block on the board
				// forward.
				manager.setFrontUILayer( EffectHelper.effectRoot.gameObject, true );
				manager.setFrontLayer( board.borderRoot.gameObject, true );
				for( int x=0 ; x < IngameDefines.xSize ; ++x ) {
					for( int y=0 ; y < IngameDefines.ySize ; ++y ) {
						CellInfo info = board.getCellInfo( x, y );
						if( info.tile != null ) {
							manager.setFrontLayer( info.tile.gameObject, true );
						}
						if( info.block != null ) {
							manager.setFrontLayer( info.block.gameObject );
						}
					}
				}
				break;
				

			case TutorialManager.Type1Step.ingameBlockFocusSecond:
				showBlockHighlight( true );
				showHighlightEffect( true );
				enableClick( true );
				for( int x=0 ; x < IngameDefines.xSize ; ++x ) {
					
					CellInfo info = board.getCellInfo( x, board.validBtm + 1 );
					CellInfo info2 = board.getCellInfo( x, board.validBtm );
					
					if( info.tile != null ) {
						manager.setFrontLayer( info.tile.gameObject, true );
					}
					if( info.block != null ) {
						manager.setFrontLayer( info.block.gameObject );
					}
					if( info2.tile != null ) {
						manager.setFrontLayer( info2.tile.gameObject );
					}
					if( info2.block != null ) {
						manager.setFrontLayer( info2.block.gameObject );
					}
				}
				break;
				

			case TutorialManager.Type1Step.ingameDrawSecond:
				showBlockHighlight( true );
				showHighlightEffect( false );
				showDrawO4( true );
				enableClick( false );
				break;

			case TutorialManager.Type1Step.ingameExplainBurstSecond:
				showBlockHighlight( false );
				showDrawO4( false );
				enableClick( true );
				break;

			case TutorialManager.Type1Step.ingameBlockFocusThird:
				showBlockHighlight( true );
				showHighlightEffect( true );
				enableClick( true );
				break;

			case TutorialManager.Type1Step.ingameDrawThird:
				showBlockHighlight( true );
				showHighlightEffect( false );
				showDrawV3( true );
				enableClick( false );
				break;

			case TutorialManager.Type1Step.ingameExplainBurstThird:
				showBlockHighlight( false );
				showDrawV3( false );
				enableClick( true );
				break;

			// At sub-step 0 the character buttons and the okay button are locked while the panel
			// is read. At sub-step 1 they are unlocked, the previous panel's collider is switched
			// off, and background taps are blocked.
			case TutorialManager.Type1Step.ingameGift:
				if( subStep == 0 ) {
					okayBtn.enabled = false;
					foreach( Transform trans in characterTrans ) {
						trans.GetComponent<UIButton>().enabled = false;
					}
					
					showBlockHighlight( false );
					
					enableClick( true );
				}
				else if( subStep == 1 ) {
					subTypes[subStep - 1].GetComponent<BoxCollider>().enabled = false;
					okayBtn.enabled = true;
					foreach( Transform trans in characterTrans ) {
						trans.GetComponent<UIButton>().enabled = true;
					}
					showBlockHighlight( false );
					enableClick( false );
				}
				
				break;
		}

		setText((int)TutorialManager.type1Step);
	}

	/// <summary>
	/// Advances the prologue, then opens the start popup for the user's current stage and sets the
	/// top panel's depth to 5001 in its callback.
	/// </summary>
	public void onStageClick() {
		advanceStep();
		PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, () => {
			Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
		});
	}
}
