/// <summary>
/// Reasons for the end; NA is 0, so an unset EndReason equals NA.
/// </summary>
public enum EndReason
{
    NA = 0,
    TurnEnd,
    NoRoom,
    NoTime
}
