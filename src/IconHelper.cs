/*
 * Converts a System.Drawing icon into a WPF ImageSource by going through a GDI bitmap handle,
 * which is deleted once the conversion is done.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace SulsimConverterGUI
{
    internal static class IconHelper
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Extension method; ImageResources calls it for its icons loaded at a requested size.
        /// </summary>
        public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            // GetHbitmap creates a GDI bitmap handle that this method owns and must delete. The
            // temporary bitmap it is made from is disposed at once.
            IntPtr bmpHandle;
            using (Bitmap bitmap = icon.ToBitmap())
            {
                bmpHandle = bitmap.GetHbitmap();
            }

            // Int32Rect.Empty takes the whole bitmap, and IntPtr.Zero means no palette is
            // supplied.
            System.Windows.Media.ImageSource returnSource =
                    System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bmpHandle,
                                                      IntPtr.Zero,
                                                      Int32Rect.Empty,
                                                      System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // The handle is deleted only after the BitmapSource has been created from it; a failed
            // delete throws a Win32Exception carrying the error that SetLastError preserves.
            if (!DeleteObject(bmpHandle))
                throw new System.ComponentModel.Win32Exception();

            return returnSource;

        }
    }
}
