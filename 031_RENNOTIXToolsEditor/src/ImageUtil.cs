/*
 * Builds GDI+ color matrices that turn pixels gray, fade them, or both, wraps each in
 * ImageAttributes for use with DrawImage, and uses the gray one to draw a gray copy of an image.
 * Each public factory passes a gray flag and an alpha factor to one shared builder.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// Gray and faded drawing of icons: color matrices for ImageAttributes, and gray copies.
    /// </summary>
    internal static class ImageUtil
    {
        // Luminance weights of red, green and blue.
        private const float R = 0.299f, G = 0.587f, B = 0.114f;

        public static ImageAttributes CreateGrayScaleImageAttributes()
        {
            return CreateImageAttributes(true, 1.0f);
        }

        public static ImageAttributes CreateAlphaScaleImageAttributes(float alpha)
        {
            return CreateImageAttributes(false, alpha);
        }

        public static ImageAttributes CreateGrayAndAlphaScaleImageAttributes(float alpha)
        {
            return CreateImageAttributes(true, alpha);
        }

        /// <summary>
        /// A gray copy of the image, of the same size.
        /// </summary>
        public static Image GetGrayScaleImage(Image image)
        {
            // The returned bitmap belongs to the caller, who must dispose it; the Graphics and
            // ImageAttributes made here are disposed by the using blocks.
            var result = new Bitmap(image.Width, image.Height);
            using (Graphics graphics = Graphics.FromImage(result))
            using (ImageAttributes attributes = CreateGrayScaleImageAttributes())
            {
                graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        private static ImageAttributes CreateImageAttributes(bool gray, float alpha)
        {
            // Each row says how much one input channel adds to every output channel, so in the
            // gray matrix a pure red pixel (1, 0, 0) becomes (0.299, 0.299, 0.299), and white
            // stays white because the three weights sum to 1; the fourth row scales alpha, so 0.5
            // halves opacity, and with alpha 1 and no gray the matrix is the identity.
            float[][] matrix = gray
                ? new[]
                {
                    new[] { R, R, R, 0f, 0f },
                    new[] { G, G, G, 0f, 0f },
                    new[] { B, B, B, 0f, 0f },
                    new[] { 0f, 0f, 0f, alpha, 0f },
                    new[] { 0f, 0f, 0f, 0f, 1f }
                }
                : new[]
                {
                    new[] { 1f, 0f, 0f, 0f, 0f },
                    new[] { 0f, 1f, 0f, 0f, 0f },
                    new[] { 0f, 0f, 1f, 0f, 0f },
                    new[] { 0f, 0f, 0f, alpha, 0f },
                    new[] { 0f, 0f, 0f, 0f, 1f }
                };
            var attributes = new ImageAttributes();
            attributes.SetColorMatrix(new ColorMatrix(matrix));
            return attributes;
        }
    }
}
