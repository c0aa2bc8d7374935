/*
 * The menu that opens over a tapped character cell: the character's name, grade, level and
 * skill, read from the character list's rows (Set_Info takes the row index). Use equips an owned
 * character (ToS_usecharacter) and redraws the list; Close returns to the list.
 */
using UnityEngine;

public class CharacterSelectItem : MonoBehaviour
{
	public BTLabel txt_Name;
	public BTLabel txt_Star;
	public BTLabel txt_Lv;
	public BTLabel txt_Skill;

	public void Set_Info(int index)
	{
		PanelCharacterList list = CharacterSceneManager.characterList;
		if (list == null || index < 0 || index >= list.list_TargetBuddy.Count)
			return;

		gameObject.SetActive(true);
		CharInfoData info = list.list_TargetBuddy[index];
		CharacterData data;
		list.list_Buddy.TryGetValue(info.charcode, out data);

		txt_Name.text = info.charcode;
		txt_Star.applyText(info.tier.ToString());
		if (data != null)
		{
			int maxLv = MasterData.instance.getMaxLv(data.tierNo, data.breakCount);
			txt_Lv.Format("COM_LV", Mathf.Min(MasterData.instance.getLevel(data.exp, data.tierNo), maxLv));
		}
		else
		{
			txt_Lv.applyText(string.Empty);
		}
		MasterData.instance.setSkillData(txt_Skill, info.charcode, data != null ? data.breakCount : 0);
	}

	public void Clicked_Use()
	{
		PanelCharacterList list = CharacterSceneManager.characterList;
		if (list == null || list.obj_BuddySelectedItem == null)
			return;
		string charCode = list.list_TargetBuddy[list.obj_BuddySelectedItem.index].charcode;
		if (!list.list_Buddy.ContainsKey(charCode) || charCode == GlobalDataManager.UserData.userCharCode)
			return;

		ToS_usecharacter req = new ToS_usecharacter();
		req.charCode = charCode;
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) => {
			GlobalDataManager.UserData.userCharCode = (res as ToC_usecharacter).curCharCode;
			PlayerPrefs.SetString("UserCharCode", GlobalDataManager.UserData.userCharCode);
			list.Set_MyCha();
			list.Callback_UseCharacter();
		});
	}

	public void Clicked_Close()
	{
		if (CharacterSceneManager.characterList != null)
			CharacterSceneManager.characterList.Clicked_UnselectedCharacter();
	}
}
