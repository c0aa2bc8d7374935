using UnityEngine;

// Tip shown at the bottom of the board while an item is being used.
public class BottomItemTipUI : MonoBehaviour
{
    // Hides the tip and gives the board back to play.
    public void CloseTipUI()
    {
        gameObject.SetActive(false);

        var gm = GameManager.instance;
        gm.setDimmedMode(false, true, false);
        gm.ChangeGameStatus(GameState.GS_PLAY);
    }
}
