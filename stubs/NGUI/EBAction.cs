// Replacement for the studio's EB framework: EB.Action<T>. It lives in the NGUI assembly because NGUI's
// tween callbacks (UITweener.onFinished) and EZ GUI's completion delegates take it, and EB references NGUI.
namespace EB
{
    public delegate void Action<T>(T obj);
}
