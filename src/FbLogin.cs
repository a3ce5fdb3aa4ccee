/*
 * Wraps Facebook SDK initialization and login and publishes a three-value session state. Init
 * selects production or test app settings and calls FB.Init, whose OnInitComplete callback
 * promotes an existing session to LoggedIn and raises InitCompleted at most once.
 * LoginWithReadPermissions moves the state to LoggingIn, and OnLoginCompleted settles it from
 * FB.IsLoggedIn; Logout forces LoggedOut. The State setter ignores repeated values and raises
 * SessionStateChanged on each real change.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FbLogin {
    public enum LoginState {
        LoggedOut,
        LoggingIn,
        LoggedIn
    }

    public enum Mode: int {
        Test,
        Production
    }
    
    public const string ProviderName = "graph.facebook.com";

    private static FbLogin instance = new FbLogin();

    public static FbLogin Instance {
        get { return instance; }
    }
    
    private LoginState state;

    private bool ignoreInitCallback;
    private bool didRaiseInitCompletedEvent;

    public event Action InitCompleted = () => { };
    public event Action<LoginState> SessionStateChanged = (LoginState a) => { };

    /// <summary>
    /// These three properties return an empty string when no user is logged in, without reading the
    /// current token.
    /// </summary>
    public string AccessToken {
        get {
            return FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : string.Empty;
        }
    }

    public string UserId {
        get {
            return FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.UserId : string.Empty;
        }
    }

    public string UserName {
        get {
            return FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.UserName : string.Empty;
        }
    }
    
    public LoginState State {
        get {
            return this.state;
        }
        
        // Once the state leaves LoggedOut, OnInitComplete returns early from then on, including
        // its InitCompleted raise.
        private set {
            if (this.state == value) {
                return;
            }
            Debug.Log("FbLogin.SessionStateChanged " + value + (value == LoginState.LoggedIn ? " userId " + this.UserId : string.Empty));
            this.state = value;

            if (value != LoginState.LoggedOut) {
                this.ignoreInitCallback = true;
            }

            this.SessionStateChanged(value);
        }
    }
    
    public void Init() {
        // On Windows standalone the SDK is never initialized, so OnInitComplete, and with it
        // InitCompleted, never runs there.
        if (Application.platform == RuntimePlatform.WindowsPlayer) {
            Debug.LogWarning("FbLogin.Init, WindowsPlayer, return");
            return;
        }
        var mode = Game.IsProduction ? Mode.Production : Mode.Test;
        // Index 0 selects the production app entry and index 1 the test entry in the SDK settings
        // list.
        FacebookSettings.SelectedAppIndex = mode == Mode.Production ? 0 : 1;
        var appId = FacebookSettings.AppId;
        Debug.Log("FbLogin.Init " + mode + " appId=" + appId);
        var loginUrl = mode == Mode.Production
            ? "http://game.example/fb/loginquarantineprod.php"
            : "http://game.example/fb/loginquarantinetest2.php";
        // The mock login dialog address is set according to the mode.
        Facebook.Unity.Editor.Dialogs.MockLoginDialog.LoginUrl = loginUrl;
        try {
            FB.Init(appId,
                FacebookSettings.Cookie,
                FacebookSettings.Logging,
                FacebookSettings.Status,
                FacebookSettings.Xfbml,
                FacebookSettings.FrictionlessRequests,
                null,
                "en_US",
                this.OnHideUnity,
                this.OnInitComplete);
        }
        catch (NotImplementedException ex) {
            // A NotImplementedException from FB.Init is logged as a warning instead of
            // propagating.
            Debug.LogWarning(ex.Message + ex.StackTrace);
        }
    }

    private void OnInitComplete() {
        if (this.ignoreInitCallback) {
            return;
        }
        
        Debug.Log("FbLogin.OnInitComplete");
        // Only a LoggedOut state is promoted, so a login already in progress is left as it is.
        if (FB.IsLoggedIn && this.State == LoginState.LoggedOut) {
            this.State = LoginState.LoggedIn;
        }
        
        if (!this.didRaiseInitCompletedEvent) {
            this.didRaiseInitCompletedEvent = true;
            this.InitCompleted();
        }
    }

    public void LoginWithReadPermissions(IEnumerable<string> permissions) {
        // Before the SDK is initialized the call is ignored and State does not change.
        if (!FB.IsInitialized) {
            return;
        }
        this.State = LoginState.LoggingIn;
        FB.LogInWithReadPermissions(permissions, this.OnLoginCompleted);
    }
    
    public void Logout() {
        FB.LogOut();
        this.State = LoginState.LoggedOut;
    }
    
    private void OnLoginCompleted(ILoginResult result) {
        var token = string.Empty;
        if (result != null && result.AccessToken != null) {
            token = result.AccessToken.TokenString;
        }
        Debug.Log("FbLogin.OnLoginCompleted hasToken=" + !string.IsNullOrEmpty(token));
        
        this.HandleResult(result);
        // An alert is shown only for real errors, not when the user cancels.
        if (result != null && !result.Cancelled && !string.IsNullOrEmpty(result.Error)) {
            NativeAlert.Instance.Show(result.Error, null, null);
        }
        // The final state comes from the SDK rather than from the result, so every outcome ends in
        // LoggedIn or LoggedOut, never LoggingIn.
        this.State = FB.IsLoggedIn ? LoginState.LoggedIn : LoginState.LoggedOut;
    }
    
    private void OnHideUnity(bool isUnityShown) {
        Debug.Log("FbLogin.OnHideUnity isUnityShown: " + isUnityShown);
    }
    
    /// <summary>
    /// Logs the outcome category, where an error takes precedence over cancellation and an empty
    /// raw result counts as an empty response.
    /// </summary>
    private void HandleResult(IResult result) {
        if (result == null) {
            Debug.Log("FbLogin: Null Response");
            return;
        }

        if (!string.IsNullOrEmpty(result.Error)) {
            Debug.Log("FbLogin error: " + result.Error);
        }
        else if (result.Cancelled) {
            Debug.Log("FbLogin: Cancelled Response: " + result.RawResult);
        }
        else if (!string.IsNullOrEmpty(result.RawResult)) {
            Debug.Log("FbLogin: Success Response: " + result.RawResult);
        }
        else {
            Debug.Log("FbLogin: Empty Response");
        }
    }
}
