// Board constants. Positions are in the board's pixel space (one cell = gap).
public static class IngameDefines
{
    public static int xSize = 8;
    public static int ySize = 10;

    public static float gap = 80f;
    public static float halfGap = 40f;

    public static int blockBaseDepth = 10;
    public static int maxStarCnt = 3;
}
