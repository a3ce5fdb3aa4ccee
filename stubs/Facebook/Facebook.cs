// Stand-in for the Facebook SDK (a sign-in service): Init calls back at once; login signs in a
// local test account from host.json (facebook.userId, facebook.userName) with a token computed
// from the user and the time; analytics calls are printed. A test's own call may make the next
// login answer cancelled or with an error (FB.SetNextLoginResult).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result);

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
        public string UserName { get; internal set; }
    }

    internal class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        private static bool nextCancelled;
        private static string nextError;

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        public static bool IsInitialized { get; private set; }

        /// <summary>Stand-in only: the next login answers cancelled or with this error.</summary>
        public static void SetNextLoginResult(bool cancelled, string error)
        {
            nextCancelled = cancelled;
            nextError = error;
        }

        public static void Init(string appId, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US", HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            Debug.Log("FB.Init " + appId);
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// The permissions list is ignored and no dialog is shown; the callback runs before this
        /// method returns.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var result = new LoginResult { Cancelled = nextCancelled, Error = nextError };
            nextCancelled = false;
            nextError = null;
            if (!result.Cancelled && result.Error == null)
            {
                var userId = HostSettings.Get("facebook.userId", "100000000000001");
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(userId + ":" + DateTime.UtcNow.Ticks));
                AccessToken.CurrentAccessToken = new AccessToken
                {
                    UserId = userId,
                    UserName = HostSettings.Get("facebook.userName", "Test User"),
                    TokenString = Convert.ToHexString(hash)
                };
                result.AccessToken = AccessToken.CurrentAccessToken;
                // RawResult carries only the user id, without the token and expiry fields of the
                // SDK's own answer.
                result.RawResult = "{\"user_id\":\"" + userId + "\"}";
            }
            if (callback != null)
                callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void ActivateApp()
        {
            Debug.Log("FB.ActivateApp");
        }

        /// <summary>
        /// valueToSum is ignored, and the event is only printed, never sent.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB.LogAppEvent " + logEvent + (parameters == null ? string.Empty : " " + string.Join(", ", parameters)));
        }
    }

    public static class FacebookSettings
    {
        public static int SelectedAppIndex { get; set; }
        /// <summary>
        /// The app id comes from the facebook.appId setting, or "0" if that setting is unset,
        /// rather than from the SDK's settings asset. The flags below are fixed values.
        /// </summary>
        public static string AppId { get { return HostSettings.Get("facebook.appId", "0"); } }
        public static bool Cookie { get { return true; } }
        public static bool Logging { get { return true; } }
        public static bool Status { get { return true; } }
        public static bool Xfbml { get { return false; } }
        public static bool FrictionlessRequests { get { return true; } }
    }
}

namespace Facebook.Unity.Editor.Dialogs
{
    public static class MockLoginDialog
    {
        public static string LoginUrl { get; set; }
    }
}
