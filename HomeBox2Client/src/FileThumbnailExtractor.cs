using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HomeBox2Client
{
    /// <summary>
    /// Which image of a file the Windows shell is asked for; the values are the shell's flags.
    /// </summary>
    public enum ThumbnailType
    {
        /// <summary>
        /// The thumbnail where the file has one, else its icon.
        /// </summary>
        Any = 0,
    }

    /// <summary>
    /// Gets a file's image from the Windows shell.
    /// </summary>
    public static class FileThumbnailExtractor
    {
        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(SIZE size, ThumbnailType flags, out IntPtr phbm);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SIZE
        {
            public int cx;
            public int cy;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            string pszPath, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory ppv);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The shell's image of the file at that size, or null when it has none.
        /// </summary>
        public static ImageSource GetThumbnail(string path, int width, int height, ThumbnailType type)
        {
            try
            {
                SHCreateItemFromParsingName(path, IntPtr.Zero, typeof(IShellItemImageFactory).GUID, out var factory);
                if (factory.GetImage(new SIZE { cx = width, cy = height }, type, out var hBitmap) != 0)
                {
                    return null;
                }
                try
                {
                    var image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    image.Freeze();
                    return image;
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            catch (Exception)
            {
                // The shell could not make an image of this file.
                return null;
            }
        }
    }
}
