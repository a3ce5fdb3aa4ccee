// Stand-in for the iOS UIApplication device plugin: a URL can be opened when it has a scheme, and
// opening it goes through the engine stand-in's Application.OpenURL (which logs it).
using System;
using UnityEngine;

namespace Plugins
{
    public class IOSUIApplication
    {
        public static IOSUIApplication Instance { get; } = new IOSUIApplication();

        public bool CanOpenUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out _);
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }
    }
}
