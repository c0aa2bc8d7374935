/*
 * Bit flags: HasSymbolAndMatch (3) equals HasSymbol (1) OR HasMatch (2).
 */
using UnityEngine;

internal enum MatchState
{
    HasSymbol = 0x1,
    HasMatch = 0x2,
    HasSymbolAndMatch = 0x3
}
