// Stand-in for the Facebook SDK: FB, the SDK's session. No network: a sign-in (by the EB Facebook stand-in) sets a local token.
using System;

public static partial class FB
{
    public static string AppId { get; set; } = "local";
    public static string AccessToken { get; set; } = "";
    public static DateTime AccessTokenExpiresAt { get; set; } = DateTime.MinValue;
}
