// Stand-in for the ad service (AdManager over Unity Ads): shows no ad; each call is recorded in Calls and printed "[ad] ...".
using System;
using System.Collections.Generic;

public class AdManager
{
    public enum AdType { insert }

    public static readonly AdManager InstanceUnityAds = new AdManager();
    public static List<string> Calls = new List<string>();

    public void ShowAd(AdType type, int n) => record($"ShowAd {type} {n}");
    public void HideBanner() => record("HideBanner");

    static void record(string call)
    {
        Calls.Add(call);
        Console.WriteLine("[ad] " + call);
    }
}
