/*
 * Static drawing and pixel-processing helpers for GDI+ images. The DrawAutoScaleImage overloads
 * shrink an image to fit a rectangle, keeping its aspect ratio, and center it there. The
 * Create…Bitmap methods return a new bitmap of the requested size and leave the source untouched.
 * The grayscale, colorize, alpha and silhouette variants then lock that bitmap's bits and rewrite
 * each pixel in place, keeping or scaling the source alpha, with brightness and color conversion
 * delegated to NxColors.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace TelmeVex
{
    public static class NxImages
    {
        public static void DrawAutoScaleImage( Graphics g, Image image, Rectangle dest )
        {
            if ( image == null )
                return;
            // iw holds the image height and ih its width, and each is compared with the matching
            // side of dest. For example, a 200 wide by 100 high image going into a 50×50 dest:
            // height 100>50 gives width 100 and height 50. Width 100>50 then gives height 25 and
            // width 50. Finally dest.Y moves down 12 and the image is drawn at 50×25.
            int iw = image.Height,
                ih = image.Width;

            // Only shrinking happens; an image smaller than dest is drawn at its own size.
            if ( iw > dest.Height )
            {
                ih = (int)( (float)ih * dest.Height / iw );
                iw = dest.Height;
            }

            if ( ih > dest.Width )
            {
                iw = (int)( (float)iw * dest.Width / ih );
                ih = dest.Width;
            }

            // Leftover space is split evenly to center the image; integer division puts the odd
            // pixel below or to the right.
            if ( iw < dest.Height )
            {
                dest.Y += (dest.Height - iw) / 2;
                dest.Height = iw;
            }

            if ( ih < dest.Width )
            {
                dest.X += (dest.Width - ih) / 2;
                dest.Width = ih;
            }
            g.DrawImage( image, dest );
        }

        public static void DrawAutoScaleImage( Graphics g, Image image, RectangleF dest )
        {
            if ( image == null )
                return;
            // Same fit as the integer overload, done in floating point for sub-pixel destinations;
            // the scaled side is still truncated to a whole number.
            float iw = image.Height,
                ih = image.Width;

            if ( iw > dest.Height )
            {
                ih = (int)(ih * dest.Height / iw);
                iw = dest.Height;
            }

            if ( ih > dest.Width )
            {
                iw = (int)(iw * dest.Width / ih);
                ih = dest.Width;
            }

            if ( iw < dest.Height )
            {
                dest.Y += (dest.Height - iw) * 0.5f;
                dest.Height = iw;
            }

            if ( ih < dest.Width )
            {
                dest.X += (dest.Width - ih) * 0.5f;
                dest.Width = ih;
            }
            g.DrawImage( image, dest );
        }

        /// <summary>
        /// Redraws src onto a new 32bpp ARGB bitmap at its own size; the caller owns the result and
        /// disposes it.
        /// </summary>
        public static Bitmap Create32bppArgbBitmapFrom( Image src )
        {
            Bitmap tResult = new Bitmap( src.Width, src.Height, PixelFormat.Format32bppArgb );
            using ( Graphics g = Graphics.FromImage( tResult ) )
            {
                g.DrawImage( src, new Rectangle( 0, 0, src.Width, src.Height ) );
            }
            return tResult;
        }

        /// <summary>
        /// Same, but stretches src to pSize; the pixel methods below use this to resize sources
        /// that are not already ARGB.
        /// </summary>
        public static Bitmap Create32bppArgbBitmapFrom( Image src, Size pSize )
        {
            Bitmap tResult = new Bitmap( pSize.Width, pSize.Height, PixelFormat.Format32bppArgb );
            using ( Graphics g = Graphics.FromImage( tResult ) )
            {
                g.DrawImage( src, new Rectangle( new Point( 0, 0 ), pSize ) );
            }
            return tResult;
        }

        public unsafe static Bitmap CreateGrayScaleBitmap( Image src )
        {
            return CreateGrayScaleBitmap( src, src.Size );
        }

        public unsafe static Bitmap CreateGrayScaleBitmap( Image src, Size pSize )
        {
            Bitmap tResult;

            // Sources that are not ARGB are redrawn into ARGB; otherwise a resized copy is made.
            // Either way, the pixels edited below belong only to the new bitmap.
            if ( src.PixelFormat != PixelFormat.Format32bppArgb )
                tResult = Create32bppArgbBitmapFrom( src, pSize );
            else
                tResult = new Bitmap( src, pSize );

            // Locking as Format32bppArgb gives one uint per pixel, with alpha in the top byte and
            // blue in the lowest.
            BitmapData tData = tResult.LockBits( new Rectangle( new Point( 0, 0 ), tResult.Size ), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb );

            uint* p = (uint*)tData.Scan0.ToPointer();

            for ( int i = 0; i < pSize.Height; i++ )
            {
                uint* q = p;
                for ( int j = 0; j < pSize.Width; j++ )
                {
                    // The brightness value is copied into the blue, green and red bytes, and the
                    // alpha byte is kept.
                    uint tB = NxColors.ColorBrightness( *q );
                    *q = ( *q & 0xFF000000 ) | tB | tB << 8 | tB << 16;
                    q++;
                }
                // Stride is in bytes and may include row padding, so the row pointer advances by
                // Stride/4 uints rather than by the width.
                p += tData.Stride / 4;
            }
            tResult.UnlockBits( tData );
            return tResult;
        }

        public unsafe static Bitmap CreateColorizedBitmap( Image src, Color baseColor, float saturation ) 
        {
            return CreateColorizedBitmap( src, src.Size, baseColor, saturation );
        }

        public unsafe static Bitmap CreateColorizedBitmap( Image src, Size pSize, Color baseColor, float saturation ) 
        {
            Bitmap tResult;

            // Valid range is (0, 1]; values outside it throw before any bitmap is created.
            if ( saturation <= 0.0f || saturation > 1.0f )
                throw new ArgumentOutOfRangeException( "saturation", saturation, "Saturation must be in range (0.0, 1.0] !" );

            if ( src.PixelFormat != PixelFormat.Format32bppArgb )
                tResult = Create32bppArgbBitmapFrom( src, pSize );
            else
                tResult = new Bitmap( src, pSize );

            BitmapData tData = tResult.LockBits( new Rectangle( new Point( 0, 0 ), tResult.Size ), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb );

            uint[] tColors = new uint[256];

            // GetHue returns degrees, so it is divided by 360 to give a 0–1 fraction.
            float tHue = baseColor.GetHue() / (float)360.0;
            float tSat = baseColor.GetSaturation();
            // Builds a palette of 256 colors sharing the base color's hue and saturation, with
            // lightness stepping from 0 to 1. The alpha byte is masked off so each pixel can keep
            // its own.
            for ( int i = 0; i < 256; i++ )
                tColors[i] = NxColors.ColorToUint( NxColors.HSL( tHue, tSat, i / 255f ) ) & 0xFFFFFF;

            // Brightness is compressed by saturation and offset by tBase so it stays centered on
            // the middle of the palette. With saturation 0.5, tBase is 63, so brightness 0 maps to
            // entry 63 and 255 maps to 63+127=190. With saturation 1, tBase is 0 and brightness
            // indexes the palette directly.
            uint tBase = (uint)( ( 1 - saturation ) * 127.5f );
            uint* p = (uint*)tData.Scan0.ToPointer();

            for ( int i = 0; i < pSize.Height; i++ )
            {
                uint* q = p;
                for ( int j = 0; j < pSize.Width; j++ )
                {
                    uint p1 = tBase + (uint)( NxColors.ColorBrightness( *q ) * saturation );

                    *q = ( *q & 0xFF000000 ) | tColors[p1];

                    q++;
                }
                // Row advance in uints, as in the grayscale loop.
                p += tData.Stride / 4;
            }
            tResult.UnlockBits( tData );
            return tResult;
        }

        public unsafe static Bitmap CreateAlphaBlendBitmap( Image src, Size pSize, float alpha )
        {
            Bitmap tResult;

            if ( src.PixelFormat != PixelFormat.Format32bppArgb )
                tResult = Create32bppArgbBitmapFrom( src, pSize );
            else
                tResult = new Bitmap( src, pSize );

            BitmapData tData = tResult.LockBits( new Rectangle( new Point( 0, 0 ), tResult.Size ), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb );

            uint* p = (uint*)tData.Scan0.ToPointer();
            for ( int i = 0; i < pSize.Height; i++ )
            {
                uint* q = p;
                for ( int j = 0; j < pSize.Width; j++ )
                {
                    // Only the alpha byte is scaled: alpha 200 with a factor of 0.5 becomes 100,
                    // and the color bytes stay unchanged.
                    uint tAlpha = ( *q & 0xFF000000 ) >> 24;
                    tAlpha = (uint)( tAlpha * alpha );
                    tAlpha <<= 24;
                    *q = ( *q & 0x00FFFFFF ) | tAlpha;
                    q++;
                }
                p += tData.Stride / 4;
            }
            tResult.UnlockBits( tData );

            return tResult;
        }

        public unsafe static Bitmap CreateSilhouetteBitmap( Image src, Color pColor )
        {
            return CreateSilhouetteBitmap( src, src.Size, pColor );
        }

        public unsafe static Bitmap CreateSilhouetteBitmap( Image src, Size pSize, Color pColor )
        {
            Bitmap tResult;
            // The color's alpha becomes a 0–1 factor applied to each pixel's own alpha, so
            // transparent areas stay transparent and the shape's outline survives.
            float tAlpha = pColor.A / 255.0f;

            if ( src.PixelFormat != PixelFormat.Format32bppArgb )
                tResult = Create32bppArgbBitmapFrom( src, pSize );
            else
                tResult = new Bitmap( src, pSize );

            BitmapData tData = tResult.LockBits( new Rectangle( new Point( 0, 0 ), tResult.Size ), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb );

            uint* p = (uint*)tData.Scan0.ToPointer();

            // Every pixel gets this same RGB. With pColor.A at 128, an opaque pixel ends up with
            // alpha 128 (255 × 0.502).
            uint tActualColor = NxColors.ColorToUint( pColor ) & 0xFFFFFF;

            for ( int i = 0; i < pSize.Height; i++ )
            {
                uint* q = p;
                for ( int j = 0; j < pSize.Width; j++ )
                {
                    uint tBrigh = NxColors.ColorBrightness( *q );

                    uint tA = (uint)( ( ( *q & 0xFF000000) >> 24 ) * tAlpha) ;
                    tA <<= 24;
                    *q = tA | tActualColor;
                    
                    q ++;
                }
                p += tData.Stride / 4;
            }
            tResult.UnlockBits( tData );
            return tResult;
        }
    }
}
