/*
 * Interop declarations for certificate-name string formats and one certificate extension, laid out
 * sequentially to match the CryptoAPI structures.
 */
using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>
    /// The low values pick one name format; the high bits are modifiers ORed onto it.
    /// </summary>
    [Flags]
    internal enum CERTNAME_STRTYPE
    {
        SIMPLE_NAME_STR = 1,
        OID_NAME_STR = 2,
        X500_NAME_STR = 3,
        STR_SEMICOLON_FLAG = 1 << 30, 
        STR_CRLF_FLAG = 1 << 27,
        STR_NO_PLUS_FLAG = 1 << 29,
        STR_NO_QUOTING_FLAG = 1 << 28, 
        STR_REVERSE_FLAG = 1 << 25,
        DISABLE_IE4_UTF8_FLAG = 0x00010000, 
        ENABLE_PUNYCODE_FLAG = 0x00200000,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_EXTENSION
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        public bool fCritical;
        public BLOB Value;
    }
}
