/*
 * Facebook checks against the FB SDK as the host provides it: login states are collected from
 * SessionStateChanged, while alerts and app events are read from the captured log lines.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class FacebookTests
{
    public FacebookTests(GameFixture fixture) { }

    [Fact]
    public void InitCompletesOnceThenLoginAndLogout()
    {
        var login = FbLogin.Instance;
        // The game's start has already initialised FB, so a further Init raises no InitCompleted.
        Assert.True(FB.IsInitialized);
        int inits = 0;
        login.InitCompleted += () => inits++;
        login.Init();
        Assert.Equal(0, inits);

        var states = new List<FbLogin.LoginState>();
        login.SessionStateChanged += states.Add;
        // Login passes through LoggingIn to LoggedIn, and the user id and name come from host
        // settings or their defaults.
        login.LoginWithReadPermissions(new[] { "public_profile" });
        Assert.Equal(new[] { FbLogin.LoginState.LoggingIn, FbLogin.LoginState.LoggedIn }, states);
        Assert.Equal(HostSettings.Get("facebook.userId", "100000000000001"), login.UserId);
        Assert.Equal(HostSettings.Get("facebook.userName", "Test User"), login.UserName);
        Assert.NotEmpty(login.AccessToken);

        login.Logout();
        Assert.Equal(FbLogin.LoginState.LoggedOut, login.State);
        Assert.Empty(login.AccessToken);
        login.SessionStateChanged -= states.Add;
    }

    [Fact]
    public void LoginErrorShowsAnAlertButACancelDoesNot()
    {
        var login = FbLogin.Instance;
        // An error result shows a native alert with its message. A cancelled result also stays
        // logged out, but with no alert.
        FB.SetNextLoginResult(false, "Network down");
        var lines = LogLines.During(() => login.LoginWithReadPermissions(null));
        Assert.Contains("NativeAlert: Network down", lines);
        Assert.Equal(FbLogin.LoginState.LoggedOut, login.State);

        FB.SetNextLoginResult(true, null);
        lines = LogLines.During(() => login.LoginWithReadPermissions(null));
        Assert.DoesNotContain(lines, l => l.StartsWith("NativeAlert"));
        Assert.Equal(FbLogin.LoginState.LoggedOut, login.State);
    }

    [Fact]
    public void EventsLoggedAfterTheStartReachTheSdkInOrder()
    {
        var lines = LogLines.During(() => { FbEvents.Instance.LogEvent("first", null); FbEvents.Instance.LogEvent("second", null); });
        Assert.Equal(new[] { "FB.LogAppEvent first", "FB.LogAppEvent second" }, lines.Where(l => l.StartsWith("FB.LogAppEvent")));
    }
}
