/*
 * Which WinVerifyTrust dialogs may show: all, none, all but failures, or all but successes.
 */
namespace Security.WinTrust
{
    internal enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4,
    }
}
