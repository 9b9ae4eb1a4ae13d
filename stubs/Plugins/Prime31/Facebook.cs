// Stand-in for Prime31's Facebook plug-in. Login signs in the user that the setting
// GAME_FACEBOOK_USER names ("id:First Last") and reports it through FacebookManager's events, as
// the SDK does; with no such setting the login fails. Its access token, "fb-token/id/First Last",
// tells the server stand-in who the player is, as the network's profile lookup would.
using System;
using UnityEngine;

public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    public static event Action<string> loginFailedEvent;

    internal static void Report(string error)
    {
        if (error == null && sessionOpenedEvent != null) sessionOpenedEvent();
        if (error != null && loginFailedEvent != null) loginFailedEvent(error);
    }
}

public class FacebookMeResult
{
    public string id;
    public string first_name;
}

public static class FacebookAndroid
{
    internal static string[] user;

    public static void login()
    {
        var setting = Environment.GetEnvironmentVariable("GAME_FACEBOOK_USER");
        user = string.IsNullOrEmpty(setting) || !setting.Contains(":") ? null : setting.Split(':');
        FacebookManager.Report(user == null ? "no Facebook user is signed in on this device" : null);
    }

    public static void logout()
    {
        user = null;
    }

    public static string getAccessToken()
    {
        return user == null ? string.Empty : "fb-token/" + user[0] + "/" + user[1];
    }
}

public class Facebook
{
    public static readonly Facebook instance = new Facebook();

    /// <summary>The signed-in user's id and first name, as the Graph API's "me" answers.</summary>
    public void getMe(Action<string, FacebookMeResult> completionHandler)
    {
        var user = FacebookAndroid.user;
        if (user == null) completionHandler("not signed in", null);
        else completionHandler(null, new FacebookMeResult { id = user[0], first_name = user[1].Split(' ')[0] });
    }
}
