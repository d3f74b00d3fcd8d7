// Stand-in for the Google Play Games plugin: IPlayGamesClient, what a Play Games client does for the platform.
using System;

namespace GooglePlayGames.BasicApi
{
    public interface IPlayGamesClient
    {
        void Authenticate(Action<bool> callback, bool silent);
        bool IsAuthenticated();
    }
}
