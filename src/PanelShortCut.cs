/*
 * Slides an episode shortcut list in from the left screen edge and back, and fades a backdrop in
 * and out alongside it. Opening first asks the server for the episode list and stores it in the UI
 * manager's shared list. Only when that reply arrives does the open slide start, while closing
 * starts its slide at once. FinishedCallBack completes either move: it flips the open flag, swaps
 * the panel's layer, depth and button collider, and after a close empties the shared list and the
 * table. b_Moving blocks further clicks from the click until FinishedCallBack clears it.
 */
using UnityEngine;

public class PanelShortCut : MonoBehaviour
{

    public TweenPosition obj_Tp;
    public TweenAlpha    obj_Ta;
    public BoxCollider   bc_ShortCutBtn;
    public UITableView   tb_ShortCut;

    /// <summary>
    /// X of the closed position, set once in Awake to half the UI width left of centre; the open
    /// position is always posX + 340.
    /// </summary>
    private float posX;
    /// <summary>
    /// Becomes true only in FinishedCallBack after an open, so during a slide it still holds the
    /// state before the move.
    /// </summary>
    private bool b_Open  = false;
	private bool b_Moving = false;

	/// <summary>
	/// Converts the screen width into UI units so the panel can start just past the left edge.
	/// Screens taller than 1.775 height per width are measured as if their height were width *
	/// 1.775. Example: a 1080x2400 screen gives scaleHeight 1917; with activeHeight 1280 that is
	/// 0.6677 units per pixel, scaleWidth ceil(721.1) = 722 and posX = -361.
	/// </summary>
	void Awake()
    {
        // Needs an object named exactly "UI Root"; if there is none, Find returns null and
        // GetComponent throws.
        UIRoot uiroot = GameObject.Find("UI Root").GetComponent<UIRoot>();

        float scaleHeight = Screen.height;
		if( (float)Screen.height / Screen.width > 1.775f)
		{
			scaleHeight = Screen.width * 1.775f;
		}

        float uiUnitsPerPixel = uiroot.activeHeight / scaleHeight;
        float scaleWidth   = Mathf.Ceil(Screen.width * uiUnitsPerPixel);

        posX = -scaleWidth * 0.5f;

        obj_Tp.transform.localPosition = new Vector3(posX, 0.0f, 0.0f);
    }
	
	public void Set_ShortCutList(int index)
    {
        // One cell more than there are episodes; OnUpdateTableViewForShortCut fills that last cell
        // as the friend cell.
        tb_ShortCut.SetCellCount(Singleton<UIManager>.instance.list_EpisodeData.Count + 1);
        tb_ShortCut.SetFocusCellItemIndex(index, isSelect: false);
	}

	public void Clicked_ShortCut()
    {
        // Ignores clicks until FinishedCallBack resets b_Moving at the end of the current slide.
        if (b_Moving) {
			return;
		}

        b_Moving  = true;

        if(b_Open)
        {
            Close_ShortCut();  
        }
        else
        {
            RequestEpisodeMap();
        }

    }

    /// <summary>
    /// Routes ESC to Close_ShortCut while the list is open, and lifts the panel onto PopupLayer at
    /// depth and sorting order 6000.
    /// </summary>
    private void Open_ShortCut()
    {
        // ESC로 닫기
        Singleton<PopupManager>.instance.onEscapeAction = () =>
        {
            Close_ShortCut();
        };

        Singleton<SoundManager>.instance.PlaySound("worldmap_tap", false);

        GOHelper.setLayerRecursive(this.gameObject, LayerMask.NameToLayer("PopupLayer"));
        transform.GetComponent<UIPanel>().depth = 6000;
        transform.GetComponent<UIPanel>().sortingOrder = 6000;
        Set_ShortCutList(GlobalDataManager.UserData.userCurEpisode);

        obj_Tp.from    = new Vector3(posX, 0.0f);
        obj_Tp.to      = new Vector3(posX + 340.0f, 0.0f);
        obj_Tp.enabled = true;
        obj_Tp.ResetToBeginning();

        // The backdrop is activated before fading to 0.7 because FinishedCallBack deactivates it
        // after each close.
        obj_Ta.gameObject.SetActive(true);
        obj_Ta.from    = 0.0f;
        obj_Ta.to      = 0.7f;
        obj_Ta.enabled = true;
        obj_Ta.ResetToBeginning();

        Singleton<PopupManager>.instance.enableFrontGuard(true);
    }

    public void Close_ShortCut()
    {
        // ESC로 닫기
        Singleton<PopupManager>.instance.onEscapeAction = new System.Action(EpisodeManager.episode.onEscape);

        // Hands ESC back to the episode's own handler before the closing slide starts.
        Singleton<SoundManager>.instance.PlaySound("worldmap_close", false);

        obj_Tp.from    = new Vector3(posX + 340.0f, 0.0f);
        obj_Tp.to      = new Vector3(posX, 0.0f);
        obj_Tp.enabled = true;
        obj_Tp.ResetToBeginning();

        obj_Ta.from    = 0.7f;
        obj_Ta.to      = 0.0f;
        obj_Ta.enabled = true;
        obj_Ta.ResetToBeginning();

        // The front guard stays on for the whole slide; FinishedCallBack turns it off.
        Singleton<PopupManager>.instance.enableFrontGuard(true);
    }

    public void FinishedCallBack()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(false);

        // True here means a close has just ended, so the panel goes back to the UI layer at depth
        // 200.
        if (b_Open)
        {
            GOHelper.setLayerRecursive(this.gameObject, LayerMask.NameToLayer("UI"));
            transform.GetComponent<UIPanel>().depth = 200;
            transform.GetComponent<UIPanel>().sortingOrder = 200;
            b_Open = false;

            // Shrinks the collider back to the button's size; an open list uses the much larger
            // 836x1136 box set below.
            bc_ShortCutBtn.center = new Vector3(32.0f, 0.5f, 0.0f);
            bc_ShortCutBtn.size   = new Vector3(116.0f, 104.0f, 0.0f);

            obj_Ta.gameObject.SetActive(false);

            // Clearing the shared list means the next open must fetch the episodes again.
            Singleton<UIManager>.instance.list_EpisodeData.Clear();
            tb_ShortCut.SetCellCount(0);
            tb_ShortCut.SetFocusCellItemIndex(0, isSelect: false);
        }
        else
        {
            b_Open = true;

            bc_ShortCutBtn.center = new Vector3(400.0f, -356.0f, 0.0f);
            bc_ShortCutBtn.size   = new Vector3(836.0f, 1136.0f, 0.0f);
        }

        b_Moving = false;
    }

    public void OnUpdateTableViewForShortCut(int index, GameObject obj)
    {
        var script = obj.GetComponent<ShortCutItem>();
        EpisodeData data = null;

		bool isFriend = false;
		// An index below the episode count gets that episode, an index equal to the count becomes
		// the friend cell with null data, and any larger index gets null data with isFriend false.
		if( index < Singleton<UIManager>.instance.list_EpisodeData.Count)
		{
			data = Singleton<UIManager>.instance.list_EpisodeData[index];
		}
		else if( index == Singleton<UIManager>.instance.list_EpisodeData.Count)
		{
			isFriend = true;
		}
		
		script.Set_ShortCutItem(index, data, isFriend);
    }

    #region 서버 통신

    private void RequestEpisodeMap()
    {
        var req = new ToS_episodemap();

        // The reply's episodes replace the shared list before Open_ShortCut builds the table from
        // it.
        Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) =>
        {
            var response = res as ToC_episodemap;
            Singleton<UIManager>.instance.list_EpisodeData = response.episodes;

            b_Moving = true;
            Open_ShortCut();
        });
    }

    #endregion
}
