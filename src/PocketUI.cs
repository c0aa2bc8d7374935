/*
 * Drives an in-game pocket panel with a tip, a back button and a pocket area whose block sprite
 * tweens in and out. onApplyPocket and onCloseBtn both clear the dimmed and front-layer state on
 * GameManager and call revertGameStatus. onApplyPocket also shows the pocket and passes the
 * current block to the shape manager. Clicking the pocket applies the block, plays the tweens in
 * reverse, and then calls applyEnd, which clears the sprite and hides the pocket.
 */
using UnityEngine;

public class PocketUI : MonoBehaviour
{
    private GameObject pocket;
    private GameObject tip;
    private GameObject backBtn;
    private UISprite blockSprite;

    public void Awake()
    {
        // Child paths are fixed. If PocketBG, Tip, Btn or PocketBG/Block is renamed, Find returns
        // null and Awake throws.
        pocket = transform.Find("PocketBG").gameObject;
        tip = transform.Find("Tip").gameObject;
        backBtn = transform.Find("Btn").gameObject;
        blockSprite = transform.Find("PocketBG/Block").GetComponent<UISprite>();

        showTip(false);
        showPocket(false);
        backBtn.gameObject.SetActive(false);
        applyPocketAnim(EN_CNST.NA);
    }

    public void showTip(bool show)
    {
        // Activates the whole panel on every call, including showTip(false). After Awake, the root
        // is active with only the tip and back button hidden.
        this.gameObject.SetActive(true);
        tip.gameObject.SetActive(show);
        backBtn.SetActive(show);
    }

    public void showPocket(bool show)
    {
        pocket.SetActive(show);

        // The pocket button is re-enabled only when the pocket is shown; onPocketClick disables it
        // until the next show.
        if(show)
            enablePocketBtn(true);
    }

    public void onApplyPocket()
    {
        var gm = GameManager.instance;

        showTip(false);
        showPocket(true);

        gm.setDimmedMode(false, true, false);
        gm.setFrontUILayer(gm.blockUI.gameObject, false);
        gm.setFrontUILayer(this.gameObject, false);

        applyPocketAnim(gm.shapeManager.cnst0);
        gm.shapeManager.setPocketBlock();
        gm.shapeManager.changeCurrentCnst();

        gm.revertGameStatus();
    }

	public void onCloseBtn()
    {
        var gm = GameManager.instance;

        gm.setDimmedMode(false, true, false);
        gm.setFrontUILayer(gm.blockUI.gameObject, false);
        gm.setFrontUILayer(this.gameObject, false);
        showTip(false);
        gm.revertGameStatus();
    }

    public void enablePocketBtn(bool enable)
    {
        pocket.GetComponent<UIButton>().enabled = enable;
    }

    public void onPocketClick()
    {
        var gm = GameManager.instance;

        if (!gm.shapeManager.isPocketEnable())
            return;

        // Both guards return before the button is disabled, so the player can click again after a
        // refused attempt.
        if (!gm.shapeManager.isExistSpace(gm.shapeManager.pocketBlock))
            return;

        enablePocketBtn(false);
        gm.shapeManager.applyPocket();
        
        var pos = blockSprite.GetComponent<TweenPosition>();
        var scale = blockSprite.GetComponent<TweenScale>();

        // Snaps both tweens to their from values before playing them in reverse, the mirror of
        // applyPocketAnim's forward play.
        scale.value = scale.from;
        pos.value = pos.from;
        scale.PlayReverse();
        pos.PlayReverse();

        // The delay uses only the position tween's duration, not the scale tween's.
        Invoke("applyEnd", pos.duration);
    }

    public void applyEnd()
    {
        applyPocketAnim(EN_CNST.NA);

        var gm = GameManager.instance;
        gm.shapeManager.refreshNextblockSprite();
        showPocket(false);
    }

    public void applyPocketAnim(EN_CNST cnst)
    {
        // EN_CNST.NA hides the block sprite without any tween. Awake and applyEnd use it to clear
        // the pocket.
        if (cnst == EN_CNST.NA)
        {
            blockSprite.gameObject.SetActive(false);
            return;
        }

        blockSprite.gameObject.SetActive(true);

        var spriteName = BlockUI.getBlockSpriteName(cnst);

        blockSprite.spriteName = spriteName;
        blockSprite.MakePixelPerfect();

        var pos = blockSprite.GetComponent<TweenPosition>();
        var scale = blockSprite.GetComponent<TweenScale>();

        scale.value = scale.from;
        pos.value = pos.from;
        scale.PlayForward();
        pos.PlayForward();
    }
}
