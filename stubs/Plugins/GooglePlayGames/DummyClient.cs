// Stand-in for the Google Play Games plugin: DummyClient. No Play services here: signing in signs in a local player.
using System;

namespace GooglePlayGames.BasicApi
{
    public class DummyClient : IPlayGamesClient
    {
        bool _signedIn;

        public void Authenticate(Action<bool> callback, bool silent)
        {
            _signedIn = true;
            if (callback != null)
            {
                callback(true);
            }
        }

        public bool IsAuthenticated()
        {
            return _signedIn;
        }
    }
}
