// Stand-in for the ad network. API (called by the game's AdBreakManager):
//   AdNetwork.AdNetworkClient.IsReady(string zone)   - true unless an ad is showing
//   AdNetwork.AdNetworkClient.ShowAd(string zone, Action<bool> onFinished)
//     - the ad "plays" and finishes on the next host frame: onFinished(true);
//       asked while another ad shows, it answers onFinished(false) at once.
using System;
using UnityEngine;

namespace AdNetwork
{
    public static class AdNetworkClient
    {
        private static Action<float> finish;

        public static bool IsReady(string zone)
        {
            return finish == null;
        }

        public static void ShowAd(string zone, Action<bool> onFinished)
        {
            if (finish != null)
            {
                onFinished(false);
                return;
            }
            Debug.Log("AdNetwork: showing ad in zone " + zone);
            finish = dt =>
            {
                Host.FrameUpdate -= finish;
                finish = null;
                Debug.Log("AdNetwork: ad finished in zone " + zone);
                onFinished(true);
            };
            Host.FrameUpdate += finish;
        }
    }
}
