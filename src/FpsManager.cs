using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the frame rate high while any sender asks for it, for smooth animations.
/// </summary>
public class FpsManager
{
    private static readonly FpsManager instance = new FpsManager();

    private readonly List<string> highFpsSenders = new List<string>();

    public static FpsManager Instance
    {
        get { return instance; }
    }

    public void PushHighFps(string sender)
    {
        highFpsSenders.Add(sender);
        if (highFpsSenders.Count == 1)
        {
            Debug.Log("FpsManager: high fps");
        }
    }

    public void PopFps(string sender)
    {
        if (highFpsSenders.Remove(sender) && highFpsSenders.Count == 0)
        {
            Debug.Log("FpsManager: normal fps");
        }
    }
}
