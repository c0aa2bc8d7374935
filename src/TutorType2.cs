/*
 * Plays a sequence of dialogue tutorials, each a TutorialData whose tutorcode string is split on
 * tabs into lines of speech. setTutorials resets the indexes and calls setupTutorialData, which
 * parses the current step with checkProperties, raises the highlight callback and shows the first
 * line through setPopupType. setPopupType picks the left or right bubble, sets the character
 * sprite, reparents to the chosen anchor, swaps the animation object and hands the line to
 * setText, which types it out. onClick either completes the typing or moves to the next line, the
 * next step, or the end, where tutorEnd lets waitForTutorEnd finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TutorType2 : MonoBehaviour
{
	public Transform bottomAnchor;
	public Transform centerAnchor;
	public Transform topAnchor;
	Transform animAnchor;
	public Transform left;
	public Transform right;

	UISprite character;
	BTLabel label;
	UISprite textBG;
	/// <summary>
	/// onClick ignores taps while this is false; this class sets it true when it creates a new
	/// animation object and when that animation's end event fires.
	/// </summary>
	bool canBeClick = true;
	GameObject nextSprite;

	public Action clickAction;
	public Action onTutorialEndAction;
	public Action onTutorialStepEndAction;
	public Action<string, bool> onHighlightObj;

	List<TutorialData> tutorials;
	ShowingData[] currentDatas;
	/// <summary>
	/// currentStepIdx picks the TutorialData in tutorials, and currentStrIdx picks the line within
	/// currentDatas for that step.
	/// </summary>
	int currentStepIdx = 0;
	int currentStrIdx = 0;

	bool tutorEnd = false;

	public enum Type2PopupType {
		unknown,
		normal,
		anim,
	}
	public enum Type2Position {
		unknown,
		bottom,
		center,
		top,
	}
	public enum Type2TextType {
		left,
		right,
	}
	/// <summary>
	/// One parsed line: which character speaks, where the bubble sits, the text, and the animation
	/// prefab number.
	/// </summary>
	public class ShowingData {
		public Type2Position showPosition;
		public string characterStr;
		public string text;

		public int gifNumber;
	}

	public void setTutorials(List<TutorialData> _tutorials) {
		tutorials = _tutorials;

		currentStepIdx = 0;
		currentStrIdx = 0;
		tutorEnd = false;
		
		setupTutorialData();
	}
	/// <summary>
	/// Expects currentStrIdx to be a valid line index; every call in this class sets it to 0 first.
	/// </summary>
	void setupTutorialData() {
		var dat = tutorials[currentStepIdx];

		string str = MasterData.instance.getString(dat.tutorcode);
		string[] tokens = str.Split('\t');

		currentDatas = checkProperties(tokens);
		if( onHighlightObj != null ) {
			onHighlightObj(dat.hilightobject, true);
		}
		setPopupType(currentDatas[currentStrIdx]);
	}

	
	/// <summary>
	/// Each tab-separated token either starts with a header "(char,gif,position)" followed by text,
	/// or is plain text that copies the header values of the previous line. "(A,1,0)Hello" gives
	/// character "A", gifNumber 1, position 0 and text "Hello". A missing ')' or a header without
	/// exactly three fields makes the whole result null.
	/// </summary>
	ShowingData[] checkProperties(string[] tokens) {
		currentDatas = new ShowingData[tokens.Length];

		for( int i = 0; i < tokens.Length; ++i ) {
			string str = tokens[i];
			ShowingData data = new ShowingData();
			currentDatas[i] = data;
			if( str.StartsWith("(") ) {
				int end = str.IndexOf(")");
				if( end == -1 ) {
					return null;
				}

				// Takes the text between the parentheses; for "(B,2,3)Hi" end is 6 and substr is
				// "B,2,3".
				string substr = str.Substring(1, end - 1);
				string[] line = substr.Split(',');

				if( line.Length != 3 ) {	// (A,1,0)
					return null;
				}

				data.gifNumber = int.Parse(line[1]);
				// The integer is cast straight to Type2Position: 0 is unknown, 1 bottom, 2 center
				// and 3 top.
				data.showPosition = (Type2Position)int.Parse(line[2]);

				data.text = str.Substring(end + 1, str.Length - end - 1);
				// "{0}" in the text is replaced with the current TutorialManager.missionCount.
				data.text = data.text.Replace("{0}", TutorialManager.missionCount.ToString());
				data.characterStr = line[0];
			}
			else {
				currentDatas[i].showPosition = currentDatas[i - 1].showPosition;
				currentDatas[i].characterStr = currentDatas[i - 1].characterStr;
				currentDatas[i].gifNumber = currentDatas[i - 1].gifNumber;

				currentDatas[i].text = str.Replace("{0}", TutorialManager.missionCount.ToString());
			}
		}

		return currentDatas;
	}

	public void setPopupType( ShowingData show ) {

		Transform target = null;
		Type2TextType type = Type2TextType.left;


		// Character "A" uses the left bubble; every other code uses the right one.
		if( show.characterStr == "A" ) {
			target = left;
			type = Type2TextType.left;

			left.gameObject.SetActive( true );
			right.gameObject.SetActive( false );
		}
		else {
			target = right;
			type = Type2TextType.right;

			left.gameObject.SetActive( false );
			right.gameObject.SetActive( true );
		}
		
		character = target.Find( "Char" ).GetComponent<UISprite>();
		textBG = target.Find( "TextBG" ).GetComponent<UISprite>();
		label = target.Find( "TextBG/text" ).GetComponent<BTLabel>();

		// Codes other than A to G leave imgStr null.
		string imgStr = null;
		if( show.characterStr == "A" ) {
			imgStr = "tutorial_shooky";
		}
		else if( show.characterStr == "B" ) {
			imgStr = "tutorial_koya";
		}
		else if( show.characterStr == "C" ) {
			imgStr = "tutorial_mang";
		}
		else if( show.characterStr == "D" ) {
			imgStr = "tutorial_chimmy";
		}
		else if( show.characterStr == "E" ) {
			imgStr = "tutorial_cooky";
		}
		else if( show.characterStr == "F" ) {
			imgStr = "tutorial_tata";
		}
		else if( show.characterStr == "G" ) {
			imgStr = "tutorial_rg";
		}
		
		character.spriteName = imgStr;
		character.MakePixelPerfect();


		// An unknown position keeps the previous parent and animAnchor.
		if( show.showPosition == Type2Position.center ) {
			animAnchor = centerAnchor.Find( "AnimAnchor" );
			target.SetParent( centerAnchor );
		}
		else if( show.showPosition == Type2Position.top ) {
			animAnchor = topAnchor.Find( "AnimAnchor" );
			target.SetParent( topAnchor );
		}
		else if( show.showPosition == Type2Position.bottom ) {
			animAnchor = bottomAnchor.Find( "AnimAnchor" );
			target.SetParent( bottomAnchor );
		}
		
		target.localPosition = Vector3.zero;

		
		// Looks up a prefab named by gifNumber, and destroys the current animation if none exists.
		// The existing animObject is kept while its name still starts with the same number, so
		// consecutive lines with one gif keep playing one instance.
		var originalAnim = Singleton<ResourceManager>.instance.Load<GameObject>( "TutorialType2", show.gifNumber.ToString() );
		if( originalAnim == null ) {
			if( animObject != null ) {
				Destroy( animObject );
				animObject = null;
			}
		}
		else {
			if( animObject == null || !animObject.name.StartsWith( show.gifNumber.ToString() ) ) {
				if( animObject != null ) {
					Destroy( animObject );
					animObject = null;
				}
				canBeClick = true;
				// Instantiated under animAnchor and put on PopupLayer together with all its
				// children.
				animObject = Instantiate( originalAnim, animAnchor );
				animObject.transform.localPosition = Vector3.zero;
				GOHelper.setLayerRecursive( animObject, LayerMask.NameToLayer( "PopupLayer" ) );
				animObject.SetActive( true );
				AnimationEvent animEvent = animObject.transform.GetComponentInChildren<AnimationEvent>();
				if( animEvent != null ) {
					animEvent.setAnimationEndAction( ()=>{
						canBeClick = true;
					});
				}
			}
		}

		setText( show.text, type );
	}

	GameObject animObject;
	public Transform nextIndicator;

	public void showNext() {
		nextIndicator.gameObject.SetActive(true);
		var tween = nextIndicator.GetComponent<TweenAlpha>();
		tween.enabled = true;
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	/// <summary>
	/// Measures the text by setting it in full, reading its bounds and clearing it; the bubble is
	/// the text height plus 40, and the label sits 28 below its top.
	/// </summary>
	public void setText( string str, Type2TextType textType ) {
		completeText = str;
		label.usingStrTable = false;
		label.text = completeText;
		// get bounds of string
		Bounds bounds = label.CalculateBounds();
		label.text = string.Empty;
		
		// get size of string
		Vector3 size = bounds.size;
		// calc scale
		size.x *= label.transform.localScale.x;
		size.y *= label.transform.localScale.y;

		textBG.height = (int)size.y + 40;

		int height = textBG.height - 28;

		// The next indicator appears 0.7 seconds later. It is reparented under the bubble with its
		// Next label pivoted to the inner side: a right pivot near the right edge for left
		// bubbles, a left pivot near the left edge for right bubbles.
		Invoke("showNext", 0.7f);

		if( textType == Type2TextType.left ) {
			BTLabel nextLabel = nextIndicator.Find("Next").GetComponent<BTLabel>();
			nextLabel.pivot = UIWidget.Pivot.Right;
			nextLabel.transform.localPosition = Vector3.zero;
			nextIndicator.SetParent(textBG.transform);
			nextIndicator.localPosition = new Vector3( textBG.width * 0.5f - 20 - 35, textBG.height + 20 );
		} else if( textType == Type2TextType.right ) {
			BTLabel nextLabel = nextIndicator.Find("Next").GetComponent<BTLabel>();
			nextLabel.pivot = UIWidget.Pivot.Left;
			nextLabel.transform.localPosition = Vector3.zero;
			nextIndicator.SetParent(textBG.transform);
			nextIndicator.localPosition = new Vector3( -textBG.width * 0.5f + 20, textBG.height + 20 );
		}

		Vector3 vec = label.transform.localPosition;
		label.transform.localPosition = new Vector3(vec.x, height, 0);

		isTadada = true;
		currentTadadaIdx = 0;

		tadadaCoroutine = StartCoroutine(TadadaCoroutine());
	}

	/// <summary>
	/// Waits fadeinTiming, then skips spaces with no delay, reveals bracketed tags whole, and plays
	/// a sound and waits tadadaTiming for each other character.
	/// </summary>
	IEnumerator TadadaCoroutine()
	{
		yield return new WaitForSeconds(fadeinTiming);

		label.forceFont( completeText );
		while( currentTadadaIdx < completeText.Length ) {

			if( completeText[currentTadadaIdx] == ' ' ) {
				currentTadadaIdx++;
				continue;
			}

			findTagEnd();
			label.text = completeText.Substring( 0, currentTadadaIdx + 1 );
			Singleton<SoundManager>.instance.PlaySound("typing", false, 0, true);
			yield return new WaitForSeconds( tadadaTiming );
			currentTadadaIdx++;
		}
		isTadada = false;
	}

	/// <summary>
	/// When the current character is '[', moves currentTadadaIdx to the closing ']' so the whole
	/// tag is revealed in one step.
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
	/// On a finished line, clickAction runs and then the next line shows. After a step's last line,
	/// onTutorialStepEndAction and the highlight-off callback run before the next step loads. After
	/// the last step, onTutorialEndAction runs, tutorEnd is set, and each tutornumber is added to
	/// showCompleteTutorials once.
	/// </summary>
	public void onClick() {
		if( !canBeClick ) {
			return;
		}

		if( isTadada ) {
			StopCoroutine( tadadaCoroutine );
			currentTadadaIdx = completeText.Length;
			isTadada = false;

			label.text = completeText;
			return;
		}

		if( clickAction != null ) {
			clickAction();
		}

		currentStrIdx++;
		if( currentStrIdx >= currentDatas.Length ) {
			if( onTutorialStepEndAction != null ) {
				onTutorialStepEndAction();
			}
			if( onHighlightObj != null ) {
				onHighlightObj( tutorials[currentStepIdx].hilightobject, false );
			}
			currentStepIdx++;
			if( tutorials.Count <= currentStepIdx ) {
				if( onTutorialEndAction != null ) {
					onTutorialEndAction();
				}
				tutorEnd = true;

				foreach( var dat in tutorials ) {
					if( !TutorialManager.showCompleteTutorials.Contains( dat.tutornumber ) )
						TutorialManager.showCompleteTutorials.Add( dat.tutornumber );
				}
				return;
			}

			currentStrIdx = 0;

			setupTutorialData();
			return;
		}

		setPopupType( currentDatas[currentStrIdx] );
	}

	/// <summary>
	/// These setters combine with +=, so repeated calls add handlers rather than replacing them.
	/// </summary>
	public void setClickAction(Action _clickAction) {
		clickAction += _clickAction;
	}

	public void setTutorialStepEndAction(Action _stepEndAction) {
		onTutorialStepEndAction += _stepEndAction;
	}

	public void setTutorialEndAction(Action _endAction) {
		onTutorialEndAction += _endAction;
	}

	public void setHighlightObj(Action<string, bool> _action) {
		onHighlightObj += _action;
	}

	bool isTadada = false;
	int currentTadadaIdx = 0;
	Coroutine tadadaCoroutine;
	float tadadaTiming = 0.1f;
	float fadeinTiming = 0.5f;

	string completeText;

	/// <summary>
	/// True for the pivots centred horizontally: Center, Top and Bottom.
	/// </summary>
	public static bool isCenter(UIWidget.Pivot pivot) {
		if( pivot == UIWidget.Pivot.Center ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.Top ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.Bottom ) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// These edge helpers count a corner pivot for both of its edges, so TopLeft is both top and
	/// left.
	/// </summary>
	public static bool isTop(UIWidget.Pivot pivot) {
		if( pivot == UIWidget.Pivot.TopLeft ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.Top ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.TopRight ) {
			return true;
		}

		return false;
	}

	public static bool isBottom(UIWidget.Pivot pivot) {
		if( pivot == UIWidget.Pivot.BottomLeft ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.Bottom ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.BottomRight ) {
			return true;
		}

		return false;
	}

	public static bool isLeft(UIWidget.Pivot pivot) {
		if( pivot == UIWidget.Pivot.Left ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.BottomLeft ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.TopLeft ) {
			return true;
		}

		return false;
	}

	public static bool isRight(UIWidget.Pivot pivot) {
		if( pivot == UIWidget.Pivot.Right ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.BottomRight ) {
			return true;
		}

		if( pivot == UIWidget.Pivot.TopRight ) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Coroutine that yields until onClick has passed the last step and set tutorEnd.
	/// </summary>
	public IEnumerator waitForTutorEnd() {
		yield return new WaitUntil(()=>
		                           {
									return tutorEnd;
									});
	}
}
