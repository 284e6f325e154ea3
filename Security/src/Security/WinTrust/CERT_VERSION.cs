/*
 * Certificate versions stored zero-based, so V3 is encoded as 2.
 */
namespace Security.WinTrust
{
    internal enum CERT_VERSION
    {
        CERT_V1 = 0,
        CERT_V2 = 1,
        CERT_V3 = 2,
    }
}
