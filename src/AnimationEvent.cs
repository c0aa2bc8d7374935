/*
 * Sits on an animated object (a tutorial animation) and tells the code when the animation ended:
 * the clip's last frame carries an event that calls OnAnimationEnd, which runs the action set by
 * setAnimationEndAction once.
 */
using System;
using UnityEngine;

public class AnimationEvent : MonoBehaviour
{
	Action onAnimationEnd;

	public void setAnimationEndAction(Action action)
	{
		onAnimationEnd = action;
	}

	public void OnAnimationEnd()
	{
		Action action = onAnimationEnd;
		onAnimationEnd = null;
		if (action != null)
			action();
	}
}
