/*
 * Holds a list of color keys in ascending time order that acts as a gradient. It is built either
 * from two end colors at times 0 and 1 or by sampling three per-channel curves, can be edited key
 * by key, and is read back as interpolated colors or as a ColorBlend. Add, the indexer setter,
 * EvaluateAt and FindIndexAfter all depend on that order: Add inserts each key in place, and the
 * indexer clamps interior keys between their neighbours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    // Represents a curve of color keys
    internal sealed class ColorCurve : IEnumerable<ColorKey>
    {
        public ColorCurve(Color cstart, Color cend)
        {
            mKeys.Add(new ColorKey(0, cstart));
            mKeys.Add(new ColorKey(1, cend));
        }
        public ColorCurve(RENNOTIX.Tools.G2Utility.CurveModel.Curve redCurve, RENNOTIX.Tools.G2Utility.CurveModel.Curve greenCurve, RENNOTIX.Tools.G2Utility.CurveModel.Curve blueCurve)
        {
            LoadFrom(redCurve, greenCurve, blueCurve);
        }
        /// <summary>
        /// Collects the distinct key times of all three channel curves, adds time 0 if it is
        /// missing, sorts the times, and samples every channel at each one, so each key gets a full
        /// color even where only one channel had a key. For example, red keys at 0 and 0.5 plus a
        /// blue key at 1 give keys at 0, 0.5 and 1.
        /// </summary>
        public void LoadFrom(RENNOTIX.Tools.G2Utility.CurveModel.Curve redCurve, RENNOTIX.Tools.G2Utility.CurveModel.Curve greenCurve, RENNOTIX.Tools.G2Utility.CurveModel.Curve blueCurve)
        {
            RENNOTIX.Tools.G2Utility.CurveModel.Curve[] components = new RENNOTIX.Tools.G2Utility.CurveModel.Curve[3];
            components[0] = redCurve.Clone();
            components[1] = greenCurve.Clone();
            components[2] = blueCurve.Clone();

            List<double> keyTimes = new List<double>();

            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < components[j].Count; i++)
                {
                    double time = components[j][i].Time;

                    if (!keyTimes.Contains(time))
                    {
                        keyTimes.Add(time);
                    }
                }
            }

            if( !keyTimes.Contains( 0.0d ) )
            {
                keyTimes.Add( 0.0d );
            }

            keyTimes.Sort();

            for (int i = 0; i < keyTimes.Count; i++)
            {
                // Each channel value is scaled by 255, truncated by the int cast, then clamped to
                // 0..255, so 0.5 gives 127 and 1.2 gives 255.
                Color c = Color.FromArgb( G2Math.Clamp( (int)( components[0].EvaluateAt( keyTimes[i] ) * 0xff ), 0, 0xff ),
                                          G2Math.Clamp( (int)( components[1].EvaluateAt( keyTimes[i] ) * 0xff ), 0, 0xff ),
                                          G2Math.Clamp( (int)( components[2].EvaluateAt( keyTimes[i] ) * 0xff ), 0, 0xff )
                                        );

                mKeys.Add(new ColorKey(keyTimes[i], c));
            }

        }

        public int Count { get { return mKeys.Count; } }

        public ColorKey this[int index]
        {
            get { return mKeys[index]; }
            set
            {
                ColorKey key = mKeys[index];

                // The first and last keys take any new value unchanged, as does a key whose time
                // stays the same. An interior key that moves has its time clamped to its
                // neighbours so the order holds.
                if (index == 0 || index == (mKeys.Count - 1) || value.Time == key.Time)
                {
                    mKeys[index] = value;
                }
                else if (value.Time < key.Time)
                {
                    // Example: with keys at 0, 0.3, 0.6 and 1, setting index 1 to time -0.1 stores
                    // time 0, and setting it to 0.7 (branch below) stores 0.6.
                    value.Time = Math.Max(value.Time, mKeys[index - 1].Time);
                    mKeys[index] = value;
                }
                else
                {
                    value.Time = Math.Min(value.Time, mKeys[index + 1].Time);
                    mKeys[index] = value;
                }
            }
        }


        public int Add(double time, Color color)
        {
            return Add(new ColorKey(time, color));
        }

        /// <summary>
        /// Inserts before the first key with a later time, or replaces the key with an equal time,
        /// and returns the resulting index. With keys at 0 and 1, adding at 0.5 returns 1.
        /// </summary>
        public int Add(ColorKey key)
        {
            for (int i = 0; i < mKeys.Count; i++)
            {
                if (key.Time < mKeys[i].Time)
                {
                    mKeys.Insert(i, key);
                    return i;
                }
                else if (key.Time == mKeys[i].Time)
                {
                    mKeys[i] = key;
                    return i;
                }
            }

            // Reached only when the key's time is later than every existing key, such as 1.5 with
            // keys at 0 and 1; such a key is never stored.
            G2Debug.Fail("Internal ColorCurve error");
            return -1;
        }

        public void RemoveAt(int index)
        {
            // At least two keys must remain after removal.
            G2Debug.Require(mKeys.Count > 2);

            mKeys.RemoveAt(index);
        }

        public bool RemoveAtTime(double t)
        {
            for (int i = 0; i < mKeys.Count; i++)
            {
                // Matches on exact equality, so a time that differs by rounding is not found;
                // FindIndex accepts a tolerance instead.
                if (mKeys[i].Time == t)
                {
                    RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public int FindIndex(double t, double tolerance)
        {
            for (int i = 0; i < mKeys.Count; i++)
            {
                // Returns the first key within tolerance, scanning from the start, or -1 if none
                // is close enough.
                if (Math.Abs(t - mKeys[i].Time) <= tolerance)
                {
                    return i;
                }
            }
            return -1;
        }

        #region IEnumerable<ColorKey> Members

        IEnumerator<ColorKey> IEnumerable<ColorKey>.GetEnumerator()
        {
            return mKeys.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<ColorKey>)this).GetEnumerator();
        }

        #endregion

        //---------------------------------------------------------------------

        /// <summary>
        /// Creates a drawing2d color blend object from the current color curve.
        /// </summary>
        /// <returns>A valid color blend object (never returns null).</returns>
        public System.Drawing.Drawing2D.ColorBlend CreateBlend()
        {
            // Positions are the key times cast to float without rescaling, with one color per key
            // in the same order.
            System.Drawing.Drawing2D.ColorBlend blend = new System.Drawing.Drawing2D.ColorBlend( mKeys.Count );

            float[] positions = new float[mKeys.Count];
            Color[] colors = new Color[mKeys.Count];

            for( int i = 0; i < mKeys.Count; i++ )
            {
                positions[i] = (float)mKeys[i].Time;
                colors[i] = mKeys[i].Color;
            }

            blend.Positions = positions;
            blend.Colors = colors;

            return blend;
        }

        /// <summary>
        /// Evaluates the color curve at the given t (0 means the first key, 1 means the last key).
        /// </summary>
        /// <param name="t">The t to evaluate for.</param>
        /// <returns>The color at t.</returns>
        public Color EvaluateAt( double t )
        {
            // afterIndex is the number of keys at or before t. Zero means t lies before the first
            // key, and Count means t is at or past the last key; in both cases the nearest end
            // color is returned.
            int afterIndex = FindIndexAfter( t );

            double lerpStep;

            if( afterIndex == 0 )
            {
                ColorKey firstKey = mKeys[0];
                return firstKey.Color;
            }
            else if( afterIndex > ( mKeys.Count - 1 ) )
            {
                ColorKey lastKey = mKeys[mKeys.Count - 1];
                return lastKey.Color;
            }
            else
            {
                // The key before satisfies Time <= t and the key after satisfies Time > t, so
                // deltaTime is positive. Example: red at 0, blue at 1 and t = 0.25 give lerpStep
                // 0.25.
                double deltaTime = ( mKeys[afterIndex].Time - mKeys[afterIndex - 1].Time );
                lerpStep = ( t - mKeys[afterIndex - 1].Time ) / deltaTime;

                ColorKey beforeKey = mKeys[afterIndex - 1];


                return TelmeVex.NxColors.ColorLerp( beforeKey.Color, mKeys[afterIndex].Color, (float)lerpStep );
            }
        }

        /// <summary>
        /// Scales and moves all of the keys in the color curve.
        /// </summary>
        /// <param name="rescale">The scale amount (0 through 1).</param>
        /// <param name="moveDistance">The amount to move the keys by.</param>
        public void RescaleAndMoveKeys( double rescale, double moveDistance )
        {
            for( int i = 0; i < mKeys.Count; i++ )
            {
                ColorKey key = mKeys[i];

                // The new time is time * rescale + moveDistance. With rescale 0.5 and moveDistance
                // 0.25, keys at 0 and 1 move to 0.25 and 0.75.
                mKeys[i] = new ColorKey( key.Time * rescale + moveDistance, key.Color );
            }
        }

        /// <summary>
        /// Linear scan that stops at the first key whose time is later than the given time.
        /// </summary>
        private int FindIndexAfter( double time )
        {
            int index = 0;
            while( index < mKeys.Count && time >= mKeys[index].Time )
            {
                index++;
            }

            return index;
        }

        //---------------------------------------------------------------------

        private readonly List<ColorKey> mKeys = new List<ColorKey>();
    }


}
