/*
 * Every character set of the game in one table, each with the player's progress from the
 * character scene (sets without progress show locked). Closing runs the callback given to Init,
 * which redraws the scene's collection rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupAllCollection : MonoBehaviour
{
	public UITableView tb_Collection;

	Action onClose;
	List<SetEffectData> list_Set = new List<SetEffectData>();

	public void Init(Action _onClose)
	{
		onClose = _onClose;
		list_Set = new List<SetEffectData>(MasterData.instance.getSetEffectData());

		tb_Collection.SetCellCount(list_Set.Count);
		tb_Collection.SetFocusCellItemIndex(0, false);
	}

	public void OnUpdateTableForCollection(int index, GameObject obj)
	{
		if (index >= list_Set.Count)
			return;

		CollectionItem item = obj.GetComponent<CollectionItem>();
		if (item == null)
			return;

		CollectionData collData = null;
		PanelCharacterList list = CharacterSceneManager.characterList;
		if (list != null)
			list.list_Collection.TryGetValue(list_Set[index].setid, out collData);
		item.Set_CollcectionInfo(index, list_Set[index], collData);
	}

	public void Clicked_Close()
	{
		Action action = onClose;
		onClose = null;
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}
}
