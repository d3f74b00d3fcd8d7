// Replacement for the studio's EB framework: EB.Hash, a stable string hash (FNV-1a, 32 bits).
namespace EB
{
    public static partial class Hash
    {
        public static int StringHash(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}
