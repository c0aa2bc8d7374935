using UnityEngine;

// Holds the character scene's list panel so popups of that scene can refresh it, and sets up the
// popup manager's top panel (the scene change took the previous scene's one away).
public class CharacterSceneManager
{
	public static PanelCharacterList characterList;

	public static void InitCharacterManager()
	{
		Singleton<PopupManager>.instance.initPopupManager();
		Singleton<PopupManager>.instance.showTopPanel(true);
		characterList = GameObject.FindObjectOfType<PanelCharacterList>();
	}

	public static void ClearCharacterManager()
	{
		characterList = null;
	}
}
