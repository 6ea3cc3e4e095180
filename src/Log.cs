/*
 * Forwards messages to the plugin's log source, which Awake assigns; before that, each call does
 * nothing.
 */
using BepInEx.Logging;

namespace AutoItemPickup;

internal static class Log
{
	internal static ManualLogSource? logSource;

	public static void LogInfo(object data) => logSource?.LogInfo(data);
	public static void LogWarning(object data) => logSource?.LogWarning(data);
	public static void LogError(object data) => logSource?.LogError(data);
}
