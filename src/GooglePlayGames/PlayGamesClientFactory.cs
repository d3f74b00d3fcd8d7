using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.Android;

namespace GooglePlayGames
{
    /// <summary>
    /// Factory class to return the correct implementation depending on whether
    /// we're running on a mobile device and we're in the editor
    /// </summary>
    internal class PlayGamesClientFactory
    {
        /// <summary>
        /// Gets the platform-specific Play Games client factory.
        /// </summary>
        /// <returns>The platform-specific Play Games client factory.</returns>
        internal static IPlayGamesClient GetPlatformPlayGamesClient()
        {
            // Checked first, so play mode in the editor always gets DummyClient, even when the
            // build target is Android.
            if (UnityEngine.Application.isEditor)
                return new DummyClient();

            // Every build outside the editor gets AndroidClient, whatever the target platform.
            return new AndroidClient();
        }
    }

    /// <summary>
    /// Constants specifying this version of the plugin.
    /// </summary>
    public class PluginVersion {
        /// <summary>
        /// Version of the plugin, represented as an integer: versionName + versionCode.
        /// </summary>
        public const int VersionInt = 2305;

        /// <summary>
        /// Version of the plugin, represented as a string.
        /// </summary>
        public const string VersionString = "0.9.01";

        /// <summary>
        /// The minimum version of GMS core that needs to be installed. The GMS core with version
        /// checks are not implemented in this beta.
        /// </summary>
        /// <value>The minimum gms core version code. This code can be found at
        /// android developers GMS core version history pages. This page is here https://developer.android.com/google/play-services/setup.html
        /// but the version history is on other pages.</value>
        public const long MinGmsCoreVersionCode = 4323030;
    }
}
