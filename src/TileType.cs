/*
 * Tile kinds numbered 0 to 18 in declared order, matching the numbers in their trailing comments.
 */
using UnityEngine;

public enum TileType
{
    EmptyTile,          // 0
    NormalTile,         // 1
    Layer2Tile,         // 2
    Layer3Tile,         // 3
    CrystalTile,        // 4
    BreakableJellyTile, // 5
    GasTile,            // 6
    ConveyUpTile,       // 7
    ConveyDownTile,     // 8
    ConveyLeftTile,     // 9
    ConveyRightTile,    // 10
    StopTile,           // 11
    TriggerBurst,       // 12
    TriggerAlways,      // 13
    BlackHole,          // 14
    PassingDown,        // 15
    /// <summary>
    /// The three ice stages are consecutive values, 16 to 18.
    /// </summary>
    IceBlock0,          // 16
    IceBlock1,          // 17
    IceBlock2,          // 18
    /// <summary>
    /// Value 19, one past IceBlock2, so it equals the number of tile kinds.
    /// </summary>
    TileTypeMax
};
