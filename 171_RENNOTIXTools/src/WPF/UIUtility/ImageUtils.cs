/*
 * Converts GDI+ images to WPF bitmaps and shrinks WPF bitmaps so that neither side exceeds a
 * limit, keeping the aspect ratio in both cases.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public static class ImageUtils
    {
        public static BitmapImage ToWpfImage(System.Drawing.Image img, int maxSize = 0)
        {
            var bitmapImage = new BitmapImage();
            using (var stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Png);

                // Save leaves the stream positioned at its end, so it is rewound before WPF reads
                // it.
                stream.Position = 0;

                bitmapImage.BeginInit();
                // OnLoad makes EndInit decode the whole stream at once, which is what lets the
                // using block dispose the stream while the returned bitmap stays usable.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = null;
                bitmapImage.StreamSource = stream;
                if(maxSize > 0)
                {
                    // Only images with a side above maxSize are reduced, at decode time; smaller
                    // ones are never enlarged, and a maxSize of 0 or less means no limit.
                    if(img.Width > maxSize || img.Height > maxSize)
                    {
                        System.Drawing.Size  scaledSize = GetScaledSize( img.Width,
                                                                         img.Height,
                                                                         maxSize );
                        bitmapImage.DecodePixelWidth  = scaledSize.Width;
                        bitmapImage.DecodePixelHeight = scaledSize.Height;
                    }
                }
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        public static BitmapSource ClampToMaxSize(BitmapSource img, int maxSize)
        {
            // The check and the scale factors below use PixelWidth and PixelHeight, so the result
            // is sized by pixels whatever the DPI.
            if(img.PixelWidth <= maxSize && img.PixelHeight <= maxSize)
            {
                return img;
            }
            else
            {
                System.Drawing.Size scaledSize = GetScaledSize( img.Width,
                                                                img.Height,
                                                                maxSize);
                // Each factor is the target size over the current pixel size; at 96 DPI, where
                // Width equals PixelWidth, a 400x200 bitmap clamped to 100 scales by 0.25 on both
                // axes, giving 100x50.
                var transformation = new System.Windows.Media.ScaleTransform(  (double)scaledSize.Width  / img.PixelWidth,
                                                                               (double)scaledSize.Height / img.PixelHeight);
                return new TransformedBitmap(img, transformation);
            }
        }

        private static System.Drawing.Size GetScaledSize( double imageWidth,
                                                          double imageHeight,
                                                          int    targetSize)
        {
            // scale image by keeping its aspect ratio and landing in a square of size targetSize.
            double ratioX    = targetSize/imageWidth;
            double ratioY    = targetSize/imageHeight;
            // The smaller ratio makes the longer side equal targetSize: 1000x500 with targetSize
            // 200 gives ratios 0.2 and 0.4, so 200x100. The int casts truncate, so a side can come
            // out a pixel short.
            double scalRatio = Math.Min(ratioX, ratioY);
            return new System.Drawing.Size( (int) (imageWidth  * scalRatio),
                                            (int) (imageHeight * scalRatio));
        }
    }
}
