// Stand-in for the Google Play Games plugin: PlayGamesPlatform. Signing in signs in a local player; nothing is revoked.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public partial class PlayGamesPlatform
    {
        static PlayGamesPlatform _instance;

        readonly IPlayGamesClient _client = new DummyClient();
        Action _revokeCallback;

        public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

        public static PlayGamesPlatform Activate()
        {
            // Only returns the instance here; the plugin's Activate also makes it the active
            // Social platform.
            return Instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            _client.Authenticate(callback, silent);
        }

        public bool IsAuthenticated()
        {
            return _client.IsAuthenticated();
        }

        public void RegisterRevokeCallback(Action callback)
        {
            _revokeCallback = callback;
        }

        public void UnregisterRevokeCallback()
        {
            _revokeCallback = null;
        }
    }
}
