// Stand-in for the cross-promotion plugin: MobileXPromoPlugin. There is no store of other games to show: it does nothing.
public static partial class MobileXPromoPlugin
{
    public static void ViewMoreGames()
    {
    }
}
