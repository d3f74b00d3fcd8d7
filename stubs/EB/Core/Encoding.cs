// Replacement for the studio's EB framework: EB.Encoding, Base64 for certificate blocks.
namespace EB
{
    public static partial class Encoding
    {
        public static byte[] FromBase64String(string text)
        {
            return System.Convert.FromBase64String(text);
        }
    }
}
