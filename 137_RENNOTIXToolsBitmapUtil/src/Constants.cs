using System.Drawing.Imaging;

namespace RENNOTIX.Tools.BitmapUtil
{
    public static class Constants
    {
        public const int NUM_CHANNELS_RGB = 3;
        public const int NUM_CHANNELS_RGBA = 4;

        /// <summary>
        /// These are the Rec. 709 luminance weights, and they sum to 1.0.
        /// </summary>
        public const float RED_LUMINANCE_CONTRIBUTION = 0.2126f;
        public const float BLUE_LUMINANCE_CONTRIBUTION = 0.0722f;
        public const float GREEN_LUMINANCE_CONTRIBUTION = 0.7152f;

        /// <summary>
        /// GDI+ multiplies a row vector (R, G, B, A, 1) by this matrix. Row i gives the weights of
        /// input channel i, and column j is output channel j. Every colour output gets the same
        /// weighted sum, which yields gray, while alpha passes through unchanged.
        /// </summary>
        static ColorMatrix CreateLuminanceMatrix()
        {
            float[][] matrix =
            {
                new[] {RED_LUMINANCE_CONTRIBUTION, RED_LUMINANCE_CONTRIBUTION, RED_LUMINANCE_CONTRIBUTION, 0f, 0f},
                new[] {GREEN_LUMINANCE_CONTRIBUTION, GREEN_LUMINANCE_CONTRIBUTION, GREEN_LUMINANCE_CONTRIBUTION, 0f, 0f},
                new[] {BLUE_LUMINANCE_CONTRIBUTION, BLUE_LUMINANCE_CONTRIBUTION, BLUE_LUMINANCE_CONTRIBUTION, 0f, 0f},
                new[] {0f,                           0f,                           0f,                           1, 0f},
                new[] {0f,                           0f,                           0f,                           0f, 1f},
            };
            return new ColorMatrix(matrix);
        }

        /// <summary>
        /// Only the alpha row feeds the colour columns, so R, G and B each become the source alpha.
        /// The output alpha column takes only the constant row's 1, so the result is opaque.
        /// </summary>
        static ColorMatrix CreateCopyAlphaToColorMatrix() 
        {
            float[][] matrix =
            {
                new[] {0f,                           0f,                           0f,                           0f, 0f},
                new[] {0f,                           0f,                           0f,                           0f, 0f},
                new[] {0f,                           0f,                           0f,                           0f, 0f},
                new[] {1f,                           1f,                           1f,                           0f, 0f},
                new[] {0f,                           0f,                           0f,                           1f, 1f},
            };
            return new ColorMatrix(matrix);
        }

        public static ColorMatrix LUMINANCE_MATRIX = CreateLuminanceMatrix();
        public static ColorMatrix COPY_ALPHA_TO_COLOR_MATRIX = CreateCopyAlphaToColorMatrix();
    }
}
