using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace RENNOTIX.Tools.BitmapUtil
{
    public static class Histogram
    {
        const int DEFAULT_HISTOGRAM_LENGTH = 256;

        /// <summary>
        /// Renders a histogram as a bitmap source
        /// </summary>
        /// <param name="histogramData">Histogram data. Each element is the count for its value.</param>
        /// <param name="width">width of output image. Must not be bigger than the histogram length.</param>
        /// <param name="height">height of output image. Must not be smaller than the highest histogram value.</param>
        /// <returns>BitmapSource for the histogram. Returns null if some input is incorrect or rendering fails.</returns>
        public static BitmapSource Render(long[] histogramData, int width, int height)
        {
            // histogramData[col] is read for each column, so width must not exceed the array
            // length. Max() throws on an empty array before the try block is reached.
            if (width > histogramData.Length || height < histogramData.Max()) return null;

            // Gray8 uses one byte per pixel, so the stride equals width.
            byte[] buffer = new byte[width * height];

            try
            {
                unsafe
                {
                    fixed (byte* data = buffer)
                    {
                        byte* ptr = data;
                        for (int row = 0; row < height; row++)
                        {
                            for (int col = 0; col < width; col++)
                            {
                                // Row 0 is at the top. Filling rows from height - count downward
                                // draws a bar that grows upward from the bottom. For example, with
                                // height 100 and count 30, rows 70 to 99 become white.
                                int val = row >= height - histogramData[col] ? 255 : 0;
                                ptr[col] = (byte)val;
                            }
                            ptr += width;
                        }
                    }
                }

                return BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, buffer, width);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Scales the values of a histogram so that the highest value becomes the given scale
        /// </summary>
        /// <param name="histogramData">histogram data.</param>
        /// <param name="scale">maximum value that the highest value will be scaled to.</param>
        /// <returns>Scaled histogram data.</returns>
        public static long[] Scale(long[] histogramData, long scale)
        {
            // If every value is 0, each element becomes 0/0, which is NaN. The cast of NaN to long
            // is unspecified. An empty array makes Max() throw.
            long maxValue = histogramData.Max();
            // Math.Ceiling rounds up, so any non-zero count stays at least 1 after scaling.
            return histogramData.Select(value => (long)Math.Ceiling(((double)value * (double)scale) / (double)maxValue)).ToArray();
        }

        /// <summary>
        /// Calculates an array where each element is the number of pixels
        /// whose gray value equals the element's index.
        /// </summary>
        /// <param name="buffer">Grayscale pixel data with four bytes per pixel; the first byte holds the gray value</param>
        /// <param name="width">width of the image</param>
        /// <param name="height">height of the image</param>
        /// <returns>array of pixel counts per gray value, or an empty array on failure</returns>
        public static long[] CalculateFromGrayInfo(byte[] buffer, int width, int height)
        {
            long[] histogram = new long[DEFAULT_HISTOGRAM_LENGTH];

            try
            {
                unsafe
                {
                    fixed (byte* data = buffer)
                    {
                        // The product is computed in long so that a large width times height
                        // cannot overflow int before the length check.
                        long required = (long)width * height * Constants.NUM_CHANNELS_RGBA;
                        if (required > buffer.Length) return new long[0];
                        int limit = (int) required;
                        // Only the first byte of each four-byte pixel is read.
                        for (int i = 0; i < limit; i += Constants.NUM_CHANNELS_RGBA)
                        {
                            byte cur = data[i];
                            // A byte index always falls within the 256 bins.
                            histogram[cur]++;
                        }
                    }
                }
                return histogram;
            }
            catch (Exception)
            {
                return new long[0];
            }
        }


        /// <summary>
        /// Calculates an array where each element is the number of pixels
        /// whose gray value equals the element's index.
        /// 
        /// Ignores 100% transparency
        /// </summary>
        /// <param name="buffer">Grayscale pixel data with four bytes per pixel; the first byte holds the gray value, the third the transparency</param>
        /// <param name="width">width of the image</param>
        /// <param name="height">height of the image</param>
        /// <returns>array of pixel counts per gray value, or an empty array on failure</returns>
        public static long[] CalculateFromGrayInfoSkipTransparent(byte[] buffer, int width, int height)
        {
            long[] histogram = new long[DEFAULT_HISTOGRAM_LENGTH];

            try
            {
                unsafe
                {
                    fixed (byte* data = buffer)
                    {
                        long required = (long)width * height * Constants.NUM_CHANNELS_RGBA;
                        if (required > buffer.Length) return new long[0];
                        int limit = (int)required;
                        for (int i = 0; i < limit; i += Constants.NUM_CHANNELS_RGBA)
                        {
                            // Pixels whose third byte is 0 are skipped, so only fully transparent
                            // pixels are excluded.
                            byte a = data[i + 2];
                            if (a > 0)
                            {
                                byte cur = data[i];
                                histogram[cur]++;
                            }
                        }
                    }
                }

                return histogram;
            }
            catch (Exception)
            {
                return new long[0];
            }
        }
    }
}
