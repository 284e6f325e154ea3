/*
 * WinVerifyTrust UI context: checking before running or before installing.
 */
namespace Security.WinTrust
{
    internal enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1,
    }
}
