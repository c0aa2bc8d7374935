/*
 * The game's button: an NGUI button that plays the game's tap sound through NGUIClickListener when
 * clicked. Turning it off (enabled = false) makes it ignore taps.
 */
using UnityEngine;

public class BTButton : UIButton
{
	void OnClick()
	{
		NGUIClickListener.prevClick(this);
		NGUIClickListener.afterClick(this);
	}
}
