// Stand-in for Unity Ads and Unity Analytics: an ad reports it was watched to the end; analytics calls do nothing.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public enum DebugLevel
        {
            None,
            Error,
            Warning,
            Info,
            Debug,
        }

        static Advertisement() => EngineLoop.Resetting += () => isInitialized = false;

        public static DebugLevel debugLevel { get; set; }
        public static bool isSupported => true;
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode) => isInitialized = true;

        public static bool IsReady(string placementId) => isInitialized;

        public static void Show(string placementId) { }

        /// <summary>The ad counts as watched to the end: Finished is reported on the next frame.</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions?.resultCallback != null) EngineLoop.RunNextFrame(() => showOptions.resultCallback(ShowResult.Finished));
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum Gender
    {
        Male,
        Female,
        Unknown,
    }

    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
    }

    public static class Analytics
    {
        public static AnalyticsResult SetUserGender(Gender gender) => AnalyticsResult.Ok;
    }
}
