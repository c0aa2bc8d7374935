/*
 * One profile picture in a FriendProfile pile: the friend's SNS picture (the guest picture while
 * it downloads or when there is none), a frame marking the player's own entry, the friend's
 * character icon and a tinted mask behind. Hidden entries of a closed pile show the mask alone,
 * like cards stacked face down.
 */
using System.Collections;
using UnityEngine;

public class ProfileItem : MonoBehaviour
{
	public GameObject obj_Picture;
	public UI2DSprite img_Thumbnail;
	public UISprite img_Guest;
	public UISprite img_CharIcon;
	public UISprite img_Mask;
	public GameObject obj_MyFrame;

	Coroutine corProfile;

	// Only the episode piles and the player's own tag show a character icon (SetCharIcon).
	void Awake()
	{
		img_CharIcon.gameObject.SetActive(false);
	}

	public void SetCharIcon(string charCode)
	{
		img_CharIcon.gameObject.SetActive(!string.IsNullOrEmpty(charCode));
		if (!string.IsNullOrEmpty(charCode))
			GOHelper.SetCharacterIcon(img_CharIcon, charCode);
	}

	// snsId null: a player without SNS picture.
	public void SetProfile(string snsId, bool isMine, Color maskColor)
	{
		img_Mask.color = maskColor;
		obj_MyFrame.SetActive(isMine);

		if (corProfile != null)
		{
			StopCoroutine(corProfile);
			corProfile = null;
		}

		Sprite sprite = string.IsNullOrEmpty(snsId) ? null : Singleton<UIManager>.instance.GetProfile(snsId);
		ShowPicture(sprite);
		if (sprite == null && !string.IsNullOrEmpty(snsId) && gameObject.activeInHierarchy)
			corProfile = StartCoroutine(CorProfile(snsId));
	}

	IEnumerator CorProfile(string snsId)
	{
		yield return new WaitUntil(() => Singleton<UIManager>.instance.list_Profile.ContainsKey(snsId));

		Sprite sprite = Singleton<UIManager>.instance.GetProfile(snsId);
		if (sprite != null)
			ShowPicture(sprite);
		else
			Singleton<UIManager>.instance.list_Profile.Remove(snsId);
		corProfile = null;
	}

	void ShowPicture(Sprite sprite)
	{
		img_Thumbnail.gameObject.SetActive(sprite != null);
		img_Guest.gameObject.SetActive(sprite == null);
		if (sprite != null)
			img_Thumbnail.sprite2D = sprite;
	}

	public void ShowProfile(bool show)
	{
		obj_Picture.SetActive(show);
	}
}
