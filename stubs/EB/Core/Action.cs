// Replacement for the studio's EB framework: EB.Action delegates (EB.Action<T> is in the NGUI assembly, which EB references).
namespace EB
{
    public delegate void Action();
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
}
