using System;
using UnityEngine;

/// <summary>
/// The device's alert dialog; with no device here the alert is shown in the log.
/// </summary>
public class NativeAlert
{
    private static NativeAlert instance = new NativeAlert();

    public static NativeAlert Instance
    {
        get { return instance; }
    }

    public void Show(string message, string title = null, Action onClosed = null)
    {
        Debug.Log("NativeAlert: " + message);
    }
}
