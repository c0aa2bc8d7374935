/*
 * Controls the look of one board tile: a base sprite, one overlay layer, blinking hit and space
 * layers, passing-tile animations, a last-bonus white flash and an optional supply-arrow effect.
 * Awake wires up the child sprites by name and starts the blink tweens, after which setSprite
 * chooses what is shown for a TileType. Passing tiles need SetTileIdx before setSprite, because
 * their sorting order comes from the board by row. Update keeps any supply effect on its anchor,
 * and PlayMove tweens the tile to a new position.
 */
using UnityEngine;
using DG.Tweening;

public class Tile : MonoBehaviour
{
	/// <summary>
	/// Number of overlay layers, looked up as layer1 up to layerN.
	/// </summary>
	private const int layerCount = 1;		
	public EN_TILE tileType;

	tk2dSprite[] layer;
	tk2dSpriteAnimator[] layerSpriteAnimator;
	public tk2dSpriteAnimator[] passingEffectSpriteAnimator;
	tk2dSprite baseSprite;
	public tk2dSprite drawHelper;
	public tk2dSprite spaceTile;
	public tk2dSprite lastbonusWhiteEffect;
	tk2dSpriteAnimator spriteAnimator;
	Tweener	currentTween;
	public GameObject supplyEffect;
	public Transform supplyPos;

	public float whiteEffectDelay;

	/// <summary>
	/// Row index, used only to get the sorting depth of passing tiles.
	/// </summary>
	int idxY;

	void Awake ()
	{
		setupSprites ();
	}

	void Update ()
	{
		if(supplyEffect != null)
		{
			// Set each frame from the anchor's world position, so the effect follows the tile as
			// it moves.
			supplyEffect.transform.localPosition = supplyPos.position;
		}
	}

	public void SetTileIdx(int y)
	{
		idxY = y;
	}

	void setupExtraParticle()
	{
		destroyExtraEffect ();
	}

	void destroyExtraEffect()
	{
		if(supplyEffect != null)
		{
			Destroy (supplyEffect);
			supplyEffect = null;
		}
    }	// destroyExtraEffect

	void setupSprites()
	{
		layer = new tk2dSprite[layerCount];
		layerSpriteAnimator = new tk2dSpriteAnimator[layerCount];
		for ( int i = 0 ; i < layerCount ; ++i ){
            string layerName = string.Format( "layer{0}", i + 1 );
            Transform	tr = transform.Find(layerName);
			layer[i] = tr.GetComponent< tk2dSprite >();			
			layerSpriteAnimator[i] = tr.GetComponent< tk2dSpriteAnimator >();
			// Every layer animator reports to onAnimationComplete, which returns passing tiles to
			// their idle clip.
			layerSpriteAnimator[ i ].AnimationCompleted += onAnimationComplete;
		}
		drawHelper = transform.Find ("hitLayer").GetComponent<tk2dSprite> ();

		spaceTile = transform.Find ("spaceLayer").GetComponent<tk2dSprite> ();
		lastbonusWhiteEffect = transform.Find ("lastbonusLayer").GetComponent<tk2dSprite> ();

		passingEffectSpriteAnimator = new tk2dSpriteAnimator[2];
		passingEffectSpriteAnimator [0] = transform.Find ("PassingEffect_Up").GetComponent<tk2dSpriteAnimator> ();
		passingEffectSpriteAnimator [1] = transform.Find ("PassingEffect_Down").GetComponent<tk2dSpriteAnimator> ();

		// Both the hit and space layers blink endlessly, fading alpha to 0 over 0.8 seconds and
		// back, whether or not the layer is shown.
		var _tweenEffect = DOTween.ToAlpha(()=>drawHelper.color, x=>drawHelper.color = x, 0f, 0.8f);
		_tweenEffect.SetLoops(-1,LoopType.Yoyo);

		var _tweenEffectSpace = DOTween.ToAlpha(()=>spaceTile.color, x=>spaceTile.color = x, 0f, 0.8f);
		_tweenEffectSpace.SetLoops(-1,LoopType.Yoyo);

		baseSprite = GetComponent<tk2dSprite> ();
		spriteAnimator = GetComponent< tk2dSpriteAnimator >();

		// All overlays start hidden; setSprite turns on what a tile type needs.
		showOffAllLayer ();
	}

	public void showOffAllLayer()
	{
		for ( int i = 0 ; i < layerCount ; ++i ){
			layer[i].gameObject.SetActive(false);
        }
    }

	public void PlayWhiteEffect()
	{
		lastbonusWhiteEffect.gameObject.SetActive (true);
		// Alpha is forced to 0 first. It then fades to 1 over 0.25 seconds after whiteEffectDelay,
		// then back to 0 over 0.25 seconds, and the object is left active.
		lastbonusWhiteEffect.color = new Color (1f, 1f, 1f, 0f);
		var _tween = DOTween.ToAlpha(()=>lastbonusWhiteEffect.color, x=>lastbonusWhiteEffect.color = x, 1f, 0.25f);
		_tween.SetDelay (whiteEffectDelay);
		_tween.onComplete = delegate()
		{
			DOTween.ToAlpha(()=>lastbonusWhiteEffect.color, x=>lastbonusWhiteEffect.color = x, 0f, 0.25f);
		};

	}

	public void makeEmptyTile()
	{
		showOffAllLayer ();
		baseSprite.gameObject.SetActive (false);
	}

	public void setSprite(TileType _tileType)
	{
		// Every case starts with the overlay hidden, so TriggerAlways or a type not listed ends
		// with no overlay and the base sprite as it was.
		showOffAllLayer ();
		switch (_tileType) 
		{
		case TileType.CrystalTile:
            baseSprite.gameObject.SetActive(true);
			layer [0].SetSprite ("tile_not_drawing");
			layer [0].gameObject.SetActive (true);
			break;

		case TileType.ConveyUpTile:
		case TileType.ConveyDownTile:
		case TileType.ConveyLeftTile:
		case TileType.ConveyRightTile:
			baseSprite.gameObject.SetActive(true);
			layer [0].SetSprite ("tile_not_drawing");			
			layer [0].gameObject.SetActive (true);
			break;

		case TileType.StopTile:
			{
				baseSprite.gameObject.SetActive(true);
				layer [0].SetSprite ("tile_not_drawing");
				layer [0].gameObject.SetActive (true);
				break;
			}

		case TileType.BlackHole:
            baseSprite.gameObject.SetActive(true);
			layer [0].SetSprite ("tile_not_drawing");			
			layer [0].gameObject.SetActive (true);
			break;

		case TileType.PassingDown:
            {
                tileType = EN_TILE.PASSING_DOWN;

                baseSprite.gameObject.SetActive(true);
                layer[0].SetSprite("tile_not_drawing");
                layer[0].gameObject.SetActive(true);
                layerSpriteAnimator[0].Play("Passing_Idle");

                // The depth comes from the row set by SetTileIdx, so that call must come first.
                int _depth = GameManager.instance.board.computePassingTileDepth(idxY);
                layer[0].SortingOrder = _depth;
                break;
            }

		case TileType.TriggerBurst:
			{
				baseSprite.gameObject.SetActive (true);			
				// Burst triggers get the yellow arrow at 80% scale instead of an overlay.
				showTopSupplyArrow (true, 0.8f);
				break;
			}

		case TileType.TriggerAlways:
			{
				break;			
			}
		}
	}

	public void showTopSupplyArrow( bool b_Fall = false , float ratio = 1.0f)
	{
		// The anchor is stored in supplyPos so Update can keep the effect on it.
		supplyPos = transform.Find ("SupplyArrowT");

		if (b_Fall) 
		{			
			supplyEffect = EffectHelper.instantiateEffect ("Input_Yellowup_UI");
			supplyEffect.transform.localPosition = supplyPos.position;
			supplyEffect.transform.localScale = new Vector3 (ratio, ratio, ratio);
		} 
		else 
		{
			supplyEffect = EffectHelper.instantiateEffect ("Input_up_UI");
			supplyEffect.transform.localPosition = supplyPos.position;
			supplyEffect.transform.localScale = new Vector3 (ratio, ratio, ratio);
		}
	}

	public void showBottomSupplyArrow()
	{
		supplyPos = transform.Find ("SupplyArrowB");
		supplyEffect = EffectHelper.instantiateEffect ("Input_down_UI");
		// World position is set once here; Update then sets local position from the anchor each
		// frame.
		supplyEffect.transform.position = supplyPos.position;
	}

	public void AllHidePassingEffect()
	{
		passingEffectSpriteAnimator [0].gameObject.SetActive (false);
		passingEffectSpriteAnimator [1].gameObject.SetActive (false);
	}	// AllHidePassingEffect

	public void PlayMove( Vector3 toPos , float tm)
	{
		if ( currentTween != null ){
			// A running move is jumped to its end, callbacks included, so the tile starts the new
			// move from the old target.
			currentTween.Complete(true);
			currentTween = null;
		}
		// The third argument makes the tween snap to whole-number positions.
		currentTween = transform.DOMove (toPos, tm, true);
	}

	public void playPassingAnimation()
	{
		layerSpriteAnimator[0].Play ("Passing");
	}

    void onAnimationComplete( tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip clip )
    {
        if ( clip == null ){
            return;
        }

        // After the Passing clip, the animator that finished goes back to the Passing_Idle clip.
        if ( clip.name == "Passing" ){
            spriteAnimator.Play("Passing_Idle");
        }
    }

	public void showHitLayer(bool show)
	{
		drawHelper.gameObject.SetActive (show);
	}

	public void showSpaceLayer(bool show)
	{
		spaceTile.gameObject.SetActive (show);
	}
}
