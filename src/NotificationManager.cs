using UnityEngine;

/// <summary>
/// Asks the player to allow notifications. The device's permission prompt is not on the stand-in
/// host, so the request is logged.
/// </summary>
public class NotificationManager
{
    private static NotificationManager instance = new NotificationManager();

    public static NotificationManager Instance
    {
        get { return instance; }
    }

    public void TryShowNotificationRequestMenu()
    {
        Debug.Log("NotificationManager: notification permission request");
    }
}
