namespace RENNOTIX.Tools.BitmapUtil
{
    public static partial class BitmapUtil
    {
        /// <summary>
        /// Fills target (width * height * 4 bytes) with the BGRA8 form of source. Returns false
        /// when the type is not supported.
        /// </summary>
        public static bool ConvertRawRGBAToBGRA(byte[] source, byte[] target, string exportType, int width, int height, out bool hasAlpha)
        {
            return ConvertRawRGBAToBGRAGeneric(source, target, exportType, width, height, out hasAlpha);
        }

        /// <summary>
        /// Splits raw RGBA8, RGBA16 or BGRA8 data into a BGR buffer of three bytes per pixel and an
        /// alpha buffer of one byte per pixel. hasAlpha tells whether any pixel is transparent; it is
        /// left as it was when the format is not supported.
        /// </summary>
        public static void ConvertAndSplitRawToBGR_A(byte[] data, byte[] colorBgr24, byte[] alphaGray8, string format, int width, int height, ref bool hasAlpha)
        {
            byte[] bgra;
            bool transparent = false;
            if (format == TYPE_BGRA8)
            {
                bgra = data;
                for (int i = 0; i < width * height && !transparent; i++)
                {
                    transparent = data[i * 4 + 3] < 255;
                }
            }
            else
            {
                bgra = ConvertRawRGBAToBGRA(data, format, width, height, out transparent);
                if (bgra == null)
                {
                    return;
                }
            }

            for (int i = 0; i < width * height; i++)
            {
                colorBgr24[i * 3] = bgra[i * 4];
                colorBgr24[i * 3 + 1] = bgra[i * 4 + 1];
                colorBgr24[i * 3 + 2] = bgra[i * 4 + 2];
                alphaGray8[i] = bgra[i * 4 + 3];
            }
            hasAlpha = transparent;
        }
    }
}
