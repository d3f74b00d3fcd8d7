// Replacement for the studio's EB framework: EB.SafeAction, callbacks dropped once their owner object is destroyed.
namespace EB
{
    public static partial class SafeAction
    {
        public static Action Wrap(object owner, Action callback)
        {
            return () =>
            {
                if (Alive(owner))
                {
                    callback();
                }
            };
        }

        public static Action<T> Wrap<T>(object owner, Action<T> callback)
        {
            return arg =>
            {
                if (Alive(owner))
                {
                    callback(arg);
                }
            };
        }

        public static Action<T1, T2> Wrap<T1, T2>(object owner, Action<T1, T2> callback)
        {
            return (arg1, arg2) =>
            {
                if (Alive(owner))
                {
                    callback(arg1, arg2);
                }
            };
        }

        static bool Alive(object owner)
        {
            return !(owner is UnityEngine.Object obj) || obj != null;
        }
    }
}
