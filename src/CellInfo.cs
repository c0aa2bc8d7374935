// One board cell: its tile, the block on it and its state (DOLSTAT).
public class CellInfo
{
    public int x;
    public int y;
    public Tile tile;
    public Block block;
    public int dolStat = DOLSTAT.NONE;
    public bool lit;            // lit by a burst (LIGHT goal)
}
