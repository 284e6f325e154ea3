/*
 * Signer kinds for WinTrust data: unknown or timestamp.
 */
namespace Security.WinTrust
{
    internal enum SGNR_TYPE
    {
        UNKNOWN = 0,
        TIMESTAMP = 16,
    }
}
