using UnityEngine;

/// <summary>
/// The game's analytics events, written to the log.
/// </summary>
public class Analytics
{
    private static Analytics instance = new Analytics();

    public static Analytics Instance
    {
        get { return instance; }
    }

    public void LogEventOpenDA()
    {
        Debug.Log("Analytics: open_da");
    }
}
