/*
 * Holds a color built from a base color changed by saturation and lightness factors, optionally
 * blended toward a second color changed by its own factors, and caches the result in mColor. Each
 * constructor and setter stores its inputs, passes the light and saturation factors through
 * NxCommon.ToRange with bounds 0 to 10 and the blend weight with bounds 0 to 1, then calls
 * CalcColor. Reading Color, or converting to Color implicitly, returns that cache. Designer
 * serialization writes the second color's settings only while the blend weight is above zero.
 */
using System;
using System.Drawing;
using System.ComponentModel;
namespace TelmeVex
{
    [Serializable]
    [Browsable(true)]
    [TypeConverter(typeof(TelmeVex. Design.NxMixedColorConverter))]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class NxMixedColor : ICloneable
    {
        /// <summary>
        /// Inputs for the cached color; the defaults of factors 1 and blend 0 give the Control
        /// system color as the result.
        /// </summary>
        internal Color mBaseColor = SystemColors.Control;
        internal float mLight = 1;
        internal float mSat = 1;
        /// <summary>
        /// Blend weight toward the second color; at 0, CalcColor ignores the three Z fields below.
        /// </summary>
        internal float mLerp = 0;
        internal Color mZBase = Color.White;
        internal float mZLight = 1;
        internal float mZSat = 1;


        /// <summary>
        /// Derived value; it goes stale if the inputs change without a following CalcColor call.
        /// </summary>
        internal Color mColor;



        /// <summary>
        /// A Transparent base is kept as is and skips ModifyColorSL. The second color is computed
        /// only when mLerp is above 0; for example, with mLerp 0.25 ColorLerp receives both
        /// adjusted colors and the weight 0.25.
        /// </summary>
        void CalcColor( )
        {
            mColor = mBaseColor == Color.Transparent ? mBaseColor :
              NxColors.ModifyColorSL(mBaseColor, mSat, mLight);

            if (mLerp > 0)
            {
                Color c2 = mZBase == Color.Transparent ? mZBase :
                  NxColors.ModifyColorSL(mZBase, mZSat, mZLight);

                mColor = NxColors.ColorLerp(mColor, c2, mLerp);
            }
        }

        public NxMixedColor()
        {
            CalcColor();
        }
        /// <summary>
        /// Copies the stored fields directly, without the range checks, and then rebuilds the
        /// cache; ZLight returns mZLight, so it copies the same value.
        /// </summary>
        public NxMixedColor(NxMixedColor other)
        {
            mBaseColor = other.mBaseColor;
            mLight = other.mLight;
            mSat = other.mSat;
            mLerp = other.mLerp;
            mZBase = other.mZBase;
            mZLight = other.ZLight;
            mZSat = other.mZSat;
            CalcColor();
        }
        public NxMixedColor(Color basecolor)
        {
            mBaseColor = basecolor;
            CalcColor();
        }
        public NxMixedColor(Color basecolor, float light)
        {
            mBaseColor = basecolor;
            mLight = NxCommon.ToRange(light, 0, 10);
            CalcColor();
        }
        public NxMixedColor(Color basecolor, float light, float sat)
        {
            mBaseColor = basecolor;
            mLight = NxCommon.ToRange(light, 0, 10);
            mSat = NxCommon.ToRange(sat, 0, 10);
            CalcColor();
        }
        public NxMixedColor(Color basecolor, float light, float sat, Color zbase, float zlight, float zsat, float lerp)
        {
            mBaseColor = basecolor;
            mLight = NxCommon.ToRange(light, 0, 10);
            mSat = NxCommon.ToRange(sat, 0, 10);


            mZBase = zbase;
            mZLight = NxCommon.ToRange(zlight, 0, 10);
            mZSat = NxCommon.ToRange(zsat, 0, 10);
            mLerp = NxCommon.ToRange(lerp, 0, 1);
            CalcColor();
        }

        /// <summary>
        /// Resets light, saturation and blend but keeps the Z fields; they have no effect while
        /// mLerp is 0 and are not serialized then.
        /// </summary>
        public void Set(Color basecolor)
        {
            mBaseColor = basecolor;
            mLight = 1;
            mSat = 1;
            mLerp = 0;
            CalcColor();
        }
        /// <summary>
        /// Also turns blending off while keeping the Z fields, so a later nonzero Lerp brings the
        /// earlier second color back.
        /// </summary>
        public void Set(Color basecolor, float light, float sat)
        {
            mBaseColor = basecolor;
            mLight = NxCommon.ToRange(light, 0, 10);
            mSat = NxCommon.ToRange(sat, 0, 10);
            mLerp = 0;
            CalcColor();
        }
        public void Set(NxMixedColor c)
        {
            mBaseColor = c.mBaseColor;
            mLight = c.mLight;
            mSat = c.mSat;
            mLerp = c.mLerp;
            mZBase = c.mZBase;
            mZLight = c.mZLight;
            mZSat = c.mZSat;
            CalcColor();
        }
        public static implicit operator System.Drawing.Color(NxMixedColor c) { return c.Color; }
        /// <summary>
        /// Builds a new instance with default factors and no blend.
        /// </summary>
        public static explicit operator NxMixedColor(Color c) { return new NxMixedColor(c); }

        /// <summary>
        /// Repaint makes a property grid redraw all values, since any input change also changes
        /// Color.
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        public Color BaseColor
        {
            get { return mBaseColor; }
            set
            {
                mBaseColor = value;
                CalcColor();
            }
        }
        [DefaultValue(1f)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Light
        {
            get { return mLight; }
            set
            {
                mLight = NxCommon.ToRange(value, 0, 10);
                CalcColor();
            }
        }
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(1f)]
        public float Saturation
        {
            get { return mSat; }
            set
            {
                mSat = NxCommon.ToRange(value, 0, 10);
                CalcColor();
            }
        }
        [DefaultValue(0f)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Lerp
        {
            get { return mLerp; }
            set
            {
                // Compares after applying the range, so assigning 5 when mLerp is already 1 skips
                // the recalculation.
                value = NxCommon.ToRange(value, 0, 1);
                if (mLerp != value)
                {
                    mLerp = value;
                    CalcColor();
                }
            }
        }


        [RefreshProperties(RefreshProperties.Repaint)]
        public Color ZBase
        {
            get { return mZBase; }
            set
            {
                mZBase = value;
                CalcColor();
            }
        }
        /// <summary>
        /// Tells the designer to write ZBase only while blending is active; the next two methods do
        /// the same for ZLight and ZSaturation.
        /// </summary>
        public bool ShouldSerializeZBase() { return mLerp > 0; }
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(1f)]
        public float ZLight
        {
            get { return mZLight; }
            set
            {
                mZLight = NxCommon.ToRange(value, 0, 10);
                CalcColor();
            }
        }
        public bool ShouldSerializeZLight() { return mLerp > 0; }
        [DefaultValue(1f)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float ZSaturation
        {
            get { return mZSat; }
            set
            {
                mZSat = NxCommon.ToRange(value, 0, 10);
                CalcColor();
            }
        }
        public bool ShouldSerializeZSaturation() { return mLerp > 0; }

        /// <summary>
        /// Not serialized because it is derived from the inputs; assigning it goes through
        /// Set(Color), which discards the light, saturation and blend values.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color Color
        {
            get { return mColor; }
            set { Set(value); }
        }

        /// <summary>
        /// Uses the copy constructor, so the clone has its own fields and cache.
        /// </summary>
        public object Clone( )
        {
            return new NxMixedColor(this);
        }
    }
}
