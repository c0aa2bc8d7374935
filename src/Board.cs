using UnityEngine;
using System.Collections.Generic;

// The play field: IngameDefines.xSize x ySize cells, each over a Tile, some holding a Block.
// Index (x, y): x = column from the left, y = row from the bottom. The board is centred on the
// origin of its space, one cell every IngameDefines.gap.
public class Board : MonoBehaviour
{
    public Transform borderRoot;       // the board's frame
    public Transform tileRoot;
    public Transform blockRoot;

    [System.NonSerialized]
    public CellInfo[,] cells;

    // bounds of the cells that have a tile
    public int validTop;
    public int validBtm;
    public int validLeft;
    public int validRight;

    GameObject tilePrefab;
    GameObject blockPrefab;

    #region Position

    public static Vector3 idxToPosition(int x, int y)
    {
        return new Vector3((x - (IngameDefines.xSize - 1) * 0.5f) * IngameDefines.gap,
                           (y - (IngameDefines.ySize - 1) * 0.5f) * IngameDefines.gap, 0f);
    }

    public static Vector3 idxToPosition(Vector2 idx)
    {
        return idxToPosition((int)idx.x, (int)idx.y);
    }

    public static Vector2 positionToIdx(Vector3 pos)
    {
        float x = pos.x / IngameDefines.gap + (IngameDefines.xSize - 1) * 0.5f;
        float y = pos.y / IngameDefines.gap + (IngameDefines.ySize - 1) * 0.5f;
        return new Vector2(Mathf.Round(x), Mathf.Round(y));
    }

    #endregion

    #region Setup

    // tiles: TileType per cell (index y * xSize + x), null = every cell a normal tile.
    // blocks: EN_DOL per cell, -1 = none; the level's blocks drop in from above the board.
    public void init(int[] tiles, int[] blocks)
    {
        int xs = IngameDefines.xSize, ys = IngameDefines.ySize;
        tilePrefab = Resources.Load<GameObject>("Prefabs/Ingame/Tile");
        blockPrefab = Resources.Load<GameObject>("Prefabs/Ingame/Block");

        cells = new CellInfo[xs, ys];
        validLeft = xs; validRight = -1; validBtm = ys; validTop = -1;

        for (int y = 0; y < ys; ++y)
        for (int x = 0; x < xs; ++x)
        {
            int i = y * xs + x;
            TileType type = (tiles != null && i < tiles.Length) ? (TileType)tiles[i] : TileType.NormalTile;

            CellInfo cell = new CellInfo();
            cell.x = x;
            cell.y = y;
            cell.tile = createTile(x, y, type);
            cell.dolStat = (type == TileType.EmptyTile) ? DOLSTAT.WALL : DOLSTAT.NONE;
            cells[x, y] = cell;

            if (cell.dolStat != DOLSTAT.WALL)
            {
                validLeft = Mathf.Min(validLeft, x);
                validRight = Mathf.Max(validRight, x);
                validBtm = Mathf.Min(validBtm, y);
                validTop = Mathf.Max(validTop, y);
            }
        }

        Block.InitSupplyPos(idxToPosition(0, ys).y + IngameDefines.gap);

        if (blocks == null)
            return;

        for (int i = 0; i < blocks.Length && i < xs * ys; ++i)
        {
            int x = i % xs, y = i / xs;
            if (blocks[i] >= 0 && cells[x, y].dolStat == DOLSTAT.NONE)
            {
                Block block = createBlock(x, y, (EN_DOL)blocks[i], 0);
                block.PlaySupply(idxToPosition(x, y), true);
                block.SetFirm(FirmType.firm);
            }
        }
    }

    Tile createTile(int x, int y, TileType type)
    {
        GameObject obj = (tilePrefab != null) ? Instantiate(tilePrefab, tileRoot) : new GameObject();
        obj.name = string.Format("Tile_{0}_{1}", x, y);
        obj.transform.position = idxToPosition(x, y);

        Tile tile = obj.GetComponent<Tile>();
        tile.SetTileIdx(y);
        tile.showHitLayer(false);
        tile.showSpaceLayer(false);
        if (type == TileType.EmptyTile)
            tile.makeEmptyTile();
        else
            tile.setSprite(type);

        return tile;
    }

    // Puts a new block of the kind on the cell; the caller places it (InitPosition / PlayMove / PlaySupply).
    public Block createBlock(int x, int y, EN_DOL kind, int grade, bool genSound = false)
    {
        GameObject obj = (blockPrefab != null) ? Instantiate(blockPrefab, blockRoot) : new GameObject();
        obj.name = string.Format("Block_{0}_{1}", x, y);

        Block block = obj.GetComponent<Block>();
        block.idx = y * IngameDefines.xSize + x;
        block.setBlockType(kind, grade, genSound);
        block.setSortingOrder(IngameDefines.blockBaseDepth);

        CellInfo cell = cells[x, y];
        cell.block = block;
        cell.dolStat = DOLSTAT.EXIST;
        return block;
    }

    #endregion

    #region Cells

    public CellInfo getCellInfo(int x, int y)
    {
        if (isInside(x, y) == false)
            return null;

        return cells[x, y];
    }

    public static bool isInside(int x, int y)
    {
        return x >= 0 && y >= 0 && x < IngameDefines.xSize && y < IngameDefines.ySize;
    }

    // a board cell (has a tile) with no block
    public bool isEmpty(int x, int y)
    {
        return isInside(x, y) && cells[x, y].dolStat == DOLSTAT.NONE;
    }

    // every board cell of the row holds a block (a row with no board cell is never full)
    public bool isRowFull(int y)
    {
        bool any = false;
        for (int x = 0; x < IngameDefines.xSize; ++x)
        {
            int st = cells[x, y].dolStat;
            if (st == DOLSTAT.NONE)
                return false;
            if (st == DOLSTAT.EXIST)
                any = true;
        }
        return any;
    }

    // Takes the block off the cell and bursts it.
    public void removeBlock(int x, int y)
    {
        CellInfo cell = cells[x, y];
        if (cell.block == null)
            return;

        GameObject effect = EffectHelper.instantiateEffect("Destroy_block_castanets");
        effect.transform.localPosition = idxToPosition(x, y);

        cell.block.Burst();
        cell.block = null;
        cell.dolStat = DOLSTAT.NONE;
    }

    public List<CellInfo> getEmptyCells()
    {
        List<CellInfo> list = new List<CellInfo>();
        for (int y = 0; y < IngameDefines.ySize; ++y)
        for (int x = 0; x < IngameDefines.xSize; ++x)
            if (cells[x, y].dolStat == DOLSTAT.NONE)
                list.Add(cells[x, y]);
        return list;
    }

    // Passing tiles draw over the blocks; a lower row draws over the row above it.
    public int computePassingTileDepth(int y)
    {
        return IngameDefines.blockBaseDepth + 2 + (IngameDefines.ySize - y);
    }

    public void showHitLayer(List<Vector2> idxs, bool show)
    {
        foreach (Vector2 idx in idxs)
        {
            CellInfo cell = getCellInfo((int)idx.x, (int)idx.y);
            if (cell != null)
                cell.tile.showHitLayer(show);
        }
    }

    #endregion
}
