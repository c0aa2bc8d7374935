/// <summary>
/// Two values, STAGE (0) and STAR (1); an unset value reads as STAGE.
/// </summary>
public enum FriendTableType
{
    STAGE,
    STAR
}
