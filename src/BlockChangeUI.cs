/*
 * Shows a row of up to seven blocks the player can swap in, and applies the chosen block through
 * the shape manager. Awake caches the seven child items and the highlight frame. setupBlocks then
 * fills and lays out as many items as the shape manager's basic block list holds. Each item's
 * button calls onBlockSelect, which highlights the pressed item. It then either opens a popup when
 * the block cannot be used, or swaps the block into the first block window and re-places the held
 * blocks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BlockChangeUI : MonoBehaviour
{
    /// <summary>
    /// Size of the child array; getBlockPositions only has layouts for counts 1 to 7.
    /// </summary>
    private const int maxBlockCount = 7;    // ブロック配置最大数

    //==============================================================
    // 使用する部品群(Inspectorで登録)
    //==============================================================
    BlockChangeItem[] blocks;   // ブロックアイテム
    UISprite img_Frame;

    //==============================================================
    // MonoBehaviour methods.
    //==============================================================
    void Awake()
    {
        this.blocks = new BlockChangeItem[maxBlockCount];

        for (int i = 0; i < maxBlockCount; ++i)
        {
            string layerName = string.Format("Block{0}", i);
            // Children are looked up by the names Block0 to Block6, matching the array index.
            blocks[i] = transform.Find(layerName).GetComponent<BlockChangeItem>();
        }
        img_Frame = transform.Find("IMG_Frame").GetComponent<UISprite>();
    }

    //==============================================================
    // Other functions.
    //==============================================================

    /// <summary>
    /// ブロックアイテムの配置
    /// </summary>
    public void setupBlocks()
    {
        img_Frame.gameObject.SetActive(false);
		GameManager gm = GameManager.instance;
        List< EN_CNST > cnstList = gm.shapeManager.getBasicCnstList();
		
		// ブロック配置
        Vector3[] posArr = getBlockPositions(cnstList.Count);
        for( int i = 0; i < maxBlockCount; i++ ){
            // Items past the list length are hidden. For example, a list of 4 shows Block0 to
            // Block3 and hides Block4 to Block6.
            if ( i < cnstList.Count ){
                blocks[i].gameObject.SetActive( true );
                blocks[i].transform.localPosition = posArr[ i ];
                blocks[i].setBlock( cnstList[ i ] );
                blocks[i].GetComponent<UIButton>().enabled = true; 
            }
			else{
                blocks[i].gameObject.SetActive( false );
            }
		}		
    }

	public void SetFrame(UISprite _sprite)
	{
		// The frame is 4 units wider and taller than the picked sprite, for example 104 by 84
		// around a 100 by 80 sprite. It is moved to the sprite's local position.
		int _width  = _sprite.width  + 4;
		int _height = _sprite.height + 4;
		this.img_Frame.SetDimensions(_width, _height);
		this.img_Frame.transform.localPosition = new Vector3(_sprite.transform.localPosition.x, _sprite.transform.localPosition.y, _sprite.transform.localPosition.z);
		this.img_Frame.gameObject.SetActive(true);
	}

    /// <summary>
    /// ブロック選択
    /// ※ BlockChangeItemのUIButtonイベントに割り当てる
    /// </summary>
    public void onBlockSelect()
    {
        GameManager gm = GameManager.instance;
        //BlockChangeItemのGetComponentではBoxCollider2DのUIButtonを取るので、拡張可能なスクリプトを記述する
        BlockChangeItem item = UIButton.current.GetComponent<BlockChangeItem>();
        EN_CNST cnst = item.getBlockType();

		// The highlight and press animation run before the check, so they show even when the block
		// is refused.
		this.SetFrame (item.sprite);
		item.GetComponent<Animator>().Play("BTN_Basic");

		// 変更するブロックが手持ちブロック内に存在するか判定
		if ( !gm.shapeManager.isExistSpace( cnst ) ){
			// アイテムを使用できない画面へ

			gm.ChangeGameStatus(GameState.GS_MENU);
			gm.blockUI.ShowItemUseDisplay (false);

			PopupSystem _popup = Singleton< PopupManager >.instance.Open< PopupSystem >( false );
			_popup.Init( SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, delegate(GameObject obj) {				
				gm.shapeManager.inputStatus = IN_STAT.READY;
				gm.bottomItemTipUI.CloseTipUI();
			});
			_popup.SetSystemText( "POP_ITEM_UNABLE_DESC" );
			return;
		}

		Singleton<SoundManager>.instance.PlaySound("it_change_block_use", false, 0f, true);

		// アイテム使用状態へ移行
		if ( gm.gameState != GameState.GS_BURST ){
			// A burst in progress keeps its state; any other state switches to play.
			gm.ChangeGameStatus(GameState.GS_PLAY);
		}

		// いずれかのUIが尖っていた場合は、OPTが解除されないのでここでOFFに
		if ( gm.shapeManager.optCnst != EN_OPT.NA ){
			gm.shapeManager.ClearOptCnst();
		}

		// ブロック置き換え
		gm.shapeManager.ModifyCnstWindow( 0, cnst, true );
		// Windows are applied right after window 0 takes the chosen block, and before the held
		// blocks are placed again.
		gm.shapeManager.ApplyCnstWindows();

		// 手持ちブロックの再設置
		gm.shapeManager.FindRcdPositionAgain();
    }

    /// <summary>
    /// ブロック位置を返す
    /// </summary>
    /// <param name="count">配置数</param>
    /// <returns>ブロック配置位置</returns>
    private Vector3[] getBlockPositions( int count )
    {
		Vector3[] posArr = null;
        // Counts outside 1 to 7 give null and no layout.
        if( count > maxBlockCount || count < 1 ){ return posArr; }

        posArr = new Vector3[ count ];
		// Each layout puts a roughly centred row at y 65, with spacing that widens as the count
		// drops: 80 for 7, 95 for 6, 105 for 5, 115 for 4, and 150 for 3 and 2.
		if ( count == 7 ){
			posArr[ 0 ] = new Vector3(-240f,  65f, 0f);
            posArr[ 1 ] = new Vector3(-160f,  65f, 0f);
			posArr[ 2 ] = new Vector3( -80f,  65f, 0f);
            posArr[ 3 ] = new Vector3(   0f,  65f, 0f);
            posArr[ 4 ] = new Vector3(  80f,  65f, 0f);
            posArr[ 5 ] = new Vector3( 160f,  65f, 0f);
            posArr[ 6 ] = new Vector3( 240f,  65f, 0f);
		}else if ( count == 6 ){
            posArr[ 0 ] = new Vector3(-240f,  65f, 0f);
            posArr[ 1 ] = new Vector3(-145f,  65f, 0f);
            posArr[ 2 ] = new Vector3( -50f,  65f, 0f);
            posArr[ 3 ] = new Vector3(  45f,  65f, 0f);
            posArr[ 4 ] = new Vector3( 140f,  65f, 0f);
            posArr[ 5 ] = new Vector3( 235f,  65f, 0f);
		}else if ( count == 5 ){
            posArr[ 0 ] = new Vector3(-215f,  65f, 0f);
            posArr[ 1 ] = new Vector3(-110f,  65f, 0f);
            posArr[ 2 ] = new Vector3(  -5f,  65f, 0f);
            posArr[ 3 ] = new Vector3( 100f,  65f, 0f);
            posArr[ 4 ] = new Vector3( 205f,  65f, 0f);
        }else if ( count == 4 ){
            posArr[ 0 ] = new Vector3(-170f,  65f, 0f);
            posArr[ 1 ] = new Vector3( -55f, 65f, 0f);
            posArr[ 2 ] = new Vector3(  60f, 65f, 0f);
            posArr[ 3 ] = new Vector3( 175f, 65f, 0f);
        }else if ( count == 3 ){
            posArr[ 0 ] = new Vector3(-150f, 65f, 0f);
            posArr[ 1 ] = new Vector3(   0f, 65f, 0f);
            posArr[ 2 ] = new Vector3( 150f, 65f, 0f);
        }else if ( count == 2 ){
            posArr[ 0 ] = new Vector3( -75f, 65f, 0f);
            posArr[ 1 ] = new Vector3(  75f, 65f, 0f);
        }else{
            // Only a count of 1 reaches here, placing the single block at x 0.
            posArr[ 0 ] = new Vector3(   0f, 65f, 0f);
        }

        return posArr;
    }
}
