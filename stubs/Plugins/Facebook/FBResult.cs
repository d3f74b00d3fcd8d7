// Stand-in for the Facebook SDK: FBResult, the answer to a Graph API call.
public partial class FBResult
{
    public FBResult(string text)
    {
        Text = text;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}
