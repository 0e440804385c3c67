using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.ColorSelector.NativeMethods
{
   /// <summary>
   /// Raster operation codes for BitBlt and StretchBlt; each trailing comment gives the result
   /// written to the destination.
   /// </summary>
   internal enum RasterOperations
   {
      SRCCOPY = 0x00CC0020, /* dest = source                   */
      SRCPAINT = 0x00EE0086, /* dest = source OR dest           */
      SRCAND = 0x008800C6, /* dest = source AND dest          */
      SRCINVERT = 0x00660046, /* dest = source XOR dest          */
      SRCERASE = 0x00440328, /* dest = source AND (NOT dest )   */
      NOTSRCCOPY = 0x00330008, /* dest = (NOT source)             */
      NOTSRCERASE = 0x001100A6, /* dest = (NOT src) AND (NOT dest) */
      MERGECOPY = 0x00C000CA, /* dest = (source AND pattern)     */
      MERGEPAINT = 0x00BB0226, /* dest = (NOT source) OR dest     */
      PATCOPY = 0x00F00021, /* dest = pattern                  */
      PATPAINT = 0x00FB0A09, /* dest = DPSnoo                   */
      PATINVERT = 0x005A0049, /* dest = pattern XOR dest         */
      DSTINVERT = 0x00550009, /* dest = (NOT dest)               */
      BLACKNESS = 0x00000042, /* dest = BLACK                    */
      WHITENESS = 0x00FF0062, /* dest = WHITE                    */
   } ;


   [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
   internal static class Gdi32
   {
      /// <summary>
      /// StretchBlt takes the raster code as a plain Int32, so RasterOperations values must be cast
      /// when calling it. A zero return means failure, readable through Marshal.GetLastWin32Error.
      /// </summary>
      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern int StretchBlt(IntPtr destDC, int dX, int dY, int dWidth, int dHeight,
                                            IntPtr sourceDC, int sX, int sY, int sWidth, int sHeight, 
                                            Int32 opCode);

      /// <summary>
      /// Returns nonzero on success. SetLastError lets callers read a failure through
      /// Marshal.GetLastWin32Error.
      /// </summary>
      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern int BitBlt(IntPtr destDC, int x, int y, int nWidth, int nHeight,
                                      IntPtr sourceDC, int xSrc, int ySrc, RasterOperations opCode);



      /// <summary>
      /// Returns the object previously selected into the DC. Reselect it before DeleteDC, and free
      /// a created bitmap with DeleteObject only once no DC still selects it.
      /// </summary>
      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern IntPtr DeleteObject(IntPtr hgdiobj);

      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

      /// <summary>
      /// Pass the source DC here, not a new memory DC. A fresh memory DC holds a one-bit bitmap, so
      /// the result would be monochrome.
      /// </summary>
      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width,
                                                         int height);

      /// <summary>
      /// Pairs with CreateCompatibleDC only; a DC from GetDC is released with User32.ReleaseDC
      /// instead.
      /// </summary>
      [DllImport("gdi32.dll", SetLastError = true)]
      public static extern bool DeleteDC(IntPtr hdc);

   }
}
