/*
 * Models a 7.1 speaker layout in which each of eight channels gets an angle that is turned into a
 * point on the unit circle, and RecomputeVolumes turns a listener position into per-speaker gains.
 * Names, positions and gains all share index order 0 to 7, with index 3 as the subwoofer.
 */
using System;
using System.Drawing;
using System.Linq;

namespace RENNOTIX.Editor.SoundServices.Speakers
{
    class Surround71Properties
    {
        private static readonly string[] speakerNames = { "L", "R", "C", "LFE", "LB", "RB", "LS", "RS" };
        private double[] angle;
        private PointF[] pos;

        public Surround71Properties()
        {
            angle = new double[8];
            pos = new PointF[8];

            // 7.1
            angle[0] = 2.356194490192345; // L
            angle[1] = 0.7853981633974483; // R
            angle[2] = (Math.PI / 2.0); // C
            angle[3] = 0; // LFE
            angle[4] = 3.9269908169872414; // LB
            angle[5] = -0.7853981633974483; // RB
            angle[6] = (Math.PI); // LS
            angle[7] = 0; // RS

            for (int i = 0; i < 8; i++)
            {
                // Angles are in radians, so C at pi/2 becomes (0, 1) and LS at pi becomes (-1, 0).
                pos[i] = new PointF((float)Math.Cos(angle[i]), (float)Math.Sin(angle[i]));
            }
        }

        public static string GetNameAt(int i)
        {
            if (i < 0 || i > 7)
                return "??";

            return speakerNames[i];
        }

        /// <summary>
        /// The index must be 0 to 7; unlike GetNameAt there is no range check, so other values
        /// throw from the array access.
        /// </summary>
        public PointF GetPos(int i)
        {
            return pos[i];
        }

        public static int GetIndexOf(string str)
        {
            switch (str)
            {
                case "L": return 0;
                case "R": return 1;
                case "C": return 2;
                case "LFE": return 3;
                case "LB": return 4;
                case "RB": return 5;
                case "LS": return 6;
                case "RS": return 7;
            }
            return -1;
        }

        public static bool IsSubwoofer(int i)
        {
            return i == 3;
        }

        /// <summary>
        /// vols must hold at least eight entries, and the subwoofer slot is never written.
        /// </summary>
        public void RecomputeVolumes(PointF posF, ref float[] vols)
        {
            double sum = 0;
            double maxVal = 0;
            for (int i = 0; i < 8; i++)
            {
                if (!IsSubwoofer(i))
                {
                    SizeF diff = new SizeF(posF.X - pos[i].X, posF.Y - pos[i].Y);
                    // Gain is the inverse squared distance, clamped at 0.0001, so a position
                    // exactly on a speaker gives 10000 instead of a division by zero.
                    double v = 1.0 / Math.Max((double)((diff.Width * diff.Width) + (diff.Height * diff.Height)), 0.0001);
                    if (v > maxVal)
                        maxVal = v;
                    sum += v;
                    vols[i] = (float)v;
                }
            }

            // normalize
            for (int i = 0; i < 8; i++)
            {
                if (!IsSubwoofer(i))
                {
                    // Dividing by the largest gain sets the nearest speaker to 1 and scales the
                    // others below it; with posF at C's point (0, 1), C ends at 1.
                    vols[i] /= (float)maxVal;
                }
            }
        }
    }
}
