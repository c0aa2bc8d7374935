using UnityEngine;

// Stage goal kinds (what the mission counter counts).
public enum EN_CND
{
    NORMAL = 0,     // normal blocks burst
    MINERAL,        // music notes burst
    TITANIUM,       // iron blocks burst
    LIGHT,          // board cells lit by a burst
    NEUTRON,        // electrons burst
    DOLS,           // harmoro (BAC / BOSS) burst
}
