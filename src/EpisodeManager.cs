/*
 * Holds static references to the lobby's map and edge panels, the guard panel and a push board, so
 * other code can reach them without searching the scene. InitEpisodeManager fills them once the
 * lobby scene is loaded. It prepares the popup manager first, because the push board is parented
 * under that manager's top panel, then adds blur and episode sounds and holds back the lobby music
 * until the loading popup closes. clearEpisodeManger drops the references and destroys the push
 * board, and the badge setters do nothing while uiBottom is null.
 */
using UnityEngine;

public class EpisodeManager
{
  public static PanelEpisode episode;
  public static PanelShortCut shortcut;
  public static PanelUIBottom uiBottom;
  public static PanelUIRight uiRight;
  public static PanelUILeft uiLeft;
  public static PanelCut cut;

  public static GameObject Guard;

  public static PushBoard pushBoard;

  public static void InitEpisodeManager()
  {
    Singleton<PopupManager>.instance.initPopupManager();
    episode = GameObject.Find("UI Root/UICam/Panel_Episode").GetComponent<PanelEpisode>();
    shortcut = GameObject.Find("UI Root/UICam/Panel_ShortCut").GetComponent<PanelShortCut>();
    cut = GameObject.Find("UI Root/UICam/Panel_Cut").GetComponent<PanelCut>();
    uiBottom = GameObject.Find("UI Root/UICam/Panel_UIBottom").GetComponent<PanelUIBottom>();
    uiRight = GameObject.Find("UI Root/UICam/Panel_UIRight").GetComponent<PanelUIRight>();
    uiLeft = GameObject.Find("UI Root/UICam/Panel_UILeft").GetComponent<PanelUILeft>();

    Guard = GameObject.Find("UI Root/UICam/Panel_Guard");

    //푸쉬 이미지
    GameObject resource = Resources.Load<GameObject>("Prefabs/Popup/PushBoard");

    GameObject pushBoardObject = Singleton<ResourceManager>.instance.Instantiate(resource, Singleton<PopupManager>.instance.panelUITop.transform, false);
    GOHelper.setLayerRecursive(pushBoardObject, LayerMask.NameToLayer("PopupLayer"));
    pushBoard = pushBoardObject.GetComponent<PushBoard>();

    //블러 텍스쳐
    Singleton<PopupManager>.instance.addBlur(GameObject.Find("UI Root/UICam"));

    Singleton<SoundManager>.instance.importingEpisodeSound();

    //Loading 팝업이 닫혀야 BGM을 실행 합니다.
    Singleton<SceneManager>.instance.setLoadingPopupClose(() =>
    {
      // A BGM name reserved in GlobalDataManager is played instead of the default lobby track, but
      // only once; it is cleared right after, so the next lobby entry plays bgm_lobby again.
      if (string.IsNullOrEmpty(GlobalDataManager.reservecdLobbyBGM))
      {
        Singleton<SoundManager>.instance.PlayBGM("bgm_lobby", true, true);
      }
      else
      {
        Singleton<SoundManager>.instance.PlayBGM(GlobalDataManager.reservecdLobbyBGM, true, false);
        GlobalDataManager.reservecdLobbyBGM = null;
      }
    });
  }

  public static void clearEpisodeManger()
  {
    episode = null;
    shortcut = null;
    uiBottom = null;
    uiRight = null;
    uiLeft = null;
    cut = null;
    Guard = null;

    if (pushBoard != null)
    {
      // The push board is the only object this class creates, so it is the only one destroyed; the
      // panels are scene objects found by path and are just forgotten.
      GameObject.Destroy(pushBoard.gameObject);
      pushBoard = null;
    }
  }


  #region 갱신 UI
  public static void SetMailBoxBadge()
  {
    if (uiBottom == null)
      return;

    if (Singleton<UIManager>.instance.newGiftCount > 0)
      uiBottom.obj_MailBoxNew.Set_Badge(GoodsBadgeType.NEW, true);
    else
      uiBottom.obj_MailBoxNew.Set_Badge(GoodsBadgeType.NONE, true);
  }

  public static void SetCharacterBadge(bool newFlag)
  {
    if (uiBottom == null)
      return;

    if (newFlag)
    {
      uiBottom.obj_CharacterNew.Set_Badge(GoodsBadgeType.NEW, true);
    }
    else
      uiBottom.obj_CharacterNew.Set_Badge(GoodsBadgeType.NONE, true);
  }
  #endregion

}
