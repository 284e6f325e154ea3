/*
 * Whether WinVerifyTrust checks revocation: none, or the whole chain.
 */
namespace Security.WinTrust
{
    internal enum WinTrustDataRevocationChecks : uint
    {
        None = 0,
        WholeChain = 1,
    }
}
