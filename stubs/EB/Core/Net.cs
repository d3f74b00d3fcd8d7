// Replacement for the studio's EB framework: EB.Net.TcpClientBouncy, the client's trusted certificates (DER bytes).
using System.Collections.Generic;

namespace EB.Net
{
    public static partial class TcpClientBouncy
    {
        static readonly List<byte[]> _trusted = new List<byte[]>();

        public static void AddCertificate(byte[] der)
        {
            _trusted.Add(der);
        }
    }
}
