/*
 * One cell of the character table: the character's icon, grade and level, greyed with a lock when
 * the player does not own it. The badge marks the character in use, or one at its final level
 * cap. A tap hands the cell to the list's selection callback, which opens the selection menu.
 */
using System;
using UnityEngine;

public class CharacterItem : MonoBehaviour
{
	public int index;

	public UISprite img_Icon;
	public BTLabel txt_Star;
	public BTLabel txt_Lv;
	public GameObject obj_Lock;
	public BadgeEvent obj_BadgeEvent;

	Action<GameObject> callBack;

	public void Set_CallBack(Action<GameObject> _callBack)
	{
		callBack = _callBack;
	}

	// data is null for a character the player does not own.
	public void Set_CharacterInfo(int _index, CharInfoData info, CharacterData data)
	{
		index = _index;

		GOHelper.SetCharacterIcon(img_Icon, info.tier, info.charcode);
		img_Icon.color = (data != null) ? Color.white : new Color(0.4f, 0.4f, 0.4f, 1f);
		txt_Star.applyText(info.tier.ToString());
		obj_Lock.SetActive(data == null);
		txt_Lv.gameObject.SetActive(data != null);

		GoodsBadgeType badge = GoodsBadgeType.NONE;
		if (data != null)
		{
			int maxLv = MasterData.instance.getMaxLv(data.tierNo, data.breakCount);
			int level = Mathf.Min(MasterData.instance.getLevel(data.exp, data.tierNo), maxLv);
			txt_Lv.Format("COM_LV", level);

			MasterData.CharGradeData grade = MasterData.instance.GetCharGradeData(data.tierNo);
			if (data.charCode == GlobalDataManager.UserData.userCharCode)
				badge = GoodsBadgeType.INUSE;
			else if (grade != null && data.breakCount >= grade.limitcount && level >= maxLv)
				badge = GoodsBadgeType.MAX;
		}
		obj_BadgeEvent.Set_Badge(badge);
	}

	public void Clicked_Item()
	{
		if (callBack != null)
			callBack(gameObject);
	}
}
