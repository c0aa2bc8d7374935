/*
 * Pages through a set of full-screen pictures (the character scene's tutorial). initObjs takes the
 * pages, already placed under the scroller, and shows the first; Next and Prev turn the pages, the
 * page label shows "current/total", and Close (or Next on the last page) destroys the scroller and
 * runs closeAction.
 */
using System;
using UnityEngine;

public class TextureScroller : MonoBehaviour
{
	public BTLabel txt_Page;
	public GameObject btn_Prev;
	public GameObject btn_Next;

	public Action closeAction;

	GameObject[] pages = new GameObject[0];
	int current;

	public void initObjs(GameObject[] objs)
	{
		pages = objs ?? new GameObject[0];
		ShowPage(0);
	}

	void ShowPage(int index)
	{
		current = index;
		for (int i = 0; i < pages.Length; i++)
			pages[i].SetActive(i == current);

		txt_Page.applyText(string.Format("{0}/{1}", Mathf.Min(current + 1, pages.Length), pages.Length));
		btn_Prev.SetActive(current > 0);
		btn_Next.SetActive(pages.Length > 0);
	}

	public void Clicked_Next()
	{
		if (current + 1 >= pages.Length)
			Clicked_Close();
		else
			ShowPage(current + 1);
	}

	public void Clicked_Prev()
	{
		if (current > 0)
			ShowPage(current - 1);
	}

	public void Clicked_Close()
	{
		Destroy(gameObject);
		if (closeAction != null)
			closeAction();
		closeAction = null;
	}
}
