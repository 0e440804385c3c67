/*
 * Converts raw RGBA pixel buffers with 8 or 16 bits per channel into 8-bit BGRA buffers, and
 * reports whether any pixel is less than fully opaque. CanConvertAndSplitType accepts three type
 * strings, but the generic converter handles only RGBA8 and RGBA16 and returns false for any other
 * string, BGRA8 included. The allocating wrapper sizes a four-bytes-per-pixel target and hands
 * back null when the conversion it calls reports failure.
 */
using System;

namespace RENNOTIX.Tools.BitmapUtil
{
    public static partial class BitmapUtil
    {
        public const string TYPE_RGBA16 = "R16G16B16A16";
        public const string TYPE_RGBA8 = "R8G8B8A8";
        public const string TYPE_BGRA8 = "B8G8R8A8";

        public static bool CanConvertAndSplitType(string exportType)
        {
            switch (exportType)
            {
                case TYPE_RGBA8:
                    return true;
                case TYPE_RGBA16:
                    return true;
                case TYPE_BGRA8:
                    return true;
                default:
                    return false;
            }
        }

        public static byte[] ConvertRawRGBAToBGRA(byte[] source, string exportType, int width, int height, out bool hasAlpha)
        {
            // The target holds four bytes per pixel, so a 2 by 3 image gets 24 bytes, whatever the
            // source's bit depth.
            byte[] target = new byte[width * height * 4];
            if (!ConvertRawRGBAToBGRA(source, target, exportType, width, height, out hasAlpha))
            {
                target = null;
            }
            return target;
        }

        public static bool ConvertRawRGBAToBGRAGeneric(byte[] rawData, byte[] rgbData, string exportType, int width, int height, out bool hasAlpha)
        {
            // hasAlpha turns true at the first pixel whose alpha is below 255 and is never reset
            // to false afterwards.
            hasAlpha = false;

            // Both branches compare exportType by string value; a type matching neither falls
            // through to the final return false.
            if (exportType == TYPE_RGBA8)
            {
                for (uint row = 0; row < height; row++)
                {
                    for (uint col = 0; col < width; col++)
                    {
                        // cur is the pixel's linear index; with width 10, row 2 and col 3 it is
                        // 23, so the pixel's output bytes are 92 to 95.
                        ulong cur = row * ((uint)width) + col;
                        // Red and blue swap places, so output byte 0 takes source byte 2 and
                        // output byte 2 takes source byte 0.
                        rgbData[cur * 4] = rawData[cur * 4 + 2];
                        rgbData[cur * 4 + 1] = rawData[cur * 4 + 1];
                        rgbData[cur * 4 + 2] = rawData[cur * 4 + 0];
                        byte a = rawData[cur * 4 + 3];
                        if (!hasAlpha && a < 255)
                        {
                            hasAlpha = true;
                        }
                        rgbData[cur * 4 + 3] = a;
                    }
                }
                return true;
            }

            if (exportType == TYPE_RGBA16)
            {
                // 0.0077819824 is close to 255/32767 rather than 255/65535, so values from about
                // half of full scale up are clamped to 255.
                float convert_to_uint8 = 0.0077819824f;
                for (uint row = 0; row < height; row++)
                {
                    for (uint col = 0; col < width; col++)
                    {
                        ulong cur = row * ((uint)width) + col;
                        // The 16-bit source has eight bytes per pixel, so each channel offset is
                        // doubled; for pixel 1, blue starts at (4 + 2) * 2 = 12.
                        ulong cur_blue = (cur * 4 + 2) * 2;
                        ulong cur_green = (cur * 4 + 1) * 2;
                        ulong cur_red = (cur * 4 + 0) * 2;
                        ulong cur_alpha = (cur * 4 + 3) * 2;

                        // BitConverter reads the two bytes in the machine's own byte order.
                        ushort val16 = BitConverter.ToUInt16(new[] { rawData[cur_blue], rawData[cur_blue + 1] }, 0);
                        // The cast truncates toward zero, so a value of 1000 gives about 7.78 and
                        // is stored as 7.
                        byte val8 = (byte)Math.Min(val16 * convert_to_uint8, 255f);
                        rgbData[cur * 4 + 0] = val8;

                        val16 = BitConverter.ToUInt16(new[] { rawData[cur_green], rawData[cur_green + 1] }, 0);
                        val8 = (byte)Math.Min(val16 * convert_to_uint8, 255f);
                        rgbData[cur * 4 + 1] = val8;

                        val16 = BitConverter.ToUInt16(new[] { rawData[cur_red], rawData[cur_red + 1] }, 0);
                        val8 = (byte)Math.Min(val16 * convert_to_uint8, 255f);
                        rgbData[cur * 4 + 2] = val8;

                        val16 = BitConverter.ToUInt16(new[] { rawData[cur_alpha], rawData[cur_alpha + 1] }, 0);
                        val8 = (byte)Math.Min(val16 * convert_to_uint8, 255f);
                        // As in the 8-bit branch, a pixel counts as transparent once alpha drops below 255.
                        if (!hasAlpha && val8 < 255)
                        {
                            hasAlpha = true;
                        }
                        rgbData[cur * 4 + 3] = val8;
                    }
                }
                return true;
            }

            // For unhandled types rgbData is left untouched and hasAlpha stays false.
            return false;
        }
    }
}
