// Item option the shape manager is pointing at; NA when none.
public static class EN_OPT
{
    public const int NA = 0;
}
