/*
 * Pairs a request code string with its ToS_Base payload.
 */
using UnityEngine;

class RequestPacketFrame {
    public string code = null;
    public ToS_Base data = null;
}
