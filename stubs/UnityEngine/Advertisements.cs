// Stand-in for the Unity Ads service (UnityEngine.Advertisements): no ad is shown; ads are
// supported unless a test says otherwise, an ad is always ready and every Show finishes at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported { get; set; } = true;

        public static bool isInitialized => true;

        public static bool IsReady() => true;

        public static void Show(string placementId, ShowOptions showOptions) => showOptions?.resultCallback?.Invoke(ShowResult.Finished);
    }
}
