/*
 * Sequential interop layout of a public key: algorithm identifier, then key bits.
 */
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }
}
