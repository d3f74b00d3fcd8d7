// Replacement for the studio's EB framework: EB.SafeInt/SafeFloat/SafeBool, values kept masked in memory.
namespace EB
{
    public struct SafeInt
    {
        static readonly System.Random _keys = new System.Random();
        readonly int _key;
        readonly int _masked;

        public SafeInt(int value)
        {
            _key = _keys.Next();
            _masked = value ^ _key;
        }

        public static implicit operator int(SafeInt s) => s._masked ^ s._key;
        public static implicit operator SafeInt(int value) => new SafeInt(value);
        public static SafeInt operator ++(SafeInt s) => new SafeInt((int)s + 1);
        public override string ToString() => ((int)this).ToString();
    }

    public struct SafeFloat
    {
    }

    public struct SafeBool
    {
        readonly SafeInt _value;

        public SafeBool(bool value)
        {
            _value = value ? 1 : 0;
        }

        public static implicit operator bool(SafeBool s) => s._value != 0;
        public static implicit operator SafeBool(bool value) => new SafeBool(value);
        public override string ToString() => ((bool)this).ToString();
    }
}
