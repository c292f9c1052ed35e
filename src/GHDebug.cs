using UnityEngine;

/// <summary>
/// The game's log calls; they go to the engine's log.
/// </summary>
public static class GHDebug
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
