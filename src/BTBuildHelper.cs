using System;

// Build settings. The game asks the gateway at serverUrl first (env GAME_GATEWAY_URL); its
// endpoint reply then sets the game server, the data server, the file list path and the
// store page.
public class BTBuildHelper
{
	public static string serverUrl = Environment.GetEnvironmentVariable("GAME_GATEWAY_URL") ?? "http://127.0.0.1:8021/gateway";
	public static string dataLoaderUrl = string.Empty;
	public static string infoFilePath = "info.json";
	public static string marketUrl = string.Empty;

	// Build kind sent to the gateway.
	public static string buildType = "live";

	// High quality assets (.hab bundles); set from memory size or the player's choice.
	public static bool b_HighFlag = false;

	// Assets come with the app (Resources) instead of downloaded asset bundles.
	public static bool b_UsingLocalAsset = true;
}
