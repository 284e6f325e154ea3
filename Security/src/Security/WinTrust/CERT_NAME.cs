/*
 * Name types and flags for the CryptoAPI call that extracts a name string from a certificate.
 */
using System;

namespace Security.WinTrust
{
    internal enum CERT_NAME
    {
        EMAIL = 1,
        RDN = 2,
        ATTR = 3,
        SIMPLE_DISPLAY = 4,
        FRIENDLY_DISPLAY = 5,
        DNS = 6,
        URL = 7,
        UPN = 8,
    }

    [Flags]
    internal enum CERT_NAME_FLAGS
    {
        ISSUER = 1,
        DISABLE_IE4_UTF8 = 0x00010000,
        SEARCH_ALL_NAMES = 2,
        STR_ENABLE_PUNYCODE = 0x00200000,
    }
}
