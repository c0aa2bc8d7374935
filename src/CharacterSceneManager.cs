using UnityEngine;

// Holds the character scene's list panel so popups of that scene can refresh it.
public class CharacterSceneManager
{
	public static PanelCharacterList characterList;

	public static void InitCharacterManager()
	{
		characterList = GameObject.FindObjectOfType<PanelCharacterList>();
	}

	public static void ClearCharacterManager()
	{
		characterList = null;
	}
}
