/*
 * Gets a file's shell thumbnail or icon as a GDI+ Bitmap, or as BMP bytes. GetThumbnail creates a
 * shell item for the absolute path and asks its IShellItemImageFactory for an HBITMAP of the
 * requested size. It then copies that into a Bitmap. Finally blocks delete the handle and release
 * the COM item, so both are freed even when a step throws. Failed HRESULTs become exceptions
 * through Marshal.ThrowExceptionForHR.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace GalroLio.Sw.Utils
{
    /// <summary>
    /// These values are passed straight to IShellItemImageFactory.GetImage as its flags and can be
    /// combined, e.g. ThumbnailOnly | InCacheOnly.
    /// </summary>
    [Flags]
    public enum ThumbnailOptions
    {
        None = 0x00,
        BiggerSizeOk = 0x01,
        InMemoryOnly = 0x02,
        IconOnly = 0x04,
        ThumbnailOnly = 0x08,
        InCacheOnly = 0x10,
    }

    /// <summary>通过Windows外壳(IShellItemImageFactory)获取文件缩略图</summary>
    public static class WindowsThumbnailProvider
    {
        /// <summary>
        /// The interface id requested when the shell item is created.
        /// </summary>
        private static readonly Guid ShellItem2Guid = new Guid("7E9FB0D3-919F-4307-AB2E-9B1860310C93");

        public static byte[] GetThumbnailToByte(string fileName, int width, int height, ThumbnailOptions options)
        {
            // The bitmap and the stream are disposed on return; only the byte array survives.
            using var bitmap = GetThumbnail(fileName, width, height, options);
            using var stream = new MemoryStream();
            // Encoded as BMP, so the bytes start with a BMP file header.
            bitmap.Save(stream, ImageFormat.Bmp);
            return stream.ToArray();
        }

        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            var guid = ShellItem2Guid;
            // A relative name is first resolved against the current directory.
            Marshal.ThrowExceptionForHR(SHCreateItemFromParsingName(Path.GetFullPath(fileName), IntPtr.Zero, ref guid, out var item));
            try
            {
                // The cast queries the item for the image factory interface; width and height are
                // in pixels.
                Marshal.ThrowExceptionForHR(((IShellItemImageFactory)item).GetImage(new NativeSize { Width = width, Height = height }, options, out var hBitmap));
                try
                {
                    // FromHbitmap copies the pixels, so the native handle can be deleted right
                    // after.
                    return Image.FromHbitmap(hBitmap);
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(string path, IntPtr pbc, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object shellItem);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Sequential layout matches the native SIZE struct, which is passed by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            /// <summary>
            /// PreserveSig returns the HRESULT instead of throwing, and the caller checks it with
            /// ThrowExceptionForHR.
            /// </summary>
            [PreserveSig]
            int GetImage(NativeSize size, ThumbnailOptions flags, out IntPtr phbm);
        }
    }
}
