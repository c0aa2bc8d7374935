/// <summary>
/// Fifteen animation states numbered 0 to 14 in declared order; IDLE is 0, so it is the default.
/// </summary>
public enum GachaAnimationType
{
    IDLE,           
    START,          
    WAIT,           
    GETGOLD,        
    GETGRAY,        
    RESULT,         
    EXP,            
    BREAK,          
    COIN,
    END,
    BREAKCOIN,
    Egg_g3,
    Egg_g4,
    SUPER,
    TEN_PLUS,
}
