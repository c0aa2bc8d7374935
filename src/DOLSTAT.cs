// State of a board cell.
public static class DOLSTAT
{
    public const int NONE = 0;      // empty cell a shape can use
    public const int EXIST = 1;     // a block is on the cell
    public const int WALL = 2;      // no tile: not part of the board
}
