using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>
    /// A counted run of bytes owned by native code; sequential layout must match the native
    /// structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
}
