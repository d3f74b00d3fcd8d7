// Stand-in for the Google Play Games plugin: AndroidClient. There is no Android device: it signs in a local player like DummyClient.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.Android
{
    public class AndroidClient : DummyClient
    {
    }
}
