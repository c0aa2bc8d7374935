/*
 * Covers the screen while the game waits for the server. Its collider takes the taps at once; the
 * spinning indicator shows only when the wait lasts longer than showDelay, so quick replies do not
 * flicker. PopupManager destroys it when it closes.
 */
using System.Collections;
using UnityEngine;

public class PopupWait : MonoBehaviour
{
	public GameObject obj_Indicator;
	public float showDelay = 0.5f;

	void OnEnable()
	{
		obj_Indicator.SetActive(false);
		StartCoroutine(Cor_ShowIndicator());
	}

	IEnumerator Cor_ShowIndicator()
	{
		yield return new WaitForSecondsRealtime(showDelay);
		obj_Indicator.SetActive(true);
	}
}
