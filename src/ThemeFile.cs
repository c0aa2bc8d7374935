/*
 * One episode's stage definitions. The data loader stores them as Episode<n>.ep in the persistent
 * data folder; the file is JSON: { "levels": [ { "optionset": [21, 22] }, ... ] }, one level per
 * stage of the episode in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using JsonFx.Json;

public class ThemeFile {
    public List<Level> levels = new List<Level>();

    /// <summary>
    /// Coroutine body: reads the named file from Application.persistentDataPath. A missing file
    /// leaves levels empty.
    /// </summary>
    public IEnumerator loadFromPersistentData(string fileName) {
        string filePath = string.Format("{0}/{1}", Application.persistentDataPath, fileName);
        if (File.Exists(filePath)) {
            ThemeFile read = JsonReader.Deserialize<ThemeFile>(File.ReadAllText(filePath));
            if (read != null && read.levels != null)
                levels = read.levels;
        }
        yield break;
    }
}

public class Level {
    public int goal;                            // EN_CND
    public int goalCount;
    public int turn;
    public int star3Score;
    public int[] tiles;                         // TileType per cell (y * xSize + x); null: all normal
    public int[] blocks;                        // EN_DOL per cell, -1: none
    public int[] shapes;                        // LevelShapeType supply, dealt in turn
    public int[] optionset;                     // TIMELIMIT stages: the OptionType of each period; else null
    public int[] tutorials;                     // type-2 tutorials of the stage (tutorialdata ids); else null
}
