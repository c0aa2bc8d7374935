/*
 * Drives one game-board piece: its tk2d sprite and clip choice, hit points, attached particle
 * effects, sounds and DOTween movement. setBlockType sets the kind, derives vitalStat from it,
 * picks a clip whose name is built from the kind, the state and sometimes vitalStat, and spawns
 * effects; dealDamage lowers vitalStat and replays the stored state so the clip follows the new
 * value. PlayMove, PlaySupply and doPassingAnimation set isBlockMoving until their tween or
 * coroutine ends, and SetFirm puts its FIRM clip in a queue while that flag is set; onMoveEnd,
 * onSupplyEnd or the animator's completion callback later empties that queue. All blocks share
 * GameManager.instance.sparkBlockCount, which goes up when a spark kind is set and down when it is
 * replaced or destroyed, to start and stop the spark sound. Each frame Update trims the sprite to
 * the board's valid rows.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Block : MonoBehaviour
{
/* public - Field declaration ////////////////////////*/

    /// Block Attribute
    tk2dClippedSprite sprite;
    /// <summary>
    /// Selection overlay taken from the child named "select"; its sorting order is kept one above
    /// the base sprite.
    /// </summary>
    tk2dSprite selectedSprite;
    tk2dSpriteAnimator spriteAnimator;
    /// <summary>
    /// Last requested state; refreshAnimation replays it after the kind or vitalStat changes, so
    /// the rebuilt clip name picks up the new values.
    /// </summary>
    BlockAnimationState blockState;

    public int idx;
    public FirmType isFirm;
    /// <summary>
    /// Decides vitalStat, the clip name, attached effects and sounds.
    /// </summary>
    public EN_DOL dolKind;

    /// <summary>
    /// Target of the latest move; tween callbacks and stopPassingAnimation snap the transform to
    /// it.
    /// </summary>
    public Vector3 currPos;

    /// <summary>
    /// Remaining hit points. For JUNK, TITANIUM, the two crackers and MUSICNOTE it is part of the
    /// clip name, so each value needs its own clip.
    /// </summary>
    private int vitalStat;
    private int iceStat;
    private int chainStat;
    private int paperBoxStat;
    private int metalBoxStat;

    public bool autoBurst;

    /// <summary>
    /// Static and shared by every block: the y at which supplied blocks appear before dropping into
    /// place.
    /// </summary>
    public static float supplyPosY;

    /// <summary>
    /// Separate object owned by this block; Update keeps it on the block's localPosition and
    /// destroyExtraEffect removes it.
    /// </summary>
    public GameObject extraEffect;
    /// <summary>
    /// Reset to 10 by setupVitalStat and set together with vitalStat by setVital.
    /// </summary>
    private int vitalFull = 10;

    /// <summary>
    /// The coroutine runs on GameManager rather than on this block, so it must also be stopped
    /// through GameManager.
    /// </summary>
    private Coroutine passingCoroutine;
    /// <summary>
    /// True from the start of a move, supply or passing animation until it ends; SetFirm reads it
    /// to decide whether to queue FIRM.
    /// </summary>
    private bool isBlockMoving = false;

    private Tile passTileUp;
    private Tile passTileDown;

    /// <summary>
    /// First-in, first-out list of states deferred by setBlockAnimation; one entry is removed per
    /// completed clip or per move end.
    /// </summary>
    private List<BlockAnimationState> animStateQueue = new List<BlockAnimationState>();

/* public - [Do~Something] Function //////////////////*/

    void Awake()
    {
        // Caches the components in Awake, so they exist before any setBlockType call.
        setupTk2dElements();
    }

    void setupTk2dElements()
    {
        sprite = GetComponent<tk2dClippedSprite>();
        spriteAnimator = GetComponent<tk2dSpriteAnimator>();
        // Completion hook that lets queued states play one after another.
        spriteAnimator.AnimationCompleted = onAnimationComplete;
        // A missing "select" child makes this line fail, so the prefab must have one.
        selectedSprite = transform.Find("select").GetComponent<tk2dSprite>();
        selectedSprite.gameObject.SetActive(false);

        // An empty rect hides the sprite until the first Update computes a real one.
        sprite.ClipRect = new Rect(0, 0, 0, 0);
    }

    // Update is called once per frame
    void Update()
    {
        if (extraEffect != null)
        {
            // Keeps the effect on top of the block while it tweens.
            extraEffect.transform.localPosition = transform.localPosition;
        }

        processClipping();
    }

    /// <summary>
    /// Works out the clip rect in normalized sprite units. The top edge is tested first, so a block
    /// crossing both edges is only clipped at the top; a block fully inside gets the full rect.
    /// </summary>
    void processClipping()
    {
        Board board = GameManager.instance.board;
        if (board == null) return;

        if (sprite == null) return;
        if (sprite.CurrentSprite == null) return;

        float blockH = sprite.CurrentSprite.GetUntrimmedBounds().size.y;
        float halfBlockH = blockH * 0.5f;

        {
            Vector3 pos_top = Board.idxToPosition(0, board.validTop);
            float top = pos_top.y + IngameDefines.halfGap;

            // Negative when the block's top is above the valid top edge. Example: blockH 1 and the
            // top 0.25 above gives overlap -0.25, so clipH = 1 - 0.25 = 0.75.
            float overlap = top - (transform.position.y + halfBlockH);
            if (overlap < 0)
            {
                float clipH = 1 - (overlap / blockH) * -1;
                sprite.ClipRect = new Rect(0, 0, 1, clipH);
                return;
            }
        }

        {
            Vector3 pos_bot = Board.idxToPosition(0, board.validBtm);
            float bot = pos_bot.y - IngameDefines.halfGap;

            // Positive when the block's bottom is below the valid bottom edge. Example: blockH 1
            // and 0.4 below gives clipY 0.4, hiding the lower 40%.
            float overlap = bot - (transform.position.y - halfBlockH);
            if (overlap > 0)
            {
                float clipY = overlap / blockH;
                sprite.ClipRect = new Rect(0, clipY, 1, 1);
                return;
            }
        }

        sprite.ClipRect = new Rect(0, 0, 1, 1);
    }

    /// <summary>
    /// Each completed clip starts at most one queued state, played at once because
    /// setBlockAnimation is called without placeQ.
    /// </summary>
    void onAnimationComplete(tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip clip)
    {
        if (clip == null) return;

        if (animStateQueue.Count > 0)
        {
            BlockAnimationState nextState = animStateQueue[0];
            animStateQueue.RemoveAt(0);
            setBlockAnimation(nextState);
        }
    }

    /// <summary>
    /// Sprite, animator and renderer are switched together, and the animator is resumed when shown
    /// again.
    /// </summary>
    void showBaseSprite(bool show)
    {
        sprite.enabled = show;
        spriteAnimator.enabled = show;
        sprite.GetComponent<MeshRenderer>().enabled = show;

        if (show)
        {
            spriteAnimator.Play();
        }
    }

    /// <summary>
    /// Returns false when no clip matches the built name. blockState is stored first even then, so
    /// a later refresh can retry it. With placeQ, the clip plays at once only if no clip is
    /// current; otherwise the state waits in animStateQueue.
    /// </summary>
    public bool setBlockAnimation(BlockAnimationState animState, bool placeQ = false)
    {
        blockState = animState;
        string animName = makeAnimationName(blockState);
        tk2dSpriteAnimationClip clip = spriteAnimator.GetClipByName(animName);

        if (clip == null)
        {
            // Crackers keep their current clip when a name is missing; the other kinds fall back
            // to the "None" clip.
            if (dolKind == EN_DOL.CRACKER_BLUE || dolKind == EN_DOL.CRACKER_RED)
            {
                return false;
            }

            spriteAnimator.Play("None");
            return false;
        }

        if (placeQ == false)
        {
            playAnimation(clip);
        }
        else
        {
            if (spriteAnimator.CurrentClip == null)
            {
                playAnimation(clip);
            }
            else
            {
                animStateQueue.Add(animState);
            }
        }

        return true;
    }

    public void playAnimation(tk2dSpriteAnimationClip clip)
    {
        // FIRM clips put the block back at base depth, with the selection sprite one above.
        if (clip.name.EndsWith("FIRM"))
        {
            sprite.SortingOrder = IngameDefines.blockBaseDepth;
            selectedSprite.SortingOrder = IngameDefines.blockBaseDepth + 1;
        }

        spriteAnimator.Play(clip);
    }

    public void setSortingOrder(int order)
    {
        sprite.SortingOrder = order;
        selectedSprite.SortingOrder = order + 1;
    }

    public void showSelectImg(bool show)
    {
        // BONUS blocks never show the selection overlay.
        if (dolKind == EN_DOL.BONUS) return;

        selectedSprite.gameObject.SetActive(show);
    }

    #region Animation

    /// <summary>
    /// Besides building the name, this shows the base sprite for every kind except BONUS, so
    /// visibility follows dolKind on each call. Example: JUNK with vitalStat 2 and FIRM gives
    /// "JUNK_2_FIRM"; BAC1 with FIRM gives "BAC1_FIRM".
    /// </summary>
    public string makeAnimationName(BlockAnimationState animState)
    {
        // 블록 종류에따라 다른 애니메이션 함수.
        // CRACK애니는 블록종류가 가진 데이터에 따라 약간씩 다름. 갯수, 깨어지는 단계 등.
        string kindStr = dolKind.ToString();

        if (dolKind == EN_DOL.BONUS)
        {
            showBaseSprite(false);
        }
        else
        {
            showBaseSprite(true);
        }

        if (dolKind == EN_DOL.JUNK)
        {
            return string.Format("{0}_{1}_{2}", kindStr, vitalStat, animState.ToString());
        }
        else if (dolKind == EN_DOL.TITANIUM)
        {
            return string.Format("{0}_{1}_{2}", kindStr, vitalStat, animState.ToString());
        }
        else if (dolKind == EN_DOL.CRACKER_RED || dolKind == EN_DOL.CRACKER_BLUE)
        {
            return string.Format("{0}_{1}_{2}", kindStr, vitalStat, animState.ToString());
        }
        else if (dolKind == EN_DOL.MUSICNOTE)
        {
            return string.Format("{0}_{1}_{2}", kindStr, vitalStat, animState.ToString());
        }
        else
        {
            return string.Format("{0}_{1}", kindStr, animState.ToString());
        }
    }
    #endregion

    #region Initialize

    /// <summary>
    /// Must be called before any PlaySupply, which reads the shared supplyPosY.
    /// </summary>
    public static void InitSupplyPos(float posY)
    {
        supplyPosY = posY;
    }

    /// <summary>
    /// grade is used only by JUNK (0 or less becomes 2), MUSICNOTE (0 or less becomes 1) and the
    /// four cracker kinds (taken as is, even 0). The listed bomb and FEVER kinds keep whatever
    /// vitalStat they had before.
    /// </summary>
    void setupVitalStat(int grade)
    {
        switch (dolKind)
        {
            case EN_DOL.JUNK:
                if (grade <= 0)
                    grade = 2;

                vitalStat = grade;
                break;

            case EN_DOL.BAC1:
            case EN_DOL.BAC1_ARM:
                vitalStat = 2;
                break;
            case EN_DOL.BAC2:
            case EN_DOL.BAC2_ARM:
                vitalStat = 4;
                break;
            case EN_DOL.BAC3:
            case EN_DOL.BAC3_ARM:
                vitalStat = 6;
                break;
            case EN_DOL.BAC4:
            case EN_DOL.BAC4_ARM:
                vitalStat = 8;
                break;
            case EN_DOL.BAC5:
            case EN_DOL.BAC5_ARM:
                vitalStat = 10;
                break;

            case EN_DOL.BAC_MV:
            case EN_DOL.BAC_MV_ARM:
                vitalStat = 3;
                break;
            case EN_DOL.BAC_PD:
            case EN_DOL.BAC_PD_ARM:
                vitalStat = 5;
                break;

            case EN_DOL.BOSS1:
            case EN_DOL.BOSS2:
            case EN_DOL.BOSS3:
            case EN_DOL.BOSS4:
            case EN_DOL.BOSS5:
            case EN_DOL.BOSS6:
                vitalStat = 100;
                break;

            case EN_DOL.MUSICNOTE:
                if (grade <= 0)
                    grade = 1;

                vitalStat = grade;
                break;

            case EN_DOL.TITANIUM:
                vitalStat = 5;
                break;

            case EN_DOL.ELECTRON:
            case EN_DOL.BOMB_CUBE:
            case EN_DOL.BOMB_VERT:
            case EN_DOL.BOMB_HORZ:
            case EN_DOL.BOMB_SUPER:
            case EN_DOL.FEVER_F:
            case EN_DOL.FEVER_E:
            case EN_DOL.FEVER_V:
            case EN_DOL.FEVER_R:
                // No assignment here: these kinds carry over the previous vitalStat.
                break;
            case EN_DOL.CRACKER_RED:
            case EN_DOL.CRACKER_BLUE:
            case EN_DOL.CRACKER_TURN:
            case EN_DOL.CRACKER_THUNDER:
                vitalStat = grade;
                break;
            default:
                vitalStat = 10;
                break;
        }

        vitalFull = 10;
    }
    #endregion

    #region Set
    /// <summary>
    /// The order matters. The old kind is taken out of sparkBlockCount before dolKind changes,
    /// vitalStat is set before refreshAnimation so vital-based clip names are right, and
    /// setupExtraParticle then counts the new kind. A spark block reset to a spark kind ends with
    /// its count unchanged.
    /// </summary>
    public void setBlockType(EN_DOL dol, int grade, bool b_GenSound)
    {
        if (isSparkBlock())
        {
            decreaseSparkBlockCount();
        }

        this.dolKind = dol;
        if (b_GenSound)
        {
            genSound();
        }
        this.setupVitalStat(grade);
        this.refreshAnimation();

        setupBornEffect();
        setupExtraParticle(b_GenSound);
    }

    void setupBornEffect()
    {
        // Only KEYBOX has a birth effect.
        string effectName = null;
        switch (dolKind)
        {
            case EN_DOL.KEYBOX:
                effectName = "Characterbox_create_effect";
                break;
        }

        if (string.IsNullOrEmpty(effectName) == false)
        {
            GameObject effect = EffectHelper.instantiateEffect(effectName);
            effect.transform.localPosition = transform.localPosition;
        }
    }

    void setupExtraParticle(bool genSound)
    {
        // Removes any previous effect, so a block holds at most one.
        destroyExtraEffect();

        string effectName = null;
        // Snapshot taken before the increment, so the spark sound starts only when the count goes
        // from zero to positive and genSound is set.
        int oldEffectCount = GameManager.instance.sparkBlockCount;
        switch (dolKind)
        {
            case EN_DOL.MUSICNOTE:
                effectName = "Particle_noteitem_bubble";
                break;
            case EN_DOL.BOMB_VERT:
                // BOMB_HORZ shows this spark but is not a spark block, so it is not counted.
                effectName = "Cubebomb_spark";
                break;
            case EN_DOL.BOMB_HORZ:
                effectName = "Cubebomb_spark";
                break;
            case EN_DOL.BOMB_SUPER:
                effectName = "Superbomb_spark";
                break;
            case EN_DOL.BOMB_CUBE:
                effectName = "Cubebomb_spark";
                break;
            case EN_DOL.BOMB_THREEVERT:
                effectName = "SbsBomb_spark";
                break;
            case EN_DOL.RANDOMBOX:
                effectName = "Particle_randombox";
                break;
            case EN_DOL.BONUS:
                effectName = "Star360_create";
                break;

        }

        if (isSparkBlock())
        {
            GameManager.instance.sparkBlockCount++;
            if (oldEffectCount == 0 && GameManager.instance.sparkBlockCount > 0)
            {
                if (genSound)
                {
                    SoundManager.instance.PlaySound("game_bomb_spark", true);
                }
            }
        }

        if (string.IsNullOrEmpty(effectName) == false)
        {
            extraEffect = EffectHelper.instantiateEffect(effectName);
            extraEffect.transform.localPosition = transform.localPosition;
        }
    }

    /// <summary>
    /// Only these four kinds take part in sparkBlockCount.
    /// </summary>
    public bool isSparkBlock()
    {
        if (dolKind == EN_DOL.BOMB_VERT || dolKind == EN_DOL.BOMB_CUBE || dolKind == EN_DOL.BOMB_THREEVERT || dolKind == EN_DOL.BOMB_SUPER)
        {
            return true;
        }

        return false;
    }

    public int getIceStat()
    {
        return this.iceStat;
    }

    public int getChainStat()
    {
        return this.chainStat;
    }

    public int GetPaperBoxStat()
    {
        return this.paperBoxStat;
    }

    public int GetMetalBoxStat()
    {
        return this.metalBoxStat;
    }
      
    public bool IsCrushException()
    {
        // True when either box counter is above zero.
        return (this.paperBoxStat > 0 || this.metalBoxStat > 0);
    }
    public void setVital(int vt)
    {
        vitalFull = vitalStat = vt;
    }

    public int getVitalStat()
    {
        return this.vitalStat;
    }

    /// <summary>
    /// Returns false once vitalStat is 0 or less, true otherwise; the block is not removed here.
    /// The damage is applied before the kind-specific effects, which read the new value.
    /// </summary>
    public bool dealDamage(int dm)
    {
        // 죽어도 바로 삭제는 하지 않는다. 애니메이션 등이 모두 끝나고 터트려야함. Board에서 관리한다
        vitalStat -= dm;
        gameObject.transform.rotation = Quaternion.identity;
        switch (dolKind)
        {
            case EN_DOL.JUNK:
            {
                // The step effect and sound play only while the brick survives the hit.
                if (vitalStat >= 1)
                {
                    GameObject effect = EffectHelper.instantiateEffect("Brick_destroy_step");
                    effect.transform.localPosition = transform.localPosition;
                    SoundManager.instance.PlaySound("game_block_brick");
                }
            }
            break;

            case EN_DOL.BAC1:
            case EN_DOL.BAC2:
            case EN_DOL.BAC3:
            case EN_DOL.BAC4:
            case EN_DOL.BAC5:
                // A remainder of 1 counts as destroyed. Example: BAC2 at 4 hit by 3 drops to 1,
                // snaps to 0 and returns false.
                if (vitalStat == 1) vitalStat = 0;
            break;

            case EN_DOL.BAC_MV:
            case EN_DOL.BAC_PD:
            break;

            case EN_DOL.BOSS1:
            case EN_DOL.BOSS2:
            case EN_DOL.BOSS3:
            case EN_DOL.BOSS4:
            case EN_DOL.BOSS5:
            case EN_DOL.BOSS6:
            break;

            case EN_DOL.TITANIUM:
            {
                if (vitalStat >= 1)
                {
                    SoundManager.instance.PlaySound("game_block_steel");

                    GameObject effect = EffectHelper.instantiateEffect("Iron_destroy_step");
                    effect.transform.localPosition = transform.localPosition;
                    foreach (Transform child in effect.transform)
                    {
                        // Shows only the child matching the remaining vitalStat. Example: 5 hit by
                        // 1 leaves 4, which activates "Particle_spake04" and hides the rest.
                        string spakeName = string.Format("Particle_spake0{0}", vitalStat);
                        if (child.name == spakeName)
                        {
                            child.gameObject.SetActive(true);
                        }
                        else
                        {
                            child.gameObject.SetActive(false);
                        }
                    }
                }
            }
            break;

            default:
            break;
        }

        // Replays the stored state so vital-based clip names change with the damage.
        refreshAnimation();

        if (vitalStat <= 0)
            return false;

        return true;
    }

    /// <summary>
    /// fall changes nothing else, and other values are only stored. firm plays the dim effect and
    /// FIRM at once when idle; while the block is moving, FIRM is queued and the effect waits for
    /// onMoveEnd or onSupplyEnd.
    /// </summary>
    public void SetFirm(FirmType firm)
    {
        isFirm = firm;

        switch (isFirm)
        {
            case FirmType.fall:
            break;

            case FirmType.firm:
            {
                bool placeQ = false;
                if (isBlockMoving)
                {
                    placeQ = true;
                }

                if (placeQ == false)
                {
                    doFirmEffect();
                }

                setBlockAnimation(BlockAnimationState.FIRM, placeQ);
            }
            break;
        }
    }

    /// <summary>
    /// Plays without queueing, so the current clip is cut off.
    /// </summary>
    void refreshAnimation()
    {
        this.setBlockAnimation(blockState);
    }

    public void destroyExtraEffect()
    {
        if (this.extraEffect != null)
        {
            Destroy(this.extraEffect);
            // Cleared after Destroy, so repeated calls do nothing.
            this.extraEffect = null;
        }
    }

    /// <summary>
    /// Must be balanced with the increment in setupExtraParticle; reaching zero stops the spark
    /// sound.
    /// </summary>
    void decreaseSparkBlockCount()
    {
        GameManager.instance.sparkBlockCount--;

        if (GameManager.instance.sparkBlockCount == 0)
        {
            SoundManager.instance.StopSound("game_bomb_spark");
        }
    }

    #endregion

    #region Moving

    private void destroyBlock()
    {
        // Runs while dolKind is still set, so the right explosion sound plays and the spark count
        // drops.
        destroySound();
        isFirm = FirmType.none;
        this.transform.localScale = Vector3.one;
        destroyExtraEffect();
        Destroy(this.gameObject);
    }

    public void Burst()
    {
        destroyBlock();
    }

    public void PlayBlackHole(Vector3 toPos, float tm)
    {
        currPos = toPos;
        // Finishes pending tweens with their callbacks before starting the pull toward toPos; the
        // block is destroyed when this tween completes.
        transform.DOComplete(true);
        var tw = transform.DOMove(toPos, tm, true);
        tw.OnComplete(this.Burst);
    }

    /// <summary>
    /// moveAnim false keeps the current clip. The third DOMove argument enables snapping here,
    /// unlike PlaySupply.
    /// </summary>
    public void PlayMove(Vector3 toPos, float tm, bool scaleDown, bool moveAnim)
    {
        isBlockMoving = true;

        currPos = toPos;

        if (moveAnim)
        {
            setBlockAnimation(BlockAnimationState.MOVE);
        }

        // Pending tweens are completed with their callbacks before the new move is created.
        transform.DOComplete(true);

        var tw = transform.DOMove(toPos, tm, true);
        tw.OnComplete(this.onMoveEnd);
    }

    /// <summary>
    /// Snaps to currPos to remove any tween drift, then completes a FIRM that SetFirm deferred: dim
    /// effect plus one queued state.
    /// </summary>
    private void onMoveEnd()
    {
        isBlockMoving = false;

        transform.position = currPos;

        if (isFirm == FirmType.firm)
        {
            if (animStateQueue.Count > 0)
            {
                doFirmEffect();
                BlockAnimationState nextState = animStateQueue[0];
                animStateQueue.RemoveAt(0);
                setBlockAnimation(nextState);
            }
        }
    }

    /// <summary>
    /// Same as onMoveEnd for firm blocks; a block that is not firm gets a landing effect at currPos
    /// instead.
    /// </summary>
    private void onSupplyEnd()
    {
        isBlockMoving = false;

        transform.position = currPos;

        if (isFirm == FirmType.firm)
        {
            if (animStateQueue.Count > 0)
            {
                doFirmEffect();
                BlockAnimationState nextState = animStateQueue[0];
                animStateQueue.RemoveAt(0);
                setBlockAnimation(nextState);
            }
        }
        else
        {
            GameObject effect = EffectHelper.instantiateEffect("Destroy_block_castanets");
            effect.transform.localPosition = currPos;
        }
    }

    void doFirmEffect()
    {
        // BONUS and MUSICNOTE blocks get no dim effect.
        if (dolKind == EN_DOL.BONUS || dolKind == EN_DOL.MUSICNOTE)
            return;

        GameObject effect = EffectHelper.instantiateEffect("Particle_block_dim");
        effect.transform.localPosition = transform.position;
    }

    /// <summary>
    /// Starts above the target column at supplyPosY and drops for 0.5s. A firm supply skips the
    /// MOVE clip and the landing effect by ending in onMoveEnd.
    /// </summary>
    public void PlaySupply(Vector3 toPos, bool firm)
    {
        isBlockMoving = true;

        transform.position = new Vector3(toPos.x, supplyPosY, 0.0f);
        transform.DOComplete(true);
        currPos = toPos;

        if (firm == false)
        {
            setBlockAnimation(BlockAnimationState.MOVE);
            var tw = transform.DOMove(toPos, 0.5f, false);
            tw.OnComplete(this.onSupplyEnd);
        }
        else
        {
            var tw = transform.DOMove(toPos, 0.5f, false);
            tw.OnComplete(this.onMoveEnd);
        }

    }

    /// <summary>
    /// Only swaps dolKind; vitalStat and the clip stay as they are until the next refresh.
    /// </summary>
    public void RemoveArmor(EN_DOL toStat)
    {
        dolKind = toStat;
    }

    public void InitPosition(Vector3 _pos)
    {
        transform.position = _pos;
        currPos = _pos;
    }

    /// <summary>
    /// Needs an active GameManager, since the coroutine runs on it.
    /// </summary>
    public void doPassingAnimation(Vector3 targetPos)
    {
        GameManager gm = GameManager.instance;
        isBlockMoving = true;

        passingCoroutine = gm.StartCoroutine(passingAnim(targetPos));
    }

    /// <summary>
    /// Does nothing unless a passing coroutine is running. Otherwise it finishes the tweens, stops
    /// the coroutine and puts the block at currPos, which already holds the target.
    /// </summary>
    public void stopPassingAnimation()
    {
        if (passingCoroutine != null)
        {
            transform.DOComplete(true);
            GameManager.instance.StopCoroutine(passingCoroutine);
            transform.position = currPos;
            gameObject.SetActive(true);
            passingCoroutine = null;
            isBlockMoving = false;
        }
    }

    /// <summary>
    /// Collects the PASSING_DOWN tiles in this column between the start row and the target row,
    /// then plays effect 0 on the top tile of each run and effect 1 on the bottom tile while the
    /// block shrinks to 0.85, moves for 0.333s and grows back. The waits add up to 0.066 + 0.1 +
    /// 0.1 + 0.133 = 0.399s.
    /// </summary>
    IEnumerator passingAnim(Vector3 targetPos)
    {
        GameManager gm = GameManager.instance;

        Vector2 tileEffectUpIdx = Board.positionToIdx(transform.localPosition);
        Vector2 tileEffectDownIdx = Board.positionToIdx(targetPos);
        int startIdxY = (int)tileEffectUpIdx.y;
        int endIdxY   = (int)tileEffectDownIdx.y;

        Debug.Log("startIdxY = " + startIdxY + " ,,, endIdxY = " + endIdxY);

        List<Vector2> list_PassingTilePos = new List<Vector2>();

        {
            // Runs from the start row down to, but not including, the target row. Example: start
            // 7, end 3 checks rows 7, 6, 5 and 4.
            for (int i = startIdxY; i > endIdxY; i--) // 부숴지는 타일을 리스트에 넣어뒀다가 이펙트를 넣어줘야함 
            {
                if (gm.board.cells[(int)tileEffectUpIdx.x, i].tile.tileType == EN_TILE.PASSING_DOWN)
                {
                    Debug.Log("PassingY = " + i);
                    list_PassingTilePos.Add(new Vector2(tileEffectUpIdx.x, i));
                }
            }
        }

        transform.DOComplete(true);
        // Set before moving, so stopPassingAnimation snaps to the target.
        currPos = targetPos;

        SoundManager.instance.PlaySound("game_block_pipe");

        for (int i = 0; i < list_PassingTilePos.Count; i++)
        {
            // Skipped when the cell at y+1 is also PASSING_DOWN, so only the first tile of a run
            // starts effect 0.
            if (gm.board.cells[(int)list_PassingTilePos[i].x, ((int)list_PassingTilePos[i].y) + 1] != null && gm.board.cells[(int)list_PassingTilePos[i].x, ((int)list_PassingTilePos[i].y) + 1].tile.tileType == EN_TILE.PASSING_DOWN)
            {                
                continue;
            }

            gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y].tile.passingEffectSpriteAnimator[0].gameObject.SetActive(true);
            gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y].tile.passingEffectSpriteAnimator[0].Play("Passing_Effect");
        }

        yield return new WaitForSeconds(0.066f);

        transform.DOMove(targetPos, 0.333f, false);
        transform.DOScale(0.85f, 0.1f);

        yield return new WaitForSeconds(0.100f);

        for (int i = 0; i < list_PassingTilePos.Count; i++)
        {
            gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y].tile.passingEffectSpriteAnimator[0].gameObject.SetActive(false);

            // Effect 0 is hidden on every tile, but effect 1 starts only where the cell at y-1 is
            // not PASSING_DOWN, the last tile of a run.
            if (gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y - 1] != null && gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y - 1].tile.tileType == EN_TILE.PASSING_DOWN)
            {
                continue;
            }

            gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y].tile.passingEffectSpriteAnimator[1].gameObject.SetActive(true);
            gm.board.cells[(int)list_PassingTilePos[i].x, (int)list_PassingTilePos[i].y].tile.passingEffectSpriteAnimator[1].Play("Passing_Effect");
        }

        yield return new WaitForSeconds(0.100f);
        transform.DOScale(1.00f, 0.133f);
        yield return new WaitForSeconds(0.133f);

        isBlockMoving = false;
        passingCoroutine = null;

        // Effects are hidden only after the flags are cleared, once the whole sequence has
        // finished.
        foreach (var pos in list_PassingTilePos)
        {
            gm.board.cells[(int)pos.x, (int)pos.y].tile.AllHidePassingEffect();
        }
    }

    /// <summary>
    /// Kinds not listed here are destroyed silently.
    /// </summary>
    private void destroySound()
    {
        if (isSparkBlock())
        {
            decreaseSparkBlockCount();
        }

        switch (dolKind)
        {
            case EN_DOL.BOMB_SUPER:
                SoundManager.instance.PlaySound("game_redbomb_explosion");
                break;
            case EN_DOL.BOMB_VERT:
                SoundManager.instance.PlaySound("game_heightbomb_explosion");
                break;
            case EN_DOL.BOMB_CUBE:
                SoundManager.instance.PlaySound("game_blackbomb_explosion");
                break;
            case EN_DOL.KEYBOX:
                SoundManager.instance.PlaySound("game_score_plus", false, 0.2f); 
                break;
            case EN_DOL.NUCLEAR:
                SoundManager.instance.PlaySound("bs_ctbomb_use");
                break;
            case EN_DOL.CRACKER_RED:
            case EN_DOL.CRACKER_BLUE:
                SoundManager.instance.PlaySound("game_block_cracker");
                break;
            case EN_DOL.BOMB_THREEVERT:
                SoundManager.instance.PlaySound("game_bombstar_explosion");
                break;
        }
    }

    /// <summary>
    /// Called from setBlockType only when b_GenSound is set, after dolKind is updated.
    /// </summary>
    private void genSound()
    {
        switch (dolKind)
        {
            case EN_DOL.BOMB_CUBE:
            case EN_DOL.BOMB_VERT:
            case EN_DOL.BOMB_HORZ:
            case EN_DOL.BOMB_SUPER:
            case EN_DOL.BOMB_THREEVERT:
                SoundManager.instance.PlaySound("game_bomb_drop");
                break;
            case EN_DOL.KEYBOX:
                SoundManager.instance.PlaySound("game_key");
                break;
            case EN_DOL.COIN_BOX:
                SoundManager.instance.PlaySound("game_skill_coinblock");
                break;
            case EN_DOL.RANDOMBOX:
                SoundManager.instance.PlaySound("game_skill_randombox");
                break;
        }
    }

    #endregion
}
