/*
 * One cell of the collection table: a character set with its name and grade, locked while the
 * player has no member of it. The NEW badge marks a completed set whose reward waits
 * (rwdState 1).
 */
using UnityEngine;

public class CollectionItem : MonoBehaviour
{
	public int index;

	public BTLabel txt_Name;
	public BTLabel txt_Star;
	public GameObject obj_Lock;
	public BadgeEvent obj_BadgeEvent;

	// collData is null for a set the player has no progress in.
	public void Set_CollcectionInfo(int _index, SetEffectData setData, CollectionData collData)
	{
		index = _index;
		txt_Name.text = setData.setid;
		txt_Star.applyText(setData.tier.ToString());
		obj_Lock.SetActive(collData == null);
		obj_BadgeEvent.Set_Badge(collData != null && collData.rwdState == 1 ? GoodsBadgeType.NEW : GoodsBadgeType.NONE);
	}
}
