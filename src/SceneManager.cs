/*
 * The game's scene changes: ChangeScene shows the loading popup, lets PopupManager clean up, then
 * loads the engine scene, the popup's bar following the load. The new scene closes the loading
 * popup (closeLoadingPopup) when it is ready; actions registered with setLoadingPopupClose run once
 * at that moment. b_SceneLoading is true from the change until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneManager : Singleton<SceneManager>
{
	public bool b_SceneLoading = false;

	bool changing = false;
	Action onLoadingPopupClose;

	// The engine's active scene (this class hides UnityEngine.SceneManagement.SceneManager).
	public static Scene GetActiveScene()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene();
	}

	// sceneData is handed to the new scene through InterSceneData.
	public void ChangeScene(string sceneName, Dictionary<string, object> sceneData = null)
	{
		if (changing)
			return;

		StartCoroutine(Cor_ChangeScene(sceneName, sceneData));
	}

	IEnumerator Cor_ChangeScene(string sceneName, Dictionary<string, object> sceneData)
	{
		changing = true;
		b_SceneLoading = true;

		PopupManager popupManager = Singleton<PopupManager>.instance;
		popupManager.Open("PopupLoading");
		yield return popupManager.beforeChangeScene();

		InterSceneData.setDatas(sceneData);
		AsyncOperation load = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		do
		{
			yield return null;
			if (popupManager.loading != null)
				popupManager.loading.SetProgressValue(load.progress);
		} while (!load.isDone);

		popupManager.afterChangeScene();
		changing = false;
	}

	public void setLoadingPopupClose(Action onClose)
	{
		onLoadingPopupClose += onClose;
	}

	public void closeLoadingPopup()
	{
		PopupManager popupManager = Singleton<PopupManager>.instance;
		if (popupManager.loading != null)
		{
			popupManager.Close(popupManager.loading.gameObject, 0f, onLoadingClosed);
		}
		else
		{
			onLoadingClosed();
		}
	}

	void onLoadingClosed()
	{
		b_SceneLoading = false;

		Action onClose = onLoadingPopupClose;
		onLoadingPopupClose = null;
		if (onClose != null)
			onClose();
	}
}
