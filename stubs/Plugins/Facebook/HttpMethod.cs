// Stand-in for the Facebook SDK: Facebook.HttpMethod, the verb of a Graph API call.
namespace Facebook
{
    public enum HttpMethod
    {
        POST,
    }
}
