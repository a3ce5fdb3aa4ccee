using System;
using AdNetwork;
using UnityEngine;

/// <summary>
/// Shows the ad of an ad break through the ad network and tells when it is over.
/// </summary>
public class AdBreakManager
{
    public const string Zone = "AdBreak";

    private static AdBreakManager instance = new AdBreakManager();

    public static AdBreakManager Instance
    {
        get { return instance; }
    }

    public event Action AdFinished = () => { };

    public void ShowAd()
    {
        Debug.Log("AdBreakManager.ShowAd");
        AdNetworkClient.ShowAd(Zone, shown => AdFinished());
    }
}
