using UnityEngine;
using System.Collections.Generic;

// The shapes of a stage: the current one (cnst0), the next ones drawn in order from the level's
// supply list (cycled), the pocket, and where the current shape fits.
// Rules:
// - A shape is placed by its anchor cell (bottom-left of its cells); it fits where every one of
//   its cells is an empty board cell.
// - Composite level shapes alternate between their members each time they are drawn (SZ4: S4,
//   Z4, S4 ...); level shapes with no cells of their own use the nearest basic shape.
// - The pocket keeps one shape aside; using it makes it the current shape and puts the current
//   one back in front of the queue.
public class ShapeManager
{
    public IN_STAT inputStatus = IN_STAT.BLOCK;
    public int optCnst = EN_OPT.NA;

    public EN_CNST cnst0 = EN_CNST.NA;              // current shape
    public EN_CNST pocketBlock = EN_CNST.NA;

    // recommended (first fitting) anchor of the current shape, shown by the tiles' hit layer
    public bool hasRcdPosition;
    public Vector2 rcdPosition;

    List<LevelShapeType> supply = new List<LevelShapeType>();
    int supplyIdx;
    int drawCount;
    List<EN_CNST> queue = new List<EN_CNST>();      // queue[0] is the next shape
    EN_CNST[] windows = new EN_CNST[2];             // pending [current, next] of ModifyCnstWindow
    bool[] windowChanged = new bool[2];
    List<Vector2> shownHit = new List<Vector2>();

    GameManager gm;

    public ShapeManager(GameManager manager)
    {
        gm = manager;
    }

    #region Shapes

    static readonly Dictionary<EN_CNST, int[]> shapeCells = new Dictionary<EN_CNST, int[]>
    {
        // x0, y0, x1, y1 ... from the anchor (bottom-left), y upward
        { EN_CNST.D1, new int[] { 0,0 } },
        { EN_CNST.I2, new int[] { 0,0, 0,1 } },
        { EN_CNST.I3, new int[] { 0,0, 0,1, 0,2 } },
        { EN_CNST.V3, new int[] { 0,0, 1,0, 0,1 } },
        { EN_CNST.O4, new int[] { 0,0, 1,0, 0,1, 1,1 } },
        { EN_CNST.S4, new int[] { 0,0, 1,0, 1,1, 2,1 } },
        { EN_CNST.Z4, new int[] { 1,0, 2,0, 0,1, 1,1 } },
        { EN_CNST.J4, new int[] { 0,0, 1,0, 1,1, 1,2 } },
        { EN_CNST.L4, new int[] { 0,0, 1,0, 0,1, 0,2 } },
        { EN_CNST.S5, new int[] { 0,0, 1,0, 1,1, 1,2, 2,2 } },
        { EN_CNST.Z5, new int[] { 1,0, 2,0, 1,1, 0,2, 1,2 } },
        { EN_CNST.J5, new int[] { 0,0, 1,0, 2,0, 2,1, 2,2 } },
        { EN_CNST.L5, new int[] { 0,0, 1,0, 2,0, 0,1, 0,2 } },
        { EN_CNST.U5, new int[] { 0,0, 1,0, 2,0, 0,1, 2,1 } },
        { EN_CNST.O6, new int[] { 0,0, 1,0, 2,0, 0,1, 1,1, 2,1 } },
    };

    public static List<Vector2> getCells(EN_CNST cnst)
    {
        int[] c;
        if (shapeCells.TryGetValue(cnst, out c) == false)
            c = (cnst == EN_CNST.NA) ? new int[0] : shapeCells[EN_CNST.D1];   // bombs: one cell

        List<Vector2> list = new List<Vector2>();
        for (int i = 0; i < c.Length; i += 2)
            list.Add(new Vector2(c[i], c[i + 1]));
        return list;
    }

    // kind of the blocks a shape puts on the board
    public static EN_DOL getDolKind(EN_CNST cnst)
    {
        switch (cnst)
        {
            case EN_CNST.BOMB_CUBE:      return EN_DOL.BOMB_CUBE;
            case EN_CNST.BOMB_SUPER:     return EN_DOL.BOMB_SUPER;
            case EN_CNST.BOMB_THREEVERT: return EN_DOL.BOMB_THREEVERT;
            case EN_CNST.BOMB_VERT:      return EN_DOL.BOMB_VERT;
            case EN_CNST.BOMB_HORZ:      return EN_DOL.BOMB_HORZ;
        }
        return EN_DOL.NORMAL;
    }

    public static bool isBombCnst(EN_CNST cnst)
    {
        return getDolKind(cnst) != EN_DOL.NORMAL;
    }

    EN_CNST toCnst(LevelShapeType type)
    {
        bool odd = (drawCount++ % 2) == 1;
        switch (type)
        {
            case LevelShapeType.SZ4:  return odd ? EN_CNST.Z4 : EN_CNST.S4;
            case LevelShapeType.SZ5:  return odd ? EN_CNST.Z5 : EN_CNST.S5;
            case LevelShapeType.JL4:  return odd ? EN_CNST.L4 : EN_CNST.J4;
            case LevelShapeType.JL5:  return odd ? EN_CNST.L5 : EN_CNST.J5;
            case LevelShapeType.SZI2: return odd ? EN_CNST.Z4 : EN_CNST.S4;
            case LevelShapeType.JLI2: return odd ? EN_CNST.L4 : EN_CNST.J4;
            case LevelShapeType.ANY4: return new EN_CNST[] { EN_CNST.O4, EN_CNST.S4, EN_CNST.Z4, EN_CNST.J4, EN_CNST.L4 }[(drawCount - 1) % 5];
            case LevelShapeType.CubeBomb:          return EN_CNST.BOMB_CUBE;
            case LevelShapeType.CubeSuperBomb:     return EN_CNST.BOMB_SUPER;
            case LevelShapeType.ThreeVerticalBomb: return EN_CNST.BOMB_THREEVERT;
            case LevelShapeType.VerticalBomb:      return EN_CNST.BOMB_VERT;
            case LevelShapeType.HorizontalBomb:    return EN_CNST.BOMB_HORZ;
            case LevelShapeType.I23:
            case LevelShapeType.VI3:
            case LevelShapeType.OI3: return EN_CNST.I3;
            case LevelShapeType.VI2:
            case LevelShapeType.OI2: return EN_CNST.I2;
            case LevelShapeType.VO4: return EN_CNST.O4;
        }

        EN_CNST cnst;
        if (System.Enum.TryParse(type.ToString(), out cnst))
            return cnst;

        return EN_CNST.D1;  // CoolTimeDec..: a single block
    }

    #endregion

    #region Supply

    public void init(int[] levelShapes)
    {
        supply.Clear();
        if (levelShapes != null)
        {
            foreach (int s in levelShapes)
                supply.Add((LevelShapeType)s);
        }
        if (supply.Count == 0)
            supply.Add(LevelShapeType.D1);

        supplyIdx = 0;
        drawCount = 0;
        queue.Clear();
        pocketBlock = EN_CNST.NA;
        cnst0 = drawNext();
        FindRcdPositionAgain();
        refreshNextblockSprite();
    }

    EN_CNST drawNext()
    {
        if (queue.Count > 0)
        {
            EN_CNST c = queue[0];
            queue.RemoveAt(0);
            return c;
        }

        LevelShapeType type = supply[supplyIdx];
        supplyIdx = (supplyIdx + 1) % supply.Count;
        return toCnst(type);
    }

    public EN_CNST getNextCnst()
    {
        if (queue.Count == 0)
            queue.Add(drawNext());

        return queue[0];
    }

    // the current shape is used: the next one becomes current
    public void changeCurrentCnst()
    {
        cnst0 = drawNext();
        FindRcdPositionAgain();
        refreshNextblockSprite();
    }

    // distinct basic shapes of the level's supply, at most 7 (block change item)
    public List<EN_CNST> getBasicCnstList()
    {
        List<EN_CNST> list = new List<EN_CNST>();
        int saveDraw = drawCount;
        foreach (LevelShapeType type in supply)
        {
            EN_CNST c = toCnst(type);
            if (isBombCnst(c) == false && list.Contains(c) == false && list.Count < 7)
                list.Add(c);
        }
        drawCount = saveDraw;
        return list;
    }

    public void ModifyCnstWindow(int slot, EN_CNST cnst, bool changed)
    {
        if (slot < 0 || slot >= windows.Length)
            return;

        if (windowChanged[0] == false && windowChanged[1] == false)
        {
            windows[0] = cnst0;
            windows[1] = getNextCnst();
        }
        windows[slot] = cnst;
        windowChanged[slot] = changed;
    }

    // Makes the shapes given to ModifyCnstWindow current / next.
    public void ApplyCnstWindows()
    {
        if (windowChanged[0])
            cnst0 = windows[0];
        if (windowChanged[1])
        {
            getNextCnst();
            queue[0] = windows[1];
        }

        windowChanged[0] = windowChanged[1] = false;
        refreshNextblockSprite();
    }

    // A shape given to the player now (a booster's bomb): it becomes current, the current one is next.
    public void insertCurrent(EN_CNST cnst)
    {
        queue.Insert(0, cnst0);
        cnst0 = cnst;
        FindRcdPositionAgain();
        refreshNextblockSprite();
    }

    public void ClearOptCnst()
    {
        optCnst = EN_OPT.NA;
    }

    public void refreshNextblockSprite()
    {
        if (gm.blockUI != null)
            gm.blockUI.setBlocks(cnst0, getNextCnst());
    }

    #endregion

    #region Pocket

    public void setPocketBlock()
    {
        pocketBlock = cnst0;
    }

    public bool isPocketEnable()
    {
        return pocketBlock != EN_CNST.NA && inputStatus == IN_STAT.READY;
    }

    public void applyPocket()
    {
        if (pocketBlock == EN_CNST.NA)
            return;

        queue.Insert(0, cnst0);
        cnst0 = pocketBlock;
        pocketBlock = EN_CNST.NA;
        FindRcdPositionAgain();
    }

    #endregion

    #region Space

    public bool canPlace(EN_CNST cnst, int ax, int ay)
    {
        List<Vector2> c = getCells(cnst);
        if (c.Count == 0)
            return false;

        foreach (Vector2 v in c)
        {
            if (gm.board.isEmpty(ax + (int)v.x, ay + (int)v.y) == false)
                return false;
        }
        return true;
    }

    // first anchor (from the bottom row, left to right) where the shape fits
    public bool findSpace(EN_CNST cnst, out Vector2 anchor)
    {
        for (int y = 0; y < IngameDefines.ySize; ++y)
        for (int x = 0; x < IngameDefines.xSize; ++x)
        {
            if (canPlace(cnst, x, y))
            {
                anchor = new Vector2(x, y);
                return true;
            }
        }
        anchor = Vector2.zero;
        return false;
    }

    public bool isExistSpace(EN_CNST cnst)
    {
        Vector2 anchor;
        return findSpace(cnst, out anchor);
    }

    // Finds where the current shape fits again and shows it on the tiles' hit layer.
    public void FindRcdPositionAgain()
    {
        gm.board.showHitLayer(shownHit, false);
        shownHit.Clear();

        hasRcdPosition = findSpace(cnst0, out rcdPosition);
        if (hasRcdPosition == false)
            return;

        foreach (Vector2 v in getCells(cnst0))
            shownHit.Add(rcdPosition + v);
        gm.board.showHitLayer(shownHit, true);
    }

    #endregion
}
