/*
 * Represents one selectable block in the block change UI. It remembers which EN_CNST block it
 * stands for and shows that block's sprite on both its UISprite and its UIButton.
 */
using UnityEngine;

public class BlockChangeItem : MonoBehaviour
{
    //==============================================================
    // 使用する部品群(Inspectorで登録)
    //==============================================================
    public UISprite sprite;

    //==============================================================
    // Variables.
    //==============================================================
    private EN_CNST blockType;

    //==============================================================
    // MonoBehaviour methods.
    //==============================================================
    // 初期化
    void Awake()
    {
        // Replaces any sprite assigned in the Inspector with the UISprite on this same object, so
        // setBlock draws on the button's own sprite.
        this.sprite = GetComponent<UISprite>();
    }

    //==============================================================
    // Other functions.
    //==============================================================
    /// <summary>
    /// ブロック設定
    /// </summary>
    /// <param name="cnst"></param>
    public void setBlock( EN_CNST cnst )
    {
        this.blockType = cnst;

        // スプライト設定
        string blockSprite = BlockUI.getBlockSpriteName(cnst);
        // The button's normal sprite gets the same name, so the button shows this block whenever
        // it returns to its normal state.
        GetComponent< UIButton >().normalSprite = blockSprite;
        this.sprite.spriteName = blockSprite;
        this.sprite.MakePixelPerfect();
        // This is applied after MakePixelPerfect, so the pixel-perfect sprite is shrunk to 70% by
        // the transform scale.
        sprite.transform.localScale = new Vector3( 0.7f, 0.7f, 1f );
    }

    /// <summary>
    /// ブロックタイプ取得
    /// </summary>
    /// <returns></returns>
    public EN_CNST getBlockType()
    {
        return this.blockType;
    }
}
