/*
 * The equip pair the character scene sends from its selection menu: the reply names the character
 * now in use, which the lobby and the stages show from then on.
 */
using System.Collections.Generic;

public class ToS_usecharacter : ToS_UBase {                                     // 캐릭터 장착
    public string charCode;
}

public class ToC_usecharacter : ToC_UBase {
    public string curCharCode;
}
