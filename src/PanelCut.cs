/*
 * The lobby panel that holds full-screen cut scenes; EpisodeManager keeps it as EpisodeManager.cut.
 * The story cuts themselves are shown by PanelEpisode on PopupManager's front panel.
 */
using UnityEngine;

public class PanelCut : MonoBehaviour
{
}
