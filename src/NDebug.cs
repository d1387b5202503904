using System;

/// <summary>
/// The app's logging, handed on to UnityEngine.Debug.
/// </summary>
public static class NDebug
{
    /// <summary>
    /// Logs the parts joined by spaces: Log("Download", url) gives "Download http://...".
    /// </summary>
    public static void Log(params object[] parts)
    {
        UnityEngine.Debug.Log(string.Join(" ", parts));
    }

    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void LogException(Exception exception)
    {
        UnityEngine.Debug.LogException(exception);
    }
}
