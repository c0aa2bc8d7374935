/*
 * The terms of use the player accepts before the first login. Agree closes the popup and runs the
 * callback given to init, which goes on with the login.
 */
using System;
using UnityEngine;

public class PopupTermsOfUse : MonoBehaviour
{
	Action onAgree;

	public void init(Action _onAgree)
	{
		onAgree = _onAgree;
	}

	public void Clicked_Agree()
	{
		Action action = onAgree;
		onAgree = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}
}
