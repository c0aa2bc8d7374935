/*
 * Map layout of the episode scene, in the scroll panel's local space: the 17 stage icons of an
 * episode climb a zig-zag path from the bottom (stage 1) to the top (stage 17), and the episode
 * lock (the wormhole to the next episode) sits above the last one. Every episode's map uses the
 * same path.
 */
using UnityEngine;

public class STAGEPOSITION {
    public static class StagePosition {
        static readonly Vector3[] positions = {
            new Vector3(0f, -450f, 0f),     new Vector3(150f, -270f, 0f),   new Vector3(220f, -90f, 0f),
            new Vector3(150f, 90f, 0f),     new Vector3(0f, 270f, 0f),      new Vector3(-150f, 450f, 0f),
            new Vector3(-220f, 630f, 0f),   new Vector3(-150f, 810f, 0f),   new Vector3(0f, 990f, 0f),
            new Vector3(150f, 1170f, 0f),   new Vector3(220f, 1350f, 0f),   new Vector3(150f, 1530f, 0f),
            new Vector3(0f, 1710f, 0f),     new Vector3(-150f, 1890f, 0f),  new Vector3(-220f, 2070f, 0f),
            new Vector3(-150f, 2250f, 0f),  new Vector3(0f, 2430f, 0f),
        };

        // stage: 0-based over the whole game
        public static Vector3 GetStagePosition(int stage) {
            return GetStagePosition(stage / positions.Length, stage % positions.Length);
        }

        // stageInEpisode: 0..16
        public static Vector3 GetStagePosition(int episode, int stageInEpisode) {
            return positions[stageInEpisode];
        }
    }

    public static class EpisodeLockPosition {
        static readonly Vector3 lockPosition = new Vector3(0f, 2630f, 0f);

        // episode: 0-based
        public static Vector3 GetLockPosition(int episode) {
            return lockPosition;
        }
    }
}
