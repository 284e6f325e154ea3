using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>
    /// A counted run of bits: cUnusedBits tells how many bits of the last byte are unused.
    /// Sequential layout must match the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_BIT_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
        public uint cUnusedBits;
    }
}
