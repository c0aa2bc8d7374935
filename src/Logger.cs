using UnityEngine;

// The game's log entry point; it shadows UnityEngine.Logger for the scripts and hands on to Debug.
public static class Logger
{
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}
}
