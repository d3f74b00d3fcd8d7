// Replacement for the studio's EB framework: EB.StringUtil, keys safe to use in dotted key paths.
using System.Text;

namespace EB
{
    public static partial class StringUtil
    {
        public static string SafeKey(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sb.Append(char.IsLetterOrDigit(c) || c == '_' ? char.ToLowerInvariant(c) : '_');
            }
            return sb.ToString();
        }
    }
}
