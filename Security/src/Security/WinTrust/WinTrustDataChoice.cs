/*
 * Interop algorithm identifier (object ID plus parameter blob) and the selector telling
 * WinVerifyTrust which kind of object it checks.
 */
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        public BLOB Parameters;
    }

    internal enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5,
    }
}
