using EB.Sparx;

// The studio's account service: the player's support page, which the server makes for the account.
public class LoginManagerPrivetor : SubSystem
{
    public void GetSupportUrl(EB.Action<string, string> callback)
    {
        Call("/support/url", null, response => callback(response.error, EB.Dot.String("url", response.hashtable, null)));
    }
}
