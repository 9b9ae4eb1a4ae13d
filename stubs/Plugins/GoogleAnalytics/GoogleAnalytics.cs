// Stand-in for the Google Analytics plug-in: a screen view is written to the log.
using UnityEngine;

public class GoogleAnalytics
{
    public static readonly GoogleAnalytics instance = new GoogleAnalytics();

    public void LogScreen(string title)
    {
        Debug.Log("Analytics screen: " + title);
    }
}
