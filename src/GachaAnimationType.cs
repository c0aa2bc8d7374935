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
}
